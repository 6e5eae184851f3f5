/*
 * Adds SOL behaviour to the Hermes device. On each new-session power-on it records the power-on
 * data and checksums, creates or drops the Bluetooth service according to the reported hardware
 * option, recreates messaging when the client version supports it, and queues the start-session
 * command. Checksums reported later through FileIO replace the power-on values. SolFeatures turns
 * the client version from the power-on data into feature checks.
 */
using System;

using GALVONIA.WelraNor.Utils.Hermes;
using GALVONIA.WelraNor.Hermes;
using System.Diagnostics;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Hermes.Messaging;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Bluetooth;
using GALVONIA.WelraNor.Hermes.FileIO;
using GALVONIA.WelraNor.Hermes.DeviceService;

namespace GALVONIA.WelraNor.Devices.Hermes
{
    class SolDevice : HermesDevice, ISol
    {
        #region local variables

        DeviceEVENTSolPowerOn _pwOnData;
        int _resChecksum;
        int _dataChecksum;
        IBluetooth _bluetooth = null;
        #endregion

        internal SolDevice(int serialNumber, IHermesComm comm)
            : base(GALVONIADeviceType.SOL, serialNumber, comm)
        {

        }

        #region Messaging
        SolFeatures Features
        {
            get { return _features; }
        }

        public IBluetooth Bluetooth
        {
            get { return _bluetooth; }
        }

        /// <summary>
        /// Throws NotSupportedException for clients below MessagingMinVersion instead of returning
        /// null; the features come from the last power-on, so one must have been received.
        /// </summary>
        public IMessaging Messaging
        {
            get
            {
                if (Features.SupportsMessaging)
                    return _messaging;
                else
                    throw new System.NotSupportedException(
                        string.Format("Messaging is not supported by the client. Version {0} or higher is required.",
                            Features.MessagingMinVersion));
            }
        }

        #endregion

        public new IDeviceService DeviceService
        {
            get
            {
                return base.DeviceService;
            }
        }

        /// <summary>
        /// The first power-on always starts a session; after that only a changed SessionID does,
        /// and the cast requires SOL power-on data.
        /// </summary>
        internal override bool IsNewSession(
            DeviceEVENTPowerOn data)
        {
            if (_pwOnData == null) return true;

            return (_pwOnData.SessionID != ((DeviceEVENTSolPowerOn)data).SessionID);
        }

        protected override void ReceivedPowerOnOverride(
            DeviceEVENTPowerOn powerOnData)
        {
            Debug.WriteLine("SolDevice.ReceivedPowerOnOverride");

            // Only SOL power-on data is accepted, since the cast and the fields read below depend
            // on it.
            if (powerOnData == null) throw new ArgumentNullException("data");
            if (powerOnData.DeviceType != HermesDeviceType.SOL) throw new
                InvalidOperationException("A SOL device can only handlo SOL power on invormtion.");


            // Features are set first because the messaging decision below reads them.
            _features = new SolFeatures(powerOnData.Version);

            base.ReceivedPowerOnOverride(powerOnData);

            // Messaging from the previous session is disposed here; it is only replaced when the
            // new client supports messaging.
            if (_messaging != null)
            {
                _messaging.Dispose();
            }

            _pwOnData = (DeviceEVENTSolPowerOn)powerOnData;
            _resChecksum = _pwOnData.ResourceChecksum;
            _dataChecksum = _pwOnData.DataChecksum;
            // FileIO was just recreated for this session, so the handler is attached once to each
            // new FileIO object.
            FileIO.CheckSumReceived += new EventHandler<CheckSumReceivedEventArgs>(fio_CheckSumReceived);

            // The Bluetooth service outlives sessions: it is reset when the option is still
            // reported and disposed when a new power-on no longer reports it.
            if ((_pwOnData.HardwareOptions & HardwareOptions.BluetoothAvailable) != 0)
            {
                if (_bluetooth == null)
                {
                    _bluetooth = ServiceFactory.CreateBluetooth(this);
                }
                else
                {
                    ((BluetoothService)_bluetooth).Reset();
                }               
            }
            else
            {
                if (_bluetooth != null)
                {
                    ((BluetoothService)_bluetooth).Dispose();
                    _bluetooth = null;
                }
            }

            if (Features.SupportsMessaging)
            {
                _messaging = new MessagingImpl(this);
            }

            SetVersion(_pwOnData.Version);
            
            // The start-session command is queued in Commands and goes out with the next Transmit.
            Commands.AddCMDBlock(0, 0, ProtocolFactory.CreateCommand(_pwOnData.BuildStartSessionCommand()));
        }

        void fio_CheckSumReceived(object sender, CheckSumReceivedEventArgs e)
        {
            // Only the paths res and data update a checksum; any other path is ignored.
            if (e.Path == "res") 
                _resChecksum = e.CheckSum;
            else if (e.Path == "data")
                _dataChecksum = e.CheckSum;
        }

        /// <summary>
        /// Returns the value from the power-on message, or the checksum updated by
        /// CheckSumReceived since then.
        /// </summary>
        public int ResourceChecksum
        {
            get { return _resChecksum; }
        }

        public int DataChecksum
        {
            get { return _dataChecksum; }
        }

        /// <summary>
        /// Reads the last power-on data, so it needs a power-on to have been received.
        /// </summary>
        internal override HermesManager.ConnectionType ConnectionType
        {
            get
            {
                return _pwOnData.ConnectionType;
            }
        }

        public override void Dispose()
        {
            if (_bluetooth != null)
            {
                ((BluetoothService)_bluetooth).Dispose();
            }

            if (_messaging != null)
            {
                _messaging.Dispose();
            }

            base.Dispose();
        }

        [Flags]
        internal enum HardwareOptions : uint
        {
            BluetoothAvailable = 0x00000001,
        }

        /// <summary>
        /// Bluetooth decoding runs even when a base service already decoded the block, because |=
        /// does not short-circuit; either success counts.
        /// </summary>
        protected override bool ProcessCommandsBlock(RawCommandBlock block)
        {
            bool decoded = base.ProcessCommandsBlock(block);

            if (_bluetooth != null)
                decoded |= ((BluetoothService)_bluetooth).DecodeReceivedComandBlock(block);

            return decoded;
        }

        #region Features
        SolFeatures _features;
        MessagingImpl _messaging;
        #endregion
    }

    class SolFeatures
    {
        Version _clientVersion;

        public SolFeatures(Version clientVersion)
        {
            _clientVersion = clientVersion;
        }

        #region Messaging

        public Version MessagingMinVersion
        {
            get
            {
                return new Version(1, 0, 10, 2);
            }
        }

        public bool SupportsMessaging
        {
            get { return _clientVersion >= MessagingMinVersion; }
        }
        #endregion
    }
}
