/*
 * Turns a device's power-on telegram, or an explicit type and serial number, into a concrete
 * device object. The telegram path first classifies the telegram with GetDeviceType, then hands
 * the type to the private CreateDevice switch. GetDeviceType reads type bits from the telegram
 * data for power-on instructions and uses serial-number ranges for host login and router
 * telegrams. Every device built in the switch gets its command builder attached before it is
 * returned; unhandled types yield null and the SOL type throws. The static helpers also tell
 * whether a serial number or a type belongs to the network device family.
 */
using System;
using System.Diagnostics;
using NLog;

using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Devices.Classic;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.Devices.Hermes;

namespace GALVONIA.WelraNor.Devices
{
    class DeviceFactory : IDeviceFactory
    {
        #region Logger
        //  logging facility
        private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.OMDeviceManagement");
        #endregion

        /// <summary>
        /// Keeps only bits 0xE0 of the third telegram data byte, which hold the device type; e.g. a
        /// byte of 0xA7 gives 0xA0, and that value is cast directly to GALVONIADeviceType.
        /// </summary>
        const int DeviceTypeMask = 0x0E0;

        public DeviceFactory()
        {
        }

        /// <summary>
        /// Only type 0 telegrams can describe a device; any other telegram yields null rather than
        /// an exception.
        /// </summary>
        public IDevice CreateDevice(ITelegram powerOnTele, IOMCommOut output, IOMCommIn input)
        {
            if (powerOnTele is ITelegramType0)
                return CreateDevice((ITelegramType0)powerOnTele, output, input);
            else
                return null;
        }

        /// <summary>
        /// Builds a device without power-on data, so the constructors that accept a power-on
        /// telegram receive null.
        /// </summary>
        public IDevice CreateDevice(GALVONIADeviceType devType, int serialnumber, IOMCommOut output, IOMCommIn input)
        {
            return CreateDevice(devType, serialnumber, output, input, null);
        }

        /// <summary>
        /// Central switch for both public paths; powerOnTele is null when the caller gave an
        /// explicit type.
        /// </summary>
        private IDevice CreateDevice(
            GALVONIADeviceType devType,
            int serialnumber,
            IOMCommOut output,
            IOMCommIn input,
            ITelegramType0 powerOnTele)
        {
            DeviceImpl dev = null;

            switch (devType)
            {
                case GALVONIADeviceType.MAX:
                    dev = new MaxDevice(serialnumber, output, input, powerOnTele);

                    break;
                case GALVONIADeviceType.DON:
                    dev = new DonDevice(
                        serialnumber,
                        output,
                        input,
                        powerOnTele);

                    break;
                case GALVONIADeviceType.LEO_2:
                    dev = new Leo2Device(
                        serialnumber,
                        output,
                        input,
                        powerOnTele);

                    break;
                // LEO, OMT and the router types are built without the power-on telegram even when
                // one is available.
                case GALVONIADeviceType.LEO:
                    dev = new LeoDevice(
                        serialnumber,
                        output,
                        input);

                    break;
                case GALVONIADeviceType.OMT:
                    dev = new OmtDevice(
                        serialnumber,
                        output,
                        input);

                    break;
                // GetDeviceType reports HERMES telegrams as SOL, so a power-on telegram for such a
                // device ends here with an exception rather than a device.
                case GALVONIADeviceType.SOL:
                    throw new InvalidOperationException("Device factory can not create a Hermes device");

                case GALVONIADeviceType.ROUTER:
                    dev = new Router(
                        serialnumber,
                        output,
                        input);

                    break;

                case GALVONIADeviceType.ROUTER_LIGHT:
                    dev = new RouterLight(
                        serialnumber,
                        output,
                        input);

                    break;

                case GALVONIADeviceType.ROUTER_OMT:
                    dev = new RouterOMT(
                        serialnumber,
                        output,
                        input);


                    break;
                case GALVONIADeviceType.OMB:
                    dev = new OMB(GALVONIADeviceType.OMB, serialnumber, output, input);
                    break;
                case GALVONIADeviceType.OMB_SLAVE:
                    dev = new OMB(GALVONIADeviceType.OMB_SLAVE, serialnumber, output, input);
                    break;
                // Reachable only through the explicit-type overload; dev stays null, so after the
                // assertion and the warning the caller gets null.
                case GALVONIADeviceType.HERMES:
                    System.Diagnostics.Debug.Assert(false, "HERMES generic device detected --> specialization missing?");
                    _logger.Warn("Generic (unknown) HERMES device detected. SNR=" + serialnumber + "; PwOnTel=" + powerOnTele);
                    break;
                // Unknown and UNDEFINED types return at once and skip the command builder setup.
                default:
                    return null;
            }

            // The builder is created from the finished device object, so it can only be attached
            // after construction; every non-null device leaves the factory with a
            // CommandsInterface.
            if (dev != null)
                dev.CommandsInterface = CommandSequenceBuilder.CreateCommandBuilder(dev);

            return dev;
        }

        /// <summary>
        /// Telegram path: classify first, then build with the telegram passed through so that
        /// devices can read their power-on data; the serial number comes from the telegram.
        /// </summary>
        private IDevice CreateDevice(ITelegramType0 powerOnTele, IOMCommOut output, IOMCommIn input)
        {
            Debug.Assert(output != null);
            _logger.Debug("OMDeviceManagementFactory.OMDeviceManagementFactory start");

            GALVONIADeviceType devType = GetDeviceType(powerOnTele);

            DeviceImpl dev = (DeviceImpl)CreateDevice(devType, powerOnTele.SerialNumber, output, input, powerOnTele);

            _logger.Debug("OMDeviceManagementFactory.OMDeviceManagementFactory end");

            return dev;
        }

        /// <summary>
        /// Returns UNDEFINED instead of throwing for any telegram it cannot classify.
        /// </summary>
        public static GALVONIADeviceType GetDeviceType(ITelegram powerOnTele)
        {
            GALVONIADeviceType devType;

            if (powerOnTele is ITelegramType0)
            {
                ITelegramType0 pwTeleT0 = (ITelegramType0)powerOnTele;
                byte[] StreamBytes = pwTeleT0.TelegramData;

                // Power-on telegrams whose data is at most 4 or more than 10 bytes long carry the
                // type bits; a power-on with 5 to 10 bytes, e.g. 8, is taken to be an OMT without
                // reading them.
                if (pwTeleT0.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR &&
                    (StreamBytes.Length <= 4 || StreamBytes.Length > 10))
                {
                    int rawType = StreamBytes[2] & DeviceTypeMask;

                    try
                    {
                        // A value with no named member still casts, and CreateDevice then sends it
                        // to its default branch, which returns null.
                        devType = (GALVONIADeviceType)rawType;

                        // SOL specific handling:
                        if (devType == GALVONIADeviceType.HERMES)
                        {
                            devType = GALVONIADeviceType.SOL;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        _logger.Fatal("Unknown Device detected. Type=" + rawType +
                            " and SNR=" + pwTeleT0.SerialNumber +
                            " pwOnData=" + pwTeleT0 +
                            " ex=" + ex);

                        devType = GALVONIADeviceType.UNDEFINED;
                    }
                }
                else if (pwTeleT0.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR)
                {
                    devType = GALVONIADeviceType.OMT;
                }
                else if (pwTeleT0.Instruction == Type0_Instruction.HOST_LOGIN_INSTR || 
                         pwTeleT0.Instruction == Type0_Instruction.XMT_ROUTER_INSTR)
                {
                    // Login and router telegrams carry no type bits, so the type is inferred from
                    // the serial-number range.
                    devType = GetNetworkDeviceType(pwTeleT0.SerialNumber);
                }
                else
                {
                    devType = GALVONIADeviceType.UNDEFINED;
                }
            }
            else
            {
                devType = GALVONIADeviceType.UNDEFINED;
            }

            return devType;
        }

        /// <summary>
        /// Maps serial-number ranges to network device types, e.g. 57000 gives ROUTER_OMT and 60500
        /// gives ROUTER. Numbers between the two OMT ranges, such as 6700, and everything outside
        /// the listed ranges give UNDEFINED. The ranges do not overlap, so the order of the checks
        /// does not change the result.
        /// </summary>
        internal static GALVONIADeviceType GetNetworkDeviceType(int serialNumber)
        {
            if (((serialNumber >= 5000) && (serialNumber <= 6655)) ||
                ((serialNumber >= 6752) && (serialNumber <= 9095)))
                return GALVONIADeviceType.OMT;

            else if ((serialNumber >= 55000) && (serialNumber <= 58999))
                return GALVONIADeviceType.ROUTER_OMT;

            else if ((serialNumber >= 59000) && (serialNumber <= 59999))
                return GALVONIADeviceType.ROUTER_LIGHT;

            else if ((serialNumber >= 60000) && (serialNumber <= 60999))
                return GALVONIADeviceType.ROUTER;

            else if ((serialNumber >= 50000) && (serialNumber <= 54999))
                return GALVONIADeviceType.OMB;

            else
                return GALVONIADeviceType.UNDEFINED;
        }

        /// <summary>
        /// True for any serial number in one of the ranges of GetNetworkDeviceType; no range maps
        /// to OMB_SLAVE, which only the type-based overload below accepts.
        /// </summary>
        internal static bool IsOMNetworkDevice(int serialNumber)
        {
            if (GetNetworkDeviceType(serialNumber) == GALVONIADeviceType.UNDEFINED)
                return false;
            else
                return true;
        }

        internal static bool IsOMNetworkDevice(GALVONIADeviceType devType)
        {
            if ((devType == GALVONIADeviceType.OMB) || 
                (devType == GALVONIADeviceType.OMB_SLAVE) || 
                (devType == GALVONIADeviceType.OMT) ||
                (devType == GALVONIADeviceType.ROUTER) ||
                (devType == GALVONIADeviceType.ROUTER_LIGHT) ||
                (devType == GALVONIADeviceType.ROUTER_OMT))
                return true;
            else
                return false;
        }
    }
}
