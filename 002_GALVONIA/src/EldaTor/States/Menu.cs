/*
 * Draws a menu title screen on three device command interfaces and tracks the text cursor row for
 * the lines that follow. Each header overload sends the same clear, window, font and drawing
 * sequences, prints the title at a graphic position, and resets the cursor to row 2, column 1. The
 * incLine overloads then move down from that row. header should therefore be called before
 * incLine.
 */
using GALVONIA.WelraNor;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;


namespace EldaTor.States{
	internal class Menu{
		/// <summary>
		/// Text row of the cursor, shared by all overloads; it is 0 until header first sets it to
		/// 2.
		/// </summary>
		int _row;
		int _col;
		/// <summary>
		/// Sets up a full 160×160 window in font 0, prints the title at graphic position (20, 2),
		/// and leaves the text cursor state at row 2, column 1.
		/// </summary>
		public void header(IMaxCommands Commands, string text){
			Commands.TouchReset();
			//Sende Clear
			Commands.SendSequence(new byte[]{0x1B,0x97, 0x04});
			Commands.SetWindow(0,0,160,160);
			Commands.ClearScreen();
			Commands.SelectFont(0);
			Commands.FontProperty(1, 0, 0, false, 1, 0, 0, false, false, false, false);
			Commands.GetStringMode();
			Commands.SendSequence(new byte[] {0x1B, 0x42, 0, 0}); // ESC B <flags> -> set red state and arrow type
			Commands.SendSequence(new byte[] {0x1B, 0x58, 1, 0,0, 159,0, 159 , 18, 0, 18, 0, 0, 255});

			Commands.Locate(20, 2, Orientation.Graphic);
			Commands.PrintText(text);
			_row = 2;
			_col = 1;

		}
		public void header(IDonCommands Commands, string text){
			Commands.TouchReset();
			//Sende Clear
			Commands.SendSequence(new byte[]{0x1B,0x97, 0x04});
			Commands.SetWindow(0,0,160,160);
			Commands.ClearScreen();
			Commands.SelectFont(0);
			Commands.FontProperty(1, 0, 0, false, 1, 0, 0, false, false, false, false);
			Commands.GetStringMode();
			Commands.SendSequence(new byte[] {0x1B, 0x42, 0, 0}); // ESC B <flags> -> set red state and arrow type
			Commands.SendSequence(new byte[] {0x1B, 0x58, 1, 0,0, 159,0, 159 , 18, 0, 18, 0, 0, 255});

			Commands.Locate(20, 2, Orientation.Graphic);
			Commands.PrintText(text);
			_row = 2;
			_col = 1;

		}

        /// <summary>
        /// Same sequence as the other overloads except that no TouchReset is sent first.
        /// </summary>
        public void header(ILeo2Commands Commands, string text)
        {

            Commands.SendSequence(new byte[] { 0x1B, 0x97, 0x04 });
            Commands.SetWindow(0, 0, 160, 160);
            Commands.ClearScreen();
            Commands.SelectFont(0);
            Commands.FontProperty(1, 0, 0, false, 1, 0, 0, false, false, false, false);
            Commands.GetStringMode();
			Commands.SendSequence(new byte[] { 0x1B, 0x42, 0, 0 }); // ESC B <flags> -> set red state and arrow type
			Commands.SendSequence(new byte[] { 0x1B, 0x58, 1, 0, 0, 159, 0, 159, 18, 0, 18, 0, 0, 255 });

            Commands.Locate(20, 2, Orientation.Graphic);
            Commands.PrintText(text);
            _row = 2;
            _col = 1;
        }



		/// <summary>
		/// Moves down cnt rows and back to column 1; for example, after header (row 2), incLine(c,
		/// 3) locates the cursor at text position (1, 5).
		/// </summary>
		public void incLine(IMaxCommands Commands, int cnt){
			_row = _row+cnt;
			_col = 1;
			Commands.Locate(_col, _row, Orientation.Text);
		}

		public void incLine(IDonCommands Commands, int cnt){
			_row = _row+cnt;
			_col = 1;
			Commands.Locate(_col, _row, Orientation.Text);
		}
        public void incLine(ILeo2Commands Commands, int cnt)
        {
            _row = _row + cnt;
            _col = 1;
            Commands.Locate(_col, _row, Orientation.Text);
        }
	}
}
