/*
 * Carries a received message text together with the device it came from, both fixed at
 * construction.
 */
using System;

namespace GALVONIA.WelraNor.Hermes.Messaging
{
    internal class ReceivedMessageEventArgs : EventArgs
    {
        #region Fields

        private readonly IHermesDevice _sender;

        private readonly string _message;

        #endregion

        #region Public members

        public string Message
        {
            get { return _message; }
        }

        public IHermesDevice Sender
        {
            get { return _sender; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// MessagingImpl fills sender with its device and message with the text decoded by the
        /// maintenance service.
        /// </summary>
        public ReceivedMessageEventArgs(IHermesDevice sender, string message)
        {
            _sender = sender;
            _message = message;
        }

        #endregion
    }
}
