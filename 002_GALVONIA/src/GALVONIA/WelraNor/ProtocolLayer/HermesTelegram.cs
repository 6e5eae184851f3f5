using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.ProtocolLayer
{
    /// <summary>
    /// Hermes data telegram; its limit is one byte lower because the payload gets an extra leading
    /// byte.
    /// </summary>
    class HermesTelegram : TelegramType0Impl
    {
        public HermesTelegram() : base() { }

        public HermesTelegram(int serialNumber) : base(serialNumber, Type0_Instruction.HERMES_DATA_INSTR) { }

        public override bool IsValid
        {
            get { return Data.RawData.Length <= 237; }
        }

        public override IList<ITelegram> Split()
        {
            return Split(237);
        }

        protected override ITelegramType0 CreateTelegramForSplit(int serialNumber, Type0_Instruction instruction)
        {
            return ProtocolFactory.CreateHermesTelegram(serialNumber);
        }

        // in contrast to other telegram types, the telegram data of Hermes telegrams
        // needs to contain the number of empty bytes in the first byte!
        public override byte[] TelegramData
        {
            get
            {
                // The leading byte is always 0 here.
                byte[] data = new byte[Data.RawData.Length + 1];
                data[0] = 0;
                System.Array.Copy(Data.RawData, 0, data, 1, Data.RawData.Length);
                return data;
            }
        }
    }
}
