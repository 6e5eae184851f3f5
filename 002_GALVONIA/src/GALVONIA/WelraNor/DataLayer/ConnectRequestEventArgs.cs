/*
 * Carries a connect request's serial port and baud rate, both as the text received, plus the
 * client that sent it, from GALVONIACommServer to ConnectRequest subscribers. The values are fixed
 * when the object is constructed.
 */
using System;

using GALVONIA.Net.Sockets;

namespace GALVONIA.WelraNor.DataLayer
{
    class ConnectRequestEventArgs : EventArgs
    {
        // private variable
        private String _rs232Port;
        private String _baudRate;
        private IRemoteInfo _requester;

        public String RS232Port
        {
            get { return _rs232Port; }
        }

        public String BaudRate
        {
            get { return _baudRate; }
        }

        public IRemoteInfo Requester
        {
            get { return _requester; }
        }

        public ConnectRequestEventArgs(String rs232Port, String baudRate, IRemoteInfo requester)
        {
            _baudRate = baudRate;
            _rs232Port = rs232Port;
            _requester = requester;
        }
    }
}
