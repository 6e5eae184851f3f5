/*
 * Routing devices that send host commands and, in maintenance mode after a host login, scan every
 * few seconds for the serial numbers of attached networks. A scan moves the router to
 * REQUESTING_OMB_SNR; until the answer arrives, outgoing telegrams and unrelated incoming ones are
 * queued and replayed afterwards. A host router command moves it to HOST_COMM_IN_PROGRESS, which
 * halts scanning until the router answers. Each scan answer syncs the device repository. Most
 * methods lock this instance because the timer thread and the receive path share the state and the
 * queues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.Utils;
using System.Threading;

namespace GALVONIA.WelraNor.Devices.Classic
{
    /// <summary>
    /// Mirrors all routing devices of the GALVONIA device family
    /// Base class for the routing devices
    /// </summary>
    /// <remarks>This class is a subclass of 
    /// <see cref="ClassicDeviceImpl">ClassicDeviceImpl</see>.
    /// It is implementing all the functionalities for a rouing
    /// device.
    /// </remarks>
    internal class RoutingBase : ClassicDeviceImpl
    {
        #region Member 

        /// <summary>
        /// Must be assigned before a scan answer arrives; the getter asserts it is set.
        /// </summary>
        private DeviceRepository _devRepo = null;
        
        #endregion

        #region constructors
        protected RoutingBase(GALVONIADeviceType devType, int serialNumber, IOMCommOut output, IOMCommIn input) :
            base(devType, serialNumber, output, input, null)
        {
        }
        #endregion

        #region Properties
        internal DeviceRepository DevRepo
        {
            get
            {
                Debug.Assert(_devRepo != null);
                return _devRepo;
            }
            set
            {
                Debug.Assert(value != null);
                _devRepo = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// base.Send is a non-virtual call to ClassicDeviceImpl.Send, so this telegram skips the
        /// state check and queueing in RoutingDevice.Send and leaves the command list untouched.
        /// </summary>
        protected void SendRouterCmdInstr(byte[] data)
        {
            ITelegramType0 tele = ProtocolFactory.CreateTelegramType0(SerialNumber, Type0_Instruction.ROUTER_CMD_INSTR);
            tele.Data.Add(ProtocolFactory.CreateCommand(data));
            base.Send(tele);
        }

        /// <summary>
        /// Makes Transmit() wrap queued commands as a router command, which RoutingDevice.Send
        /// inspects to detect host communication.
        /// </summary>
        protected override Type0_Instruction GetDefaultInstruction()
        {           
            return Type0_Instruction.ROUTER_CMD_INSTR;
        }

        #endregion
    }

    internal class RoutingDevice : RoutingBase, IDisposable
    {
        #region Member

        /// <summary>
        /// Period of the scan timer; the first scan runs immediately because the due time is 0.
        /// </summary>
        internal const int NETWORK_INSPECTION_DELAY_MS = 3000;
                
        private Timer _timerNetInspection;
        /// <summary>
        /// Drives Send and OnReceivedTelegram. IDLE passes everything through;
        /// HOST_COMM_IN_PROGRESS passes output and waits for the router's answer;
        /// REQUESTING_OMB_SNR queues.
        /// </summary>
        private RouterState _stat = RouterState.IDLE;
        /// <summary>
        /// Scanning starts only after a host login has been seen; Dispose resets this flag.
        /// </summary>
        private bool _hostLoginReceived = false;

        #endregion
        
        #region constructors
        protected RoutingDevice(GALVONIADeviceType devType, int serialNumber, IOMCommOut output, IOMCommIn input) :
            base(devType, serialNumber, output, input)
        {                     
            // Maintenance mode starts or stops scanning. Dispose removes this handler again,
            // because a new delegate for the same method and instance compares equal.
            ProtocolFactory.Configuration.MaintenanceModeChanged +=
                new ObjectChangeMonitor<bool>.ModifiedDelegate(Configuration_MaintenanceModeChanged);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            StopNetworkInspection();
            _hostLoginReceived = false;
            ProtocolFactory.Configuration.MaintenanceModeChanged -=
                new ObjectChangeMonitor<bool>.ModifiedDelegate(Configuration_MaintenanceModeChanged);
        }
        #endregion

        #region Methods
        private void RequestOMBSNR()
        {            
            // In this state the overridden Send would queue the request, so it goes out through
            // SendRouterCmdInstr, which bypasses that gate.
            _stat = RouterState.REQUESTING_OMB_SNR;

            if (Commands != null)
            {
                byte[] cmd = {0x81/*Transparent mode receive off*/};
                SendRouterCmdInstr(cmd);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void StartNetworkInspection()
        {
            // The lock and the null check keep repeated calls from creating a second timer.
            if(_hostLoginReceived && _timerNetInspection == null)
                _timerNetInspection = new Timer(DoNetworkInspection, null, 0, NETWORK_INSPECTION_DELAY_MS);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void StopNetworkInspection()
        {
            // Queued telegrams are flushed even when no timer was running.
            if (_timerNetInspection != null)
            {
                _timerNetInspection.Dispose();
                _timerNetInspection = null;
            }
            TransmittMaintenanceBlockedTelegrams();
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. The lock makes it wait for any send or receive
        /// in progress.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DoNetworkInspection(object state)
        {
			Console.WriteLine("DoNetworkInspection " +System.DateTime.Now.ToString());
            // a host command sent since the timer fired waits for its own answer, which a scan would take
            if (_stat == RouterState.IDLE)
                RequestOMBSNR();        
        }

        private void Configuration_MaintenanceModeChanged(object sender, object oldVal, object newVal)
        {
            // newVal carries the new maintenance mode as a boxed bool.
            if ((bool)newVal)
                StartNetworkInspection();
            else
                StopNetworkInspection();
        }

        #region Overrides of OMDeviceClassic

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected override void Send(ITelegramType0 type0Tele)
        {
            Debug.WriteLine("Send _stat=" + _stat);
            // Example: Transmit() with the single command byte 0x05 creates a ROUTER_CMD_INSTR
            // with RawDataLength 1, so the state becomes HOST_COMM_IN_PROGRESS. Bytes 0x00 and
            // 0x01 pass without changing the state. In REQUESTING_OMB_SNR the telegram is queued
            // for a later flush.
            if (_stat == RouterState.IDLE ||
                _stat == RouterState.HOST_COMM_IN_PROGRESS)
            {
                if (type0Tele.Instruction == Type0_Instruction.ROUTER_CMD_INSTR && type0Tele.Data.RawDataLength == 1)
                {
                    if (type0Tele.Data.RawData[0] != 0x00 /*Transparent mode receive on*/ &&
                        type0Tele.Data.RawData[0] != 0x01 /*Transparent mode send on*/)
                    {
                        _stat = RouterState.HOST_COMM_IN_PROGRESS;
                        // StopNetworkInspection flushes the output queue first. With the state now
                        // HOST_COMM_IN_PROGRESS, those telegrams go out before this one.
                        StopNetworkInspection();
                    }
                }
                base.Send(type0Tele);
            }
            else
                _maintenanceBlockOutputBuffer.Enqueue(type0Tele);
        }

        /// <summary>
        /// IDLE: logins are noted, then normal processing runs (version, event, Transmit).
        /// HOST_COMM_IN_PROGRESS: a login only sets the flag; the router's answer returns the state
        /// to IDLE, restarts scanning in maintenance mode and is then processed normally.
        /// REQUESTING_OMB_SNR: only HandleReceivedTelegram runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected override void OnReceivedTelegram(ITelegram telegram)
        {
            if (_stat == RouterState.IDLE)
            {
                HandleReceivedTelegram(telegram);
                base.OnReceivedTelegram(telegram);
            }
            else if (_stat == RouterState.HOST_COMM_IN_PROGRESS)
            {
                Debug.Assert(telegram is ITelegramType0);
                ITelegramType0 tele = (ITelegramType0)telegram;
                Debug.Assert(tele.Instruction == Type0_Instruction.XMT_ROUTER_INSTR ||
                    tele.Instruction == Type0_Instruction.HOST_LOGIN_INSTR);

                if (tele.Instruction == Type0_Instruction.HOST_LOGIN_INSTR)
                    _hostLoginReceived = true;
                else
                {
                    _stat = RouterState.IDLE;
                    if (ProtocolFactory.Configuration.MaintenanceMode)
                        StartNetworkInspection();
                    base.OnReceivedTelegram(telegram);
                }
            }
            else
            {
                HandleReceivedTelegram(telegram);
            }
        }


        #endregion
                
        #region methods handling the telegrams from the devives
        private void HandleReceivedTelegram(ITelegram telegram)       
        {
            Debug.Assert(telegram is ITelegramType0);
            ITelegramType0 tele = (ITelegramType0)telegram;
            // Logins are handled in any state. XMT_ROUTER_INSTR counts as a scan answer only in
            // REQUESTING_OMB_SNR and is otherwise ignored here. Other instructions are queued
            // outside IDLE.
            switch(tele.Instruction)
            {
            case Type0_Instruction.HOST_LOGIN_INSTR:
                HandleHostLoginInstr();
                break;
            case Type0_Instruction.XMT_ROUTER_INSTR: 

                RouterState act = _stat;
                switch(act)
                {
                case RouterState.REQUESTING_OMB_SNR: 
                    HandleOMBSNRAnswer(tele);
                    break;
                }
                break;
            default:
                if (_stat != RouterState.IDLE)
                    _maintenanceBlockInputBuffer.Enqueue(telegram);
                break;
            }
        }

        private void HandleHostLoginInstr()
        {
            _hostLoginReceived = true;
            if (ProtocolFactory.Configuration.MaintenanceMode)
                StartNetworkInspection();
        }

        private void TransmittMaintenanceBlockedTelegrams()
        {
            // Send may queue again if the state changed meanwhile; each telegram queued at the
            // start is taken at most once, so telegrams queued again wait for the next flush.
            int pending = _maintenanceBlockOutputBuffer.Count;
            while (pending-- > 0 && _maintenanceBlockOutputBuffer.Count > 0)
            {
                ITelegramType0 tele = _maintenanceBlockOutputBuffer.Dequeue();
                Send(tele);
            }

            // Received telegrams are replayed through ClassicDeviceImpl processing only, skipping
            // this class's state handling; each replay also triggers Transmit.
            while (_maintenanceBlockInputBuffer.Count > 0)
            {
                ITelegram tele = _maintenanceBlockInputBuffer.Dequeue();
                base.OnReceivedTelegram(tele);
            }
        }

        private void HandleOMBSNRAnswer(ITelegramType0 tele)
        {
            Debug.Assert(tele.Instruction == Type0_Instruction.XMT_ROUTER_INSTR);

            // Only a non-empty answer of even length is accepted; any other answer changes
            // nothing, and the state stays REQUESTING_OMB_SNR.
            if(tele.Data.RawDataLength > 0 && tele.Data.RawDataLength % 2 == 0)
            {
                // We have received a valid answer from a OMB base station
                byte[] data = tele.Data.RawData;
                IList <int> existingNets = new List<int>();
                int netId;

                for(int i = 0; i < data.Length; i = i + 2)
                {
                    // Each byte pair is a little-endian 16-bit serial number; for example, bytes
                    // 0x34 and 0x12 give 0x1234, which is 4660.
                    netId = data[i] + (data[i+1] << 8);
                    existingNets.Add(netId);
                }

                // remove deactivated devices
                int[] removeList = new int[DevRepo.DeviceSerialNumbers.Count];
                // The serial numbers are copied to an array so the repository can be changed while
                // looping.
                DevRepo.DeviceSerialNumbers.CopyTo(removeList, 0);
                int _devSNR;
                foreach (int sn in removeList)
                {
                    _devSNR = sn;
                    // Only network devices are removed; other repository entries are kept whatever
                    // the answer lists.
                    if (DeviceFactory.IsOMNetworkDevice(_devSNR))
                    {
                        if (!existingNets.Contains(_devSNR))
                            DevRepo.RemoveDevice(_devSNR);
                    }
                }

                foreach (int sn in existingNets)
                {
                    _devSNR = sn;
                    if (DevRepo[_devSNR] == null)
                    {
                        // add new device
                        GALVONIADeviceType _type = DeviceFactory.GetNetworkDeviceType(_devSNR);
                        // A listed OMB is created as OMB_SLAVE. New devices share this router's
                        // output and input.
                        if(_type == GALVONIADeviceType.OMB)
                            _type = GALVONIADeviceType.OMB_SLAVE;
                        IDevice _newDev = DevRepo.DeviceFactory.CreateDevice(_type, _devSNR, _output, _input);
                        DevRepo.AddNewDevice(_newDev);
                    }
                }
                
                // The state returns to IDLE before the flush, so queued output passes Send's gate.
                _stat = RouterState.IDLE;
                TransmittMaintenanceBlockedTelegrams();
				Console.WriteLine("_stat = RouterState.IDLE; " +System.DateTime.Now.ToString());			
            }
        }
     
        #endregion

        #endregion

        private enum RouterState
        {
            IDLE = 0,
            HOST_COMM_IN_PROGRESS = 1,
            REQUESTING_OMB_SNR = 2
        }
        /// <summary>
        /// Queues are used only while holding the lock on this instance; the timer thread and the
        /// receive path can both use them.
        /// </summary>
        private Queue<ITelegramType0> _maintenanceBlockOutputBuffer = new Queue<ITelegramType0>();
        /// <summary>
        /// Holds telegrams received during a scan that are neither logins nor router answers, and
        /// replays them in arrival order.
        /// </summary>
        private Queue<ITelegram> _maintenanceBlockInputBuffer = new Queue<ITelegram>();
    }

    /// <summary>
    /// The three router classes differ only in the device type they pass down.
    /// </summary>
    internal class Router : RoutingDevice
    {
        public Router(int serialNumber, IOMCommOut output, IOMCommIn input) :
            base(GALVONIADeviceType.ROUTER, serialNumber, output, input)
        {
        }
    }

    internal class RouterLight : RoutingDevice
    {
        public RouterLight(int serialNumber, IOMCommOut output, IOMCommIn input) :
            base(GALVONIADeviceType.ROUTER_LIGHT, serialNumber, output, input)
        {
        }
    }

    internal class RouterOMT : RoutingDevice
    {
        public RouterOMT(int serialNumber, IOMCommOut output, IOMCommIn input) :
            base(GALVONIADeviceType.ROUTER_OMT, serialNumber, output, input)
        {
        }
    }
}
