/*
 * Holds the host-side state of one attached device and runs its maintenance jobs. Status, progress
 * and extra-info changes are pushed to the EldaTor instance passed to setEldaTor, and for HERMES
 * devices they are also echoed to the device. Firmware upgrades are planned by comparing the
 * device's reported versions with the available ones and queuing the part types to upload. Log
 * filter, log download, status and setup-file jobs mostly switch Status to a busy value (giving up
 * if the permission check throws), start a helper object, and return Status to normal in its
 * callbacks. The setup file is parsed through a table that maps key names to parser methods, which
 * fill the network-setting properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using GALVONIA.WelraNor.Devices;

using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.DeviceService;
using GALVONIA.WelraNor;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Hermes.Diagnostics;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using static GALVONIA.WelraNor.HermesManager;

namespace EldaTor
{
    /// <summary>
    /// Abstract base for device kinds; the type, serial number and device handle are protected
    /// fields because Devicetype and Serialnumber have no setters here.
    /// </summary>
    abstract class Device
    {
        /// <summary>
        /// Set true after an appeared event and false after a disappeared event; if another
        /// appeared event is raised while it is still true, a disappeared event is raised first, so
        /// listeners never see two appeared events in a row.
        /// </summary>
        private bool mustFireDisappearedEventBeforeNextAppearedEvent = false;

        public delegate void FileReadSuccessfully(object sender, EventArgs fileReadSuccessfullyArgs);
        public event FileReadSuccessfully FileReadSuccessfullyEvent;
        
        public delegate void LogFileReadSuccessfully(object sender, EventArgs e);
        public event LogFileReadSuccessfully LogFileReadSuccessfullyEvent;

        public delegate void HermesSetupAvailable(object sender, EventArgs e);
        public event HermesSetupAvailable HermesSetupAvailableEvent;

        public delegate void HermesStatusAvailable(object sender, EventArgs e);
        public event HermesStatusAvailable HermesStatusAvailableEvent;

        /// <summary>
        /// Signature that threadSaveTransmit marshals through the device's BeginInvoke so that
        /// Transmit runs on the device's own invoke target.
        /// </summary>
        public delegate void TransmitCaller(IDevice _idevice);
        
        /// <summary>
        /// Queue of firmware part types still to upload, in upload order. It is null until
        /// initFirmwareUpdatesPending creates it, and onBufferEmpty removes its head each time an
        /// upload step finishes.
        /// </summary>
        public LinkedList<FirmwareVersion.firmwareVersionTypes> firmwareVersionsPending = null;
        /// <summary>
        /// Each assignment to Status passes through FirmwarePermissionManager first, so not every
        /// transition between these values is accepted.
        /// </summary>
        public enum Stati
        {
            uninitialized,
            unkown,
            normal,
            booting,
            rangechecking,
            start_rangechecking,
            waiting_for_firmware_update,
            online_updating,
            online2_updating,
            online3_updating,
            bly_updating,
            desktop_updating,
            fonts_updating,
            rfchannelnumber_updating,
            versionnumber_updating,
            ombtype_updating,
            license_updating,
            logfile_downloading,
            setting_log_filter,
            FW_updating,
            requesting_status,
            requesting_hermessetup,
            writing_hermessetup,
            file_upload,
            keyboard_testing,
            successfullyUpdatedMessagebox,
            cabletesting
        }
        /// <summary>
        /// These are fixed numeric codes; Category maps them onto DeviceCategories, and any code
        /// not listed falls into unknown.
        /// </summary>
        public enum DeviceType
        {
            LEO = 0,
            LEO_2 = 32,
            MAX = 64,
            DON = 128,
            HERMES = 224,
            CAESAR = 480,
            OMT = 65281,
            ROUTER = 65282,
            OMB = 65283,
            OMB_SLAVE = 65284,
            OMB_2 = 65285,
            UNDEFINED = 65535
        }
        public enum DeviceCategories
        {
            mobile,
            ombs,
            omrs_and_omts,
            unknown
        }
        protected DeviceCategories _category = DeviceCategories.unknown;

        /// <summary>
        /// Byte-sized so that LogFilter can write a level straight into the one-byte minimum-level
        /// field of the log filter command.
        /// </summary>
        public enum LogLevel : byte
        {
            debug = 0,
            info = 1,
            warning = 2,
            error = 3,
            fatal = 4,
            unknown = 0xFF
        }
        /// <summary>
        /// Each value is a single bit, so LogFilter can combine them into one 32-bit source mask;
        /// client uses bit 31 and needs the unsigned literal 1u for the constant to fit a uint.
        /// </summary>
        public enum LogSources : uint
        {
            router = (1 << 2),
            frontend = (1 << 3),
            uiToolkit = (1 << 4),
            diagnostics = (1 << 5),
            client = (1u << 31)
        }


        /// <summary>
        /// Path on the device used both by requestFHermesSetup2 to download the setup and by
        /// writeHermesSetup to upload it.
        /// </summary>
        private string _setupIniFilename = "system/hermes_setup.ini";

        protected IDevice _idevice;

        private Connector _connector;
        private string _newerFirmwareVersion;
        private ConnectionType _connectionType;
        private HermesFWUploader _fwUpdater;
        private string _version;

        /// <summary>
        /// Filled by the parse methods during updateSetupInfo: Key holds the setup-file key name
        /// and Value holds the value read, or null when the key was missing from the last file
        /// read.
        /// </summary>
        private KeyValuePair<string, string> _ipAddress;
        private KeyValuePair<string, string> _subnetMask;
        private KeyValuePair<string, string> _channel;
        private KeyValuePair<string, string> _hostname;
        private KeyValuePair<string, string> _dhcp;
        /// <summary>
        /// Same scheme as the string settings above, but the value is parsed with int.Parse, and 0
        /// stands for a missing key.
        /// </summary>
        private KeyValuePair<string, int> _port;

        /// <summary>
        /// Built by updateSetupInfo, pairing each setup-file key with the method that stores its
        /// value.
        /// </summary>
        private KeyValuePair<string, Action<object>>[] _tokens;

        public Dictionary<LogSources, bool> _logSources = new Dictionary<LogSources, bool>();

        private Watchdog _watchdog = new Watchdog();

        private string _currentLogFileDirectory;
        private bool _timerElapsed;
        private LogLevel _currentLogLevel;
        private uint _currentLogSourceMask;
        private int _firmwareUpgradesPending = 0;
        private string _fontFilename;

        public bool powerOnSendsFirmware = false;
        protected int _serialnumber = 0;
        protected List<FirmwareVersion> _firmwareVersions = new List<FirmwareVersion>();
        protected int _progress = 0;
        protected int _maxProgressValue = 0;
        protected string _statusAdditionalInfo = "";
        protected Stati _status = Stati.unkown;
        protected DeviceType _devicetype;
        /// <summary>
        /// Must be set through setEldaTor before Progress, StatusAdditionalInfo or Status are
        /// assigned, because their setters call this instance.
        /// </summary>
        protected EldaTor _eldaTor;

        protected Device()
        {
        }

        public Connector Connector
        {
            get { return _connector; }
            set { _connector = value; }
        }
        public string NewerFirmwareVersion
        {
            get { return _newerFirmwareVersion; }
            set { _newerFirmwareVersion = value; }
        }
        public ConnectionType ConnectionType
        {
            get { return _connectionType; }
            set { _connectionType = value; }
        }
        public IDevice IDevice
        {
            get { return _idevice; }
            set { _idevice = value; }
        }
        public HermesFWUploader fwUpdater
        {
            get { return _fwUpdater; }
            set { _fwUpdater = value; }
        }
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public KeyValuePair<string, string> IpAddress
        {
            get { return _ipAddress; }
        }
        public KeyValuePair<string, string> SubnetMask
        {
            get { return _subnetMask; }
        }
        public KeyValuePair<string, string> Channel
        {
            get { return _channel; }
        }
        public KeyValuePair<string, string> Hostname
        {
            get { return _hostname; }
        }
        public KeyValuePair<string, string> DHCP
        {
            get { return _dhcp; }
        }
        public KeyValuePair<string, int> Port
        {
            get { return _port; }
        }
        public bool TimerElapsed
        {
            get { return _timerElapsed; }
        }
        public Watchdog watchdog
        {
            get { return _watchdog; }
        }

        /// <summary>
        /// Groups every named mobile-type code into mobile, the three OMB codes into ombs, and OMT
        /// and ROUTER into omrs_and_omts; UNDEFINED and any unlisted value give unknown.
        /// </summary>
        public DeviceCategories Category
        {
            get
            {
                switch (Devicetype)
                {
                    case DeviceType.LEO:
                    case DeviceType.LEO_2:
                    case DeviceType.MAX:
                    case DeviceType.DON:
                    case DeviceType.HERMES:
                    case DeviceType.CAESAR:
                        return DeviceCategories.mobile;
                    case DeviceType.OMB:
                    case DeviceType.OMB_SLAVE:
                    case DeviceType.OMB_2:
                        return DeviceCategories.ombs;
                    case DeviceType.OMT:
                    case DeviceType.ROUTER:
                        return DeviceCategories.omrs_and_omts;
                    default:
                        return DeviceCategories.unknown;
                }
            }
        }

        public LogLevel CurrentLogLevel
        {
            get { return _currentLogLevel; }
            set { _currentLogLevel = value; }
        }
        public uint CurrentLogSourceMask
        {
            get { return _currentLogSourceMask; }
            set { _currentLogSourceMask = value; }
        }
        /// <summary>
        /// Reports 0 rather than failing when the pending queue has not been created yet.
        /// </summary>
        public int FirwareUpgradesPending
        {
            get
            {
                if (firmwareVersionsPending != null)
                {
                    return firmwareVersionsPending.Count;
                }
                return 0;
            }
        }
        /// <summary>
        /// Puts a space before every entry, so a queue of Online and Online2 gives " Online
        /// Online2"; a missing or empty queue gives "".
        /// </summary>
        public string FirwareUpgradesPendingString
        {
            get
            {
                string ret = "";
                if (firmwareVersionsPending != null)
                {
                    foreach (FirmwareVersion.firmwareVersionTypes item in firmwareVersionsPending)
                    {
                        ret = ret + " " + item.ToString();
                    }
                }
                return ret;
            }
        }

        public string FontFilename
        {
            get { return _fontFilename; }
            set { _fontFilename = value; }
        }

        public int Serialnumber
        {
            get { return _serialnumber; }
        }
        public int Progress
        {
            get { return _progress; }
            // The new value is stored before the change event fires, so handlers that read
            // Progress during the event see it. For SOL (HERMES) devices the value is also sent to
            // the device on every set, even when it is unchanged.
            set
            {
                int old = _progress;
                _progress = value;
                if (old != value)
                {
                    _eldaTor.fireProgressChangedEvent(this);
                }
                if (_devicetype == DeviceType.HERMES)
                {
                    _eldaTor.sendProgress2SolDevice(_idevice.SerialNumber, _progress);
                }
            }
        }
        public int maxProgressValue
        {
            get { return _maxProgressValue; }
            set { _maxProgressValue = value; }
        }
        /// <summary>
        /// Unlike Progress, the change event fires on every assignment, even when the text is
        /// unchanged.
        /// </summary>
        public string StatusAdditionalInfo
        {
            get { return _statusAdditionalInfo; }
            set
            {
                _statusAdditionalInfo = value;
                _eldaTor.fireStateAdditionalInfoChangedEvent(this);
            }
        }
        /// <summary>
        /// The permission check runs first, and any non-empty message is thrown before anything
        /// changes, so no log entry, event or device message is produced. Rangelog sees the old and
        /// new value before the field is overwritten. Assigning the current value again still runs
        /// the check and fires every notification.
        /// </summary>
        public Stati Status
        {
            set
            {
                String ret = FirmwarePermissionManager.getInstance().isAllowedToUpdate(this, value);
                if (ret != "")
                {
                    throw new Exception(ret);
                }
                Rangelog.notifyStatusChange(this, _status, value);
                _status = value;
                _eldaTor.fireStateChangedEvent(this);
                if (_devicetype == DeviceType.HERMES)
                {
                    _eldaTor.sendMessage2SolDevice(_idevice.SerialNumber, "State: " + _status.ToString());
                }
            }
            get { return _status; }
        }
        public DeviceType Devicetype
        {
            get
            {
                return _devicetype;
            }
        }

        public void setEldaTor(EldaTor eldaTor)
        {
            _eldaTor = eldaTor;
        }

        public EldaTor getEldator()
        {
            return _eldaTor;
        }


        /// <summary>
        /// Swallows a refused status change and still clears Progress and NewerFirmwareVersion,
        /// whereas reset lets the exception escape before Progress is touched.
        /// </summary>
        public void resetDevice()
        {
            try
            {
                Status = Stati.normal;
            }
            catch (Exception e)
            {
                Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
            }

            Progress = 0;
            NewerFirmwareVersion = null;
        }

        public void reset()
        {
            Status = Stati.normal;
            Progress = 0;
        }

        /// <summary>
        /// Casts the device handle to the HERMES and SOL interfaces, so it throws
        /// InvalidCastException for other devices. It subscribes only from version 1.1 on: for
        /// example, 1.0 is skipped while 1.1 and 2.0 register the handler.
        /// </summary>
        public void enablePowerStateEvents()
        {
            IHermesDevice hermesDevice = (IHermesDevice)_idevice;
            ISol sol = (ISol)hermesDevice;
            if (sol.Version.Major > 1 || (sol.Version.Major == 1 && sol.Version.Minor >= 1))
            {
                sol.DeviceService.EnablePowerStateEvents();
                sol.DeviceService.PowerStateChanged += new EventHandler<PowerStateChangedEventArgs>(onPowerStateChanged);
            }
        }

        /// <summary>
        /// Only POWEROFF is acted on; it is reported as the device disappearing, which also clears
        /// the appeared flag so the next appearance is not preceded by an extra disappeared event.
        /// </summary>
        public void onPowerStateChanged(object sender, PowerStateChangedEventArgs e)
        {
            if (e.PowerState == PowerState.POWEROFF)
            {
                Console.WriteLine("onPowerStateChanged: hier gerät abschalten()");
                fireDeviceDisappearedEvent();
            }
        }

        public bool isConnectedViaIP()
        {
            return ConnectionType == ConnectionType.IP;
        }

        /// <summary>
        /// The versions collected here are what updateable compares against the available firmware
        /// and what dumpVersions logs.
        /// </summary>
        public void addFirmwareVersion(FirmwareVersion firmwareVersion)
        {
            _firmwareVersions.Add(firmwareVersion);
        }
        public void clearFirmwareVersion()
        {
            _firmwareVersions.Clear();
        }
        /// <summary>
        /// Maps only DON, LEO and LEO_2 to mobile and OMT and ROUTER to ombs; every other type,
        /// including MAX, HERMES and the OMB types, gives unknown.
        /// </summary>
        public DeviceCategories getDeviceCategory()
        {
            if ((_devicetype == DeviceType.DON) || (_devicetype == DeviceType.LEO) || (_devicetype == DeviceType.LEO_2))
            {
                return DeviceCategories.mobile;
            }
            else
                if (_devicetype == DeviceType.OMT || _devicetype == DeviceType.ROUTER)
                {
                    return DeviceCategories.ombs;
                }
                else
                    return DeviceCategories.unknown;
        }

        public void dumpVersions()
        {
            Logger.log(Logger.Type.FirmwareVersionInfo, "device's versions");
            Logger.log(Logger.Type.FirmwareVersionInfo, "=================");
            foreach (FirmwareVersion ver in _firmwareVersions)
            {
                Logger.log(Logger.Type.FirmwareVersionInfo, "version: " + ver);
            }

        }


        /// <summary>
        /// For each version the device reports, every available version with the same device type
        /// and part type is compared, and each one that isBetterThan it adds its part type. If
        /// Online is newer, Online2 and Online3 are queued after it. Afterwards any BLYMenuCard
        /// available for this device type is put at the front whatever is installed. For example,
        /// Online 1.0 installed with Online 1.2 and a menu card available gives BLYMenuCard,
        /// Online, Online2, Online3.
        /// </summary>
        public LinkedList<FirmwareVersion.firmwareVersionTypes> updateable()
        {
            LinkedList<FirmwareVersion.firmwareVersionTypes> ret = new LinkedList<FirmwareVersion.firmwareVersionTypes>();
            foreach (FirmwareVersion myVer in _firmwareVersions)
            {
                foreach (FirmwareVersion availableVersion in ClassicFWUpdater._availableFirmwareVersions)
                {
                    if (availableVersion._deviceType == Devicetype)
                        if (availableVersion._firmwareVersionType == myVer._firmwareVersionType)
                        {
                            if (availableVersion.isBetterThan(myVer))
                            {
                                ret.AddLast(availableVersion._firmwareVersionType);
                                if (availableVersion._firmwareVersionType == FirmwareVersion.firmwareVersionTypes.Online)
                                {
                                    ret.AddLast(FirmwareVersion.firmwareVersionTypes.Online2);
                                    ret.AddLast(FirmwareVersion.firmwareVersionTypes.Online3);
                                }
                            }
                        }
                }
            }
            //BLYMenucard
            foreach (FirmwareVersion availableVersion in ClassicFWUpdater._availableFirmwareVersions)
            {
                if (availableVersion._firmwareVersionType == FirmwareVersion.firmwareVersionTypes.BLYMenuCard)
                {
                    if (availableVersion._deviceType == Devicetype)
                    {
                        ret.AddFirst(availableVersion._firmwareVersionType);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Refuses target blocks below 16 or from 52 to 63 before building anything. It then builds
        /// an 8-byte datagram with two fixed header bytes, the count of 4096-byte blocks and the
        /// checksum each as low byte then high byte, one byte taken from targetblock shifted right
        /// by 11, and a zero byte.
        /// </summary>
        private static byte[] createFirmwareWriteDatagram(int numberofbytes, int checksum, int targetblock)
        {
            //get the number of blocks (4096 bytes)
            if (targetblock < 16 || (targetblock > 51 && targetblock < 64))
            {
                throw new Exception("Du Kopf überschreibst grad wichtige Sachen!");
            }


            // Integer division drops any partial block; 10000 bytes gives 2.
            int numberblock4k = numberofbytes / 4096;
            byte[] ret = new byte[8];
            ret[0] = 0x1B;
            ret[1] = 0xFC;
            ret[2] = (byte)(numberblock4k      );
            ret[3] = (byte)(numberblock4k >>  8);
            ret[4] = (byte)(checksum           );
            ret[5] = (byte)(checksum      >>  8);
            ret[6] = (byte)(targetblock   >> 11);
            ret[7] = 0x00;

            Logger.log(Logger.Type.FirmewareWriteDatagramm, "Firmeware WRITE Datagram (1B FC ANZ_BLÖCKE ANZ_BLÖCKE CHK CHK TARGET TARGET)");
            Logger.log(Logger.Type.FirmewareWriteDatagramm, ret);
            return ret;
        }

        /// <summary>
        /// Builds a 135-byte datagram with two fixed header bytes, the address as four bytes with
        /// the lowest first, a zero byte, and then up to 128 data bytes with each pair swapped.
        /// Data must have an even length of at most 128, otherwise indexing runs past an array;
        /// with data 01 02, position 7 gets 02 and position 8 gets 01.
        /// </summary>
        private static byte[] createFirmwareUpdateDatagram(int adress, byte[] data)
        {
            byte[] ret = new byte[1 + 1 + 4 + 1 + 128];
            ret[0] = 0x1B;
            ret[1] = 0xFB;
            ret[2] = (byte)(adress);
            ret[3] = (byte)(adress >> 8);
            ret[4] = (byte)(adress >> 16);
            ret[5] = (byte)(adress >> 24);
            ret[6] = 0x00;
            for (int i = 0; i < data.Length; i += 2)
            {
                ret[i + 7] = data[i + 1];
                ret[i + 8] = data[i];
            }

            return ret;
        }



        /// <summary>
        /// Sums the buffer as 16-bit words with the first byte of each pair as the high byte,
        /// keeping the total modulo 65536. An odd trailing byte is ignored and the array is not
        /// modified; for example, 12 34 00 01 gives 0x1234 + 0x0001 = 0x1235.
        /// </summary>
        static int chk(ref byte[] Xval)
        {
            int chkvar = 0;
            int x;
            int bx;
            int l = Xval.Length;

            if (l % 2 != 0)
            {
                Console.WriteLine("Re-Sizing Array to more values");
                l--;
            }

            for (x = 0; x < l; x += 2)
            {
                bx = x + 1;
                byte first = (byte)Xval[bx];
                byte second = (byte)Xval[x];
                chkvar = (chkvar + (first + (second * 256))) % 65536;
            }

            return chkvar;
        }
        /// <summary>
        /// Two devices count as equal when their serial numbers match; null or a non-Device gives
        /// false.
        /// </summary>
        public bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            Device d = obj as Device;
            if (d == null)
            {
                return false;
            }
            return Serialnumber.Equals(d.Serialnumber);
        }



        #region function prototypes
        /// <summary>
        /// Goes through LibManager's EldaTor instance rather than _eldaTor. Two appearances in a
        /// row produce appeared, disappeared, appeared.
        /// </summary>
        public void fireDeviceAppearedEvent()
        {
            if (mustFireDisappearedEventBeforeNextAppearedEvent)
            {
                LibManager.getEldaTorInstance().fireDeviceDisappearedEvent(this);
            }
            LibManager.getEldaTorInstance().fireDeviceAppearedEvent(this);
            mustFireDisappearedEventBeforeNextAppearedEvent = true;
        }

        public void fireDeviceDisappearedEvent()
        {
            LibManager.getEldaTorInstance().fireDeviceDisappearedEvent(this);
            mustFireDisappearedEventBeforeNextAppearedEvent = false;
        }

        /// <summary>
        /// When an upload-related status ends, the finished part is taken off the head of the
        /// pending queue, after first announcing a menu-card upload if that was the head. This
        /// relies on the head being the part just sent. In every case the device is then returned
        /// to normal, and a refusal is only logged.
        /// </summary>
        public void onBufferEmpty()
        {
            Device device = this;
            if (device.Status == Device.Stati.online_updating
            || device.Status == Device.Stati.bly_updating
            || device.Status == Device.Stati.desktop_updating
            || device.Status == Device.Stati.fonts_updating
            || device.Status == Device.Stati.FW_updating
            || device.Status == Stati.online2_updating
            || device.Status == Stati.online3_updating
            || device.Status == Stati.successfullyUpdatedMessagebox
            )
            {
                if ((device.firmwareVersionsPending != null) && (device.firmwareVersionsPending.Count > 0))
                {
                    if (device.firmwareVersionsPending.First.Value == FirmwareVersion.firmwareVersionTypes.BLYMenuCard)
                    {
                        _eldaTor.fireBLYUploadedEvent(this);
                    }
                    device.firmwareVersionsPending.RemoveFirst();
                }
            }
            try
            {
                device.Status = Device.Stati.normal;
            }
            catch (Exception e)
            {
                Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Builds a new queue only when the current one is empty, so a run still in progress is not
        /// replaced. It always appends FirmwareUpdatedSuccessfullyMessage as the last entry, so
        /// even with nothing to update the queue holds one item, for example Online, Online2,
        /// Online3, FirmwareUpdatedSuccessfullyMessage.
        /// </summary>
        internal void initFirmwareUpdatesPending()
        {
            if (firmwareVersionsPending == null)
            {
               firmwareVersionsPending = new LinkedList<FirmwareVersion.firmwareVersionTypes>();
            }
            if(firmwareVersionsPending.Count==0)
            {
                Logger.log(Logger.Type.FirmewareUpdateInfo, "suche alle firmwares die aufs gerät geladen werden müssen");
                firmwareVersionsPending = updateable();
                firmwareVersionsPending.AddLast(FirmwareVersion.firmwareVersionTypes.FirmwareUpdatedSuccessfullyMessage);
                Logger.log(Logger.Type.FirmewareUpdateInfo, " -> " + firmwareVersionsPending.Count);
            }
            else
            {
                Logger.log(Logger.Type.FirmewareUpdateInfo, "firmwareupdateprozess noch nicht feritg, daher nichts suchen ...");

            }
        }

        /// <summary>
        /// Echo-reply handler registered by setLogFilter. It acts only while the status is
        /// setting_log_filter, and only then unsubscribes itself, which works because a new
        /// delegate with the same target and method matches the registered one.
        /// </summary>
        internal void logFilterSetSuccessfully(Object sender, EchoReplyReceivedEventArgs e)
        {
            if (Status == Stati.setting_log_filter)
            {
                try
                {
                    Status = Stati.normal;
                }
                catch (Exception ex)
                {
                    Logger.log(Logger.Type.Statechange, "Could not change state: " + ex.ToString());
                }

                ((DiagnosticsService)sender).EchoReplyReceived -= new EventHandler<EchoReplyReceivedEventArgs>(logFilterSetSuccessfully);
            }
        }
        /// <summary>
        /// Channel 1, minimum level debug and an empty source mask, with no completion event
        /// requested.
        /// </summary>
        public void LogDisable()
        {
            setLogFilter(1, 0, 0, false);
        }
        /// <summary>
        /// Runs only for a HERMES device that is in normal status and connected over IP; in any
        /// other case it returns without doing anything or reporting.
        /// </summary>
        public void logFileDownload(StringCollection logdirs)
        {
            if (Devicetype == DeviceType.HERMES)
            {
                if (Status == Device.Stati.normal)
                {
                    if (ConnectionType == ConnectionType.IP)
                    {
                        Console.WriteLine("changing status to downloading for device " + this);
                        try
                        {
                            Status = Stati.logfile_downloading;
                        }
                        catch (Exception e)
                        {
                            Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
                            return;
                        }
                        LogDisable();


                        // The file name is the log path, the device type, the serial number and a
                        // local timestamp formatted as yyMMdd-HH_mm_ss.
                        String filename = EldaTor.getLogfilePath() + "/" + Devicetype + "_" + Serialnumber + "_" + string.Format("{0:yy}{0:MM}{0:dd}-{0:HH}_{0:mm}_{0:ss}", DateTime.Now);
                        LogDownloader t = new LogDownloader(this, logdirs, filename, _eldaTor);
                        // Completion resets status and progress for both success and timeout; a
                        // timeout is only written to the console and the caller gets no separate
                        // signal.
                        t.Done += delegate(object o, GenericEventArgs<string> e)
                        {
                            try
                            {
                                Status = Stati.normal;
                            }
                            catch (Exception ex2)
                            {
                                Logger.log(Logger.Type.Statechange, "Could not change state: " + ex2.ToString());
                            }
                            Progress = 0;
                            if ("timeout".Equals(e.Args))
                            {
                                System.Console.WriteLine("timeout occured");
                            }
                        };
                        t.start();
                    }
                }
            }
        }
        /// <summary>
        /// Adding distinct single-bit values is the same as OR-ing them; router plus client gives 4
        /// + 0x80000000 = 0x80000004.
        /// </summary>
        public void LogFilter(LogLevel level, bool router, bool frontend, bool uiToolkit, bool client, bool diagnostics)
        {
            uint reply = 0;
            if (router) reply += (uint)LogSources.router;
            if (frontend) reply += (uint)LogSources.frontend;
            if (uiToolkit) reply += (uint)LogSources.uiToolkit;
            if (diagnostics) reply += (uint)LogSources.diagnostics;
            if (client) reply += (uint)LogSources.client;
            setLogFilter(1, (byte)level, reply, true);
        }
        /// <summary>
        /// Acts only for a HERMES device in normal status. The command bytes are the command code,
        /// the channel, the level, and the mask as four bytes with the lowest first. A ping and the
        /// echo handler are set up before the command is queued, and the transmit then blocks until
        /// the device has sent it.
        /// </summary>
        private void setLogFilter(byte channel, byte minLogLevel, uint sourceMask, bool raiseEventAfterFinished)
        {
            if (Devicetype == DeviceType.HERMES)
            {
                if (Status == Device.Stati.normal)
                {
                    List<byte> command = new List<byte>();
                    command.Add((byte)DebugCommands.SET_LOG_FILTER_COMMAND);
                    command.Add(channel);
                    command.Add(minLogLevel);

                    command.Add((byte)((sourceMask)));
                    command.Add((byte)((sourceMask) >> 8));
                    command.Add((byte)((sourceMask) >> 16));
                    command.Add((byte)((sourceMask) >> 24));

                    ISol sol = (ISol)_idevice;
                    HermesDevice hdevice = (HermesDevice)_idevice;
                    hdevice.Diagnostics.Ping(new byte[] { });
                    hdevice.Diagnostics.EchoReplyReceived += new EventHandler<EchoReplyReceivedEventArgs>(logFilterSetSuccessfully);

                    ICommand cmd1 = ProtocolFactory.CreateCommand(command);

                    hdevice.Commands.AddCMDBlock(CommandSource.CommandSources.CommandStation_Input, 1, cmd1);
                    threadSaveTransmit(_idevice);
                }
            }
        }

        /// <summary>
        /// Runs inside the device's invoke target via threadSaveTransmit, which passes the device
        /// handle as the single argument.
        /// </summary>
        public void CallBackMethodForDelegate(IDevice _idevice)
        {
            _idevice.Transmit();
        }
        /// <summary>
        /// BeginInvoke followed at once by EndInvoke makes the caller wait until Transmit has
        /// finished on the device's invoke target.
        /// </summary>
        public void threadSaveTransmit(IDevice idevice)
        {
            TransmitCaller del = new TransmitCaller(CallBackMethodForDelegate);
            IAsyncResult doLongTaskComplete = ((IHermesDevice)_idevice).BeginInvoke(del, new object[] { _idevice });
            ((IHermesDevice)_idevice).EndInvoke(doLongTaskComplete);
        }

        /// <summary>
        /// HERMES only, and if the busy status is refused it returns without ever calling done. On
        /// success or no response the status is reset before done runs, so the handler can start
        /// another job. A no-response result arrives as a map with a single "timeout" key holding
        /// the reason.
        /// </summary>
        public void requestHermesStatus2(EventHandler<GenericEventArgs<Dictionary<string, string>>> done)
        {
            if (Devicetype == DeviceType.HERMES)
            {
                try
                {
                    Status = Stati.requesting_status;
                }
                catch (Exception e)
                {
                    Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
                    return;
                }

                StatusDownloader hsd = new StatusDownloader(this);
                hsd.Done += delegate(object o, GenericEventArgs<Dictionary<string, string>> e)
                {
                    try
                    {
                        Status = Device.Stati.normal;
                    }
                    catch (Exception ex)
                    {
                        Logger.log(Logger.Type.Statechange, "Could not change state: " + ex.ToString());
                    }
                    done(this, e);
                };
                hsd.NoResponse += delegate(object o, GenericEventArgs<string> e)
                {
                    try
                    {
                        Status = Device.Stati.normal;
                    }
                    catch (Exception ex)
                    {
                        Logger.log(Logger.Type.Statechange, "Could not change state: " + ex.ToString());
                    }
                    Dictionary<string, string> map = new Dictionary<string, string>();
                    map.Add("timeout", e.Args);
                    GenericEventArgs<Dictionary<string, string>> ret = new GenericEventArgs<Dictionary<string, string>>(map);
                    done(this, ret);
                };

                hsd.start();
            }
        }
        /// <summary>
        /// Has no device-type check. Unlike requestHermesStatus2, done is called before the status
        /// returns to normal, so the handler still sees requesting_hermessetup.
        /// </summary>
        public void requestFHermesSetup2(EventHandler<GenericEventArgs<string>> done)
        {
            try
            {
                Status = Device.Stati.requesting_hermessetup;
            }
            catch (Exception e)
            {
                Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
                return;
            }
            FileDownloader hsd = new FileDownloader(this, _setupIniFilename);
            hsd.Done += delegate(object o, GenericEventArgs<List<byte>> e)
            {
                // The parsed values are stored before done runs, so the handler can read
                // IpAddress, Port and the other settings.
                updateSetupInfo(e.Args);
                done(this, null);
                try
                {
                    Status = Device.Stati.normal;
                }
                catch (Exception ex)
                {
                    Logger.log(Logger.Type.Statechange, "Could not change state: " + ex.ToString());
                }
            };
            hsd.NoResponse += delegate(object o, GenericEventArgs<string> e)
            {
                Dictionary<string, string> map = new Dictionary<string, string>();
                map.Add("reason", e.Args);
                done(this, e);
                try
                {
                    Status = Device.Stati.normal;
                }
                catch (Exception ex)
                {
                    Logger.log(Logger.Type.Statechange, "Could not change state: " + ex.ToString());
                }
            };
            hsd.start();
        }

        /// <summary>
        /// Decodes the file as ASCII, turns every line-ending style into a single LF, and splits it
        /// into lines. Every setting is reset first, and then each line of the form key=value is
        /// sent to the parser for its key.
        /// </summary>
        private void updateSetupInfo(List<byte> data)
        {
            System.Text.ASCIIEncoding en = new ASCIIEncoding();
            string ret = en.GetString(data.ToArray());

            //the 10 character in ascii is lf
            //the 13 character in ascii is cr
            //possible combinations are lf, cr, lf+cr, cr+lf
            ret = ret.Replace("\r\n", "\n");
            // "\r\n" must be replaced before the single-character forms; otherwise a CRLF would
            // become two breaks and an empty line.
            ret = ret.Replace("\n\r", "\n");
            ret = ret.Replace("\r", "\n");

            string[] configItems = ret.Split('\n');

            _tokens = new KeyValuePair<string, Action<object>>[]{
                    new KeyValuePair<string, Action<object>>("LogLevel", parseLoglevel),
                    new KeyValuePair<string, Action<object>>("LogSourceMask", parseLogSourcemask),
                    new KeyValuePair<string, Action<object>>("ip-address", parseIpAddress),
                    new KeyValuePair<string, Action<object>>("subnetmask", parseSubnet),
                    new KeyValuePair<string, Action<object>>("Hostname", parseHostname),
                    new KeyValuePair<string, Action<object>>("Port", parsePort),
                    new KeyValuePair<string, Action<object>>("DHCP", parseDHCP),
                    new KeyValuePair<string, Action<object>>("channels", parseChannel),
                };
            // Each parser given just its key name resets its setting to (key, null) or (key, 0),
            // so keys missing from this file leave no stale values.
            foreach (KeyValuePair<string, Action<object>> pair in _tokens)
            {
                pair.Value(pair.Key);
            }
            foreach (String configItem in configItems)
            {
                // Lines with no '=' or with more than one, such as a=b=c, are skipped. Keys are
                // compared exactly and case-sensitively without trimming, so "Port = 80" matches
                // nothing.
                String[] keyvalue = configItem.Split('=');
                if (keyvalue.Length == 2)
                {
                    foreach (KeyValuePair<string, Action<object>> token in _tokens)
                    {
                        if (keyvalue[0].Equals(token.Key))
                        {
                            token.Value(keyvalue);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Keeps only the low 8 bits of each char, so 'A' becomes 0x41 and any char above 255 is
        /// truncated.
        /// </summary>
        byte[] charArrayToByteArray(char[] charArray)
        {
            int i = 0;
            byte[] ret = new byte[charArray.Length];
            foreach (char c in charArray)
            {
                ret[i] = (byte)c;
                i++;
            }
            return ret;
        }
        /// <summary>
        /// Writes one key=value line per entry, ending each with LF, in the dictionary's
        /// enumeration order. The upload runs under writing_hermessetup and the device is rebooted
        /// afterwards.
        /// </summary>
        public void writeHermesSetup(Dictionary<string, string> settings)
        {
            String str = "";
            foreach (KeyValuePair<string, string> pair in settings)
            {
                str = str + pair.Key + "=" + pair.Value + "\n";
            };
            byte[] data = charArrayToByteArray(str.ToCharArray());
            System.IO.Stream stream = new System.IO.MemoryStream(data);
            FileUploader hsd = new FileUploader(this, stream, _setupIniFilename, Device.Stati.writing_hermessetup);
            hsd.rebootDeviceAfterUpload = true;
            hsd.start();
        }

        public void parseLoglevel(object o)
        {
        }
        public void parseLogSourcemask(object o)
        {
        }
        public void parseIpAddress(object o)
        {
            if (o is String)
            {
                _ipAddress = new KeyValuePair<string, string>(o.ToString(), null);
            }
            else
            {
                string[] ipPair = (string[])o;
                _ipAddress = new KeyValuePair<string, string>(ipPair[0], ipPair[1]);
            }
        }
        /// <summary>
        /// Same reset-or-store scheme as parseIpAddress, for the subnetmask key.
        /// </summary>
        public void parseSubnet(object o)
        {
            if (o is String)
            {
                _subnetMask = new KeyValuePair<string, string>(o.ToString(), null);
            }
            else
            {
                string[] subnetPair = (string[])o;
                _subnetMask = new KeyValuePair<string, string>(subnetPair[0], subnetPair[1]);
            }
        }
        /// <summary>
        /// Same reset-or-store scheme, for the channels key.
        /// </summary>
        public void parseChannel(object o)
        {
            if (o is String)
            {
                _channel = new KeyValuePair<string, string>(o.ToString(), null);
            }
            else
            {
                string[] channelPair = (string[])o;
                _channel = new KeyValuePair<string, string>(channelPair[0], channelPair[1]);
            }
        }
        /// <summary>
        /// Same reset-or-store scheme, for the Hostname key.
        /// </summary>
        public void parseHostname(object o)
        {
            if (o is String)
            {
                _hostname = new KeyValuePair<string, string>(o.ToString(), null);
            }
            else
            {
                string[] hostnamePair = (string[])o;
                _hostname = new KeyValuePair<string, string>(hostnamePair[0], hostnamePair[1]);
            }
        }
        /// <summary>
        /// The reset call stores 0. For a split line the value goes through int.Parse, so
        /// "Port=8080" stores 8080 and a non-numeric value throws FormatException out of
        /// updateSetupInfo.
        /// </summary>
        public void parsePort(object o)
        {
            if (o is String)
            {
                _port = new KeyValuePair<string, int>(o.ToString(), 0);
            }
            else
            {
                string[] portPair = (string[])o;
                _port = new KeyValuePair<string, int>(portPair[0], int.Parse(portPair[1]));
            }
        }
        /// <summary>
        /// Same reset-or-store scheme, for the DHCP key; the value is kept as text and not
        /// interpreted.
        /// </summary>
        public void parseDHCP(object o)
        {
            if (o is String)
            {
                _dhcp = new KeyValuePair<string, string>(o.ToString(), null);
            }
            else
            {
                string[] dhcpPair = (string[])o;
                _dhcp = new KeyValuePair<string, string>(dhcpPair[0], dhcpPair[1]);
            }
        }

    }
}
