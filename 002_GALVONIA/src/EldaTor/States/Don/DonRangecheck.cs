/*
 * Repeats a counter display and keyboard-buffer request with a Don device as fast as replies come
 * back, counting round trips and reporting their rate as progress. On_Load draws an end button and
 * the first counter; each KEYB_STRING_INSTR reply counts one round trip, updates progress and the
 * range log, and sends the next counter. Pressing the button sends KEYB_INSTR, which only sets
 * _abort; the next reply then returns to DonHome.
 */
using EldaTor;
using System;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using GALVONIA.WelraNor.Utils;


namespace EldaTor.States.Don
{
    class DonRangecheck : DonSCState
    {
        private int _cnt;
        private Boolean _abort;
        private EldaTor _eldaTor = LibManager.getEldaTorInstance();


        public DonRangecheck(Device dev)
        {
            _eldaTorDevice = dev;
        }

        private void sendChunk()
        {
            Commands.Locate(10, 20, Orientation.Graphic);
            // The counter is right-aligned in four characters, as in "  42", showing only the last
            // four digits past 9999.
            String s = "    " + _cnt;
            Commands.PrintText(s.Substring(s.Length - 4));
            Commands.GetKeybordBuffer();
            Device.Transmit();
        }
        private DateTime dt_start;
        private DateTime dt_last;

        private void calcProgress()
        {
            _cnt++;
            DateTime now = DateTime.Now;
            TimeSpan span = now - dt_start;
            // Average seconds per round trip so far; its inverse is round trips per second.
            Double dub_delta = Convert.ToDouble(span.TotalSeconds) / _cnt;
            Double dub_view = 1 / dub_delta;

            dt_last = now;
            // Progress is updated only on counts 1, 11, 21 and so on, as the negative of ten times
            // the rate: 11 replies in 5.5 s give 0.5 s each, 2 per second, progress -20.
            if (_cnt % 10 == 1)
                _eldaTorDevice.Progress = -Convert.ToInt16(dub_view * 10);

           Rangelog.reportRangeEntry(_eldaTorDevice);
        }


        public override void On_Load(object sender, EventArgs e)
        {
            try
            {
                // If setting the status throws, the exception is logged and the state returns
                // without drawing or sending anything.
                _eldaTorDevice.Status = global::EldaTor.Device.Stati.rangechecking;
            }
            catch (Exception ex)
            {
                Logger.log(Logger.Type.Statechange, "Could not change state: " + ex.ToString());
                return;
            }
            _abort = false;
            Commands.TouchReset();
            Commands.ClearScreen();
            Commands.TransparentKeyMode();
            Commands.Locate(10, 100, Orientation.Graphic);
            Commands.TouchButton("Rangecheck End", 100, true);
            Commands.TouchEnable();
            Commands.FontProperty(1, 0, 0, true, 1, 2, 2, false, false, false, false);
            Device.Transmit();

            _cnt = 0;
            DateTime now = DateTime.Now;
            dt_last = now;
            sendChunk();
            // dt_start is taken after the first request is transmitted, so timing counts from the
            // first round trip on.
            dt_start = DateTime.Now;
        }

        public override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                Console.WriteLine("KEYB_STRING_INSTR");
                if (_abort)
                {
                    _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                    _eldaTorDevice.Progress = 0;
                    IOMState state = new DonHome(_eldaTorDevice);
                    state.Execute(this);
                }
                else
                {
                    calcProgress();
                    sendChunk();
                }
            }
            else if (e.Telegram.Instruction == Type0_Instruction.KEYB_INSTR)
            {
                Console.WriteLine("KEYB_INSTR");
                _abort = true;
            }
            else
            {
                Console.WriteLine("!!KEYB_INSTR_OTHER!!");
            }
        }

    }
}
