using System;

namespace OpenNETCF.IO.Serial
{
  #region Serial input and output constants

  /// <summary>
  /// APIConstant, used for DeviceDriver interface
  /// </summary>
  internal enum APIConstant : uint
  {
    /// <summary>
    /// WAIT_ABANDONED and WAIT_ABANDONED_0 share 128, and WAIT_FAILED and INFINITE share
    /// 0xFFFFFFFF. Which one is meant depends on whether the value is a wait result or a timeout
    /// argument.
    /// </summary>
    WAIT_OBJECT_0 = 0,
    WAIT_ABANDONED = 128,
    WAIT_ABANDONED_0 = 128,
    WAIT_FAILED = 0xFFFFFFFF,
    INFINITE = 0xFFFFFFFF,
  }

  /// <summary>
  /// APIError, used for DeviceDriver interface
  /// </summary>
  internal enum APIError
  {
    ERROR_FILE_NOT_FOUND = 2,
    ERROR_INVALID_NAME = 123,
    ERROR_ACCESS_DENIED = 5,
    ERROR_INVALID_HANDLE = 6,
    /// <summary>
    /// An overlapped operation was started and is still running, which is not a failure by itself.
    /// </summary>
    ERROR_IO_PENDING = 997
  }

  /// <summary>
  /// Dataflags
  /// </summary>
  [Flags]
  internal enum CPS : uint
  {
    /// <summary>
    /// A single marker value rather than a bit, so compare it whole instead of combining it with
    /// other flags.
    /// </summary>
    COMMPROP_INITIALIZED = 0xE73CF52E
  }

  /// <summary>
  /// Comm error flags
  /// </summary>
  [Flags]
  internal enum CommErrorFlag
  {
    /// <summary>
    /// receive buffer overrun
    /// </summary>
    RXOVER = 0x0001,

    /// <summary>
    /// character buffer overrun
    /// </summary>
    OVERRUN = 0x0002,

    /// <summary>
    /// parity error
    /// </summary>
    RXPARITY = 0x0004,

    /// <summary>
    /// framing error
    /// </summary>
    FRAME = 0x0008,

    /// <summary>
    /// break condition
    /// </summary>
    BREAK = 0x0010,

    /// <summary>
    /// transmit buffer full
    /// </summary>
    TXFULL = 0x0100,

    /// <summary>
    /// input/output error
    /// </summary>
    IOE = 0x0400,

    /// <summary>
    /// invalid serial mode requested
    /// </summary>
    MODE = 0x8000,
  }

  /// <summary>
  /// Instruct port to send an XOFF... or set/get the state machine variables
  /// </summary>
  internal enum CommEscape : uint
  {
    /// <summary>
    /// Simulate XOFF received
    /// </summary>
    SETXOFF = 1,

    /// <summary>
    /// Simulate XON received
    /// </summary>
    SETXON = 2,

    /// <summary>
    /// Set RTS high */
    /// </summary>
    SETRTS = 3,

    /// <summary>
    /// Set RTS low
    /// </summary>
    CLRRTS = 4,

    /// <summary>
    /// Set DTR high
    /// </summary>
    SETDTR = 5,

    /// <summary>
    /// Set DTR low
    /// </summary>
    CLRDTR = 6,

    /// <summary>
    /// Set the device break line.
    /// </summary>
    SETBREAK = 8,

    /// <summary>
    /// Clear the device break line.
    /// </summary>
    CLRBREAK = 9,

    /// <summary>
    /// Set the device infrared emitter on
    /// </summary>
    SETIR = 10,

    /// <summary>
    /// Set the device infrared to default emitter state
    /// </summary>
    CLRIR = 11,
  }

  /// <summary>
  /// CommModemStatusFlag
  /// </summary>
  [Flags]
  internal enum CommModemStatusFlag
  {
    /// <summary>
    /// CTS changed state
    /// </summary>
    MS_CTS_ON = 0x0010,

    /// <summary>
    /// DSR changed state
    /// </summary>
    MS_DSR_ON = 0x0020,

    /// <summary>
    /// ring signal on
    /// </summary>
    MS_RING_ON = 0x0040,

    /// <summary>
    /// line signal on
    /// </summary>
    MS_RLSD_ON = 0x0080,
  }

  /// <summary>
  /// DB, used for DeviceDriver interface
  /// </summary>
  [Flags]
  internal enum DB
  {
    /// <summary>
    /// One bit for each data size a port can accept. Several may be set at once.
    /// </summary>
    DATABITS_5 = 0x0001,
    DATABITS_6 = 0x0002,
    DATABITS_7 = 0x0004,
    DATABITS_8 = 0x0008,
    DATABITS_16 = 0x0010,
    DATABITS_16X = 0x0020,
  }

  /// <summary>
  /// DTR control flow sztate
  /// </summary>
  internal enum DTRControlFlow
  {
    /// <summary>
    /// Disable
    /// </summary>
    disable = 0,
    /// <summary>
    /// Enable
    /// </summary>
    enable = 1,
    /// <summary>
    /// RS-232 handshaking
    /// </summary>
    handshake = 2,
  }

  /// <summary>
  /// EventFlags
  /// </summary>
  internal enum EventFlags
  {
    /// <summary>
    /// Plain action codes 1 to 3, not bits, so pass exactly one.
    /// </summary>
    EVENT_PULSE = 1,
    EVENT_RESET = 2,
    EVENT_SET = 3,
  }

  /// <summary>
  /// Handshake
  /// </summary>
  internal enum Handshake
  {
    /// <summary>
    /// None
    /// </summary>
    none = 0,
    /// <summary>
    /// Xon Xoff
    /// </summary>
    XonXoff = 1,
    /// <summary>
    /// CTS/RTS
    /// </summary>
    CtsRts = 2,
    /// <summary>
    /// DSR/DTR
    /// </summary>
    DsrDtr = 3,
  }

  /// <summary>
  /// Overlapped
  /// </summary>
  internal struct OVERLAPPED
  {
    /// <summary>
    /// Field order and sizes follow the Win32 OVERLAPPED layout. UIntPtr keeps the first two fields
    /// pointer-sized on 32-bit and 64-bit, and reordering breaks native calls.
    /// </summary>
    internal UIntPtr Internal;
    internal UIntPtr InternalHigh;
    /// <summary>
    /// Offset and OffsetHigh form a 64-bit position as its low and high halves. For example,
    /// OffsetHigh 1 and Offset 0 mean 4,294,967,296.
    /// </summary>
    internal uint Offset;
    internal uint OffsetHigh;

    /// <summary>
    /// Event handle signalled when the overlapped operation completes. The native side uses this
    /// structure until then, so it must stay in place.
    /// </summary>
    internal IntPtr hEvent;
  }

  /// <summary>
  /// Serial API PCF Flags, used for DeviceDriver interface
  /// </summary>
  [Flags]
  internal enum PCF
  {
    /// <summary>
    /// DTR/DSR flow control 	
    /// </summary>
    PCF_DTRDSR = 0x0001,

    /// <summary>
    /// RTS/CTS flow control 	
    /// </summary>
    PCF_RTSCTS = 0x0002,

    /// <summary>
    /// RLSD support (obsolete in CE) 	
    /// </summary>
    PCF_RLSD = 0x0004,

    /// <summary>
    /// parity checking 	
    /// </summary>
    PCF_PARITY_CHECK = 0x0008,

    /// <summary>
    /// XON/XOFF flow control 	
    /// </summary>
    PCF_XONXOFF = 0x0010,

    /// <summary>
    /// settable XON/XOFF 	
    /// </summary>
    PCF_SETXCHAR = 0x0020,

    /// <summary>
    /// total (elapsed) time-outs supported 	
    /// </summary>
    PCF_TOTALTIMEOUTS = 0x0040,

    /// <summary>
    /// inter-character time-outs supported 	
    /// </summary>
    PCF_INTTIMEOUTS = 0x0080,

    /// <summary>
    /// special character support 	
    /// </summary>
    PCF_SPECIALCHARS = 0x0100,

    /// <summary>
    /// 16-bit mode support 	
    /// </summary>
    PCF_16BITMODE = 0x0200,
  }

  /// <summary>
  /// PST
  /// </summary>
  internal enum PST
  {
    /// <summary>
    /// Unspecified port.
    /// </summary>
    PST_UNSPECIFIED = 0,

    /// <summary>
    /// RS232 serial port.
    /// </summary>
    PST_RS232 = 0x00000001,

    /// <summary>
    /// Parallel port.
    /// </summary>
    PST_PARALLELPORT = 0x00000002,

    /// <summary>
    /// RS422 serial port.
    /// </summary>
    PST_RS422 = 0x00000003,

    /// <summary>
    /// RS423 serial port.
    /// </summary>
    PST_RS423 = 0x00000004,

    /// <summary>
    /// RS449 serial port.
    /// </summary>
    PST_RS449 = 0x00000005,

    /// <summary>
    /// Modem.
    /// </summary>
    PST_MODEM = 0x00000006,

    /// <summary>
    /// Fax.
    /// </summary>
    PST_FAX = 0x00000021,

    /// <summary>
    /// Scanner device.
    /// </summary>
    PST_SCANNER = 0x00000022,

    /// <summary>
    /// Unspecified network bridge.
    /// </summary>
    PST_NETWORK_BRIDGE = 0x00000100,

    /// <summary>
    ///  LAT protocol.
    /// </summary>
    PST_LAT = 0x00000101,

    /// <summary>
    /// TCP/IP Telnet protocol.
    /// </summary>
    PST_TCPIP_TELNET = 0x00000102,

    /// <summary>
    /// X.25 standards.
    /// </summary>
    PST_X25 = 0x00000103,
  }

  /// <summary>
  /// Parity
  /// </summary>
  internal enum Parity
  {
    /// <summary>
    /// No Parity - default
    /// </summary>
    none = 0,
    /// <summary>
    /// Odd Parity
    /// </summary>
    odd = 1,
    /// <summary>
    /// Even Parity
    /// </summary>
    even = 2,
    /// <summary>
    /// Mark Parity
    /// </summary>
    mark = 3,
    /// <summary>
    /// Space Parity
    /// </summary>
    space = 4,
  }

  /// <summary>
  /// RTSControlFlow
  /// </summary>
  internal enum RTSControlFlow
  {
    /// <summary>
    /// Values 0 to 3 fill a two-bit RTS control field. There is no DTR counterpart for toggle,
    /// since DTR stops at 2.
    /// </summary>
    disable = 0,
    enable = 1,
    handshake = 2,
    toggle = 3,
  }

  /// <summary>
  /// SB, used for DeviceDriver interface
  /// </summary>
  [Flags]
  internal enum SB
  {
    /// <summary>
    /// Stop-bit and parity bits share one word: stop bits lie within 0x00070000 and parity within
    /// 0x1F000000, so masking with either mask picks one group.
    /// </summary>
    STOPBITS_10 = 0x00010000,
    STOPBITS_15 = 0x00020000,
    STOPBITS_20 = 0x00040000,

    PARITY_NONE = 0x01000000,
    PARITY_ODD = 0x02000000,
    PARITY_EVEN = 0x04000000,
    PARITY_MARK = 0x08000000,
    PARITY_SPACE = 0x10000000,
  }

  /// <summary>
  /// SEP
  /// </summary>
  [Flags]
  internal enum SEP
  {
    SEP_SERIALCOMM= 1,
  }


  /// <summary>
  /// Setable Flags (pointed by .FieldName for DeviceDriver interface)
  /// </summary>
  [Flags]
  internal enum SP
  {
    /// <summary>
    /// Each bit marks one port setting that may be changed, so test the bits individually.
    /// </summary>
    SP_PARITY = 0x0001,
    SP_BAUD = 0x0002,
    SP_DATABITS = 0x0004,
    SP_STOPBITS = 0x0008,
    SP_HANDSHAKING = 0x0010,
    SP_PARITY_CHECK = 0x0020,
    SP_RLSD = 0x0040,
  }

  /// <summary>
  /// StopBits
  /// </summary>
  internal enum StopBits
  {
    /// <summary>
    /// Ordinal codes, not bit counts: two is 2, but one and a half is 1.
    /// </summary>
    one = 0,
    onePointFive = 1,
    two = 2
  }
  #endregion
}
