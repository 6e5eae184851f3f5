/*
 * Wraps a device's maintenance service as the messaging interface. It enables messaging, sends
 * messages after a size check, and re-raises received messages with the device attached as sender.
 * Dispose detaches from the maintenance event; after that, both send methods throw
 * ObjectDisposedException.
 */
using System;
using System.Text;
namespace GALVONIA.WelraNor.Hermes.Messaging
{
    internal class MessagingImpl : IMessaging
    {
        #region Fields

        private GALVONIA.WelraNor.Devices.Hermes.HermesDevice _device;

        private bool _isDisposed = false;

        #endregion

        #region Constructor

        internal MessagingImpl(GALVONIA.WelraNor.Devices.Hermes.HermesDevice device)
        {
            _device = device;
            // The subscription lasts until Dispose removes it.
            _device.Maintenance.MessageReceived += new EventHandler<GALVONIA.WelraNor.Hermes.Maintenance.ReceivedMessageEventArgs>(Maintenance_MessageReceived);
        }

        #endregion

        #region HermesMessaging members

        public void EnableMessaging()
        {
 
            if (_isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
            
            _device.Maintenance.EnableMessaging();
        }

        public void SendMessage(string address, string message)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            // Only the message is measured, as UTF-8 bytes against MAX_MESSAGE_SEND_SIZE. For
            // example, 100 two-byte characters need 200 bytes and pass, while 115 need 230 bytes
            // and throw.
            if (Encoding.UTF8.GetByteCount(message) > Maintenance.MaintenanceService.MAX_MESSAGE_SEND_SIZE)
            {
                throw new InvalidOperationException(
                    string.Format("The size of the message must not exceed {0} bytes, but the passed message needs {1} bytes",
                        Maintenance.MaintenanceService.MAX_MESSAGE_SEND_SIZE, Encoding.UTF8.GetByteCount(message)));
            }
            // The send is handed to the device's BeginInvoke instead of calling Maintenance
            // directly.
            _device.BeginInvoke(new SendMessageDelegate(SendMessageInternal), new object[]{address, message});
        }

        public event EventHandler<ReceivedMessageEventArgs> ReceivedMessage;

        #endregion

        #region Event handling

        private void Maintenance_MessageReceived(object sender, GALVONIA.WelraNor.Hermes.Maintenance.ReceivedMessageEventArgs e)
        {
            if (ReceivedMessage != null)
            {
                // Re-wraps the text in this namespace's event args, adding the device as sender.
                ReceivedMessage(this, new ReceivedMessageEventArgs(_device, e.Message));
            }
        }

        #endregion

        private delegate void SendMessageDelegate(string address, string message);
        private void SendMessageInternal(string address, string message)
        {
           _device.Maintenance.SendMessage(address, message);
        }

        internal void Dispose()
        {
            _device.Maintenance.MessageReceived -= Maintenance_MessageReceived;
            _isDisposed = true;
        }
    }
}
