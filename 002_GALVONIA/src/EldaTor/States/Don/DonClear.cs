using System;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using GALVONIA.WelraNor.Utils;

namespace EldaTor.States.Don
{
    /// <summary>
    /// Leaves the DON menu: clears the screen and switches the touch keys off.
    /// </summary>
    class DonClear : DonSCState
    {
        public DonClear(Device dev)
        {
            _eldaTorDevice = dev;
        }

        public override void On_Load(object sender, EventArgs e)
        {
            Console.WriteLine("DonClear");
            Commands.TouchReset();
            Commands.ClearScreen();
            Device.Transmit();
        }

        /// <summary>
        /// Telegrams are ignored; the state machine starts again with DonPowerOn on the next
        /// power-on telegram.
        /// </summary>
        public override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
        }
    }
}
