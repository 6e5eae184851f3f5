/*
 * Shows the Don main menu as four touch buttons and moves to the state the user picks. On_Load
 * lays out the buttons with ids 101, 102, 104 and 103, enables touch, asks for a string reply and
 * transmits; the id of the pressed button comes back in the third raw byte of a KEYB_STRING_INSTR
 * telegram.
 */
using System;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using GALVONIA.WelraNor.Utils;

namespace EldaTor.States.Don
{
    class DonHome : DonSCState
    {

        private Menu _menu = new Menu();

        public DonHome(Device dev)
        {
            _eldaTorDevice = dev;
        }



        public override void On_Load(object sender, EventArgs e)
        {
            Console.WriteLine("DonHome");
            
            _menu.header(Commands, "Don Menu");
            _menu.incLine(Commands, 0);
            // The number passed with each button is the id returned when it is pressed and has to
            // match a case in handleReceivedTelegramType0.
            Commands.TouchButton("Rangecheck", 101, true);
            _menu.incLine(Commands, 2);
            Commands.TouchButton("Bluetooth", 102, true);
            _menu.incLine(Commands, 2);
            Commands.TouchButton("file fonts", 104, true);
            _menu.incLine(Commands, 2);
            Commands.TouchButton("quit", 103, true);
            Commands.TouchEnable();
            Commands.GetString();
            Device.Transmit();
        }

        public override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                // Id 103 has no case of its own and, like any unknown id, falls to the default,
                // which goes to DonClear. Telegrams of other instructions are ignored, leaving the
                // menu in place.
                switch (e.Telegram.Data.RawData[2])
                {
                    case 101:
                        {
                            IOMState state = new DonRangecheck(_eldaTorDevice);
                            state.Execute(this);
                        }
                        break;
                    case 102:
                        {
                            IOMState state = new DonBluetooth(_eldaTorDevice);
                            state.Execute(this);
                        }
                        break;
                    case 104:
                        {
                                IOMState state = new DonFileFonts(_eldaTorDevice);
                                state.Execute(this);
                        }
                        break;
                    default:
                        {
                            IOMState state = new DonClear(_eldaTorDevice);
                            state.Execute(this);
                        }
                        break;
                }
            }
        }

    }
}
