/*
 * Collects a fax image from the frontend in one or more packages and renders it to a Bitmap.
 * DecodeReceivedCommandBlock takes the margins, area size and compression flag from the first
 * package and appends payload bytes from every package; the package flagged LAST marks the image
 * ready. GetFaxBitmap then walks the buffered bits, using AdvancePixels to wrap the drawing
 * position across the area those bounds define. Clear only queues a CLEAR set command, which
 * ParseCommand accepts with no operands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    [WidgetType(Hermes.Forms.WidgetType.FAX)]
    internal class Fax : Widget
    {
        /// <summary>
        /// The flags combine, so a package value of 3 is both first and last and carries a whole
        /// fax.
        /// </summary>
        private enum FaxtPackage : byte
        {
            FIRST = (byte)1,
            LAST = (byte)2,
        }

        private List<byte> _buffer = new List<byte>();
        private int _leftMargin = 0;
        private int _topMargin = 0;
        /// <summary>
        /// Inclusive right column and bottom row of the fax area, in bitmap coordinates.
        /// </summary>
        private int _mostRightCol = 0;
        private int _mostBottomRow = 0;
        private bool _compressed = true;
        /// <summary>
        /// False from the first package until the last one arrives, so GetFaxBitmap returns null
        /// for a partly received fax.
        /// </summary>
        private bool _faxUploaded = false;

        public Fax(IWidgetContainer parent) :
            base(parent)
        {

        }

        /// <summary>
        /// Creates a new Fax
        /// </summary>
        /// <param name="parent">The IWidgetContainer</param>
        /// <param name="id">The id</param>
        /// <param name="name">The name of the fax</param>
        internal Fax(IWidgetContainer parent, int id, string name) :
            base(parent, id, name)
        {
        }
        public void Clear()
        {
            AddSetCommand(CreateClearCommand());
        }

        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, Hermes.Resources.IResources res)
        {
            bool foundCommand = base.ParseCommand(data, startPos, out endPos, res);

            if (!foundCommand)
            {
                endPos = startPos;
                try
                {
                    switch ((HermesFrontendCommand)data[endPos++])
                    {
                        case HermesFrontendCommand.CLEAR:
                            foundCommand = true;
                            break;

                        default:
                            endPos = endPos - 1;
                            break;
                    }
                }
                catch (Exception e)
                {
                    throw new ParseWidgetException(
						this, "The command cannot be parsed --> Fax", e);
                }
            }
            return foundCommand;
        }



        internal static IList<byte> CreateClearCommand()
        {
            return new List<byte>() { (byte)HermesFrontendCommand.CLEAR };
        }

        public Bitmap GetFaxBitmap()
        {
            return GetFaxBitmap(Color.White, Color.Black);
        }

        /// <summary>
        /// Returns null until a fax is fully uploaded. The bitmap is first filled with bg, then set
        /// bits are painted in fg from the top-left margin onward, most significant bit first.
        /// </summary>
        public Bitmap GetFaxBitmap(Color bg, Color fg)
        {
            Bitmap bmap = null;
            if (_faxUploaded)
            {
                bmap = new Bitmap(this.Width, this.Height);

                for (int row = 0; row < Height; row++)
                    for (int cols = 0; cols < Width; cols++)
                        bmap.SetPixel(cols, row, bg);

                int curRow = _topMargin;
                int curCol = _leftMargin;

                if (_compressed)
                {
                    for (int cnt = 0; cnt < _buffer.Count; cnt++)
                    {
                        // special case where the buffer contains the sequence of unset pixels
                        // in the next byte
                        if ((_buffer[cnt] == 0) && (cnt < _buffer.Count - 1))
                        {
                            // The count byte n skips (n + 1) * 8 unset pixels, so the bytes 0, 2
                            // skip 24 pixels; a zero in the last buffer position takes the else
                            // branch and counts as eight unset bits.
                            cnt++;
                            if (!AdvancePixels(ref curRow, ref curCol,
                                (_buffer[cnt] + 1) * 8))
                                break;
                        }
                        else
                        {
                            for (int mask = 7; mask > -1; mask--) // check the individual bits in the bytes
                            {
                                int m = _buffer[cnt] & (1 << mask);
                                // The fax area can reach past the bitmap, so pixels outside Width
                                // or Height are not painted but still advance the position.
                                if (m != 0 && curCol < Width && curRow < Height)
                                    bmap.SetPixel(curCol, curRow, fg);

                                if (!AdvancePixels(ref curRow, ref curCol, 1))
                                    break;
                            }
                        }
                        // Drawing stops as soon as the position has moved below the fax area.
                        if (curRow > _mostBottomRow)
                            break;
                    }
                }
                else
                {
                    // Uncompressed data is a plain bit image of the area, eight pixels per byte,
                    // filled row by row between the margins until the area or the buffer runs out.
                    int cnt = 0;
                    int mask = 7;
                    // flat output
                    for (int row = _topMargin; row <= _mostBottomRow && cnt < _buffer.Count; row++)
                        for (int cols = _leftMargin; cols <= _mostRightCol && cnt < _buffer.Count; cols++)
                        {
                            if ((_buffer[cnt] & (1 << mask)) != 0
                                && cols < Width && row < Height)
                                bmap.SetPixel(cols, row, fg);
                            mask--;
                            if (mask < 0)
                            {
                                cnt++;
                                mask = 7;
                            }
                        }
                }
            }
            return bmap;
        }

        /// <summary>
        /// Moves col forward and wraps it into the following rows using the area width; with
        /// columns 10 to 19, col 18 advanced by 5 becomes col 13 on the next row. Returns false
        /// once row passes _mostBottomRow.
        /// </summary>
        private bool AdvancePixels(ref int row, ref int col, int nrPixels)
        {
            bool advance = true;

            col = col + nrPixels;
            while ((col > _mostRightCol) && advance)
            {
                col = col - (_mostRightCol - _leftMargin + 1);
                row = row + 1;
                advance = ((row <= _mostBottomRow)
                            || (row == _mostBottomRow && col <= _mostRightCol));
            }
            return advance;
        }

        internal override bool DecodeReceivedCommandBlock(GALVONIA.WelraNor.Hermes.Commands.ICommandBlock data)
        {
            if (ID != data.ID)
                return false;

            DataPackageView view = data.CommandData;

            byte cmd = view[(int)CommandBlockPacket.CommandID];
            switch ((HermesFrontendEvent)cmd)
            {
                case HermesFrontendEvent.FAX:
                    FaxtPackage package = (FaxtPackage)view[(int)CommandBlockPacket.Data];
                    // The first package carries a header: left and top margins, then area width
                    // and height, as ushorts at offsets 2, 4, 6 and 8, the compression flag at 10,
                    // and a payload length at 11 with data from 12. With left 10 and width 100,
                    // _mostRightCol is 109. Later packages hold only a length at offset 2 and
                    // payload from offset 3.
                    if ((package & FaxtPackage.FIRST) != 0)
                    {
                        _faxUploaded = false;
                        _leftMargin = GALVONIA.WelraNor.Hermes.Commands.CommandBlock.GetUShort(view, 2);

                        _topMargin = GALVONIA.WelraNor.Hermes.Commands.CommandBlock.GetUShort(view, 4);
                        _mostRightCol = _leftMargin
                                    + GALVONIA.WelraNor.Hermes.Commands.CommandBlock.GetUShort(view, 6) - 1;
                        _mostBottomRow = _topMargin
                                + GALVONIA.WelraNor.Hermes.Commands.CommandBlock.GetUShort(view, 8) - 1;
                        _compressed = view[10] == 1 ? true : false;
                        // Starting a new fax drops the bytes of any earlier one.
                        _buffer.Clear();
                        if (view[11] > 0)
                            _buffer.AddRange(view.GetSubView(12, view[11]));
                    }
                    else
                        _buffer.AddRange(view.GetSubView(3, view[2]));
                    // Checked after appending, so a single package flagged both FIRST and LAST is
                    // stored and completed in one call.
                    if ((package & FaxtPackage.LAST) != 0)
                    {
                        _faxUploaded = true;
                    }
                    break;
            }
            return true;
        }


    }
}
