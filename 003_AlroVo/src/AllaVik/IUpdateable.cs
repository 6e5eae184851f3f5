using System.Configuration;
using System.IO;
using AlroVo;

namespace AllaVik
{
    /// <summary>
    /// A device in its boot loader that can be flashed: its serial number and the firmware file of
    /// its kind. Public because ZalmetroProtocol.Iupdateable is public.
    /// </summary>
    public abstract class IUpdateable
    {
        private readonly FWNetworkDeviceType _kind;

        internal IUpdateable(FWNetworkDeviceType kind)
        {
            _kind = kind;
        }

        internal FWNetworkDeviceType Kind
        {
            get { return _kind; }
        }

        public int SerialNumber { get; set; }

        /// <summary>
        /// The firmware file named for this kind in the settings, inside the firmware folder; empty
        /// when the settings name none.
        /// </summary>
        public string AbsolutePath
        {
            get
            {
                string file = ConfigurationManager.AppSettings[_kind.ToString()];
                if (string.IsNullOrEmpty(file))
                    return string.Empty;
                string folder = ConfigurationManager.AppSettings["FirmwareFolder"] ?? string.Empty;
                return Path.Combine(Path.Combine(Support.SystemCenterInMyDocuments, folder), file);
            }
        }

        /// <summary>
        /// The kind comes from the serial number's range, the generation from the boot parameter
        /// (first data byte of the boot request): 2 and 3 for OMB2 and OMB3, 2 for the OMR2 router.
        /// Null for a serial number outside the network device ranges.
        /// </summary>
        public static IUpdateable getDeviceByBootparameter(Telegram telegram)
        {
            int bootParameter = (telegram.Data != null && telegram.Data.Length > 0) ? telegram.Data[0] : 0;
            IUpdateable device = null;
            switch (DeviceTypes.GetNetworkDeviceType(telegram.SerialNumber))
            {
                case SimpleDeviceType.OMB:
                    if (bootParameter == 3)
                        device = new OMB_3();
                    else if (bootParameter == 2)
                        device = new OMB_2();
                    else
                        device = new OMB();
                    break;
                case SimpleDeviceType.OMR:
                    device = bootParameter == 2 ? (IUpdateable)new OMR_2() : new OMR();
                    break;
                case SimpleDeviceType.OMT:
                    device = new OMT(ZalmetroProtocol.getInstance().updateOMTSAsMaster);
                    break;
            }
            if (device != null)
                device.SerialNumber = telegram.SerialNumber;
            return device;
        }
    }
}
