/*
 * Classic OMT device built without a power-on telegram; Commands casts the shared command
 * interface to IOmtCommands.
 */
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Utils;


namespace GALVONIA.WelraNor.Devices.Classic
{
    internal class OmtDevice : ClassicDeviceImpl, IOmt
    {
        public OmtDevice(int serialNumber, IOMCommOut output, IOMCommIn input)
            : base(GALVONIADeviceType.OMT, serialNumber, output, input, null)
        {
        }

        public new IOmtCommands Commands
        {
            get
            {
                return (IOmtCommands)base.CommandsInterface;
            }
        }
    }
}
