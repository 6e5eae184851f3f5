using System;
using GALVONIA.WelraNor.Utils;
using NLog;

namespace GALVONIA.WelraNor.DataLayer
{
    /// <summary>
    /// Implementation class for the IDataClient.
    /// This class is a wrapper and could be used locally in one application.
    /// </summary>
    internal class DataClientImpl : IDataClient
    {
        /// <summary>
        /// This is set once in the constructor. Every send and every event passes through this one
        /// channel.
        /// </summary>
        private IOMComm _directComm = null;

        #region Event declaration for implemented interface IOMCommOut
        /// <summary>
        /// Determines if the receiver is initialised and communication is possible.
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// When an error occured the event is signaled, who ever the error is comming from.
        /// This is somthing like a broadcast of the error.
        /// If you want more information about errors, you must observe the sender.
        /// </summary>
        public event EventHandler<ErrorProviderEventArgs> ErrorProvider;
        #endregion

        #region Event declaration for implemented interface IOMCommIn
        /// <summary>
        /// When a new telegram was received this event is signaled.
        /// The event parameter contains the received telegramm.
        /// </summary>
        public event EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram;

        #endregion

        #region Constructor
        public DataClientImpl(IOMComm directComm)
        {
            _directComm = directComm;
            // These handlers re-raise each event with this wrapper as sender, so subscribers never
            // see the inner channel. The inner channel holds references to these handlers and so
            // keeps this wrapper reachable while it lives.
            directComm.Connected += new EventHandler(directComm_Connected);
            directComm.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(directComm_ErrorProvider);
            directComm.ReceivedTelegram += new EventHandler<ReceivedTelegramEventArgs>(directComm_ReceivedTelegram);
        }

		~DataClientImpl() 
		{
		}
        #endregion

        #region Public methods
        /// <summary>
        /// Wrapper function for application: Connect OMNetwork on local PC
        /// </summary>
        /// <param name="RS232Port">Assign a RS232Port</param>
        /// <param name="baudRate">Assign a BaudRate</param>
        public void ConnectOMNetwork(string RS232Port, GALVONIA_BaudRate baudRate)
        {
            //Could only be used by the DataServerImpl class
            if (_directComm != null)
            {
                // Only a DataServerImpl can open a local network. Any other IOMComm implementation
                // gets a NotSupportedException, even though it can still send and raise events.
                DataServerImpl dataServer = _directComm as DataServerImpl;
                if (dataServer != null)
                {
                    dataServer.ConnectLocalOMNetwork(RS232Port, baudRate);
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            else
            {
                string errorMessage = "ConnectOMNetwork: IOMComm not set";
                // The failure is logged as fatal before throwing, so it is recorded even if a
                // caller catches the exception.
                _logger.Fatal(errorMessage);
                throw new ArgumentNullException(errorMessage);
            }

        }
        #endregion


        #region Public methods for implemented interface IOMCommOut
        /// <summary>
        /// This function sends a message and do not waite for an answer.
        /// </summary>
        /// <param name="tele">The sending telemgram as a ITelegram</param>
        public void Send(ITelegram tele)
        {
            // Forwards directly, with no checks of its own. Exceptions from the inner channel
            // reach the caller unchanged.
            _directComm.Send(tele);
        }
        #endregion

        #region Implemented interface IDisposable
        /// <summary>
        /// Releases the resources used by the DataClientImpl class
        /// </summary>
        public void Dispose()
        {
        }
        #endregion

        #region Private event subscription methods
        /// <summary>
        /// Subcribe directComm event Connected
        /// </summary>
        /// <param name="sender">Event Produzent</param>
        /// <param name="e">Event - Parameter</param>
        private void directComm_Connected(object sender, EventArgs e)
        {
            // With no subscribers the event field is null, and invoking it would throw a
            // NullReferenceException.
            if (Connected != null)
                Connected(this, e);
        }

        /// <summary>
        /// Subcribe directComm event ErrorProvider
        /// </summary>
        /// <param name="sender">Event Produzent</param>
        /// <param name="e">Event - Parameter</param>
        private void directComm_ErrorProvider(object sender, ErrorProviderEventArgs e)
        {
            if (ErrorProvider != null)
                ErrorProvider(this, e);
        }

        /// <summary>
        /// Subcribe directComm event ReceivedTelegram
        /// </summary>
        /// <param name="sender">Event Produzent</param>
        /// <param name="e">Event - Parameter</param>
        private void directComm_ReceivedTelegram(object sender, ReceivedTelegramEventArgs e)
        {
            if (ReceivedTelegram != null)
            {
                // The inner channel's event arguments are passed on as they are, so subscribers
                // receive the same telegram.
                ReceivedTelegram(this, e);
            }
        }
        #endregion

        #region members
        // get standard logger for nlog
        private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.DataLayer.DataClientImpl");
        #endregion
    }
}
