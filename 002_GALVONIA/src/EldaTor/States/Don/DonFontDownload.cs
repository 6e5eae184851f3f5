/*
 * Streams a font file to a Don device one chunk per round trip, showing the current chunk number
 * and letting the user abort. On_Load draws the screen, opens a FontUploader for the device's
 * serial number, sends a mode sequence and then the first chunk. Every chunk ends with a
 * keyboard-buffer request, and the device's KEYB_STRING_INSTR reply drives the next sendChunk. A
 * KEYB_INSTR only sets _abort, which is acted on at the next reply. When the uploader runs out of
 * chunks the state returns to DonHome, while an abort returns to DonFileFonts.
 */
using System;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using GALVONIA.WelraNor.Utils;

namespace EldaTor.States.Don
{
   class DonFontDownload : DonSCState
    {
        private bool _abort;
        private int _cnt;
        private FontUploader _fup;
        private EldaTor _eldaTor = LibManager.getEldaTorInstance();
        private byte[] _buf = new byte[128] ;

        public DonFontDownload(Device dev)
        {
            _eldaTorDevice = dev;
        }

        public override void On_Load(object sender, EventArgs e)
        {
            // Status stays fonts_updating until either the last chunk is sent or the upload is
            // aborted; both paths reset it to normal and progress to 0.
            _eldaTorDevice.Status = global::EldaTor.Device.Stati.fonts_updating;
            menu();
            // _fup must be set before sendChunk is called below, since sendChunk reads from it.
            openFontFile();

            byte[] setMode = {0x1B, 0x9A, 0x04, 0x46, 0x4F, 0x4E, 0x54, 0x05, 0x01};

            Commands.SendSequence(setMode);
            sendChunk();
        }

        private void openFontFile()
        {
            _fup = _eldaTor.uploadFont(this.Device.SerialNumber);
        }


        private void menu()
        {
            byte[] bA;
            bA = new byte[] {0x1B, 0x43, 0x64, 0x6F, 0x77, 0x6E, 0x6C, 0x6F, 0x61 , 0x64, 0x69, 0x6E,
                              0x67, 0x20, 0x66, 0x69, 0x6C, 0x65, 0x0D, 0x22, 0x63, 0x68, 0x66, 0x6F,
	                          0x6E, 0x74, 0x2E, 0x64, 0x6F, 0x6E, 0x22, 0x2E, 0x2E, 0x2E, 0x1B, 0x52,

	                          0x0D, 0x1B, 0x84,
	                        //(Geometric center)
	                        //(gray in rect.)
	                          0x41, 0x80, 0x00,

                              0x0D, 0x28, 0x63, 0x61, 0x6E, 0x20, 0x62, 0x65, 0x20, 0x61, 0x62, 0x6F,
                              0x72, 0x74, 0x65, 0x64, 0x20, 0x61, 0x6E, 0x79, 0x20, 0x74, 0x69, 0x6D,
	                          0x65, 0x2C, 0x20, 0x70, 0x61, 0x72, 0x74, 0x69, 0x61, 0x6C, 0x20, 0x64,
	                          0x6F, 0x77, 0x6E, 0x6C, 0x6F, 0x61, 0x64, 0x20, 0x77, 0x69, 0x6C, 0x6C,
	                          0x20, 0x62, 0x65, 0x20, 0x73, 0x75, 0x70, 0x70, 0x6F, 0x72, 0x74 , 0x65,
	                          0x64,
	                          0x21, 0x29, 0x0D,
	                          0x0D, 0x1B, 0x4A, 0x01,
                            //2/10 Line distance
                              0x1B, 0x8E, 0x02, 0x31, 0x10,
                              0x20, 0x41, 0x62, 0x6F, 0x72, 0x74, 0x20, 0x00};


            // menu() transmits on its own, so the screen text goes out before the mode sequence
            // and first chunk, which leave in the Transmit inside sendChunk.
            Commands.SendSequence(bA);
            Device.Transmit();
        }

        private void sendChunk()
        {
            // nextChunk replaces _buf through the out parameter, so the 128-byte initial array is
            // not what gets sent; a negative return means no chunks remain.
            int chunk = _fup.nextChunk(out _buf);
            if (chunk >= 0) {
                Commands.Locate(0, 6, Orientation.Text);
                // Right-aligns the chunk number in four characters: chunk 7 gives "    7", whose
                // last four characters are "   7"; above 9999 only the last four digits show.
                String s = "    " + chunk;
                Commands.PrintText(s.Substring(s.Length - 4));
                byte[] pre = {0x1B, 0x9A, 0x05, 0x80};
                Commands.SendSequence(pre);
                Commands.SendSequence(_buf );
                Commands.GetKeybordBuffer();
                Device.Transmit();
            } else
            {
                _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                _eldaTorDevice.Progress = 0;
                IOMState state = new DonHome(_eldaTorDevice);
                state.Execute(this);
            }
        }

        public override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                // Checked only when a chunk is acknowledged, so an abort takes effect after the
                // chunk already sent has been answered, and no further chunk is requested.
                if (_abort)
                {
                    _fup.abort();
                    _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                    _eldaTorDevice.Progress = 0;
                    IOMState state = new DonFileFonts(_eldaTorDevice);
                    state.Execute(this);
                }
                else
                    sendChunk();
            }
            else if (e.Telegram.Instruction == Type0_Instruction.KEYB_INSTR)
            {
                _abort = true;
           }
            else
            {
            }
        }

    }
}
