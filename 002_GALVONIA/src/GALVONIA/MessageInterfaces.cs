/*
 * Pairs an interface exposing a Message event with one that raises it, both using one handler
 * signature.
 */
namespace GALVONIA {
    internal interface IMessageSource {
        event MessageEventHandler Message;
    }
    internal interface IMessageTransmitter {
        void RiseMessage(object sender, MessageEventArgs e);
    }
    internal delegate void MessageEventHandler(object sender, MessageEventArgs e);
}
