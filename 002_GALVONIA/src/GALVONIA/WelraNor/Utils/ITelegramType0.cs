/*
 * A type 0 telegram with its instruction as an enum or a raw byte, a telegram number and read-only
 * data.
 */
using GALVONIA.WelraNor.Serialization;

namespace GALVONIA.WelraNor.Utils
{
  internal interface ITelegramType0 : ITelegram, ISerialization
  {
    Type0_Instruction Instruction { get; set; }

    byte  Type0InstructionAsValue { get; set; }

    byte[] TelegramData { get; }

    byte TelegramNumber { get; set; }
  }
}
