using GALVONIA.WelraNor.FunctionLayer;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using GALVONIA.WelraNor.Utils;
using System;
using System.Text;
using GALVONIA.WelraNor.Devices;

namespace EldaTor.States.Don
{
    /// <summary>
    /// Defines the DON Bluetooth state. It displays the Bluetooth menu.
    /// </summary>
    internal class DonBluetooth : DonState
    {
        private Device _eldaTorDevice;

        private Menu _menu = new Menu();

        /// <summary>
        /// Constructor of the DonBluetooth class.
        /// </summary>
        /// <param name="dev">The device passed on to the following states.</param>
        public DonBluetooth(Device dev)
        {
            Console.WriteLine("DonPowerOn");
            this._eldaTorDevice = dev;
            this.Load += new EventHandler(this.MaxPowerOn_Load);
            this.ReceivedTelegramType0 += new ReceivedTelegramType0EventHandler(this.MaxPowerOn_ReceivedTelegramType0);
        }

        /// <summary>
        /// Handles the load event. It shows the header and defines the Bluetooth menu.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">An empty <see cref="T:System.EventArgs" /> that was raised by the sender.</param>
        private void MaxPowerOn_Load(object sender, EventArgs e)
        {
            _menu.header(this.Commands, "DON Bluetooth");

            // Each command is sent right after it is queued, so the header reaches the device
            // before the first line step and button.
            this.Device.Transmit();
            _menu.incLine(this.Commands, 0);

            // Button IDs 100 to 103 must match the case labels in the telegram handler, or a press
            // lands in the default branch.
            this.Commands.TouchButton("Upload Image", 100, true);
            this.Device.Transmit();
            // Advancing by two lines between buttons leaves a blank line so the touch buttons do
            // not overlap.
            _menu.incLine(this.Commands, 2);

            this.Commands.TouchButton("Test Image", 101, true);
            this.Device.Transmit();
            _menu.incLine(this.Commands, 2);

            this.Commands.TouchButton("Print Text", 102, true);
            this.Device.Transmit();
            _menu.incLine(this.Commands, 2);

            this.Commands.TouchButton("Exit", 103, true);
            this.Device.Transmit();

            // Touch is enabled only after all four buttons exist, and GetString then waits for the
            // press that arrives as a keyboard-string telegram.
            this.Commands.TouchEnable();
            this.Device.Transmit();
            this.Commands.GetString();
            this.Device.Transmit();
        }



        /// <summary>
        /// Handles the ReceivedTelegramType0 event. Depending on the choice made, the correct substate is called.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">ReceivedTelegramType0EventArgs that was raised by the sender.</param>
        private void MaxPowerOn_ReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                // Byte 2 of the keyboard-string telegram carries the button ID set in the load
                // handler (100 to 103); any other value, including Exit's 103, falls to the
                // default branch.
                switch (e.Telegram.Data.RawData[2])
                {
                    // Upload, Test and Print each start a fresh DonBluetooth, so these choices
                    // redisplay this same menu rather than reaching another state.
                    case 100:
                        IOMState next_state1 = new DonBluetooth(this._eldaTorDevice);
                        next_state1.Execute(this);
                        break;
                    case 101:
                        IOMState next_state2 = new DonBluetooth(this._eldaTorDevice);
                        next_state2.Execute(this);
                        break;
                    case 102:
                        IOMState next_state3 = new DonBluetooth(this._eldaTorDevice);
                        next_state3.Execute(this);
                        break;
                    default:
                        // Exit and any unrecognised ID return to the power-on menu, passing the
                        // same device along.
                        IOMState next_state = new DonPowerOn(this._eldaTorDevice);
                        next_state.Execute(this);
                        break;
                }
            }
        }
    }
}
