using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Utils;


namespace GALVONIA.WelraNor.Devices.Classic
{
    /// <summary>
    /// DON terminal; its version comes from the power-on telegram it was created from, so the list
    /// commands pick their format by it.
    /// </summary>
    internal class DonDevice : ClassicDeviceImpl, IDon
    {
        public DonDevice(int serialNumber, IOMCommOut output, IOMCommIn input, ITelegramType0 powerOnTele)
            : base(GALVONIADeviceType.DON, serialNumber, output, input, powerOnTele)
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
