using System;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using GALVONIA.WelraNor.Utils;

namespace EldaTor.States.Don
{
    /// <summary>
    /// Base of the DON states that serve an EldaTor device: a DonState whose Load and
    /// received-telegram events go to On_Load and handleReceivedTelegramType0.
    /// </summary>
    internal abstract class DonSCState : DonState
    {
        protected Device _eldaTorDevice;

        protected DonSCState()
        {
            this.Load += new EventHandler(this.On_Load);
            this.ReceivedTelegramType0 += new ReceivedTelegramType0EventHandler(this.handleReceivedTelegramType0);
        }

        public abstract void On_Load(object sender, EventArgs e);

        public abstract void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e);
    }
}
