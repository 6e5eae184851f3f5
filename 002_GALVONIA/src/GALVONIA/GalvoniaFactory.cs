namespace GALVONIA
{
    /// <summary>
    /// Hands out the process-wide message transmitter: whatever one part rises, every listener
    /// on <see cref="IMessageSource.Message"/> receives.
    /// </summary>
    internal static class GalvoniaFactory
    {
        private static readonly MessageTransmitter _globalMessageTransmitter = new MessageTransmitter();

        public static IMessageTransmitter GetGlobalMessageTransmitter()
        {
            return _globalMessageTransmitter;
        }

        private class MessageTransmitter : IMessageTransmitter, IMessageSource
        {
            public event MessageEventHandler Message;

            public void RiseMessage(object sender, MessageEventArgs e)
            {
                MessageEventHandler handler = Message;
                if (handler != null)
                    handler(sender, e);
            }
        }
    }
}
