/*
 * Generic base for a Bluetooth job. It holds a typed command source, moves the queued command
 * blocks into the device's command list on Transmit, and raises the Completed and job-closed
 * events for the owning printer and for clients. Subclasses report results through OmCompleted and
 * extend OnJobClose, and Close is the public way to close a job.
 */
using System;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Hermes.FileIO;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    class Job<CMD_TYPE, CMD_TYPE_IF, RESULT_TYPE>  
        : IJob<CMD_TYPE_IF, RESULT_TYPE>
        where RESULT_TYPE : EventArgs
       where CMD_TYPE :  ICommandBlockSource, CMD_TYPE_IF
    {

        IHermesDevice _device;
        CMD_TYPE _commands;

        protected BeltPrinter _printer;

        /// <summary>
        /// backin variable for <see cref="Completed"/>
        /// </summary>
        EventHandler<RESULT_TYPE> _completed;
        /// <summary>
        /// backin variable for <see cref="JobClosedEventHandler"/>
        /// </summary>
        EventHandler _jobClosedEventHandler;
        
        internal Job(BeltPrinter printer, IHermesDevice device, IBTService btService)
        {
            this._printer = printer;
            this._device = device;
        
        }

        #region IJob<CMD_TYPE_IF,RESULT_TYPE> Members

        public void Close()
        {
            OnJobClose();
        }

        public CMD_TYPE_IF Commands
        {
            get
            {
                return _commands;                
            }
            // The setter casts to the concrete command type, so a value that implements only the
            // interface fails with an invalid cast exception.
            internal set
            {
                _commands = (CMD_TYPE)value;
            }
        }

        public event EventHandler<RESULT_TYPE> Completed
        {
            add
            {
                _completed += value;
            }
            remove
            {
                _completed -= value;
            }
        }

        #endregion


        /// <summary>
        /// Copies every queued block into the device command list and then empties the source list,
        /// so the next call does not send the same blocks again. An empty list adds nothing.
        /// </summary>
        internal void Transmit()
        {
            foreach (CommandBlock block in _commands.CommandBlocks)
            {
                _device.Commands.CommandList.Add(block);
            }
            
            _commands.CommandBlocks.Clear();
        }



        #region IJob<IBeltPrinterCommands,RESULT_TYPE> Members

        internal event EventHandler JobClosedEventHandler
        {
            add
            {
                _jobClosedEventHandler += value;
            }
            remove
            {
                _jobClosedEventHandler -= value;
            }
        }

        /// <summary>
        /// Called by Close. It raises the closed event, which the belt printer uses to forget its
        /// running job.
        /// </summary>
        internal virtual void OnJobClose()
        {
            if (_jobClosedEventHandler != null)
            {
                _jobClosedEventHandler(this, EventArgs.Empty);
            }
        }
        #endregion



        protected void OmCompleted(RESULT_TYPE e)
        {
            if (_completed != null)
                _completed(this, e);
        }

    }
}
