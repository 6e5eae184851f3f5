/*
 * Messaging contract: EnableMessaging, a SendMessage that takes a sender and text, and a
 * ReceivedMessage event.
 */
using System;
using System.Linq;

namespace GALVONIA.WelraNor.Hermes.Messaging
{
    internal interface IMessaging
    {
        void EnableMessaging();
        void SendMessage(string from, string message);

        event EventHandler<ReceivedMessageEventArgs> ReceivedMessage;
    }
}
