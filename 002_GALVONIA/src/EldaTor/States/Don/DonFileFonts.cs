/*
 * Shows the file fonts menu on a DON and moves to the next state according to the button pressed.
 * On_Load draws the header and three touch buttons with ids 101 to 103, turns touch on and sends
 * everything in one transmit. The pressed button's id comes back in a keyboard-string telegram,
 * which handleReceivedTelegramType0 maps to the next state.
 */
using System;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using GALVONIA.WelraNor.Utils;

namespace EldaTor.States.Don
{
    /// <summary>
    /// The file fonts menu: upload the font file (DonFontDownload), view the fonts
    /// (DonFontViewer), or go back to DonHome. The button ids must match the cases in the
    /// telegram handler.
    /// </summary>
    class DonFileFonts : DonSCState
    {
        /// <summary>
        /// Keeps the menu layout that header and incLine work on.
        /// </summary>
        private Menu _menu = new Menu();

        public DonFileFonts(Device dev)
        {
            _eldaTorDevice = dev;
        }

        public override void On_Load(object sender, EventArgs e)
        {
            Console.WriteLine("DonFileFonts");
            _menu.header(Commands, "File Fonts");
            _menu.incLine(Commands, 0);
            Commands.TouchButton("download", 101, true);
            _menu.incLine(Commands, 2);
            Commands.TouchButton("view", 102, true);
            _menu.incLine(Commands, 2);
            Commands.TouchButton("back", 103, true);
            Commands.TouchEnable();
            // Asks for the keyboard string that carries the id of the pressed button.
            Commands.GetString();
            Device.Transmit();
        }

        public override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                IOMState state;
                // Byte 2 of the telegram's data holds the button id.
                switch (e.Telegram.Data.RawData[2])
                {
                    case 101:
                        state = new DonFontDownload(_eldaTorDevice);
                        break;
                    case 102:
                        state = new DonFontViewer(_eldaTorDevice);
                        break;
                    // Covers 103 ("back") and any unknown id, so an unexpected value also returns
                    // to DonHome.
                    default:
                        state = new DonHome(_eldaTorDevice);
                        break;
                }
                // The new state is started with this state as its predecessor.
                state.Execute(this);
            }
        }
    }
}
