namespace GALVONIA.WelraNor.Utils
{
  internal enum Type0_Instruction
  {
    HERMES_DATA_INSTR = 0x08,
    ASCII_SCREEN_INSTR = 0x10,
    KEYB_INSTR = 0x20,
    KEYB_STRING_INSTR = 0x21,
    TAG_DATA_INSTR = 0x22,
    SCAN_DATA_INSTR = 0x23,
    BLUETOOTH_INSTR = 0x24,
    COM_DATA_INSTR = 0x28,
    COM_STATUS_INSTR = 0x29,
    COM_READY_INSTR = 0x2A,
    COM_TIMEOUT_INSTR = 0x2B,
    MACRO_DEFINE = 0x2C,
    PROGRAM_KEY_INSTR = 0x2D,
    /// <summary>
    /// GALVONIA_POWER_ON_INSTR and TERMINAL_POWER_ON_INSTR both equal 0x30. Converting 0x30 back to
    /// a name cannot tell them apart, and a switch cannot list both.
    /// </summary>
    GALVONIA_POWER_ON_INSTR = 0x30,
    TERMINAL_POWER_ON_INSTR = 0x30,
    RF_PRINTER_STATUS_INSTR = 0x33,
    GALVONIA_POWER_OFF_INSTR = 0x34,

    ACK_INSTR = 0x40,
    NAK_INSTR = 0x41,
    /// <summary>
    /// The router's acknowledgement of a host telegram (the ACK code, its result in data[0], see
    /// ACKInstruction) and its confirmation (the NAK code).
    /// </summary>
    TELE_ACK_INSTR = 0x40,
    TELE_ACK_CONF_INSTR = 0x41,
    HOST_LOGIN_INSTR = 0x60,
    /// <summary>
    /// The router's login request is the HOST_LOGIN telegram.
    /// </summary>
    ROUTER_REQU_HOST_LOGIN_INSTR = 0x60,
    BOOT_REQUEST = 0x63,
    RESET_GALVONIA_INSTR = 0x65,
    ROUTER_CMD_INSTR = 0x70,
    XMT_ROUTER_INSTR = 0x71,
    /// <summary>
    /// Configuration telegram of a device (data[0] a ProgrammingInstruction).
    /// </summary>
    CONFIG_GONFIGURATION_INSTR = 0x72,
    DATA_INSTR = 0x8F,
    FAX_DATA_INSTR = 0x90,
    OM_STATUS_INSTR = 0x91,
    GET_VERSION_INSTR = 0xF6,
    XMT_VERSION_INSTR = 0xF7,
    XMT_MACRO_CHECKSUM_INSTR = 0xFC,
    /// <summary>
    /// UNKNOWN is 0xFFFF, outside the byte range that every other code fits.
    /// </summary>
    UNKNOWN = 0xFFFF
  };
}
