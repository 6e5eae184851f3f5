/*
 * Classic LEO device built without a power-on telegram, so its version is set only when a power-on
 * telegram is received later.
 */
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Utils;


namespace GALVONIA.WelraNor.Devices.Classic
{
    internal class LeoDevice : ClassicDeviceImpl, ILeo
    {
        public LeoDevice(int serialNumber, IOMCommOut output, IOMCommIn input)
            : base(GALVONIADeviceType.LEO, serialNumber, output, input, null)
        {
        }

        public new ILeoCommands Commands
        {
            get
            {
                return (ILeoCommands)base.CommandsInterface;
            }
        }
    }
}
