using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Utils.Hermes;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes
{
    abstract class ServiceBase : IHermesService
    {
        /// <summary>
        /// contained reference to device
        /// </summary>
        private IHermesDevice _target = null;
        /// <summary>
        /// contained service id
        /// </summary>
        private HermesService _service;

        /// <summary>
        /// Internal Ctor method for Service
        /// </summary>
        /// <param name="target"></param>
        /// <param name="serviceType"></param>
        internal ServiceBase(IHermesDevice target, HermesService serviceType)
        {
            this._target = target;
            this._service = serviceType;
        }

        /// <summary>
        /// A service built this way has no device. Commands would then throw, because it reads
        /// Device.Commands.
        /// </summary>
        internal ServiceBase(HermesService serviceType)
        {
            this._service = serviceType;
        }

        #region IHermesService Members

        public HermesService ServiceType
        {
            get 
            {
                return _service;
            }
        }


        public IHermesDevice Device
        {
            get 
            {
                return _target;
            }
        }

        public virtual IHermes Commands
        {
            get 
            {
                System.Diagnostics.Debug.Assert(this.Device.Commands != null);
                return this.Device.Commands;
            }
        }

        #endregion
        /// <summary>
        /// hook to Getting data
        /// </summary>
        public event EventHandler<ReceivedCommandBlockEventArgs> ReceivedCommandBlock;

        /// <summary>
        /// Decodes a received command block if it belongs to this service
        /// </summary>
        /// <param name="commandBlock"></param>
        public bool DecodeReceivedComandBlock(RawCommandBlock commandBlock)
        {
            // Returning true marks the block as consumed, even when nobody is subscribed.
            if ((HermesService)commandBlock.ServiceId == this.ServiceType)
            {
                    CommandBlock obj = new CommandBlock(commandBlock);
                    if (this.ReceivedCommandBlock != null)
                        this.ReceivedCommandBlock(this, new ReceivedCommandBlockEventArgs(obj));
                    return true;   
            }
            return false;
        }
         /// <summary>
        ///Simplified AddCommand method for all sub classes
        /// </summary>
        /// <param name="cmd"></param>
        protected void AddCommand(Utils.ICommand cmd)
        {
                // Every command is queued under this service's id with sub id 0.
                this.Commands.AddCMDBlock((int)this._service, 0, cmd);
        }
         /// <summary>
        /// <seealso cref="ServiceBase.AddCommand(GALVONIA.WelraNor.Utils.ICommand)"/>       
        /// </summary>
        /// <param name="data"></param>
        protected void AddCommand(IList<byte> data)
        {
            AddCommand(ProtocolLayer.ProtocolFactory.CreateCommand(data))  ;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose only drops subscribers. The device reference stays in place.
            ReceivedCommandBlock = null;
        }

        #endregion
    }
}
