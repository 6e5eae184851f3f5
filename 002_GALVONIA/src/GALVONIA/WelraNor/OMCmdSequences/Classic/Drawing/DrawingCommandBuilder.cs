/*
 * Turns drawing requests into commands for the shared base CommandBuilder passed to the
 * constructor. Rectangle, rounded rectangle, circle and ellipse requests each fill a fresh
 * DrawShapeCommandImpl and report it through CommandCreated. Pixel, polygon, line and icon
 * requests instead assemble an escape byte sequence directly and return whatever SendSequence
 * yields for it. The pixel and polygon encoders pick a short form with one byte per coordinate
 * when every coordinate is 255 or less, and a longer form with 16-bit coordinates, low byte first,
 * otherwise.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using GALVONIA.WelraNor.Utils;
using System.Drawing;
using NLog;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Drawing
{
    /// <summary>
    /// Implementation of the IClassicDrawingCommands interface for building command instances.
    /// </summary>
    [Guid("3d410812-cea8-4910-8145-80b96d19defa")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComVisibleAttribute(true)]
    [System.Diagnostics.DebuggerStepThrough()]
    internal class DrawingCommandBuilder : IDrawingCommands20, GALVONIA.WelraNor.OMCmdSequences.Classic.IDrawingCommands
    {
        #region Class BaseClasses methods

        /// <summary>
        /// Every command produced here passes through this base builder, either via CommandCreated
        /// or via SendSequence.
        /// </summary>
        protected internal DrawingCommandBuilder(GALVONIA.WelraNor.OMCmdSequences.Classic.CommandBuilder baseCmdBuilder)
        {
            _baseCmdBuilder = baseCmdBuilder;
        }

        protected void CommandCreated(ICommand cmd)
        {
            _baseCmdBuilder.CommandCreated(cmd);
        }

        protected ICommand SendSequence(byte[] data)
        {
            return _baseCmdBuilder.SendSequence(data);
        }

        #endregion

        #region IDrawingCommands20 Members and implementation

        public virtual ICommand DrawRectangle(int xPos, int yPos, int width, int height)
        {
            // The short overloads supply a black frame and a white fill, the same as the
            // DrawShapeCommandImpl defaults.
            return this.DrawRectangle(xPos, yPos, width, height, ShapeFrameColor.BLACK, ShapeFillColor.WHITE);
        }

        public virtual ICommand DrawRectangle(int xPos, int yPos, int width, int height, ShapeFrameColor frameColor, ShapeFillColor fillColor)
        {
            // Radius stays 0 and the elliptic flag stays clear, so the encoded control byte is 0.
            // Coordinates and sizes are not range-checked here; encoding keeps only their low 16
            // bits.
            IDrawShapeCommand cmd = new DrawShapeCommandImpl();
            cmd.XPos = xPos;
            cmd.YPos = yPos;
            cmd.Width = width;
            cmd.Height = height;
            cmd.FillColor = fillColor;
            cmd.FrameColor = frameColor;
            this.CommandCreated(cmd);
            return cmd;		
        }

        public virtual ICommand DrawRoundedRectangle(int xPos, int yPos, int width, int height, int radius)
        {
            return this.DrawRoundedRectangle(xPos, yPos, width, height, radius, ShapeFrameColor.BLACK, ShapeFillColor.WHITE);
        }

        public virtual ICommand DrawRoundedRectangle(int xPos, int yPos, int width, int height, int radius, ShapeFrameColor frameColor, ShapeFillColor fillColor)
        {
            // This is the same as DrawRectangle except that Radius is also set.
            IDrawShapeCommand cmd = new DrawShapeCommandImpl();
            cmd.XPos = xPos;
            cmd.YPos = yPos;
            cmd.Width = width;
            cmd.Height = height;
            cmd.Radius = radius;
            cmd.FillColor = fillColor;
            cmd.FrameColor = frameColor;
            this.CommandCreated(cmd);
            return cmd;		
        }

        public virtual ICommand DrawCircle(int xPos, int yPos, int radius)
        {
            return this.DrawCircle(xPos, yPos, radius, ShapeFrameColor.BLACK, ShapeFillColor.WHITE);
        }

        public virtual ICommand DrawCircle(int xPos, int yPos, int radius, ShapeFrameColor frameColor, ShapeFillColor fillColor)
        {
            // The centre and radius become a bounding box. For example, centre (50, 40) with
            // radius 10 gives XPos 40, YPos 30, Width and Height 20, and Radius 10.
            IDrawShapeCommand cmd = new DrawShapeCommandImpl();
            cmd.XPos = xPos - radius;
            cmd.YPos = yPos - radius;
            cmd.Width = 2*radius;
            cmd.Height = 2*radius;
            cmd.Radius = radius;
            cmd.FillColor = fillColor;
            cmd.FrameColor = frameColor;
            this.CommandCreated(cmd);
            return cmd;		
        }

        public virtual ICommand DrawEllipse(int xPos, int yPos, int width, int height)
        {
            return this.DrawEllipse(xPos, yPos, width, height, ShapeFrameColor.BLACK, ShapeFillColor.WHITE);
        }

        public virtual ICommand DrawEllipse(int xPos, int yPos, int width, int height, ShapeFrameColor frameColor, ShapeFillColor fillColor)
        {
            // Setting this flag puts bit 1 into the control byte. Radius is left at 0.
            IDrawShapeCommand cmd = new DrawShapeCommandImpl();
            cmd.IgnoreRadiusAndDrawEliptic = true;
            cmd.XPos = xPos;
            cmd.YPos = yPos;
            cmd.Width = width;
            cmd.Height = height;
            cmd.FillColor = fillColor;
            cmd.FrameColor = frameColor;
            this.CommandCreated(cmd);
            return cmd;		
        }

        public virtual ICommand DrawLine(bool setPixel, Point startAbsolut, Point endAbsolut)
        {
            // A line is sent as a two-point polygon, so the Polygon range check and its short or
            // long form choice apply to both ends.
            Point[] points = new Point[2];
            points[0] = startAbsolut;
            points[1] = endAbsolut;
            return this.Polygon(setPixel, points);
        }

        public virtual ICommand PixelReset(int xCoordinate, int yCoordinate)
        {
            byte[] data;
            _logger.Debug("PixelReset start");
            if (_logger.IsInfoEnabled) _logger.Info("PixelReset: xCoordinate:{0} yCoordinate:{1}", xCoordinate, yCoordinate);
            // The short form (second byte 77) is used when both coordinates are 255 or less.
            // Otherwise the long form (second byte 110) writes each coordinate low byte then high
            // byte, so (300, 10) gives 27, 110, 44, 1, 10, 0. A negative value passes this test,
            // so it takes the short form and keeps only its low byte.
            if (xCoordinate > 255 || yCoordinate > 255)
            {
                data = new byte[6];
                data[0] = 27;
                data[1] = 110;
                data[2] = (byte)xCoordinate;
                data[3] = (byte)((0xff00 & xCoordinate) >> 8);
                data[4] = (byte)yCoordinate;
                data[5] = (byte)((0xff00 & yCoordinate) >> 8);
            }
            else
            {
                data = new byte[4];
                data[0] = 27;
                data[1] = 77;
                data[2] = (byte)xCoordinate;
                data[3] = (byte)yCoordinate;
            }
            _logger.Debug("PixelReset calls SendSequence");
            return this.SendSequence(data);
        }

        public virtual ICommand PixelSet(int xCoordinate, int yCoordinate)
        {
            byte[] data;
            _logger.Debug("PixelSet start");
            if (_logger.IsInfoEnabled) _logger.Info("PixelSet: xCoordinate:{0} yCoordinate:{1}", xCoordinate, yCoordinate);
            // The layout matches PixelReset, with second byte 76 for the short form and 109 for
            // the long form.
            if (xCoordinate > 255 || yCoordinate > 255)
            {
                data = new byte[6];
                data[0] = 27;
                data[1] = 109;
                data[2] = (byte)xCoordinate;
                data[3] = (byte)((0xff00 & xCoordinate) >> 8);
                data[4] = (byte)yCoordinate;
                data[5] = (byte)((0xff00 & yCoordinate) >> 8);
            }
            else
            {
                data = new byte[4];
                data[0] = 27;
                data[1] = 76;
                data[2] = (byte)xCoordinate;
                data[3] = (byte)yCoordinate;
            }
            _logger.Debug("PixelSet calls SendSequence");
            return this.SendSequence(data);
        }


        /// <summary>
        /// This logger is used by the pixel and polygon methods. Their Info calls are guarded by
        /// IsInfoEnabled, so the arguments are formatted only when that level is on.
        /// </summary>
        private Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.OMCmdSequences.Drawing.DrawingCommandBuilder");

        public virtual ICommand Polygon(bool setPixel, Point[] points)
        {
            _logger.Debug("Polygon start");
            if (_logger.IsInfoEnabled)
                _logger.Info("Polygon: setPixel:{0} points:{1}", setPixel, points);

            // only x and y coords of each point
            byte[] ptAry = new byte[points.Length*4];
            // ptAry holds four bytes per point: X low, X high, Y low, Y high. This flag is set as
            // soon as any coordinate exceeds 255, and it then switches the whole polygon to the
            // long form.
            bool wideCoordinates = false;

            /* Check points and create byte array. */
            for (int i=0; i<points.Length; i++)
            {
                // Each coordinate must lie in 0 to 65535 so it fits in two bytes. The first bad
                // point throws ArgumentOutOfRangeException, and nothing is sent. A null array
                // throws NullReferenceException at points.Length before this check.
                if (points[i].X < 0 || points[i].X > 0xffff || points[i].Y < 0 || points[i].Y > 0xffff)
                {
                    string msg = "Polygon point value out of range at index "+i+". Valid values 0-255";
                    throw new ArgumentOutOfRangeException(msg);
                }
                // High bytes are written only for values above 255; otherwise they stay 0 from the
                // array's creation.
                ptAry[i*4] = (byte)points[i].X;
                if (points[i].X > 255)
                {
                    wideCoordinates = true;
                    ptAry[i*4+1] = (byte)((points[i].X & 0xff00) >> 8);
                }
                ptAry[i*4+2] = (byte)points[i].Y;
                if (points[i].Y > 255)
                {
                    wideCoordinates = true;
                    ptAry[i*4+3] = (byte)((points[i].Y & 0xff00) >> 8);
                }
            }

            byte[] data;
            if (wideCoordinates)
            {
                // The long form is 27, 120, a flag byte, all 4n point bytes, then 0xff as
                // terminator, so n points give 4n + 4 bytes.
                data = new byte[ptAry.Length + 4];
                data[0] = 27;
                data[1] = 120;

                // In the long form the flag byte is 0 when setPixel is true and 1 when it is
                // false.
                data[2] = (setPixel ? (byte)0x00 : (byte)0x01);

                Buffer.BlockCopy(ptAry, 0, data, 3, ptAry.Length);

                data[data.Length-1] = 0xff;
            }
            else
            {
                // The short form keeps only the low bytes, which sit at the even indexes of ptAry,
                // giving 2n + 4 bytes. For example, (10, 20), (30, 40) become 27, 88, flag, 10,
                // 20, 30, 40, 0xff. An empty array yields only 27, 88, flag, 0xff.
                data = new byte[ptAry.Length/2 + 4];
                data[0] = 27;
                data[1] = 88;

                // Here the flag is 1 for setPixel, the reverse of the long form's flag.
                data[2] = (!setPixel ? (byte)0x00 : (byte)0x01);

                int ptAryByteLength = ptAry.Length/2;
                for (int i=0; i<ptAryByteLength; i++)
                    data[i+3] = ptAry[i*2];

                data[data.Length-1] = 0xff;
            }
            _logger.Debug("Polygon calls SendSequence");
            return this.SendSequence(data);
        }

        public virtual ICommand PolygonRelative(bool setPixel, Point[] points)
        {
            
            _logger.Debug("Polygon start");
            if (_logger.IsInfoEnabled)
                _logger.Info("PolygonRelative: setPixel:{0} points:{1}", setPixel, points);

            // only x and y coords of each point
            byte[] ptAry = new byte[points.Length*2];
            // Check points and create byte array.
            for (int i=0; i<points.Length; i++)
            {
                // Each point is a signed offset. Convert.ToSByte throws OverflowException outside
                // -128 to 127. The byte cast keeps the two's-complement bits, so (-1, 5) becomes
                // 0xFF, 0x05.
                sbyte x = Convert.ToSByte(points[i].X);
                sbyte y = Convert.ToSByte(points[i].Y);
                ptAry[i*2] = (byte)x;
                ptAry[i*2+1] = (byte)y;
            }

            // The layout is 27, 89, a byte left at 0, the offsets from index 3, then 0xff, so n
            // points give 2n + 4 bytes.
            byte[] data = new byte[ptAry.Length + 4];
            data[0] = 27;
            data[1] = 89;
            Buffer.BlockCopy(ptAry, 0, data, 3, ptAry.Length);
            data[data.Length-1] = 0xff;
            
            // The hex dump string is built only when Debug logging is enabled.
            if (_logger.IsDebugEnabled) _logger.Debug("PolygonRelative: " + GALVONIA.Text.Convert.ToAsciiHex(data));

            _logger.Debug("PolygonRelative calls SendSequence");
        
            return this.SendSequence(data);
        }

        #endregion

        public ICommand ShowIcon(string fileName)
        {
            // Icon display shares the 27, 156 prefix with DrawShapeCommandImpl but uses 2 as its
            // third byte. The first four ASCII bytes of the name go to indexes 3 to 6. A name
            // giving fewer than four bytes makes Buffer.BlockCopy throw ArgumentException, and
            // longer names are cut to four bytes.
            byte[] data = new byte[9];
            data[0] = 27;
            data[1] = 156;
            data[2] = 2;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(fileName), 0, data, 3, 4);
            // This overload always writes 1 and 0 in the two slots where the other overload takes
            // the icon number and the key.
            data[7] = 1;
            data[8] = 0;
            return this.SendSequence(data);
        }

        public ICommand ShowIcon(string fileName, byte iconnr, byte key, bool isEnterKey)
        {
            // A nonzero key adds a tenth byte, which holds 8 when isEnterKey is true and 0
            // otherwise. Key 0 keeps the 9-byte layout of the first overload and ignores
            // isEnterKey.
            byte[] data = new byte[key > 0 ? 10 : 9];
            data[0] = 27;
            data[1] = 156;
            data[2] = 2;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(fileName), 0, data, 3, 4);
            data[7] = iconnr;
            data[8] = key;
            if (key > 0)
                data[9] = (byte)(isEnterKey ? 8 : 0);
            return this.SendSequence(data);
        }

        private CommandBuilder _baseCmdBuilder;
    }
}
