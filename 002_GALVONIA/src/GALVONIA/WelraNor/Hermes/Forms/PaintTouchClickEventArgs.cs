/*
 * Event data carrying a single rectangle id, fixed at construction and exposed read-only through
 * RectID.
 */
using System;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Forms
{
	internal class PaintTouchClickEventArgs : EventArgs
	{
		private int _rectID = 0;

		internal PaintTouchClickEventArgs(int rectID)
		{
			_rectID = rectID;
		}

		public int RectID
		{
			get { return _rectID; }
		}
	}
}
