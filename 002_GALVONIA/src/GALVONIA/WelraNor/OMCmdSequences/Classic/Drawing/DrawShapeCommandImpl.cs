/*
 * Holds the parameters of one shape-drawing command and converts them to and from a fixed 16-byte
 * sequence. The properties only store values in fields. The RawData getter builds fresh bytes from
 * the current values on each read, and its setter parses a 16-byte array back into the same
 * properties. A round trip therefore keeps every value that fits in 16 bits. Because the class
 * lists ICommand again among its interfaces, calls made through ICommand reach the RawData and
 * RawDataLength declared here rather than the hidden base members.
 */
using System;
using System.Runtime.InteropServices;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Drawing
{
	/// <summary>
	/// This class is used to generate the command for drawing shapes on the OM drivers
	/// </summary>
    [Guid("895C3809-02BB-47ce-AEF0-96CBD3381A4C")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComVisibleAttribute(true)]
    [System.Diagnostics.DebuggerStepThrough()]
    internal class DrawShapeCommandImpl : CommandImpl, IDrawShapeCommand, ICommand, ISerialization
	{
        #region Constructors and Destructor

        /// <summary>
        /// Creates a new draw shape command.
        /// </summary>
		public DrawShapeCommandImpl() : base()
		{
		}

	    #endregion

        #region IDrawShapeCommand Members and implementation

        /// <see cref="IDrawShapeCommand.RelativeCoordinates">IDrawShapeCommand.RelativeCoordinates</see>
        public bool RelativeCoordinates
        {
            get
            {
                return _relativeCoordinates;
            }
            set
            {
                _relativeCoordinates = value;
            }
        }
        
        /// <see cref="IDrawShapeCommand.IgnoreRadiusAndDrawEliptic">IDrawShapeCommand.IgnoreRadiusAndDrawEliptic</see>
		public bool IgnoreRadiusAndDrawEliptic
		{
			get
			{
				return _ignoreRadiusAndDrawEliptic;
			}
			set
			{
                _ignoreRadiusAndDrawEliptic = value;
			}
		}

        /// <see cref="IDrawShapeCommand.XPos">IDrawShapeCommand.XPos</see>
		public int XPos
		{
			get
			{
				return _xPos;
			}
			set
			{
				_xPos = value;
			}
		}

        /// <see cref="IDrawShapeCommand.YPos">IDrawShapeCommand.YPos</see>
		public int YPos
		{
			get
			{
				return _yPos;
			}
			set
			{
				_yPos = value;
			}
		}

        /// <see cref="IDrawShapeCommand.Radius">IDrawShapeCommand.Radius</see>
		public int Radius
		{
			get
			{
				return _radius;
			}
			set
			{
				_radius = value;
			}
		}

        /// <see cref="IDrawShapeCommand.Width">IDrawShapeCommand.Width</see>
		public int Width
		{
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}

        /// <see cref="IDrawShapeCommand.Height">IDrawShapeCommand.Height</see>
		public int Height
		{
			get
			{
				return _heigt;
			}
			set
			{
				_heigt = value;
			}
		}

        /// <see cref="IDrawShapeCommand.FillColor">IDrawShapeCommand.FillColor</see>
        public ShapeFillColor FillColor
        {
            get
            {
                return _fillColor;
            }
            set
            {
                _fillColor = value;
            }
        }

        /// <see cref="IDrawShapeCommand.FrameColor">IDrawShapeCommand.FrameColor</see>
        public ShapeFrameColor FrameColor
        {
            get
            {
                return _frameColor;
            }
            set
            {
                _frameColor = value;
            }
        }

        #endregion

        #region Base class CommandImple implemenations overloads

        /// <see cref="CommandImpl.RawData"/>
        public new byte[] RawData
        {
            get
            {
                // Bit 0 of the control byte marks relative coordinates and bit 1 marks elliptic
                // drawing. For example, both set gives 3 and neither gives 0.
                byte controlFlags = 0;
                if (RelativeCoordinates)
                    controlFlags |= 1;
                else
                    controlFlags &= 0xfe;
                if (IgnoreRadiusAndDrawEliptic) 
                    controlFlags |= 2;
                else
                    controlFlags &= 0xfd;

                // The layout is 27, 156, 1, the control byte, then XPos, YPos, Radius, Width and
                // Height as 16-bit pairs with the low byte first, then fill and frame colour as
                // one byte each. Only the low 16 bits of each value survive, so XPos 300 (0x012C)
                // becomes 0x2C, 0x01.
                return new byte[]
			    {
					27, 156, 1, controlFlags,
				    (byte)(XPos & 0x00ff), (byte)((XPos & 0xff00) >> 8), 
					(byte)(YPos & 0x00ff), (byte)((YPos & 0xff00) >> 8), 
					(byte)(Radius & 0x00ff), (byte)((Radius & 0xff00) >> 8),
					(byte)(Width & 0x00ff), (byte)((Width & 0xff00) >> 8), 
					(byte)(Height & 0x00ff), (byte)((Height & 0xff00) >> 8),
					(byte)FillColor, (byte)FrameColor
			    };
            }
            set
            {
                // Only the length is tested; bytes 0 to 2 are not compared with the header the
                // getter writes. A null array throws NullReferenceException here.
                if (value.Length != 16)
                    throw new ArgumentOutOfRangeException("SetListType commands have exactly 7 bytes!");

                // Only bits 0 and 1 of the control byte are read; any other bits in it are
                // ignored.
                RelativeCoordinates = (value[3] & 0x01) > 0;
                IgnoreRadiusAndDrawEliptic = (value[3] & 0x02) != 0;
                // Each value is rebuilt from its low and high byte, so 0x2C, 0x01 gives 44 + 256 =
                // 300. Parsed values therefore always lie in 0 to 65535.
                XPos = value[4] + (value[5] << 8);
                YPos = value[6] + (value[7] << 8);
                Radius = value[8] + (value[9] << 8);
                Width = value[10] + (value[11] << 8);
                Height = value[12] + (value[13] << 8);
                // The colour bytes are cast directly to the enum types, with no test against
                // defined members.
                FillColor = (ShapeFillColor) value[14];
                FrameColor = (ShapeFrameColor) value[15];
            }
        }

        ///<see cref="CommandImpl.RawDataLength"/>
        public new int RawDataLength
        {
            get
            {
                // This is fixed because the RawData getter always returns exactly 16 bytes.
                return 16;
            }
        }

        #endregion

        private int _xPos;
        private int _yPos;
        private int _width;
        private int _heigt;
        private bool _relativeCoordinates = false;
        private bool _ignoreRadiusAndDrawEliptic = false;
        /// <summary>
        /// These are the values a command keeps when a builder leaves them unset: radius 0, white
        /// fill, black frame. With both flags false, the control byte is 0.
        /// </summary>
        private int _radius = 0;
        private ShapeFillColor _fillColor = ShapeFillColor.WHITE;
        private ShapeFrameColor _frameColor = ShapeFrameColor.BLACK;
    }
}
