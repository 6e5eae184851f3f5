/*
 * Shows a page of 63 glyphs from a Don device's font and lets the user page through it. sendStuff
 * builds one command sequence from a fixed header, the "page/total" text, fixed layout bytes, 63
 * two-byte glyph codes for the current page and fixed trailing bytes, then queues it. Button
 * replies arrive as KEYB_STRING_INSTR, whose third raw byte selects next page, previous page, a
 * jump to a typed page, or leaving to DonFileFonts.
 */
using System;
using System.Text;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using GALVONIA.WelraNor.Utils;

namespace EldaTor.States.Don
{
   class DonFontViewer : DonSCState
    {
        private EldaTor _eldaTor = LibManager.getEldaTorInstance();
        private byte[] _buf = new byte[128];
        private int _page = 0;
        /// <summary>
        /// _page runs from 0 to _pages inclusive, so there are 90 pages; both increment and
        /// decrement wrap across that range.
        /// </summary>
        private int _pages = 89;

        public DonFontViewer(Device dev)
        {
            _eldaTorDevice = dev;
        }

        private void sendStuff()
        {
            ASCIIEncoding asc = new System.Text.ASCIIEncoding();


            byte[] show = { 0x1b, 0x43, 0x1b, 0x80, 0x70, 0x61, 0x67, 0x65, 0x20 };

            // Page text such as "5/89", turned into ASCII bytes below.
            string ss = _page + "/" + _pages;
            byte[] chunk = asc.GetBytes(ss);

            byte[] mid = {0x20, 0x1B, 0x50, 0x00, 0x00, 0x00, //White paper, White background, Black character
                          0x1B, 0x8E, 0x02, 0x31, 0x14, 0x00, 0x00, 0x00, 0x00,
                          0x50, 0x61, 0x67, 0x65, 0x4E, 0x72, 0x00,
                          0x1B, 0x41, 0x00, 0xFF, 0x1B, 0x4A, 0x02 };

            byte[] text = new byte[2*63];
            for (int i = 0; i < 63; i++)
            {
                // Glyph codes start at 0x8000 and advance 63 per page, written high byte first:
                // page 2, i 0 gives 0x807E, stored as 0x80 then 0x7E. The last page, 89, ends at
                // 0x9625, so c always fits in two bytes.
                int c = 0x8000 + _page * 63 + i;
                byte c0 = Convert.ToByte(c & 0xff);
                byte c1 = Convert.ToByte((c & 0xff00) >> 8);
                text[i*2] = c1;
                text[1+i*2] = c0;
            }


            byte[] post = {0x1B, 0x4A, 0x01,
                           0x1B, 0x41, 0x00, 0x0A,
                           0x1B, 0x8E, 0x03, 0x34, 0x18, 0x45, 0x58, 0x49, 0x54, 0x00, 0x20,
                           0x1B, 0x8E, 0x03, 0x32, 0x18, 0x20, 0x3c, 0x3c, 0x20, 0x00,
                           0x1B, 0x8E, 0x03, 0x33, 0x18, 0x20, 0x3E, 0x3E, 0x20, 0x00,
                           0x1B, 0x50, 0x01, 0x00, 0x00,
                           0x1B, 0x94, 0x1B, 0x55, 0xFF, 0xFF, 0x00 };





            // The five parts are laid end to end in the order listed, each offset being the sum of
            // the lengths before it.
            byte[] bc = new byte[show.Length + chunk.Length + mid.Length + text.Length + post.Length];
                Array.Copy(show, 0, bc, 0, show.Length);
                Array.Copy(chunk, 0, bc, show.Length, chunk.Length);
                Array.Copy(mid, 0, bc, show.Length + chunk.Length, mid.Length);
                Array.Copy(text, 0, bc, show.Length + chunk.Length + mid.Length, text.Length);
                Array.Copy(post, 0, bc, show.Length + chunk.Length + mid.Length + text.Length, post.Length);

            Commands.SendSequence(bc);
        }


        public override void On_Load(object sender, EventArgs e)
        {
            sendStuff();
        }


        private int parseNumber(byte[] rawData)
        {
            // Takes every second byte from index 4 as one ASCII digit: an 11-byte reply gives n =
            // 3 and reads indices 4, 6 and 8.
            int n = (rawData.Length - 5) / 2;
            byte[] bc = new byte[n];
            for (int i = 0; i <bc.Length; i++)
            {
                bc[i] = rawData[4 + i * 2];
            }
            ASCIIEncoding asc = new System.Text.ASCIIEncoding();
            String s = asc.GetString(bc);

            // The number is clamped to 0.._pages, so a typed page outside the range shows the
            // nearest end instead.
            Int32 result = Convert.ToInt32(s);
            if ( result > _pages)
                result = _pages;
            if ( result < 0)
                result = 0;
            return result;
        }


        public override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                // The third raw byte identifies the button: 49 jumps to the page typed in the
                // reply, 51 goes forward, 50 goes back, and anything else leaves the viewer.
                switch (e.Telegram.Data.RawData[2])
                {
                    case 49:
                        _page = parseNumber(e.Telegram.Data.RawData);
                        sendStuff();
                        break;
                    case 51:
                        _page++;
                        if (_page > _pages)
                            _page = 0;
                        sendStuff();
                        break;
                    case 50:
                        _page--;
                        if (_page < 0)
                            _page = _pages;
                        sendStuff();
                        break;
                    default:
                        IOMState state = new DonFileFonts(_eldaTorDevice);
                        state.Execute(this);
                        break;
                }
            }
        }
    }
}
