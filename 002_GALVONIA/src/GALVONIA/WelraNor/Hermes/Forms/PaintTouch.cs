/*
 * Records the drawing and touch-area commands of a paint-and-touch widget. Each command is encoded
 * as a byte list whose first byte is the command id, and each is stored twice: once through
 * AddAddCommand and once as an ICommand in drawCommands. ParseCommand decodes an incoming byte
 * stream into the same public helper calls, so parsed drawings and drawings built in code share
 * one encoding path. DrawCommands hands the stored drawings back as DrawCommand readers that
 * decode their fields, and ClearDrawCommands removes them again. DecodeReceivedCommandBlock turns
 * a received click into a Click event that carries the id of the touched rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Utils;
using Serialization = GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.ProtocolLayer;
using System.Xml;
using GALVONIA.WelraNor.Hermes.Resources;
using Image = GALVONIA.WelraNor.Hermes.Resources.Image;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Represents a <code>PaintTouch</code> widget which can be used to draw
    /// simple shapes and text which can then be clicked on.
    /// 
    /// <para>
    /// Note: DrawCommands which are added using the methods in this class
    /// will have to be re-added using this classes functions if the widget
    /// back end is changed like that for example a state transition will occur.
    /// Use the methods of <code>ZalmetroForm</code> to add commands after these
    /// transitions.
    /// </para>
    /// </summary>
    [WidgetType(WidgetType.PAINT_AND_TOUCH)]
    internal class PaintTouch : Widget
    {
        /// <summary>
        /// Fixed one-byte command whose only byte is the clicked sub-command. The value 1 matches
        /// the case in DecodeReceivedCommandBlock that raises Click.
        /// </summary>
        internal class TouchRectClickedCommand : Serialization.ISerialization, ICommand
        {
            const byte _clickedCmd = (byte)1;
            private byte[] _rawData = new byte[] { _clickedCmd };

            //ICommand
            public byte[] RawData
            {
                get { return _rawData; }
                // The payload is fixed at construction, so assigning RawData is rejected instead
                // of replacing the byte.
                set { throw new NotSupportedException(); }
            }
            public int RawDataLength
            {
                get { return _rawData.Length; }
            }
            public bool InitFromXmlNode(XmlElement node)
            {
                throw new Exception("The method or operation is not implemented.");
            }
            public XmlElement ToXmlNode(bool bEncodeBinToBase64)
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Backing delegate of the Click event. DecodeReceivedCommandBlock invokes it directly
        /// after a null check.
        /// </summary>
        private EventHandler<PaintTouchClickEventArgs> hu;

        /// <summary>
        /// Custom accessors take a lock on this widget, so concurrent subscribe and unsubscribe
        /// calls on the same instance run one at a time.
        /// </summary>
        public event EventHandler<PaintTouchClickEventArgs> Click
        {
            add
            {
                lock (this)
                {
                    hu += value;
                }
            }
            remove
            {
                lock (this)
                {
                    hu -= value;
                }
            }
        }

        /// <summary>
        /// One ICommand for every command recorded through AddDraw, in call order. DrawCommands
        /// reads this list and ClearDrawCommands empties it.
        /// </summary>
        private List<ICommand> drawCommands = new List<ICommand>();
        /// <summary>
        /// Built in both constructors from the reset and add-block command ids. Its commands are
        /// appended after the base commands in GetCommandsInternal and are exposed through
        /// OnClickedActions.
        /// </summary>
        private EventActions _clickedActions = null;

        public PaintTouch(IWidgetContainer parent)
            : base(parent)
        {
            _clickedActions = new EventActions(
                        HermesFrontendCommand.RESET_CLICKED_EVENT, HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
        }

        internal PaintTouch(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
            _clickedActions = new EventActions(
                        HermesFrontendCommand.RESET_CLICKED_EVENT, HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
        }

        #region DrawCommand Methods

        /// <summary>
        /// Add a raw command block containing draw commands.
        /// </summary>
        /// <param name="data">a command block containing draw commands.</param>
        private void AddDraw(IList<byte> data)
        {
            // ProtocolFactory turns the encoded bytes into a command object. DrawCommands and
            // ClearDrawCommands later read RawData[0] of that object as the command id.
            ICommand cmd = ProtocolFactory.CreateCommand(data);
            this.drawCommands.Add(cmd);
        }

        #endregion

        #region internal methods

        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            // A block addressed to another widget is refused with false so the caller can offer it
            // elsewhere. Every block with a matching ID returns true, even when its sub-command is
            // unknown.
            if (ID != data.ID) return false;

            DataPackageView cmd = data.CommandData;
            // Byte 0 is the sub-command and the bytes after it are its arguments.
            byte subCmd = cmd[0];
            switch(subCmd)
            {
                // Click payload: the button id is read as a ushort starting at byte 1. Without a
                // subscriber nothing is decoded, but the block still counts as handled.
                case 1:
                    //Clicked
                    if(hu != null)
                    {
                        int pos = 1;
                        ushort buttonID = CommandBlock.GetUShort(cmd, ref pos);
                        hu(this, new PaintTouchClickEventArgs(buttonID));
                    }
                    break;
            }

            return true;
        }

        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, Resources.IResources res)
        {
            // The base widget gets the first chance to parse. Only the PaintTouch commands are
            // tried here when the base returns false.
            bool bSuccess = base.ParseCommand(data, startPos, out endPos, res);
            
            if(bSuccess == false)
            {
                // Resets endPos because the failed base call may have changed it, so decoding
                // starts again at the command byte.
                endPos = startPos;

                try
                {
                    // The post-increment leaves endPos on the first argument byte. Each case below
                    // then reads its fields in the same order the matching Create method writes
                    // them.
                    HermesFrontendCommand cmd = (HermesFrontendCommand)data[endPos++];
                    int savedEndPos = endPos;

                    switch(cmd)
                    {
                        case HermesFrontendCommand.PAINT_TOUCH_SET_COLOR:
                            Color color = CommandBlock.GetColor(data, ref endPos);

                            // Goes through the public helper, so the parsed color is re-encoded
                            // and stored exactly as a direct SetColor call would store it.
                            this.SetColor(color);

                            bSuccess = true;
                            break;

                        case HermesFrontendCommand.PAINT_TOUCH_SET_LINE_WIDTH:
                            byte lineWidth = data[endPos++];

                            this.SetLineWidth(lineWidth);

                            bSuccess = true;
                            break;

                        case HermesFrontendCommand.PAINT_TOUCH_SET_FONT_SIZE:
                            byte fontSize = data[endPos++];

                            this.SetFontSize(fontSize);

                            bSuccess = true;
                            break;

                        case HermesFrontendCommand.PAINT_TOUCH_DRAW_LINE:
                        {
                            short xFrom = CommandBlock.GetShort(data, ref endPos);
                            short yFrom = CommandBlock.GetShort(data, ref endPos);
                            short xTo = CommandBlock.GetShort(data, ref endPos);
                            short yTo = CommandBlock.GetShort(data, ref endPos);

                            this.DrawLine(xFrom, yFrom, xTo, yTo);

                            bSuccess = true;
                            break;
                        }

                        case HermesFrontendCommand.PAINT_TOUCH_DRAW_CLOSED_PATH:
                        case HermesFrontendCommand.PAINT_TOUCH_FILL_CLOSED_PATH:
                        {
                            // The point count is one byte, followed by that many x,y pairs. For
                            // example, count 3 reads six shorts, and count 0 gives an empty array.
                            byte nrPoints = data[endPos++];
                            Point[] coords = new Point[nrPoints];
                            for(int i = 0; i < nrPoints; i++)
                            {
                                coords[i].X = CommandBlock.GetShort(data, ref endPos);
                                coords[i].Y = CommandBlock.GetShort(data, ref endPos);
                            }

                            if(cmd == HermesFrontendCommand.PAINT_TOUCH_DRAW_CLOSED_PATH)
                                this.DrawClosedPath(coords);
                            else
                                this.FillClosedPath(coords);

                            bSuccess = true;
                            break;
                        }
                        
                        case HermesFrontendCommand.PAINT_TOUCH_DRAW_ARC:
                        {
                            short xCenter = CommandBlock.GetShort(data, ref endPos);
                            short yCenter = CommandBlock.GetShort(data, ref endPos);
                            ushort radius = CommandBlock.GetUShort(data, ref endPos);
                            short startAngle = CommandBlock.GetShort(data, ref endPos);
                            short endAngle = CommandBlock.GetShort(data, ref endPos); 

                            if(cmd == HermesFrontendCommand.PAINT_TOUCH_DRAW_ARC)
                            {
                                this.DrawArc(xCenter, yCenter, radius, startAngle, endAngle);
                            }  

                            bSuccess = true;
                            break;
                        }

                        case HermesFrontendCommand.PAINT_TOUCH_DRAW_CIRCLE:
                        case HermesFrontendCommand.PAINT_TOUCH_FILL_CIRCLE:
                        {
                            short xCenter = CommandBlock.GetShort(data, ref endPos);
                            short yCenter = CommandBlock.GetShort(data, ref endPos);
                            ushort radius = CommandBlock.GetUShort(data, ref endPos);

                            if(cmd == HermesFrontendCommand.PAINT_TOUCH_DRAW_CIRCLE)
                                this.DrawCircle(xCenter, yCenter, radius);
                            else
                                this.FillCircle(xCenter, yCenter, radius);

                            bSuccess = true;
                            break;
                        }

                        case HermesFrontendCommand.PAINT_TOUCH_DRAW_RECTANGLE:
                        case HermesFrontendCommand.PAINT_TOUCH_FILL_RECTANGLE:
                        {
                            short xLeft = CommandBlock.GetShort(data, ref endPos);
                            short yTop = CommandBlock.GetShort(data, ref endPos);
                            ushort width = CommandBlock.GetUShort(data, ref endPos);
                            ushort height = CommandBlock.GetUShort(data, ref endPos);

                            if(cmd == HermesFrontendCommand.PAINT_TOUCH_DRAW_RECTANGLE)
                                this.DrawRectangle(xLeft, yTop, width, height);
                            else
                                this.FillRectangle(xLeft, yTop, width, height);

                            bSuccess = true;
                            break;
                        }

                        case HermesFrontendCommand.PAINT_TOUCH_DRAW_TEXT:
                        {
                            // GetText returns the position after the text through its out
                            // parameter, so x and y are read from where the string ends.
                            string text = CommandBlock.GetText(data, endPos, out endPos);
                            short x = CommandBlock.GetShort(data, ref endPos);
                            short y = CommandBlock.GetShort(data, ref endPos);

                            this.DrawText(text, x, y);

                            bSuccess = true;
                            break;
                        }

                        case HermesFrontendCommand.PAINT_TOUCH_DRAW_TEXT_BY_ID:
                        {
                            ushort idText = CommandBlock.GetUShort(data, ref endPos);
                            short x = CommandBlock.GetShort(data, ref endPos);
                            short y = CommandBlock.GetShort(data, ref endPos);

                            // No public helper exists for text by id, so the command is built
                            // twice: once for AddAddCommand and once for AddDraw.
                            this.AddAddCommand(CreateDrawTextByIdCommand(idText, x, y));
                            this.AddDraw(CreateDrawTextByIdCommand(idText, x, y));

                            bSuccess = true;
                            break;
                        }

                        case HermesFrontendCommand.PAINT_TOUCH_DRAW_IMAGE:
                        {
                            ushort imageID = CommandBlock.GetUShort(data, ref endPos);
                            short x = CommandBlock.GetShort(data, ref endPos);
                            short y = CommandBlock.GetShort(data, ref endPos);
                            ushort width = CommandBlock.GetUShort(data, ref endPos);
                            ushort height = CommandBlock.GetUShort(data, ref endPos);

                            // The image resource is wrapped from its id only, and DrawImage reads
                            // the id back from image.ID when encoding.
                            this.DrawImage(new Image(imageID), x, y, width, height);

                            bSuccess = true;
                            break;
                        }

                        case HermesFrontendCommand.PAINT_TOUCH_CLEAR:
                        {
                            this.Clear();

                            bSuccess = true;
                            break;
                        }

                        case HermesFrontendCommand.PAINT_TOUCH_TOUCH_RECT:
                        {
                            short x = CommandBlock.GetShort(data, ref endPos);
                            short y = CommandBlock.GetShort(data, ref endPos);
                            ushort width = CommandBlock.GetUShort(data, ref endPos);
                            ushort height = CommandBlock.GetUShort(data, ref endPos);
                            ushort id = CommandBlock.GetUShort(data, ref endPos);

                            this.TouchRect(x, y, width, height, id);

                            bSuccess = true;
                            break;
                        }

                        case HermesFrontendCommand.PAINT_TOUCH_CLEAR_TOUCH_AREA:
                        {
                            this.ClearTouchArea();

                            bSuccess = true;
                            break;
                        }

                        default:
                            // Undoes the command-byte increment so endPos equals startPos again.
                            // The method then returns false, so a caller sees nothing consumed for
                            // an unknown command.
                            endPos = endPos - 1;
                            break;
                    }
                }
                catch(Exception ex)
                {
                    // Any failure while decoding, such as an index past the end of truncated data,
                    // is rethrown as ParseWidgetException with the original exception inside.
                    throw new ParseWidgetException(this, "The command cannot be parsed --> PaintTouch", ex);
                }
            }
            
            return bSuccess;
        }

        internal override ICommandList GetCommandsInternal(bool clear)
        {
            // The clear flag is passed unchanged to both the base and the clicked-event actions.
            ICommandList list = base.GetCommandsInternal(clear);

            ICommandList touchAreaList = _clickedActions.GetCommands(clear);
            // The clicked-event commands are added only when GetCommands returns a list, and
            // always after the base commands.
            if(touchAreaList != null) list.Add(touchAreaList);
            
            return list;
        }

        
        internal bool IsPaintTouchDrawCommand(HermesFrontendCommand cmdId)
        {
            // Both bounds are inclusive: 193 and 212 return true, while 192 and 213 return false.
            return ((byte)cmdId >= (byte)193) && (byte)cmdId <= 212;
        }

        internal List<DrawCommand> DrawCommands
        {
            get
            {
                // Builds a new list on every read, so changes to the returned list do not affect
                // drawCommands.
                List<DrawCommand> drawCmds = new List<DrawCommand>();
                foreach(ICommand cmd in drawCommands)
                {
                    // The first raw byte is the command id. Entries whose id falls outside
                    // IsPaintTouchDrawCommand's range are left out of the result.
                    HermesFrontendCommand subCmdId = (HermesFrontendCommand)cmd.RawData[0];

                    if(IsPaintTouchDrawCommand(subCmdId))
                    {
                        // Passes start 1 and length Length - 1, so the DrawCommand keeps only the
                        // argument bytes after the id.
                        drawCmds.Add(new DrawCommand(
                            (byte)subCmdId, cmd.RawData, 1, cmd.RawData.Length - 1));
                    }
                }

                return drawCmds;
            }
        }

        /// <summary>
        /// Empties the local list completely, but removes only matching draw entries from
        /// _addCommands. Other entries in _addCommands stay.
        /// </summary>
        internal void ClearDrawCommands()
        {
            drawCommands.Clear();

            // Walks backward so that RemoveAt shifts only entries already visited. A forward loop
            // would skip the entry that follows each removed one.
            for(int pos = _addCommands.Count - 1; pos > -1; pos--)
            {
                HermesFrontendCommand subCmdId = (HermesFrontendCommand) _addCommands[pos].RawData[0];

                if(IsPaintTouchDrawCommand(subCmdId))
                    _addCommands.RemoveAt(pos);
            }
        }

        /// <summary>
        /// Read-only decoder over the argument bytes of one recorded draw command. The caller
        /// checks CommandId and then calls the getter that matches that id.
        /// </summary>
        internal class DrawCommand
        {
            private int cmdId = 0;
            private byte[] cmd = null;
            private int dataPos = 0;

            /// <summary>
            /// Copies length bytes from cmd starting at startPos into a private array, so later
            /// changes to the source do not affect this object. For example, raw bytes [id, 5, 0]
            /// with startPos 1 and length 2 store [5, 0]. A range past the end of cmd throws.
            /// </summary>
            public DrawCommand(int cmdId, byte[] cmd, int startPos, int length)
            {
                this.cmdId = cmdId;
                this.cmd = new byte[length];
                for(int pos = 0; pos < length; pos++)
                    this.cmd[pos] = cmd[startPos + pos];

                dataPos = 0;
            }

            /// <summary>
            /// Reading CommandId also resets dataPos. Like every getter, it leaves decoding to
            /// start from the first argument byte.
            /// </summary>
            public int CommandId
            {
                get
                {
                    dataPos = 0;
                    return cmdId;
                }
            }

            /// <summary>
            /// Each getter sets dataPos to 0 before reading, so getters can be called repeatedly
            /// and in any order, and each decodes from the start.
            /// </summary>
            public Color GetColor()
            {
                dataPos = 0;
                return CommandBlock.GetColor(cmd, ref dataPos);
            }

            /// <summary>
            /// Line width is the single argument byte. For stored bytes [3] this returns 3.
            /// </summary>
            public byte GetLineWidth()
            {
                dataPos = 0;
                return cmd[dataPos++];
            }

            public byte GetFontSize()
            {
                dataPos = 0;
                return cmd[dataPos++];
            }

            public void GetLine(out short xFrom, out short yFrom, out short xTo, out short yTo)
            {
                dataPos = 0;
                xFrom = CommandBlock.GetShort(cmd, ref dataPos);
                yFrom = CommandBlock.GetShort(cmd, ref dataPos);
                xTo = CommandBlock.GetShort(cmd, ref dataPos);
                yTo = CommandBlock.GetShort(cmd, ref dataPos);
            }

            /// <summary>
            /// The count is one byte, so a path holds at most 255 points. The x and y values are
            /// read in alternation into two parallel arrays.
            /// </summary>
            public void GetPath(out short[] xCoords, out short[] yCoords)
            {
                dataPos = 0;
                ushort nrPoints = cmd[dataPos++];
                xCoords = new short[nrPoints];
                yCoords = new short[nrPoints];

                for(ushort pos = 0; pos < nrPoints; pos++)
                {
                    xCoords[pos] = CommandBlock.GetShort(cmd, ref dataPos);
                    yCoords[pos] = CommandBlock.GetShort(cmd, ref dataPos);
                }   
            }

            public void GetArc(out short xCenter, out short yCenter, out ushort radius, out short startAngle, out short endAngle)
            {
                dataPos = 0;
                xCenter = CommandBlock.GetShort(cmd, ref dataPos);
                yCenter = CommandBlock.GetShort(cmd, ref dataPos);
                radius = CommandBlock.GetUShort(cmd, ref dataPos);
                startAngle = CommandBlock.GetShort(cmd, ref dataPos);
                endAngle = CommandBlock.GetShort(cmd, ref dataPos);
            }

            public void GetCircle(out short xCenter, out short yCenter, out ushort radius)
            {
                dataPos = 0;
                xCenter = CommandBlock.GetShort(cmd, ref dataPos);
                yCenter = CommandBlock.GetShort(cmd, ref dataPos);
                radius = CommandBlock.GetUShort(cmd, ref dataPos);
            }

            public void GetRectangle(out short xLeft, out short yTop, out ushort width, out ushort height)
            {
                dataPos = 0;
                xLeft = CommandBlock.GetShort(cmd, ref dataPos);
                yTop = CommandBlock.GetShort(cmd, ref dataPos);
                width = CommandBlock.GetUShort(cmd, ref dataPos);
                height = CommandBlock.GetUShort(cmd, ref dataPos);
            }

            /// <summary>
            /// Use this overload for the plain-text command, where a string precedes x and y.
            /// </summary>
            public void GetText(out string text, out short x, out short y)
            {
                dataPos = 0;
                text = CommandBlock.GetText(cmd, dataPos, out dataPos);
                x = CommandBlock.GetShort(cmd, ref dataPos);
                y = CommandBlock.GetShort(cmd, ref dataPos);
            }

            /// <summary>
            /// Use this overload for the text-by-id command, where a ushort id precedes x and y.
            /// The two overloads differ only in the type of their first out parameter.
            /// </summary>
            public void GetText(out ushort id, out short x, out short y)
            {
                dataPos = 0;
                id = CommandBlock.GetUShort(cmd, ref dataPos);
                x = CommandBlock.GetShort(cmd, ref dataPos);
                y = CommandBlock.GetShort(cmd, ref dataPos);
            }

            public void GetImage(out ushort id, out short x, out short y, out ushort width, out ushort height)
            {
                dataPos = 0;
                id = CommandBlock.GetUShort(cmd, ref dataPos);
                x = CommandBlock.GetShort(cmd, ref dataPos);
                y = CommandBlock.GetShort(cmd, ref dataPos);
                width = CommandBlock.GetUShort(cmd, ref dataPos);
                height = CommandBlock.GetUShort(cmd, ref dataPos);
            }

            /// <summary>
            /// Fields are read in the order CreateTouchRectCommand writes them: x, y, width,
            /// height, then the id that a click later reports.
            /// </summary>
            public void GetTouchRectangle(out short xLeft, out short yTop, out ushort width, out ushort height, out ushort id)
            {
                dataPos = 0;
                xLeft = CommandBlock.GetShort(cmd, ref dataPos);
                yTop = CommandBlock.GetShort(cmd, ref dataPos);
                width = CommandBlock.GetUShort(cmd, ref dataPos);
                height = CommandBlock.GetUShort(cmd, ref dataPos);
                id = CommandBlock.GetUShort(cmd, ref dataPos);
            }
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Like every helper below, this calls the Create method twice. AddAddCommand and AddDraw
        /// each receive their own new byte list.
        /// </summary>
        public void SetColor(Color color)
        {
            this.AddAddCommand(CreateSetColorCommand(color));
            this.AddDraw(CreateSetColorCommand(color));
        }

        public void SetLineWidth(byte lineWidth)
        {
            this.AddAddCommand(CreateSetLineWidthCommand(lineWidth));
            this.AddDraw(CreateSetLineWidthCommand(lineWidth));
        }

        public void SetFontSize(byte fontSize)
        {
            this.AddAddCommand(CreateSetFontSizeCommand(fontSize));
            this.AddDraw(CreateSetFontSizeCommand(fontSize));
        }

        /// <summary>
        /// The int arguments are narrowed to short. In an unchecked context, out-of-range values
        /// wrap, so 70000 becomes 4464.
        /// </summary>
        public void DrawLine(int xFrom, int yFrom, int xTo, int yTo)
        {
            this.AddAddCommand(CreateDrawLineCommand((short)xFrom, (short)yFrom, (short)xTo, (short)yTo));
            this.AddDraw(CreateDrawLineCommand((short)xFrom, (short)yFrom, (short)xTo, (short)yTo));
        }
        
        public void DrawClosedPath(Point[] coords)
        {
            this.AddAddCommand(CreateDrawFillClosedPathCommand(coords, false));
            this.AddDraw(CreateDrawFillClosedPathCommand(coords, false));
        }

        public void FillClosedPath(Point[] coords)
        {
            this.AddAddCommand(CreateDrawFillClosedPathCommand(coords, true));
            this.AddDraw(CreateDrawFillClosedPathCommand(coords, true));
        }

        /// <summary>
        /// Radius is narrowed to ushort, and the centre and angles to short.
        /// </summary>
        public void DrawArc(int xCenter, int yCenter, int radius, int startAngle, int endAngle)
        {
            this.AddAddCommand(CreateDrawFillArcCommand(
                (short)xCenter, (short)yCenter, (ushort)radius, (short)startAngle, (short)endAngle, false, false));
            this.AddDraw(CreateDrawFillArcCommand(
                (short)xCenter, (short)yCenter, (ushort)radius, (short)startAngle, (short)endAngle, false, false));
        }

        public void FillArc(int xCenter, int yCenter, int radius, int startAngle, int endAngle)
        {
            this.AddAddCommand(CreateDrawFillArcCommand(
                (short)xCenter, (short)yCenter, (ushort)radius, (short)startAngle, (short)endAngle, true, false));
            this.AddDraw(CreateDrawFillArcCommand(
                (short)xCenter, (short)yCenter, (ushort)radius, (short)startAngle, (short)endAngle, true, false));
        }

        public void DrawCircle(int xCenter, int yCenter, int radius)
        {
            this.AddAddCommand(CreateDrawFillCircleCommand((short)xCenter, (short)yCenter, (ushort)radius, false));
            this.AddDraw(CreateDrawFillCircleCommand((short)xCenter, (short)yCenter, (ushort)radius, false));
        }
        
        public void FillCircle(int xCenter, int yCenter, int radius)
        {
            this.AddAddCommand(CreateDrawFillCircleCommand((short)xCenter, (short)yCenter, (ushort)radius, true));
            this.AddDraw(CreateDrawFillCircleCommand((short)xCenter, (short)yCenter, (ushort)radius, true));
        }

        public void DrawRectangle(int xLeft, int yTop, int width, int height)
        {
            this.AddAddCommand(CreateDrawFillRectangleCommand(
                (short)xLeft, (short)yTop, (ushort)width, (ushort)height, false));
            this.AddDraw(CreateDrawFillRectangleCommand(
                (short)xLeft, (short)yTop, (ushort)width, (ushort)height, false));
        }
        
        public void FillRectangle(int xLeft, int yTop, int width, int height)
        {
            this.AddAddCommand(CreateDrawFillRectangleCommand(
                (short)xLeft, (short)yTop, (ushort)width, (ushort)height, true));
            this.AddDraw(CreateDrawFillRectangleCommand(
                (short)xLeft, (short)yTop, (ushort)width, (ushort)height, true));
        }

        public void DrawText(string text, int x, int y)
        {
            this.AddAddCommand(CreateDrawTextCommand(text, (short)x, (short)y));
            this.AddDraw(CreateDrawTextCommand(text, (short)x, (short)y));
        }
        
        /// <summary>
        /// image must not be null because image.ID is read. The ID is narrowed to ushort.
        /// </summary>
        public void DrawImage(Image image, int x, int y, int width, int height)
        {
            this.AddAddCommand(CreateDrawImageCommand((ushort)image.ID, (short)x, (short)y, (ushort)width, (ushort)height));
            this.AddDraw(CreateDrawImageCommand((ushort)image.ID, (short)x, (short)y, (ushort)width, (ushort)height));
        }

        public void Clear()
        {
            this.AddAddCommand(CreateClearCommand());
            this.AddDraw(CreateClearCommand());
        }

        /// <summary>
        /// The id becomes the button id that DecodeReceivedCommandBlock passes to Click handlers
        /// when this rectangle is touched.
        /// </summary>
        public void TouchRect(int xLeft, int yTop, int width, int height, int id)
        {
            this.AddAddCommand(CreateTouchRectCommand((short)xLeft, (short)yTop, (ushort)width, (ushort)height, (ushort)id));
            this.AddDraw(CreateTouchRectCommand((short)xLeft, (short)yTop, (ushort)width, (ushort)height, (ushort)id));
        }

        public void ClearTouchArea()
        {
            this.AddAddCommand(CreateClearTouchAreaCommand());
            this.AddDraw(CreateClearTouchAreaCommand());
        }


        /// <summary>
        /// The color bytes follow the command id in the format written by CommandBlock.AddColor,
        /// which ParseCommand and DrawCommand.GetColor read back with CommandBlock.GetColor.
        /// </summary>
        internal static IList<byte> CreateSetColorCommand(Color color)
        {
            List<byte> cmd = new List<byte>();

            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_SET_COLOR);
            CommandBlock.AddColor(color, cmd);

            return cmd;
        }

        internal static IList<byte> CreateSetLineWidthCommand(byte lineWidth)
        {
            return new List<byte>(new byte[] 
			{
				(byte)HermesFrontendCommand.PAINT_TOUCH_SET_LINE_WIDTH,
                lineWidth
			});
        }

        internal static IList<byte> CreateSetFontSizeCommand(byte fontSize)
        {
            return new List<byte>(new byte[]
			{
				(byte)HermesFrontendCommand.PAINT_TOUCH_SET_FONT_SIZE,
                fontSize
			});
        }

        /// <summary>
        /// Signed coordinates are cast to ushort only to reuse AddShort. The bit pattern is kept,
        /// so -1 is written as 65535.
        /// </summary>
        internal static IList<byte> CreateDrawLineCommand(short xFrom, short yFrom, short xTo, short yTo)
        {
            List<byte> cmd = new List<byte>();

            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_LINE);
            CommandBlock.AddShort((ushort)xFrom, cmd);
            CommandBlock.AddShort((ushort)yFrom, cmd);
            CommandBlock.AddShort((ushort)xTo, cmd);
            CommandBlock.AddShort((ushort)yTo, cmd);

            return cmd;
        }

        /// <summary>
        /// The point count must fit in the one-byte count field. A path with 255 points is still
        /// accepted, and 256 or more throws before any bytes are built.
        /// </summary>
        internal static IList<byte> CreateDrawFillClosedPathCommand(Point[] coords, bool fill)
        {
            if(coords.Length > 255)
                throw new ArgumentException("DrawClosedPath can have less than " + (byte)255 + 
                    " points and must have as many y-coordinates as x-coordinates!");

            List<byte> cmd = new List<byte>();
            if(fill)
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_FILL_CLOSED_PATH);
            else
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_CLOSED_PATH);
            // With three points, the list holds the id byte, the count byte 3 and then three x,y
            // pairs.
            cmd.Add((byte)coords.Length);

            for(int pos = 0; pos < coords.Length; pos++)
            {
                CommandBlock.AddShort((ushort)coords[pos].X, cmd);
                CommandBlock.AddShort((ushort)coords[pos].Y, cmd);
            }
            
            return cmd;
        }

        /// <summary>
        /// Always writes PAINT_TOUCH_DRAW_ARC as the command id, and the byte layout does not
        /// depend on fill or negative. The fields follow in the order ParseCommand and
        /// DrawCommand.GetArc read them.
        /// </summary>
        internal static IList<byte> CreateDrawFillArcCommand(short xCenter, short yCenter, ushort radius, short startAngle, short endAngle, bool fill, bool negative)
        {
            List<byte> cmd = new List<byte>();

            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_ARC);
            CommandBlock.AddShort((ushort)xCenter, cmd);
            CommandBlock.AddShort((ushort)yCenter, cmd);
            CommandBlock.AddShort(radius, cmd);
            CommandBlock.AddShort((ushort)startAngle, cmd);
            CommandBlock.AddShort((ushort)endAngle, cmd);

            return cmd;
        }

        /// <summary>
        /// The fill flag chooses only the command id. The centre and radius bytes are the same for
        /// both variants.
        /// </summary>
        internal static IList<byte> CreateDrawFillCircleCommand(short xCenter, short yCenter, ushort radius, bool fill)
        {
            List<byte> cmd = new List<byte>();

            if(fill)
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_FILL_CIRCLE);
            else
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_CIRCLE);
            CommandBlock.AddShort((ushort)xCenter, cmd);
            CommandBlock.AddShort((ushort)yCenter, cmd);
            CommandBlock.AddShort(radius, cmd);

            return cmd;
        }

        /// <summary>
        /// The fill flag chooses the draw or fill id. The position is signed while width and height
        /// are unsigned.
        /// </summary>
        internal static IList<byte> CreateDrawFillRectangleCommand(short xLeft, short yTop, ushort width, ushort height, bool fill)
        {
            List<byte> cmd = new List<byte>();
            if(fill)
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_FILL_RECTANGLE);
            else
                cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_RECTANGLE);
            CommandBlock.AddShort((ushort)xLeft, cmd);
            CommandBlock.AddShort((ushort)yTop, cmd);
            CommandBlock.AddShort(width, cmd);
            CommandBlock.AddShort(height, cmd);

            return cmd;
        }

        /// <summary>
        /// The encoded text comes first and the coordinates after it, because ParseCommand and
        /// DrawCommand.GetText read the string before x and y.
        /// </summary>
        internal static IList<byte> CreateDrawTextCommand(string text, short x, short y)
        {
            List<byte> cmd = new List<byte>();

            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_TEXT);
            CommandBlock.AddText(cmd, text);
            CommandBlock.AddShort((ushort)x, cmd);
            CommandBlock.AddShort((ushort)y, cmd);

            return cmd;
        }

        /// <summary>
        /// Same layout as a draw-image command without width and height: id, x, then y.
        /// </summary>
        internal static IList<byte> CreateDrawTextByIdCommand(ushort idText, short x, short y)
        {
            List<byte> cmd = new List<byte>();

            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_TEXT_BY_ID);
            CommandBlock.AddShort(idText, cmd);
            CommandBlock.AddShort((ushort)x, cmd);
            CommandBlock.AddShort((ushort)y, cmd);

            return cmd;
        }

        internal static IList<byte> CreateDrawImageCommand(ushort idImage, short x, short y, ushort width, ushort height)
        {
            List<byte> cmd = new List<byte>();

            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_DRAW_IMAGE);
            CommandBlock.AddShort(idImage, cmd);
            CommandBlock.AddShort((ushort)x, cmd);
            CommandBlock.AddShort((ushort)y, cmd);
            CommandBlock.AddShort(width, cmd);
            CommandBlock.AddShort(height, cmd);

            return cmd;
        }

        /// <summary>
        /// Carries no arguments, so the list is just the command id.
        /// </summary>
        internal static IList<byte> CreateClearCommand()
        {
            return new List<byte>(new byte[] { 
				(byte)HermesFrontendCommand.PAINT_TOUCH_CLEAR
			});
        }

        /// <summary>
        /// The id is written last, after the rectangle, matching DrawCommand.GetTouchRectangle.
        /// </summary>
        internal static IList<byte> CreateTouchRectCommand(short x, short y, ushort width, ushort height, ushort id)
        {
            List<byte> cmd = new List<byte>();

            cmd.Add((byte)HermesFrontendCommand.PAINT_TOUCH_TOUCH_RECT);
            CommandBlock.AddShort((ushort)x, cmd);
            CommandBlock.AddShort((ushort)y, cmd);
            CommandBlock.AddShort(width, cmd);
            CommandBlock.AddShort(height, cmd);
            CommandBlock.AddShort(id, cmd);

            return cmd;
        }

        internal static IList<byte> CreateClearTouchAreaCommand()
        {
            return new List<byte>(new byte[] { 
				(byte)HermesFrontendCommand.PAINT_TOUCH_CLEAR_TOUCH_AREA
			});
        }

        #endregion

        #region Properties
        /// <summary>
        /// Returns the same EventActions instance that GetCommandsInternal draws commands from, so
        /// changes made through it appear in later command lists.
        /// </summary>
        internal EventActions OnClickedActions
        {
            get { return _clickedActions; }
        }
        #endregion
    }
}
