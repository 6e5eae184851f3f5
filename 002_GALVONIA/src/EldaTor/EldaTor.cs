/*
 * Bridges a WelraNorFacade connection to the application's own Device objects. Handhelds are kept
 * in _devicelist, routers and terminals in _detectedOMBs, and changes are raised as this class's
 * own events. connectToGalvoniaNetwork always tears down the previous facade first. It then builds
 * an OMConfig from the COM port, baud rate and optional listen settings, opens the facade and
 * subscribes onNewDevice and onDeviceRemoved, which fill and empty the two lists. Firmware images
 * are looked up under _firmwarePath with keys from the static _appSettings; updateNetworkDevices
 * streams them to routers in 128-byte blocks and statSub_ValueChanged turns each router's draining
 * send buffer into Progress. Paths and flags are static and shared by every instance, so the
 * firmware path and _appSettings need to be set before the firmware and upload methods run.
 */
using System;
using GALVONIA.WelraNor;
using GALVONIA.WelraNor.Devices.Classic;
using System.IO.Ports;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using EldaTor.LegacyFileFormats;
using System.IO;
using GALVONIA.WelraNor.Utils;
using System.Security.Cryptography;
using System.Text;
using GALVONIADeviceType = GALVONIA.WelraNor.Devices.GALVONIADeviceType;
using IDevice = GALVONIA.WelraNor.Devices.IDevice;

using EldaTor;
using System.Resources;
using System.Collections.Generic;
using GALVONIA.Utils.Statistics;
using EldaTor.States;
using static EldaTor.EldaTor;
using EldaTor.States.Don;
using EldaTor.States.Hermes;
using GALVONIA.WelraNor.Hermes.FileIO;
using EldaTor.States.Max;
using EldaTor.States.Leo2;

namespace EldaTor
{
    class EldaTor
    {
        /// <summary>
        /// Sentinel port name for "no serial port": getAvailableCOMPorts(true) appends it, and
        /// connectToGalvoniaNetwork connects with the radio disabled when it is selected.
        /// </summary>
        public static string NULLCOMPORT = "none";
        /// <summary>
        /// Messages of this class go to the NLog logger named "WelraNorTester.Form1"; only
        /// connection failures use it, the other output goes through Logger.log or the console.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("WelraNorTester.Form1");

        
        /// <summary>
        /// Set to true in oman_Connected.
        /// </summary>
        private static bool _connected = false;

        /// <summary>
        /// Process-wide flag with a plain static setter and getter; this class only stores it.
        /// </summary>
        private static bool _sfirmwareUpdateForceMode = false;

        /// <summary>
        /// Root folder for the firmware, font and upload source files opened here. It is empty
        /// until setFirmwarePath accepts a directory; while empty, Path.Combine yields paths
        /// relative to the working directory, e.g. "SOL\&lt;image&gt;".
        /// </summary>
        private static String _firmwarePath = "";

        private static String _logfilePath = "";

        private static String _printerImageA = "";

        private static String _printerImageB = "";

        /// <summary>
        /// Handheld devices added by onNewDevice. device4serial and onNewDevice lock on this list
        /// object, and clearDeviceList replaces it with a new empty list rather than clearing it.
        /// </summary>
        protected List<Device> _devicelist;

        /// <summary>
        /// Static string settings read by key. getHermesArchiveFileName indexes it directly, so it
        /// must be non-null and hold "updateable_SOL_image". connectToGalvoniaNetwork checks for
        /// null, and updateNetworkDevices catches lookup failures.
        /// </summary>
        public static Dictionary<string, string> _appSettings;

        /// <summary>
        /// Signatures for the public events below. Handlers get this instance as sender, except
        /// CableTestFinishedEvent, which passes the router and null arguments.
        /// </summary>
        public delegate void BLYUploaded(object sender, DeviceEventArgs deviceEventArgs);
        public delegate void CableTestFinished(object sender, EventArgs deviceEventArgs);

        /// <summary>
        /// Code page handed to MelbeNo.FirmwareUpdate; the Codepage property defaults to
        /// CODEPAGE_852.
        /// </summary>
        public enum Codepages
        {
            CODEPAGE_850,
            CODEPAGE_852,
            CODEPAGE_1250,
            CODEPAGE_1251,
            CODEPAGE_1252,
            CODEPAGE_1253,
            CODEPAGE_1257
        };

        public delegate void ConnectedToGalvoniaNetwork(object sender, EventArgs genericEventArgs);
        public delegate void ConnectingToGalvoniaNetwork(object sender, EventArgs genericEventArgs);
        public delegate void DeviceAppeared(object sender, DeviceEventArgs a);
        public delegate void DeviceDisappeared(object sender, DeviceEventArgs a);
        public delegate void DeviceUpdated(object sender, DeviceEventArgs deviceEventArgs);
        public delegate void ConnectionToGalvoniaNetworkLost(object sender, EventArgs genericEventArgs);
        public delegate void ProgressChanged(object sender, DeviceEventArgs deviceEventArgs);
        public delegate void ShutdownAllowedStateChanged(object sender, ShutdownEventArgs genericEventArgs);

        public delegate void StateAdditionalInfoChanged(object sender, DeviceEventArgs deviceEventArgs);

        public delegate void StateChanged(object sender, DeviceEventArgs deviceEventArgs);


        /// <summary>
        /// Plain stored flag; setting it triggers nothing in this class.
        /// </summary>
        public bool MenuCardDesignerMode
        {
            get { return _menuCardDesignerMode; }
            set
            {
                _menuCardDesignerMode = value;

            }
        }

        /// <summary>
        /// Stored value, 0 until set.
        /// </summary>
        public int DefaultTimeout
        {
            get
            {
                return _defaultTimeout;
            }

            set
            {
                _defaultTimeout = value;
            }
        }

        /// <summary>
        /// Static, so shared by every instance; the path is stored without any check.
        /// </summary>
        public static string printerImageA
        {
            get
            {
                return _printerImageA;
            }
            set
            {
                _printerImageA = value;
            }
        }

        public static string printerImageB
        {
            get
            {
                return _printerImageB;
            }
            set
            {
                _printerImageB = value;
            }
        }


        public event DeviceAppeared DeviceAppearedEvent;
        public event DeviceDisappeared DeviceDisappearedEvent;
        public event ConnectedToGalvoniaNetwork ConnectedToGalvoniaNetworkEvent;
        public event ConnectingToGalvoniaNetwork ConnectingToGalvoniaNetworkEvent;
        public event ConnectionToGalvoniaNetworkLost ConnectionToGalvoniaNetworkLostEvent;
        public event StateChanged StateChangedEvent;
        public event ProgressChanged ProgressChangedEvent;
        public event StateAdditionalInfoChanged StateAdditionalInfoChangedEvent;
        public event DeviceUpdated DeviceUpdatedEvent;
        public event CableTestFinished CableTestFinishedEvent;
        public event BLYUploaded BLYUploadedEvent;
        public event ShutdownAllowedStateChanged ShutdownAllowedStateChangedEvent;

        /// <summary>
        /// Wraps the flag in ShutdownEventArgs. statSub_ValueChanged raises it with false once a
        /// send buffer is empty and no handheld is in an updating state.
        /// </summary>
        public void fireShutdwonAllowedEvent(bool preventShutdown)
        {
            if (ShutdownAllowedStateChangedEvent != null)
                ShutdownAllowedStateChangedEvent(this, new ShutdownEventArgs(preventShutdown));
        }


        /// <summary>
        /// Looks the router up by serial in _detectedOMBs and lets it raise its own appeared event.
        /// onNewDevice calls this right after adding the router; an unknown serial does nothing.
        /// </summary>
        public void fireNewRouterEvent(int serialNumber)
        {
            Logger.log(Logger.Type.RouterDetails, "fireNewRouterEvent(). serial: " + serialNumber);
            foreach(DeviceRouter dr in _detectedOMBs)
            {
                if(dr.Serialnumber  == serialNumber)
                {
                    dr.fireDeviceAppearedEvent();
                }
            }
           
        }

        /// <summary>
        /// Each of these fire methods wraps the given device in DeviceEventArgs and raises the
        /// event with this instance as sender; with no subscribers nothing happens.
        /// </summary>
        public void fireStateChangedEvent(Device device)
        {
            DeviceEventArgs args = new DeviceEventArgs(device);
            if (StateChangedEvent != null)
            {
                StateChangedEvent(this, args);
            }
        }



        public void fireProgressChangedEvent(Device device)
        {
            DeviceEventArgs args = new DeviceEventArgs(device);
            if (ProgressChangedEvent != null)
            {
                ProgressChangedEvent(this, args);
            }
        }

        public void fireStateAdditionalInfoChangedEvent(Device device)
        {
            DeviceEventArgs args = new DeviceEventArgs(device);
            if (StateAdditionalInfoChangedEvent != null)
            {
                StateAdditionalInfoChangedEvent(this, args);
            }
        }

        public void fireDeviceUpdatedEvent(Device device)
        {
            DeviceEventArgs args = new DeviceEventArgs(device);
            if (DeviceUpdatedEvent != null)
            {
                DeviceUpdatedEvent(this, args);
            }
        }

        /// <summary>
        /// Static, so the mode applies to every instance.
        /// </summary>
        public static void setFirmwareUpdateForceMode(bool isUpdated)
        {
            _sfirmwareUpdateForceMode = isUpdated;
        }

        public static bool isFirmwareUpdateForceMode()
        {
            return _sfirmwareUpdateForceMode;
        }

        public static string getLogfilePath()
        {
            return _logfilePath;
        }

        public static string getFirmwarePath()
        {
            return _firmwarePath;
        }

        /// <summary>
        /// Accepts only an existing directory; otherwise the old path stays and false is returned.
        /// Directory.Exists is false for null or empty input.
        /// </summary>
        public static bool setFirmwarePath(string s)
        {
            if (Directory.Exists(s))
            {
                _firmwarePath = s;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the folder exists or could be created; CreateDirectory also creates
        /// missing parent folders. On failure the old path stays, and null input makes
        /// CreateDirectory throw, so the result is false.
        /// </summary>
        public static bool setLogfilePath(string s)
        {
            if (Directory.Exists(s))
            {
                _logfilePath = s;
            }
            else  // Am Ziel nicht vorhanden: Versuche, diesen Ordner zu erstellen
            {
                try
                {
                    Directory.CreateDirectory(s);
                    _logfilePath = s;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The setter accepts only a name returned by getAvailableCOMPorts(true), that is a present
        /// serial port or NULLCOMPORT. Any other value is ignored without error and the old port is
        /// kept.
        /// </summary>
        public string ComPort
        {
            get
            {
                return _comPort;
            }
            set
            {
                string[] availableCOMPorts = getAvailableCOMPorts(true);
                for (int i = 0; i < availableCOMPorts.Length; i++)
                {
                    string port = availableCOMPorts[i];
                    if (port.Equals(value))
                    {
                        Logger.log(Logger.Type.ConnectionDetails, "setComPort: " + value);
                        _comPort = value;
                        // Each accepted assignment reconnects, even to the port already in use.
                        connectToGalvoniaNetwork();
                    }

                }


            }
        }

        /// <summary>
        /// Always reconnects, even when the rate is unchanged. With a rate of 0,
        /// connectToGalvoniaNetwork returns early after disconnecting.
        /// </summary>
        public void setBaudRate(int comBaudrate)
        {
            Logger.log(Logger.Type.ConnectionDetails, "setbaudrate: " + comBaudrate);
            // The int is later cast to GALVONIA_BaudRate with no range check, so pass a value from
            // getAvailableBaudrates.
            this._comBaudrate = comBaudrate;
            connectToGalvoniaNetwork();
        }

        /// <summary>
        /// Prints facade errors to the console in red, with the exception in dark grey, then
        /// restores the caller's console colour.
        /// </summary>
        private static void oman_ErrorProvider(object sender, ErrorProviderEventArgs e)
        {
            ConsoleColor cc = System.Console.ForegroundColor;

            System.Console.ForegroundColor = ConsoleColor.Red;

            System.Console.WriteLine("***********************************************************************");
            System.Console.WriteLine("ERROR RECEIVED:\n" + e.ErrorMessage);
            System.Console.WriteLine();
            System.Console.ForegroundColor = ConsoleColor.DarkGray;
            System.Console.WriteLine("EXCEPTION:\n" + e.Exception.ToString());
            System.Console.ForegroundColor = ConsoleColor.Red;
            System.Console.WriteLine("***********************************************************************");
            System.Console.ForegroundColor = cc;
        }

        public void connectToGalvoniaNetwork()
        {
            // Disposes the old facade and empties both device lists, firing disappeared events,
            // before anything else. Even a call that returns early therefore leaves no open
            // connection.
            disconnectFromOmanNetwork();
            // A fresh facade per call; the handlers below are attached to this new object only.
            _omanFacade = new WelraNorFacade();

            Logger.log(Logger.Type.ConnectionDetails, "connect");


            GALVONIA.WelraNor.Utils.OMConfig config = new GALVONIA.WelraNor.Utils.OMConfig();
            config.MaintenanceMode = true;
            // The address and UDP port the Ethernet/WLAN listener binds (OMConfig's defaults: any, 25000).
            string listen;
            // IPAddress.Parse and int.Parse throw on malformed settings, and these lines sit
            // before the try, so such an exception reaches the caller.
            if (_appSettings != null && _appSettings.TryGetValue("HermesListenAddress", out listen))
                config.LocalIpAddress = System.Net.IPAddress.Parse(listen);
            if (_appSettings != null && _appSettings.TryGetValue("HermesListenPort", out listen))
                config.ServerPort = int.Parse(listen);

            // Compared by value with "none". A null port is not equal to it, goes to the radio
            // branch and hits the early return there.
            if (_comPort == NULLCOMPORT)
            {
                config.EnableRadio = false;
            }
            else
            {
                config.EnableRadio = true;
                config.ComPort = _comPort;
                config.MachineName = Environment.MachineName;

                if (_comPort == null || this._comBaudrate == 0)
                {
                    return;  // With every MCD start up, this would initially lead to trouble without this safety!
                }
                // The enum cast accepts any int; getAvailableBaudrates lists the enum's own
                // values.
                config.BaudRate = (GALVONIA_BaudRate)this._comBaudrate;
            }

            Logger.log(Logger.Type.ConnectionDetails, "com + baud set: " + _comPort + this._comBaudrate);

            try
            {
                // Connecting is announced before Open; ConnectedToGalvoniaNetworkEvent follows
                // later from oman_Connected.
                if (ConnectingToGalvoniaNetworkEvent != null)
                {
                    ConnectingToGalvoniaNetworkEvent(this, new EventArgs());
                }
                Logger.log(Logger.Type.ConnectionDetails, "connecting to " + _comPort);
                Logger.log(Logger.Type.ConnectionDetails, "Creating a connection to " + _comPort + ":" + this._comBaudrate);
                this._omanFacade.Open(config);
                Logger.log(Logger.Type.ConnectionDetails, "Open() " + _comPort + ":" + this._comBaudrate);

                
                // Handlers are attached after Open returns. If Open throws, none of them are
                // attached and the catch only logs.
                _omanFacade.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(oman_ErrorProvider);
                _omanFacade.Connected += new EventHandler(oman_Connected);

                this._omanFacade.Devices.NewDevice += new EventHandler<GALVONIA.WelraNor.Devices.DeviceEventArgs>(onNewDevice);
                this._omanFacade.Devices.DeviceRemoved += new EventHandler<GALVONIA.WelraNor.Devices.DeviceEventArgs>(onDeviceRemoved);
                Logger.log(Logger.Type.ConnectionDetails, "NewDevice() eventhandler eingehängt");

                // For each classic state machine built, the power-on state gets the handheld with
                // that serial; device4serial returns null when no DeviceHandheld has it.
                _omanFacade.ClassicStateMachine.BuildMaxStateMachine += (sender, e) =>
                {
                    e.DeviceData.PowerOn = new MaxPowerOn(device4serial(e.Device.SerialNumber));
                };

                _omanFacade.ClassicStateMachine.BuildLeo2StateMachine += (sender, e) =>
                {
                    e.DeviceData.PowerOn = new Leo2PowerOn(device4serial(e.Device.SerialNumber));
                };

                _omanFacade.ClassicStateMachine.BuildDonStateMachine += (sender, e) =>
                {
                    e.DeviceData.PowerOn = new DonPowerOn(device4serial(e.Device.SerialNumber));
                };

                // Only SOL power-ons are handled: a new SolConnector is created per power-on for
                // the matching handheld and given the event. Other types and unknown serials are
                // ignored.
                _omanFacade.Hermes.DevicePowerOn += (sender, e) =>
                {
                    switch (e.Device.DeviceType)
                    {
                        case GALVONIADeviceType.SOL:
                            Device dev = device4serial(e.Device.SerialNumber);
                            if (dev != null)
                            {
                                SolConnector bc = new SolConnector(this, dev);
                                bc.hermesPowerOn(sender, e);
                            }
                            break;
                        default:
                            return;
                    }
                };
            }
            catch (Exception ex)
            {
                // Failures are logged to both loggers and swallowed, so callers see no error. A
                // successful connection shows only through ConnectedToGalvoniaNetworkEvent.
                Logger.log(Logger.Type.ConnectionDetails, "connectToGalvoniaNetwork(): " + ex.ToString());
                _logger.Error("Main ex=" + ex.ToString());

            }

        }

        private void onDeviceRemoved(object sender, GALVONIA.WelraNor.Devices.DeviceEventArgs e)
        {
            // Only routers and terminals are removed here; a handheld that leaves keeps its entry
            // in _devicelist until the next disconnect clears it.
            Device d = router4serial(e.Device.SerialNumber);
            if (d != null)
            {
                // The cast holds because router4serial only returns DeviceRouter instances.
                _detectedOMBs.Remove((DeviceRouter)d);
                fireDeviceDisappearedEvent(d);
            }

        }

        /// <summary>
        /// Does nothing when the serial has no handheld or the handheld has no Connector.
        /// </summary>
        public void sendMessage2SolDevice(int serial, string msg)
        {
            Device d = device4serial(serial);
            if (d != null)
            {
                IDevice idev = d.IDevice;
                if (d.Connector != null)
                {
                    d.Connector.sendMessage(msg);
                }
            }
        }

        public void sendProgress2SolDevice(int serial, int value)
        {
            Device d = device4serial(serial);
            if (d != null)
            {
                IDevice idev = d.IDevice;
                if (d.Connector != null)
                {
                    // Clamped to 0..100 first: 150 is sent as 100, -5 as 0.
                    d.Connector.sendProgress(Math.Max(Math.Min(value,100),0));
                }
            }
        }


        /// <summary>
        /// Works before any connection exists, since the null check skips Dispose. The disposed
        /// facade stays referenced until connectToGalvoniaNetwork replaces it.
        /// </summary>
        public void disconnectFromOmanNetwork()
        {
            Logger.log(Logger.Type.ConnectionDetails, "disconnect");
            clearDeviceList();
            clearOMBList();
            if(this._omanFacade != null)
            {
                this._omanFacade.Dispose();
            }
        }

        /// <summary>
        /// Returns the first detected router, or null when the list is empty.
        /// </summary>
        public DeviceRouter KILLMEgetTestRouter()
        {
            foreach (DeviceRouter dr in _detectedOMBs)
            {
                return dr;
            }
            return null;
        }

        /// <summary>
        /// Sets the router's Channel property directly, with no range check here;
        /// getAvailableChannels offers 5 to 65.
        /// </summary>
        public void tryToChangeRFChannelNumber(DeviceRouter device, int targetChannelNumber)
        {
            device.Channel = targetChannelNumber;
        }

        /// <summary>
        /// Routers and terminals by serial. onNewDevice adds only unseen serials, onDeviceRemoved
        /// removes one, and clearOMBList empties it; unlike _devicelist it is not locked.
        /// </summary>
        List<DeviceRouter> _detectedOMBs = new List<DeviceRouter>();




        /// <summary>
        /// Runs MelbeNo.FirmwareUpdate against a DON handheld with serial 123 that is not in
        /// _devicelist. It reads from the DON folder under _firmwarePath with code page 850.
        /// </summary>
        public void simulateFirmwareUpdate()
        {
            MelbeNo.FirmwareUpdate update = new MelbeNo.FirmwareUpdate(this, new DeviceHandheld(this, Device.DeviceType.DON, 123, 0), _firmwarePath + "\\DON", true,Codepages.CODEPAGE_850);

            update.doitjimmy(this, new EventArgs(), FirmwareVersion.firmwareVersionTypes.Online3);
        }

        /// <summary>
        /// Returns the live list, not a copy. A later disconnect swaps in a new list, so a held
        /// reference keeps the old entries.
        /// </summary>
        public List<Device> getDevices()
        {
            return _devicelist;
        }

        public void readAvailableFWVersions()
        {

            // Classic firmwares ("classic" includes "OMT" devices, so this covers them, too):

            ClassicFWUpdater.initAvailableFirmwareVersions(_firmwarePath);

            // Hermes firmwares (Singles and the "ready to translate" dialog container in MasterKIT):

            HermesFWUploader.HermesFWVersion.initAvailableVersion(getHermesArchiveFileName(), getVersionInArchiveFilename());

        }

        /// <summary>
        /// Builds &lt;firmware path&gt;\SOL\&lt;value of updateable_SOL_image&gt;; the indexer
        /// throws KeyNotFoundException when the key is missing.
        /// </summary>
        public string getHermesArchiveFileName()
        {

            return Path.Combine(System.IO.Path.Combine(_firmwarePath, "SOL"), _appSettings["updateable_SOL_image"]);

        }
        
        /// <summary>
        /// Fixed path of the version entry inside that archive, passed together with the archive
        /// name to HermesFWVersion.initAvailableVersion.
        /// </summary>
        public string getVersionInArchiveFilename()
        {
            return "/om_version";
        }

        /// <summary>
        /// Sorts with the culture-aware string comparison, so "COM10" comes before "COM2". With the
        /// flag set, NULLCOMPORT is appended after sorting as the last entry.
        /// </summary>
        public static string[] getAvailableCOMPorts(bool appendNULLComportForEthernetOnlyConnections)
        {
            string[] result = System.IO.Ports.SerialPort.GetPortNames();
            
            Array.Sort(result);
            if (!appendNULLComportForEthernetOnlyConnections)
                return result;

            string[] result2 = new string[result.Length + 1];
            for (int i = 0; i < result.Length; i++)
                result2[i] = result[i];
            result2[result2.Length - 1] = EldaTor.NULLCOMPORT;
            return result2;
        }

        /// <summary>
        /// Lists the GALVONIA_BaudRate members as ints, sorted by value as Enum.GetValues returns
        /// them; these are the values setBaudRate expects.
        /// </summary>
        public List<int> getAvailableBaudrates()
        {
            List<int> result = new List<int>();
            {
                // alle möglichen BaudRates ermitteln
                foreach (GALVONIA_BaudRate item in Enum.GetValues(typeof(GALVONIA_BaudRate)))
                {
                    int baud = (int) item;
                    result.Add(baud);
                }
            }
            return result;
        }

        /// <summary>
        /// Channels 5 through 65 inclusive, 61 entries.
        /// </summary>
        public List<Channel> getAvailableChannels()
        {
            List<Channel> result = new List<Channel>();
            for (int i = 5; i <= 65; i++)
            {
                Channel newChannel = new Channel(i);
                result.Add(newChannel);
            }
            return result;
        }

        public void debugOMBChannels()
        {
            foreach (DeviceRouter dr in _detectedOMBs)
                {
                Logger.log(Logger.Type.ChannelChanging, "channel: " + dr.Channel);
            }
        }

        /// <summary>
        /// Changes only a router that is the same object as a listed one; a different object with
        /// the same serial is not matched.
        /// </summary>
        public void tryToSetRFChannelNumber(DeviceRouter selectedDevice, int targetChannel)
        {
            foreach (DeviceRouter dr in _detectedOMBs)
            {
                if (dr == selectedDevice)
                {
                    dr.Channel = targetChannel;
                    if (targetChannel == dr.Channel)
                    {
                    }
                    else
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Sends a fixed series of belt printer commands to the first MAX handheld in _devicelist.
        /// Its IDevice must be a MaxDevice, or the cast throws.
        /// </summary>
        public void beltPrinterTest()
        {
            Device dev = device4type(Device.DeviceType.MAX);
            if (dev != null)
            {
                MaxDevice mdev = (MaxDevice)dev.IDevice;

                mdev.Commands.BeltPrinter.Open();
                mdev.Commands.BeltPrinter.PrintText("Hello World\r", System.Text.Encoding.ASCII);
                mdev.Commands.BeltPrinter.PrintText(" another text", System.Text.Encoding.ASCII);
                mdev.Commands.BeltPrinter.PaperFeed(3);
                mdev.Commands.BeltPrinter.PrintText(" last text", System.Text.Encoding.ASCII);
                mdev.Commands.BeltPrinter.PrintOutJob("test", "button", System.Text.Encoding.ASCII);
                mdev.Transmit();
            }
        }

        
        

        public Device device4serial(int serial)
        {
            DeviceHandheld result = null;
            // each SOL's power-on is looked up on its own thread while another SOL may be added
            lock (this._devicelist)
            foreach (Device dev in this._devicelist)
            {
                if(dev.Serialnumber == serial)
                {
                    // Only exact DeviceHandheld objects match; the GetType comparison excludes
                    // subclasses.
                    if(typeof(DeviceHandheld) == dev.GetType())
                    {
                        result = (DeviceHandheld)dev;
                        break;
                    }
                }
            }
            // Null when no handheld has that serial; with duplicates, the first one added wins.
            return result;
        }

        /// <summary>
        /// Any entry of _detectedOMBs, OMT terminals (DeviceTerminal) included, so their send
        /// buffer progress and their removal reach them too.
        /// </summary>
        public Device router4serial(int serial)
        {
            DeviceRouter result = null;
            foreach (Device dev in _detectedOMBs)
            {
                if (dev.Serialnumber == serial)
                {
                    if (dev is DeviceRouter)
                    {
                        result = (DeviceRouter)dev;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first device of that type. The cast throws for an entry that is not a
        /// DeviceHandheld.
        /// </summary>
        private Device device4type(Device.DeviceType type)
        {
            Console.WriteLine("device4type " + type);
            DeviceHandheld result = null;
            foreach (Device dev in _devicelist)
            {
                if(dev.Devicetype == type)
                {
                    result = (DeviceHandheld)dev;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Instance default code page.
        /// </summary>
        EldaTor.Codepages _codePage = Codepages.CODEPAGE_852;

        public Codepages Codepage
        {
            get
            {
                return _codePage;
            }
            set
            {
                _codePage = value;
                System.Console.WriteLine("set codepage: " + _codePage);
            }
        }
        
        private WelraNorFacade _omanFacade;
        private bool _menuCardDesignerMode = false;

        /// <summary>
        /// Each character is 65 + floor(26 × r) with r in [0,1), so it falls between 'A' and 'Z': r
        /// = 0.5 gives 78, 'N'. With lowerCase the whole string is lowered afterwards.
        /// </summary>
        private String RandomString(int size, bool lowerCase)
        {
            StringBuilder builder = new StringBuilder();
            Random random = new Random();
            for (int i = 0; i < size; i++)
            {
                char c = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(c);
            }
            if (lowerCase)
                return builder.ToString().ToLower();
            return builder.ToString();
        }


        private string _comPort;
        /// <summary>
        /// Stays 0 until setBaudRate. While it is 0 and a port other than NULLCOMPORT is set,
        /// connectToGalvoniaNetwork returns early.
        /// </summary>
        private int _comBaudrate = 0;
        private int _defaultTimeout = 0;
        /// <summary>
        /// Most recently subscribed send-buffer statistic. Earlier subjects stay subscribed through
        /// their own handler until they drain.
        /// </summary>
        private StatSubject<int, int> _statSubject;

        /// <summary>
        /// Only the handheld list is created here. No connection exists until
        /// connectToGalvoniaNetwork runs, directly or through ComPort or setBaudRate.
        /// </summary>
        public EldaTor()
        {
            this._devicelist = new List<Device>();
            Rangelog.notifyDordaDexStartup();
        }

        /// <summary>
        /// Subscribes to the send-buffer size statistic for this serial. Only the last subject is
        /// held; each subject is unsubscribed when its own buffer drains (statSub_ValueChanged), so
        /// the devices of one updateNetworkDevices list each follow their buffer to the end.
        /// </summary>
        public void activateStatisticsManager(Device device2)
        {
            // The manager is looked up by its statistic name and indexed by serial, so
            // statSub_ValueChanged can find the device again from subject.Key.
            this._statSubject = StatManager<int, int>.GetManager("GALVONIA.ProtocolLayer.Device.SEND_BUF_SIZE")[device2.Serialnumber];
            this._statSubject.ValueChanged += new GALVONIA.Utils.Statistics.ValueChangedEventHandler(statSub_ValueChanged);
        }





        /// <summary>
        /// Opens &lt;firmware path&gt;\dummy.txt, which throws FileNotFoundException if absent, and
        /// hands the open stream to an uploader. Unlike simpleUploadTest, start is not called here.
        /// </summary>
        public SimpleFileUploader getSimpleUploader(string outputFile, Device dev)
        {
            string inputFile = Path.Combine(_firmwarePath, "dummy.txt");
            FileStream input = new FileStream(inputFile, FileMode.Open);
            string dstFilePath = outputFile;

            SimpleFileUploader up = new SimpleFileUploader(this, dev, input, dstFilePath);

            return up;


        }

        /// <summary>
        /// Removing a new delegate instance works because delegates compare equal by target and
        /// method. The field is cleared only when it still refers to this subject.
        /// </summary>
        private void deactivateStatisticsManager(StatSubject<int, int> subject)
        {
            subject.ValueChanged -= new GALVONIA.Utils.Statistics.ValueChangedEventHandler(statSub_ValueChanged);
            if (this._statSubject == subject)
                this._statSubject = null;
        }

        /// <summary>
        /// Uploads conn_service_station.png to the handheld with serial 1000 at res/images/pic.png
        /// and starts at once; device4serial returns null if no such handheld exists.
        /// </summary>
        public void uploadSolPicture2()
        {
            FileStream input = new FileStream(System.IO.Path.Combine(_firmwarePath, "conn_service_station.png"), FileMode.Open);
            Device dev = device4serial(1000);
            string outputFile = "res/images/pic.png";

            FileUploader up = new FileUploader(dev, input, outputFile);
            up.start();
        }

        /// <summary>
        /// For each device: mark it FW_updating, resolve its image file, then send it by device
        /// type. Routers and OMBs use FileFormatROUTERVER; OMT and OMB_2 images are sent here block
        /// by block. Each block is byte 128, the block number as low then high byte, and 128 file
        /// bytes.
        /// </summary>
        public void updateNetworkDevices(List<Device> deviceList)
        {
            string filename = "";
            string filenameAndPath = "";
            foreach (Device dev in deviceList)
            {
                try
                {
                    // If setting the state throws, the device is skipped. A device whose image
                    // file is missing is skipped below and set back to normal, so a router
                    // without its image holds none of the others back.
                    dev.Status = Device.Stati.FW_updating;
                }
                catch (Exception ex)
                {
                    Logger.log(Logger.Type.Statechange, "Could not change state: " + ex.ToString());
                    continue;
                }
          
                  
                        if (dev is DeviceTerminal)
                        {
                            try
                            {
                                // A missing key, or a null _appSettings, throws inside the try and
                                // is swallowed; filename then keeps the value it already had.
                                filename = _appSettings["updateable_" + dev.Devicetype + "_" + (dev as DeviceTerminal).BusType + "_image"];
                            }
                            catch(Exception ex)
                            {
                                
                            }
                            
                    }
                else
                        {
                            try
                            {
                                filename = _appSettings["updateable_" + dev.Devicetype + "_image"];
                            }
                            catch(Exception ex)
                            {

                            }
                        }

                filenameAndPath = System.IO.Path.Combine(System.IO.Path.Combine(_firmwarePath, "" + dev.Devicetype), filename);
                if (!System.IO.File.Exists(filenameAndPath))
                {
                    Console.WriteLine("could not open file: " + filenameAndPath);
                    dev.resetDevice();
                    continue;
                }

                // ROUTER and OMB images are parsed and sent by FileFormatROUTERVER.update;
                // ROUTER_LIGHT devices reach this point as ROUTER.
                if (dev.Devicetype == Device.DeviceType.ROUTER || dev.Devicetype == Device.DeviceType.OMB)
                {
                    var old = new FileFormatROUTERVER(filenameAndPath);
                    old.update(dev);
                }
                else
            if (dev.Devicetype == Device.DeviceType.OMT)
                {
                    // The header is read only to check that the file has 16 bytes. The OMT block
                    // range is fixed: 576 blocks from block 64, that is from file offset 64 × 128
                    // = 8192.
                    FileStream f2 = System.IO.File.OpenRead(filenameAndPath);
                    byte[] header = new byte[16];
                    int bytesRead = f2.Read(header, 0, 16);
                    if (bytesRead != 16)
                    {
                        Console.WriteLine("error reading first 16 header bytes of indexed file: " + filenameAndPath);
                        return;
                    }


                    f2.Close();

                    int startBin = 64;
                    int endBin = 576;
                    byte[] data2 = new byte[1];
                    // OMT progress is scaled against the 576 blocks.
                    dev.maxProgressValue = endBin;

                    int block = startBin;
                    byte[] toSend = new byte[3 + 128];

                    f2 = System.IO.File.OpenRead(filenameAndPath);
                    long offset = startBin * 128;
                    f2.Seek(offset, SeekOrigin.Begin);

                    // The cast holds because DeviceTerminal derives from DeviceRouter, as the
                    // assignment in onNewDevice shows.
                    DeviceRouter drouter = (DeviceRouter) dev;

                    for (int i = 0; i < endBin; i++)
                    {
                        f2.Read(toSend, 3, 128);
                        toSend[0] = 128;
                        // Block number split little-endian: block 300 gives byte 1 = 44 and byte 2
                        // = 1. Blocks run from 64 to 639.
                        toSend[2] = (byte)(block >> 8);
                        toSend[1] = (byte)(block & 255);

                        string msg = "Block:{0} src:{1:X08} dst:{2:X08} bytes:{3:X02} {4:X02} {5:X02} {6:X02}...{7:X02} {8:X02} {9:X02}";
                        // Logs the block index, the file offset (used for both src and dst), the
                        // three header bytes, the first data byte and the last three data bytes.
                        string res = string.Format(msg, i, offset + (i * 128), offset + (i * 128), toSend[0], toSend[1],
                            toSend[2], toSend[3], toSend[128], toSend[129], toSend[130]);
                        Console.WriteLine(res);

                        block++;
                        ((IClassicDevice)drouter.WelraNordevice).Commands.SendSequence(toSend);
                        ((IClassicDevice)drouter.WelraNordevice).Transmit();
                    }
                    // followed from the last block on: the buffer can drain between two blocks while they are queued
                    activateStatisticsManager(dev);
                    ((IClassicDevice)drouter.WelraNordevice).Commands.SendSequence(data2);
                    ((IClassicDevice)drouter.WelraNordevice).Transmit();
                    f2.Close();

                }
                else
            if (dev.Devicetype == Device.DeviceType.OMB_2)
                {
                    FileStream f2 = System.IO.File.OpenRead(filenameAndPath);
                    byte[] header = new byte[16];
                    int bytesRead = f2.Read(header, 0, 16);
                    if (bytesRead != 16)
                    {
                        Console.WriteLine("error reading first 16 header bytes of indexed file: " + filenameAndPath);
                        return;
                    }


                    f2.Close();

                    // Header fields are 16-bit little-endian. Bytes 8–9 give the first sector,
                    // 10–11 the sector count and 12–13 the block number to start from; e.g. bytes
                    // 8 and 9 = 0x10, 0x00 give 16 and an offset of 2048.
                    int startBin = (header[9] << 8) | header[8];
                    int endBin = (header[11] << 8) | header[10];
                    int startRecUpdate = (header[13] << 8) | header[12];
                    // The last sector starts at (startBin + endBin − 1) × 128, so the file must
                    // reach past it. For example, startBin 16 with 512 sectors needs more than 527
                    // × 128 = 67456 bytes.
                    if (new FileInfo(filenameAndPath).Length <= (startBin + endBin - 1) * 128L)
                    {
                        Console.WriteLine("firmware-file is shorter than the sector count in its header: " + filenameAndPath);
                        dev.resetDevice();
                        continue;
                    }
                    // Before the blocks, a single 255 byte and then the three-byte sequence are
                    // each sent and transmitted; after the blocks a single zero byte follows.
                    byte[] data = { 255 };
                    byte[] cmdStx = { 128, 85, 170 };
                    byte[] data2 = new byte[1];
                    // Progress counts the sectors plus three, e.g. 512 sectors give 515.
                    dev.maxProgressValue = endBin + 3;

                    DeviceRouter drouter = (DeviceRouter) dev;

                    // Block numbers start at the header's startRecUpdate, independent of the file
                    // offset taken from startBin.
                    int block = startRecUpdate;
                    byte[] toSend = new byte[3 + 128];

                    f2 = System.IO.File.OpenRead(filenameAndPath);
                    long offset = startBin * 128;
                    f2.Seek(offset, SeekOrigin.Begin);

                    ((IClassicDevice)drouter.WelraNordevice).Commands.SendSequence(data);
                    ((IClassicDevice)drouter.WelraNordevice).Transmit();
                    ((IClassicDevice)drouter.WelraNordevice).Commands.SendSequence(cmdStx);
                    ((IClassicDevice)drouter.WelraNordevice).Transmit();
                    


                    for (int i = 0; i < endBin; i++)
                    {
                        // a short last block is filled up with zeros, not with the previous block's tail
                        int got = f2.Read(toSend, 3, 128);
                        // For example, got = 40 clears the 88 bytes from index 43. At end of file
                        // got is 0 and the whole data area is zeroed.
                        Array.Clear(toSend, 3 + got, 128 - got);
                        toSend[0] = 128;
                        toSend[2] = (byte)(block >> 8);
                        toSend[1] = (byte)(block & 255);

                        block++;
                        ((IClassicDevice)drouter.WelraNordevice).Commands.SendSequence(toSend);
         
                    
                        ((IClassicDevice)drouter.WelraNordevice).Transmit();

                    }
                    // followed from the last block on: the buffer can drain between two blocks while they are queued
                    activateStatisticsManager(dev);
                    ((IClassicDevice)drouter.WelraNordevice).Commands.SendSequence(data2);
                    ((IClassicDevice)drouter.WelraNordevice).Transmit();
                    f2.Close();

                }

            }
        }

        /// <summary>
        /// Test helper: sets every handheld to fonts_updating, a state
        /// FirmwareUpdatesCurrentlyRunning counts. It adds 1 to each Progress even if the state
        /// change threw.
        /// </summary>
        public void simulateStateChanged()
        {
            foreach (Device dev in _devicelist)
            {
                try
                {
                    dev.Status = Device.Stati.fonts_updating;
                }
                catch (Exception ex)
                {
                    Logger.log(Logger.Type.Statechange, "Could not change state: " + ex.ToString());
                }
                dev.Progress += 1;
            }
        }

        /// <summary>
        /// Opens CHFONT.DON from the firmware folder and returns an unstarted FontUploader
        /// targeting "FONT"; dev is null if no handheld has that serial.
        /// </summary>
        public FontUploader uploadFont(int serialnumber)
        {
            Device dev = device4serial(serialnumber);
            FileStream input = new FileStream(System.IO.Path.Combine(_firmwarePath, "CHFONT.DON"), FileMode.Open);
            FontUploader up = new FontUploader(dev, input, "FONT");

            return up;
        }

        /// <summary>
        /// Drives the cable test: each ID-code reply adds 10 to Progress and asks again, so a
        /// router starting at 0 needs eleven replies. The eleventh reply sees 100, unsubscribes,
        /// resets the router to normal and 0, and raises CableTestFinishedEvent with the router as
        /// sender.
        /// </summary>
        public void onIDCodeAvailableEventForCabletesting(object sender, EventArgs e)
        {
            DeviceRouter dev = null;
            if (sender is DeviceRouter)
            {
                dev = (DeviceRouter)sender;
                if (dev.Progress == 100)
                {
                    dev.IDCodeAvailableEvent -= new DeviceRouter.IDCodeAvailable(onIDCodeAvailableEventForCabletesting);
                    dev.Status = Device.Stati.normal;
                    dev.Progress = 0;
                    if (this.CableTestFinishedEvent != null)
                        this.CableTestFinishedEvent(dev, null);
                }
                else
                {
                    dev.Progress += 10;
                    dev.requestIDCode();
                }
            }

        }


        /// <summary>
        /// The break ends the loop after the first entry, so only the first router in _detectedOMBs
        /// is tested, and only when its status is normal; exceptions while starting are swallowed.
        /// </summary>
        public void cableTest()
        {
            foreach (DeviceRouter dev in _detectedOMBs)
            {
                if (dev.Status == Device.Stati.normal)
                {
                    // Set state to cable testing and put a color on the router
                    try
                    {
                        dev.Status = Device.Stati.cabletesting;
                        dev.IDCodeAvailableEvent += new DeviceRouter.IDCodeAvailable(onIDCodeAvailableEventForCabletesting);
                        dev.requestIDCode();
                    }
                    catch (Exception ex)
                    {

                    }
                }
                break;
            }
        }

        /// <summary>
        /// Routers, slaves and terminals go to _detectedOMBs. Everything else is mapped to a
        /// handheld type and added to _devicelist, or reported as unknown.
        /// </summary>
        private void onNewDevice(object sender, GALVONIA.WelraNor.Devices.DeviceEventArgs e)
        {
            System.Console.WriteLine("EldaTor: onNewDevice tele=" + e.Device.ToString());


            Device.DeviceType type = Device.DeviceType.UNDEFINED;
            DeviceRouter dev = null;
            switch (e.Device.DeviceType)
            {
                case GALVONIADeviceType.OMB:

                    dev = new DeviceRouter(this, Device.DeviceType.OMB, e.Device.SerialNumber);
                    break;
                case GALVONIADeviceType.OMB_SLAVE:
                    dev = new DeviceRouter(this, Device.DeviceType.OMB_SLAVE, e.Device.SerialNumber);
                    break;
                case GALVONIA.WelraNor.Devices.GALVONIADeviceType.ROUTER:
                    dev = new DeviceRouter(this, Device.DeviceType.ROUTER, e.Device.SerialNumber);
                    break;
                // ROUTER_LIGHT is stored as ROUTER, so it shares the ROUTER image key and folder
                // in updateNetworkDevices.
                case GALVONIA.WelraNor.Devices.GALVONIADeviceType.ROUTER_LIGHT:
                    dev = new DeviceRouter(this, Device.DeviceType.ROUTER, e.Device.SerialNumber);
                    break;
                case GALVONIA.WelraNor.Devices.GALVONIADeviceType.OMT:
                    dev = new DeviceTerminal(this, e.Device.SerialNumber);
                    break;
                // ROUTER_OMT leaves dev null, so it passes to the handheld mapping below, which
                // has no case for it and prints the unknown message.
                case GALVONIA.WelraNor.Devices.GALVONIADeviceType.ROUTER_OMT:
                    break;
                default:
                    // do nothing because we don't have a router...
                    break;
            }

            if (dev != null)
            {
                // The library device is attached before the duplicate check, so the object built
                // for a duplicate serial is simply dropped.
                dev.setWelraNorRouterDevice(e.Device);
                bool alreadyInList = false;

                foreach (DeviceRouter dr in _detectedOMBs)
                {
                    if (dr.Serialnumber == dev.Serialnumber)
                    {
                        alreadyInList = true;
                        break;
                    }
                }

                // Only an unseen serial is added. The add must come first, because
                // fireNewRouterEvent finds the router by searching _detectedOMBs.
                if (!alreadyInList)
                {
                    _detectedOMBs.Add(dev);
                    fireNewRouterEvent(dev.Serialnumber);
                    dev.requestingVersionNumber();
                }
            }
            else
            {
                if (e.Device.DeviceType == GALVONIADeviceType.MAX)
                {
                    type = Device.DeviceType.MAX;
                }

                if (e.Device.DeviceType == GALVONIADeviceType.LEO)
                {
                    type = Device.DeviceType.LEO;
                }

                if (e.Device.DeviceType == GALVONIADeviceType.LEO_2)
                {
                    type = Device.DeviceType.LEO_2;
                }

                if (e.Device.DeviceType == GALVONIADeviceType.DON)
                {
                    type = Device.DeviceType.DON;
                }

                if (e.Device.DeviceType == GALVONIADeviceType.OMT)
                {
                    type = Device.DeviceType.OMT;
                }

                // SOL devices become HERMES handhelds, which statSub_ValueChanged ignores.
                if (e.Device.DeviceType == GALVONIADeviceType.SOL)
                {
                    type = Device.DeviceType.HERMES;
                }




                if (type != Device.DeviceType.UNDEFINED)
                {
                    // Handhelds get no duplicate check by serial. A second announcement adds a
                    // second entry, and device4serial returns the first.
                    DeviceHandheld handheld = new DeviceHandheld(this, type, e.Device.SerialNumber, 0);

                    lock (this._devicelist)
                        this._devicelist.Add(handheld);
                    handheld.IDevice = e.Device;
                }
                else
                {
                    Console.WriteLine("device UNKNOWN!! (received=" + e.Device.ToString() + ")");
                }
            }

        }

        /// <summary>
        /// Each handheld raises its own disappeared event before the list is replaced by a new,
        /// empty one.
        /// </summary>
        private void clearDeviceList()
        {
            List<Device> tmp = new List<Device>();

            foreach (Device dev in this._devicelist)
            {
                dev.fireDeviceDisappearedEvent();
            }
            this._devicelist = tmp;
        }

        /// <summary>
        /// Each router is reported through this instance's DeviceDisappearedEvent, then the list is
        /// emptied.
        /// </summary>
        private void clearOMBList()
        {
            foreach (DeviceRouter d in _detectedOMBs)
            {
                fireDeviceDisappearedEvent(d);
            }
            _detectedOMBs.Clear();
        }

        public void fireDeviceAppearedEvent(Device device)
        {
            if (this.DeviceAppearedEvent != null)
            {
                this.DeviceAppearedEvent(this, new DeviceEventArgs(device));
            }
        }

        public void fireDeviceDisappearedEvent(Device device)
        {
            if (this.DeviceDisappearedEvent != null)
            {
                this.DeviceDisappearedEvent(this, new DeviceEventArgs(device));
            }
        }

        public void fireBLYUploadedEvent(Device device)
        {
            if(this.BLYUploadedEvent != null)
            {
                this.BLYUploadedEvent(this, new DeviceEventArgs(device));
            }
        }

      
        
        //
        // Events
        //
    
        private void oman_Connected(object sender, EventArgs e)
        {
            // Raised by the facade's Connected event; the facade's EventArgs are passed on
            // unchanged.
            _connected = true;
            Logger.log(Logger.Type.ConnectionDetails, "We have a connection to the GALVONIA System.");
            if (ConnectedToGalvoniaNetworkEvent != null)
            {
                ConnectedToGalvoniaNetworkEvent(this, e);
            }
        }

        

        /// <summary>
        /// Turns a send-buffer size change into Progress. Example: maxProgressValue 576 and a value
        /// of 144 give 100 − 14400 / 576 = 75. A value of 0 means the buffer is empty: the device's
        /// onBufferEmpty runs, Progress drops to 0 and a router's Version becomes "0.00".
        /// </summary>
        void statSub_ValueChanged(object sender, EventArgs e)
        {
            StatSubject<int, int> subject = (StatSubject<int, int>)sender;
            bool isNonSolDevice = false;
            Device device = this.device4serial(subject.Key);
            // HERMES handhelds return here before any other step, including the unsubscribe below.
            if (device != null && device.Devicetype == Device.DeviceType.HERMES)
            {
                return;
            }

            if (device == null)
            {
                device = this.router4serial(subject.Key);
                if (device != null)
                {
                    isNonSolDevice = true;
                }
            }
            if (device != null)
            {
                // das sind  die fortschrittswerte auf 100 hochzurechnen...
                if (subject.Value == 0)
                {
                    device.onBufferEmpty();
                    if (isNonSolDevice)
                    {
                        device.Version = "0.00";
                    }
                    device.Progress = 0;
                }
                else
                {
                    int progress = 0;
                    // Integer division. A maxProgressValue of 0 leaves Progress unchanged rather
                    // than dividing by zero.
                    if (device.maxProgressValue > 0)
                    {
                        progress = 100 - (((100 * subject.Value) / device.maxProgressValue));
                        if (device.Progress != progress)
                        {
                            device.Progress = (progress);
                        }
                    }
                }
            }

            // The subject is unsubscribed and shutdown allowed only when no handheld is in an
            // updating state. Routers in FW_updating are not counted, and if the check fails the
            // subject stays subscribed.
            if (subject.Value == 0)
            {
                if (this.FirmwareUpdatesCurrentlyRunning == 0)
                {
                    deactivateStatisticsManager(subject);
                    fireShutdwonAllowedEvent(false);
                }
            }
        }

        /// <summary>
        /// Counts handhelds in the six updating states. FW_updating and cabletesting are not among
        /// them, and _detectedOMBs is not searched.
        /// </summary>
        public int FirmwareUpdatesCurrentlyRunning
        {
            get
            {
                int result = 0;
                foreach(Device d in _devicelist)
                {
                    if (d.Status == Device.Stati.bly_updating ||
                        d.Status == Device.Stati.desktop_updating ||
                        d.Status == Device.Stati.fonts_updating||
                        d.Status == Device.Stati.online_updating||
                        d.Status == Device.Stati.online2_updating||
                        d.Status == Device.Stati.online3_updating)
                    {
                        result++;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Test helper: feeds a classic OMB with serial 1234 into onNewDevice as if the facade had
        /// announced it. The router is added once and repeats are ignored.
        /// </summary>
        public void justATestMethodAddVirtualOMB()
        {
            GALVONIA.WelraNor.Devices.Classic.OMB omb = new GALVONIA.WelraNor.Devices.Classic.OMB(GALVONIADeviceType.OMB, 1234, null,null);
            
            Device arch = new DeviceRouter(this, Device.DeviceType.OMB_2, 1234);

            GALVONIA.WelraNor.Devices.DeviceEventArgs args = new GALVONIA.WelraNor.Devices.DeviceEventArgs(omb);
            onNewDevice(this, args);
        }

        /// <summary>
        /// Same with a classic Router; the device type that object reports decides the branch taken
        /// in onNewDevice.
        /// </summary>
        public void justATestMethodAddVirtualRouter()
        {
            GALVONIA.WelraNor.Devices.Classic.Router omb = new GALVONIA.WelraNor.Devices.Classic.Router(1234, null, null);

            Device arch = new DeviceRouter(this, Device.DeviceType.OMB_2, 1234);

            GALVONIA.WelraNor.Devices.DeviceEventArgs args = new GALVONIA.WelraNor.Devices.DeviceEventArgs(omb);
            onNewDevice(this, args);
        }

        /// <summary>
        /// Adds 1 to the Progress of a detected router with serial 1234.
        /// </summary>
        public void justATestAddProgressValueFromRouterWithSerial1234()
        {
            foreach(DeviceRouter r in _detectedOMBs)
            {
                if(r.Serialnumber == 1234)
                {
                    r.Progress += 1;
                }
            }
        }

        /// <summary>
        /// Only prints a line to the console.
        /// </summary>
        private void _fileService_CheckSumReceived(object sender, CheckSumReceivedEventArgs e)
        {
            Console.WriteLine("_fileService_CheckSumReceived");
        }

        /// <summary>
        /// Uploads &lt;firmware path&gt;\dummy.txt to res/dummy.txt on dev and starts at once;
        /// FileMode.Open throws if the file is absent.
        /// </summary>
        public void simpleUploadTest(Device dev)
        {

            string inputFile = Path.Combine(_firmwarePath, "dummy.txt");
            FileStream input = new FileStream(inputFile, FileMode.Open);
            string dstFilePath = "res/dummy.txt";

            SimpleFileUploader up = new SimpleFileUploader(this, dev, input, dstFilePath);
            up.start();
        }

       public void uploadSolPicture()
        {
        }

    }
    

}
