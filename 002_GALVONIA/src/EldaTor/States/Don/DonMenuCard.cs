/*
 * Don state entered from DonPowerOn when the menu card designer mode is on; it only draws a header
 * and ignores every telegram, so nothing in this class moves on to another state.
 */
using System;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using GALVONIA.WelraNor.Utils;

namespace EldaTor.States.Don
{
    class DonMenuCard : DonSCState
    {

        private Menu _menu = new Menu();

        public DonMenuCard(Device dev)
        {
            _eldaTorDevice = dev;
        }



        public override void On_Load(object sender, EventArgs e)
        {
            Console.WriteLine("DonMenuCard");
            _menu.header(Commands, "DonMenuCard");
        }

        public override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
        }
    }
}
