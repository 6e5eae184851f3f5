/*
 * Base station device whose parameterless Transmit sends queued commands as a router command
 * instruction instead of the screen instruction; the caller supplies its device type.
 */
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Utils;


namespace GALVONIA.WelraNor.Devices.Classic
{
    /// <summary>
    /// OMB = Order Management System Basestation
    /// </summary>
    internal class OMB : ClassicDeviceImpl
    {
        public OMB(GALVONIADeviceType type, int serialNumber, IOMCommOut output, IOMCommIn input)
            : base(type, serialNumber, output, input, null)
        {
        }

        protected override Type0_Instruction GetDefaultInstruction()
        {
 	         return Type0_Instruction.ROUTER_CMD_INSTR;
        }
    }
}
