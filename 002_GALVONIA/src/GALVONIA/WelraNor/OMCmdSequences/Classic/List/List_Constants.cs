/*
 * Byte codes for list types and list entry types. Standard, radio, check box, tri-state and info
 * share codes across both sets, and modifier codes start at 0x64.
 */
namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List {
  internal enum OMList
  {
      STANDARD = 0x00,
      RADIO_BUTTONS = 0x01,
      CHECK_BOXES = 0x02,
      COUNTER_WITH_MAX_ENTRIES = 0x03,
      COUNTER_WITH_MAX_MULTIPLIER = 0x04,
      TRI_STATE = 0x05,
      INFO = 0x06,
      MODIFIER_LIST = 0x64
  }

  internal enum OMListEntry
  {
      STANDARD = 0x00,
      RADIO_BUTTON = 0x01,
      CHECK_BOX = 0x02,
      COUNTER_ENTRY_WITH_MAX_MULTIPLIER = 0x03,
      TRI_STATE = 0x05,
      INFO = 0x06,
      MODIFIER_STANDARD = 0x64,
      MODIFIER_BUTTON = 0x65
  }
}
