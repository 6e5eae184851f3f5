using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Utils;


namespace GALVONIA.WelraNor.Devices.Classic
{
    /// <summary>
    /// DON terminal; it has no power-on telegram at construction, so no version is set until one is
    /// received.
    /// </summary>
    internal class DonDevice : ClassicDeviceImpl, IDon
    {
        public DonDevice(int serialNumber, IOMCommOut output, IOMCommIn input)
            : base(GALVONIADeviceType.DON, serialNumber, output, input, null)
        {
        }

        /// <summary>
        /// Hides the base Commands with the DON-specific interface; the cast fails if the command
        /// object is of another type.
        /// </summary>
        public new IDonCommands Commands
        {
            get
            {
                return (IDonCommands)base.CommandsInterface;
            }
        }
    }
}
