/*
 * Classic LEO_2 device. Besides setting the version, it decodes a power-on telegram into Options,
 * both at construction and when one is received later.
 */
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Utils;


namespace GALVONIA.WelraNor.Devices.Classic
{
    internal class Leo2Device : ClassicDeviceImpl, ILeo2
    {
        public Leo2Device(int serialNumber, IOMCommOut output, IOMCommIn input,
            ITelegramType0 powerOnTele)
            : base(GALVONIADeviceType.LEO_2, serialNumber, output, input, powerOnTele)
        {
        }

        protected override void DecodePowerOnTele(ITelegramType0 powerOnTele)
        {
            base.DecodePowerOnTele(powerOnTele);
            // Each decoded power-on telegram replaces the previous Options.
            Options = new DeviceOptionsImpl(powerOnTele);
        }

        public new ILeo2Commands Commands
        {
            get
            {
                return (ILeo2Commands)base.CommandsInterface;
            }
        }
    }
}
