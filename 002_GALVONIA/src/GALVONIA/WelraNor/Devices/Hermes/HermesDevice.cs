/*
 * Runs each Hermes device on its own event thread, which serialises all work that touches the
 * device: delegates queued by other threads through BeginInvoke, command blocks received from the
 * shared communication object, and the sending of queued commands. Producers add to two lists
 * under _eventSync and signal _eventPending. The thread then wakes, runs the queued delegates and
 * decodes the received blocks. Blocks go through the device service and, once initialised, through
 * the per-session services, after which Transmit runs. A power-on that starts a new session
 * disposes and recreates those services, resets state and raises ReceivedPowerOn; subclasses
 * decide what counts as a new session and can add their own block handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.FileIO;
using GALVONIA.WelraNor.Hermes.Maintenance;
using GALVONIA.WelraNor.Hermes.Diagnostics;
using GALVONIA.WelraNor.Hermes.Resources;
using GALVONIA.WelraNor.Hermes.Data;
using GALVONIA.WelraNor.Utils.Hermes;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Hermes.DeviceService;



namespace GALVONIA.WelraNor.Devices.Hermes
{
    abstract class HermesDevice : DeviceImpl, IHermesDevice
    {
        /// <summary>
        /// Queued delegate call that also serves as the IAsyncResult returned by BeginInvoke; the
        /// event thread runs it, and EndInvoke reads its result or exception.
        /// </summary>
        private class DeviceMethodEntry : IAsyncResult
        {
            private Object _invokeSyncObject = new Object();
            internal Object _retval = null;
            internal Exception _exception = null;
            private Boolean _isCompleted = false;
            private System.Threading.ManualResetEvent _resetEvent = null;
            internal object[] _args;
            internal HermesDevice _caller;
            internal Delegate _method;
            internal Boolean _synchronous;

            internal DeviceMethodEntry(
                HermesDevice caller, 
                Delegate method, 
                object[] args,
                Boolean synchronous)
            {
                _caller = caller;
                _method = method;
                _args = args;
                _synchronous = synchronous;
            }

            internal void Invoke()
            {
                try
                {
                    // Event handlers are called directly, with the first argument as sender or
                    // with the device when no argument is given, so BeginInvoke can take an
                    // EventHandler without a full argument array.
                    if (_method is EventHandler)
                    {
                        
                        if ((_args == null) || (_args.Length < 1))
                        {
                            ((EventHandler)_method)(_caller, EventArgs.Empty);
                        }
                        else
                        {
                            ((EventHandler)_method)(_args[0], EventArgs.Empty);
                        }
                        
                    }
                    else
                    {                       
                        // Other delegates are called through reflection with the argument array as
                        // given, so the arguments must match the delegate's signature or the call
                        // fails and the error is stored.
                        _retval = _method.GetType().GetMethod("Invoke").Invoke(_method, _args);
                    }
                }
                catch (Exception exc)
                {
                    // Reflection wraps the delegate's exception in a TargetInvocationException;
                    // the innermost exception is kept so that EndInvoke rethrows what the delegate
                    // itself threw.
                    _exception = exc.GetBaseException();
                }
                finally
                {
                    // Completion is signalled after a failure as well, so a waiting EndInvoke is
                    // released either way.
                    Complete();
                }
            }

            ~DeviceMethodEntry()
            {
                if (_resetEvent != null)
                {
                    _resetEvent.Close();
                }
            }

            /// <summary>
            /// Marks completion under the same lock that creates the wait handle, so a handle
            /// created before this call is set here and one created after it starts out signalled.
            /// </summary>
            internal void Complete()
            {
                lock (_invokeSyncObject)
                {
                    _isCompleted = true;

                    if (_resetEvent != null)
                    {
                        _resetEvent.Set();
                    }

                }
            }

            #region IAsyncResult Members

            public object AsyncState
            {
                get { return null; }
            }

            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get
                {
                    // The handle is created lazily with double-checked locking; passing
                    // _isCompleted as the initial state covers a request that arrives after
                    // completion.
                    if (_resetEvent == null)
                    {
                        lock (_invokeSyncObject)
                        {
                            if (_resetEvent == null)
                            {
                                _resetEvent = new System.Threading.ManualResetEvent(_isCompleted);
                            }
                        }
                    }

                    return _resetEvent;
                }
            }

            public bool CompletedSynchronously
            {
                // Entries from BeginInvoke are built with synchronous false, so for them this is
                // always false.
                get { return _isCompleted && _synchronous; }
            }

            public bool IsCompleted
            {
                get { return _isCompleted; }
            }

            #endregion
        }

        #region Events 
        public event EventHandler PreTransmit;
        public event EventHandler ReceivedPowerOn;
        /// <summary>
        /// Raised from the event thread when an exception stops the processing of a pass.
        /// </summary>
        internal event EventHandler<ErrorProviderEventArgs> ErrorProvider;
        #endregion

        #region Local variables
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.Devices.Hermes.HermesDevice");
        private bool _isInitialized = false;

        private IHermesComm _comm;
        private IMacros _macros;
        private IFrontend _frontend;
        private IFileIO _fileIO;
        private IMaintenance _maintenance;
        private IDiagnostics _diagnostics;
        private IResources _resources;
        private IData _data;
        private DeviceService _deviceService;

        /// <summary>
        /// Checked at the top of each loop pass; Dispose sets it and signals _eventPending so that
        /// the waiting thread notices.
        /// </summary>
        private volatile bool _stopEventThread = false;
        private Thread _eventThread = null;
        /// <summary>
        /// Auto-reset: several signals before the thread wakes collapse into one wake-up, which is
        /// why each pass drains both queues completely.
        /// </summary>
        private AutoResetEvent _eventPending = new AutoResetEvent(false);
        /// <summary>
        /// Filled by OnReceived on the communication side and drained by the event thread, always
        /// under _eventSync.
        /// </summary>
        private List<RawCommandBlock> _receivedBlocks = new List<RawCommandBlock>();
        /// <summary>
        /// Pending BeginInvoke calls, guarded by _eventSync in the same way as _receivedBlocks.
        /// </summary>
        private List<DeviceMethodEntry> _deviceMethods = new List<DeviceMethodEntry>();

        private object _eventSync = new object();
        #endregion

        #region Constructor / Destructor
        internal HermesDevice(
            GALVONIADeviceType devType, 
            int serialNumber,
            IHermesComm comm)
            : base(devType, serialNumber)
        {
            Debug.WriteLine("HermesDevice.HermesDevice");

            // The thread starts before _comm and the device service are assigned; it sleeps on
            // _eventPending until something is queued.
            _eventThread = new Thread(EventThreadStart);
            _eventThread.Start();
            _comm = comm;
            // Received blocks for every device arrive through this subscription; the handler
            // filters them by source id.
            _comm.Received += _comm_Received;

            _deviceService = new DeviceService(this);
        }

        private void _comm_Received(object sender, CommandBlocksReceivedEventArgs e)
        {
            // Blocks addressed to other devices are ignored; e.g. a block with source id 1234
            // reaches only the device whose serial number is 1234.
            if (e.SourceId == SerialNumber)
                OnReceived(e.CommandBlocks);
        }

        internal virtual void OnReceived(IEnumerable<RawCommandBlock> blocks)
        {
            lock (_eventSync)
            {
                _receivedBlocks.AddRange(blocks);
            }

            // Signalled outside the lock; when the event thread wakes it takes the whole list
            // under the lock.
            _eventPending.Set();
        }
        #endregion

        internal abstract HermesManager.ConnectionType ConnectionType
        {
            get;
        }

        /// <summary>
        /// Decides whether a power-on starts a fresh session and therefore replaces and resets all
        /// services.
        /// </summary>
        internal abstract bool IsNewSession(DeviceEVENTPowerOn data);

        public override bool Transmit()
        {
            _logger.Debug("HermesDevice.Transmit");

            // Commands are sent on the event thread, which also runs the received-block handlers.
            VerifyThread();

            // Callers such as the EldaTor uploaders queue commands from their own thread: the
            // frontend's transfer and the taking and clearing of the list run under the builder's
            // lock, so no command queued meanwhile is lost or cleared unsent.
            IList<RawCommandBlock> blocks = null;
            lock ((object)Commands ?? this)
            {
                if (PreTransmit != null)
                {
                    PreTransmit(this, EventArgs.Empty);
                }
                if (Commands != null)
                {
                    blocks = GetCommandBlocks(Commands);
                    Commands.CommandList = null;
                }
            }
            // An empty result is not sent, but Transmit still reports true.
            if (blocks != null && blocks.Count > 0)
                _comm.Send(SerialNumber, blocks);

            return true;
        }

        /// <summary>
        /// Throws unless the caller is on this device's event thread.
        /// </summary>
        private void VerifyThread()
        {
            if (Thread.CurrentThread != _eventThread)
            {
                throw new InvalidOperationException(
                    "The method must be called from the devices event thread");
            }
        }

        /// <summary>
        /// Flattens the queued commands: each command inside an ICommandBlock becomes one raw block
        /// that carries the block's service and ID, e.g. a block with three commands yields three
        /// raw blocks. Entries that are not blocks are not sent.
        /// </summary>
        IList<RawCommandBlock> GetCommandBlocks(IHermes commands)
        {
            List<RawCommandBlock> blockList = new List<RawCommandBlock>(commands.CommandList.Count);

            foreach (ICommand cmd in commands.CommandList)
            {
                if (cmd is ICommandBlock)
                {
                    ICommandBlock block = (ICommandBlock)cmd;

                    foreach (ICommand c in block.Commands)
                    {
                        RawCommandBlock raw = new RawCommandBlock(block.ServiceByVal, block.ID, c.RawData);

                        blockList.Add(raw);
                    }
                }
            }

            return blockList;
        }

        internal void OnReceivedPowerOn(DeviceEVENTPowerOn data)
        {
            // Power-ons within the same session leave all services and state untouched.
            if (IsNewSession(data))
            {
                // Old services are disposed before their fields are replaced; the frontend is
                // created after the macros because it receives them.
                DisposeServices();

                _resources = ResourcesImpl.GetRessources(this);
                _data = new DataImpl(this);
                _fileIO = ServiceFactory.CreateFileIO(this);
                _macros = ServiceFactory.CreateMacros(this);
                _frontend = ServiceFactory.CreateFrontend((IHermesDevice)this, _macros);
                _maintenance = ServiceFactory.CreateMaintenance(this);
                _diagnostics = ServiceFactory.CreateDiagnostics(this);

                // Reset runs after the new frontend and resources exist, so it resets those and
                // not the disposed ones.
                Reset();

                // Set before the subclass override and the ReceivedPowerOn handlers run, so blocks
                // decoded from then on also reach the new session services.
                _isInitialized = true;

                ReceivedPowerOnOverride(data);

                if (ReceivedPowerOn != null)
                {
                    ReceivedPowerOn(this, EventArgs.Empty);
                }
            }
        }

        protected virtual void ReceivedPowerOnOverride(DeviceEVENTPowerOn powerOnData)
        {
        }

        /// <summary>
        /// Null when the device's command builder is not an IHermes.
        /// </summary>
        public new IHermes Commands
        {
            get { return base.Commands as IHermes; }
        }

        public IMacros Macros
        {
            get { return _macros; }
        }

        public IFrontend Frontend
        {
            get { return _frontend; }
        }

        public IFileIO FileIO
        {
            get { return _fileIO; }
        }

        public IMaintenance Maintenance
        {
            get { return _maintenance; }
        }

        public IDiagnostics Diagnostics
        {
            get { return _diagnostics; }
        }

        public IResources Resources
        {
            get { return _resources; }
        }

        public IData Data
        {
            get { return _data; }
        }

        /// <summary>
        /// May be called from any thread; the delegate runs later on the event thread, and the
        /// returned entry is what EndInvoke expects.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            DeviceMethodEntry entry = new DeviceMethodEntry(this, method, args, false);

            lock (_eventSync)
            {
                _deviceMethods.Add(entry);
            }

            _eventPending.Set();

            return entry;
        }

        public object EndInvoke(IAsyncResult asyncResult)
        {
            DeviceMethodEntry entry = asyncResult as DeviceMethodEntry;

            if (entry == null)
            {
                throw new ArgumentException("Invalid type", "asyncResult");
            }
            if (entry._caller != this)
            {
                throw new ArgumentException("EndInvoke called on other instance than BeginInvoke", "asyncResult");
            }

            // On the event thread, blocking would wait on itself, so the pending queue is run
            // directly; other threads wait on the entry's handle.
            if (!entry.IsCompleted)
            {
                if (Thread.CurrentThread == _eventThread)
                {
                    InvokeAll();
                }
                else
                {
                    WaitHandle handle = entry.AsyncWaitHandle;
                    handle.WaitOne();
                    handle.Close();
                }
            }

            // An exception thrown by the delegate is rethrown here, on the caller's thread.
            if (entry._exception != null)
            {
                throw entry._exception;
            }

            return entry._retval;
        }

        public DeviceService DeviceService
        {
            get { return _deviceService; }
        }

        /// <summary>
        /// Only the concrete Frontend and ResourcesImpl types are reset; other implementations, and
        /// services not yet created, are skipped.
        /// </summary>
        internal void Reset()
        {
            _logger.Debug("HermesDevice.Reset");

            _deviceService.Reset();

            Frontend frontend = Frontend as Frontend;
            if (frontend != null)
                frontend.Reset();

            ResourcesImpl resources = Resources as ResourcesImpl;
            if (resources != null)
                resources.Reset();
        }

        /// <summary>
        /// Disposes the services that are recreated for each session; _data is disposed by Dispose,
        /// and _resources is not disposed here.
        /// </summary>
        private void DisposeServices()
        {
            _logger.Debug("HermesDevice.DisposeServices");

            if (_fileIO != null)
                _fileIO.Dispose();
            if (_macros != null)
                _macros.Dispose();
            if (_frontend != null)
                _frontend.Dispose();
            if (_maintenance != null)
                _maintenance.Dispose();
            if (_diagnostics != null)
                _diagnostics.Dispose();
        }

        /// <summary>
        /// Unsubscribes first so that no new blocks are queued, then stops the event thread,
        /// waiting at most two seconds for it to end.
        /// </summary>
        public virtual void Dispose()
        {
            _comm.Received -= _comm_Received;
            if (_data != null)
                _data.Dispose();

            DisposeServices();

            _stopEventThread = true;
            _eventPending.Set();
            _eventThread.Join(2000);

            GC.SuppressFinalize(this);
        }

        private void EventThreadStart()
        {
            _logger.Info("Event thread for {0} started", this);

            while (!_stopEventThread)
            {
                try
                {
                    // Waits until received data, a queued call or a stop request arrives.
                    _eventPending.WaitOne();

                    // Queued calls run before the received blocks of the same wake-up.
                    InvokeAll();

                    List<RawCommandBlock> blocks;
                    lock (_eventSync)
                    {
                        // A copy is taken under the lock, so decoding runs without holding
                        // _eventSync and does not block OnReceived.
                        blocks = new List<RawCommandBlock>(_receivedBlocks);
                        _receivedBlocks.Clear();
                    }

                    foreach (RawCommandBlock block in blocks)
                    {
                        // The device service always sees a block first; the session services are
                        // tried only after a new-session power-on has initialised them.
                        bool decoded = _deviceService.DecodeReceivedComandBlock(block);

                        if (_isInitialized)
                        {
                            decoded |= ProcessCommandsBlock(block);
                        }

                        // A block that nothing decoded ends this pass: the remaining copied blocks
                        // are dropped, and Transmit is not reached.
                        if (!decoded)
                        {
                            _logger.Error("Received command block for unknown service: {0}", block);
                            throw new InvalidCastException("Received command block for unknown service: " + block.ToString());
                        }
                    }

                    // Sends whatever the handlers and queued calls added to Commands during this
                    // pass.
                    Transmit();
                }
                catch (Exception exc)
                {
                    // After any failure the session services stop receiving blocks until the next
                    // new-session power-on sets this again; the thread itself keeps running.
                    _isInitialized = false;
                    _logger.ErrorException(string.Format("Exception in event thread for {0}", this), exc);

                    if (ErrorProvider != null)
                    {
                        ErrorProvider(this, new ErrorProviderEventArgs(exc));
                    }
                }
            }

            _logger.Info("Event thread for {0} ended", this);
        }

        protected virtual bool ProcessCommandsBlock(RawCommandBlock block)
        {
            // Short-circuit: the first service that claims the block wins, in the order frontend,
            // file IO, diagnostics, maintenance.
            return Frontend.DecodeReceivedComandBlock(block) ||
                FileIO.DecodeReceivedComandBlock(block) ||
                Diagnostics.DecodeReceivedComandBlock(block) ||
                Maintenance.DecodeReceivedComandBlock(block);
        }

        private void InvokeAll()
        {
            List<DeviceMethodEntry> methods;
            lock (_eventSync)
            {
                // Snapshot, so calls queued by the running delegates are left for the next pass,
                // which their own signal triggers.
                methods = new List<DeviceMethodEntry>(_deviceMethods);
                _deviceMethods.Clear();
            }

            foreach (DeviceMethodEntry entry in methods)
            {
                entry.Invoke();
            }
        }
    }
}
