/*
 * Keeps the known devices keyed by serial number and creates them on demand from two inbound
 * streams: classic telegrams from the function layer's IOMComm and Hermes command blocks from its
 * IHermesComm. The constructor subscribes to both streams and to the layer's Connected event.
 * Classic telegrams are ignored until that event has fired, and each Connected drops routing and
 * OMB devices so they can be discovered again. AddNewDevice and RemoveDevice keep the dictionary
 * and the NewDevice and DeviceRemoved events in step, and Dispose disposes every disposable
 * device.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Devices.Classic;
using GALVONIA.WelraNor.Utils.Hermes;
using GALVONIA.WelraNor.OMCmdSequences;

namespace GALVONIA.WelraNor.Devices {
    class DeviceRepository: IDeviceRepository, IDisposable {
        bool _isConnected = false;
        IDeviceFactory _deviceFactory = null;
        IOMComm _comm = null;
        IHermesComm _hermesCommunication = null;
        Dictionary<int, IDevice> _devices = new Dictionary<int, IDevice>();

        internal DeviceRepository( IDeviceFactory deviceFactory, FunctionLayer.IFunctionLayer funcLayer ) {
            System.Diagnostics.Debug.Assert( deviceFactory != null );
            _deviceFactory = deviceFactory;
            this.Comm = funcLayer.Comm;
            this.HermesComm = funcLayer.HermesComm;
            funcLayer.Connected += new EventHandler( funcLayer_Connected );
        }

        private void funcLayer_Connected( object sender, EventArgs e ) {
            _isConnected = true;
            // The values are copied to an array first because removing entries from the dictionary
            // while enumerating it would throw.
            IDevice[] devices = new IDevice[_devices.Count];
            _devices.Values.CopyTo( devices, 0 );
            foreach( IDevice dev in devices ) {
                // remove all OMB and routing devices, since these are to be discovered again
                if( dev is RoutingDevice || dev is OMB ) {
                    _devices.Remove( dev.SerialNumber );
                }
            }
        }

        internal IDeviceFactory DeviceFactory {
            get { return _deviceFactory; }
        }

        #region Communication

        public IOMComm Comm {
            get { return _comm; }
            // Detaches the handler from the previous comm before attaching it to the new one, and
            // does nothing when the same instance is set again; value must not be null.
            private set {
                if( _comm != value ) {
                    if( _comm != null )
                        _comm.ReceivedTelegram -= _input_ReceivedTelegram;
                    _comm = value;
                    _comm.ReceivedTelegram += _input_ReceivedTelegram; 
                }
            }
        }

        public IHermesComm HermesComm {
            get { return _hermesCommunication; }
            // Unlike Comm, there is no same-instance check, so setting the current value again
            // unsubscribes and then resubscribes once.
            private set {
                if( _hermesCommunication != null )
                    _hermesCommunication.Received -= _hermesCommunication_Received;
                _hermesCommunication = value;
                _hermesCommunication.Received += _hermesCommunication_Received;

            }
        }

        // each SOL's connection raises this on its own thread
        private void _hermesCommunication_Received( object sender, CommandBlocksReceivedEventArgs e ) {
            // Only the first batch from an unknown serial is handled here: the SolDevice is
            // created, given its command builder, added, and then handed those blocks. Batches for
            // a serial already present are not forwarded by this handler.
            lock( _devices ) {
                IDevice existingDevice = this[e.SourceId];
                if( existingDevice == null ) {
                    IDevice device = new Hermes.SolDevice( e.SourceId, this.HermesComm );
                    ( (Hermes.HermesDevice) device ).CommandsInterface =  CommandSequenceBuilder.CreateCommandBuilder( device );
                    AddNewDevice( device );
                    ( (Hermes.HermesDevice) device).OnReceived( e.CommandBlocks );
                }
            }
        }

        #endregion

        #region IDeviceRepository Members

        /// <summary>
        /// Returns null instead of throwing for an unknown serial.
        /// </summary>
        public IDevice this[int serialNumber] {
            get {
                if( _devices.ContainsKey( serialNumber ) )
                    return _devices[serialNumber];
                else
                    return null;
            }
        }

        /// <summary>
        /// A live view of the dictionary's keys, not a copy.
        /// </summary>
        internal Dictionary<int, IDevice>.KeyCollection DeviceSerialNumbers {
            get { return _devices.Keys; }
        }


        #endregion

        internal void AddNewDevice( IDevice dev ) {
            // A duplicate serial throws, so callers check the indexer first.
            if( _devices.ContainsKey( dev.SerialNumber ) ) {
                throw new Exception( );
            }
            _devices.Add( dev.SerialNumber, dev );
            // A RoutingDevice gets its back-reference before NewDevice is raised, so handlers
            // already see it linked.
            if( dev is RoutingDevice )
                ( (RoutingDevice) dev ).DevRepo = this;
            if( NewDevice != null )
                NewDevice( this, new DeviceEventArgs( dev ) );
        }

        internal void RemoveDevice( int serialNumber ) {
            if( !_devices.ContainsKey( serialNumber ) )
                throw new Exception( "Cannot remove device with snr=" + serialNumber + "; device is not known." );
            IDevice dev = _devices[serialNumber];
            _devices.Remove( serialNumber );
            // Subscribers receive the device before it is disposed.
            if( DeviceRemoved != null )
                DeviceRemoved( this, new DeviceEventArgs(dev) );
            if( dev is IDisposable )
                ((IDisposable) dev).Dispose();
        }

        void _input_ReceivedTelegram( object sender, ReceivedTelegramEventArgs e ) {
            // Telegrams that arrive before the first Connected are dropped.
            if( _isConnected ) {
                IDevice existingDevice = this[e.Telegram.SerialNumber];
                if( existingDevice != null ) {
                    // Only devices of these four types are checked against the telegram; devices
                    // of other types keep their entry whatever the telegram says.
                    if( existingDevice.DeviceType == GALVONIADeviceType.MAX || 
                        existingDevice.DeviceType == GALVONIADeviceType.DON || 
                        existingDevice.DeviceType == GALVONIADeviceType.UNDEFINED || 
                        existingDevice.DeviceType == GALVONIADeviceType.LEO_2 ) {
                        // make sure that device with sn is really the same device as the sender.
                        GALVONIADeviceType newDeviceType = GALVONIA.WelraNor.Devices.DeviceFactory.GetDeviceType( e.Telegram );
                        if( newDeviceType != GALVONIADeviceType.UNDEFINED && newDeviceType != existingDevice.DeviceType ) {
                            // The stale entry is removed directly, so no DeviceRemoved event fires
                            // and the old device is not disposed; a new device is then created
                            // below. Example: a DON entry receiving a telegram identified as MAX
                            // is replaced.
                            _devices.Remove( e.Telegram.SerialNumber );// remove the device with the wrong type
                            existingDevice = null;
                        }
                    }
                }
                if( existingDevice == null ) {
                    existingDevice = _deviceFactory.CreateDevice( e.Telegram, Comm, Comm );
                    if( existingDevice != null ) {// might be null if we cannot identify device
                        AddNewDevice( existingDevice );
                        System.Diagnostics.Debug.Assert( existingDevice is DeviceImpl );
                        System.Diagnostics.Debug.Assert( e.Telegram is ITelegramType0 );
                        // The power-on telegram that created a classic device is processed again
                        // after NewDevice subscribers have seen the device.
                        ClassicDeviceImpl imp = existingDevice as ClassicDeviceImpl;
                        if( imp != null )
                            imp.ReProcessPowerOnTele( e.Telegram as ITelegramType0 );
                    }
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Devices stay in the dictionary after they are disposed.
        /// </summary>
        public void Dispose( ) {
            foreach( IDevice dev in _devices.Values )
                if( dev is IDisposable )
                    ( (IDisposable) dev ).Dispose( );
        }

        #endregion


        public event EventHandler<DeviceEventArgs> NewDevice;
        public event EventHandler<DeviceEventArgs> DeviceRemoved;
    }

    class DeviceEventArgs : EventArgs {
        IDevice _device;
        
        public DeviceEventArgs( IDevice device ) {
            _device = device;
        }

        public IDevice Device {
            get { return _device; }
        }
    }
}
