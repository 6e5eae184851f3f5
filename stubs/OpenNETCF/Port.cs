// Stand-in for the OpenNETCF.IO.Serial library (Windows CE serial port), of which the project holds
// only Constants.cs: Port, Port.CommEvent, BasicPortSettings and BaudRate with the members that
// GALVONIA's ProtocolFramer and ProtocolFactory call. ProtocolFactory takes this path only on
// PlatformID.WinCE; the port here runs on System.IO.Ports.SerialPort, 8N1.
using System;

namespace OpenNETCF.IO.Serial
{
    /// <summary>
    /// Baud rates; the values are the rates, as GALVONIA_BaudRate is cast onto them.
    /// </summary>
    internal enum BaudRate
    {
        CBR_9600 = 9600,
        CBR_19200 = 19200,
        CBR_38400 = 38400,
        CBR_57600 = 57600,
        CBR_115200 = 115200,
    }

    internal class BasicPortSettings
    {
        public BaudRate BaudRate = BaudRate.CBR_19200;
    }

    internal class Port : IDisposable
    {
        public delegate void CommEvent();

        /// <summary>Raised when bytes wait in the input buffer.</summary>
        public event CommEvent DataReceived;

        private System.IO.Ports.SerialPort _port;

        public Port(string portName, BasicPortSettings settings)
        {
            _port = new System.IO.Ports.SerialPort(portName.TrimEnd(':'));
            Settings = settings;
            _port.DataReceived += delegate
            {
                CommEvent handler = DataReceived;
                if (handler != null && _port.BytesToRead >= RThreshold)
                    handler();
            };
        }

        public BasicPortSettings Settings
        {
            get { return _settings; }
            set { _settings = value; _port.BaudRate = (int)value.BaudRate; }
        }
        private BasicPortSettings _settings;

        /// <summary>Number of received bytes that raises DataReceived.</summary>
        public int RThreshold { get; set; }

        /// <summary>Kept for the callers; sending is not reported.</summary>
        public int SThreshold { get; set; }

        /// <summary>The bytes received so far, taken out of the input buffer.</summary>
        public byte[] Input
        {
            get
            {
                if (!_port.IsOpen)
                    return new byte[0];
                byte[] data = new byte[_port.BytesToRead];
                int read = _port.Read(data, 0, data.Length);
                Array.Resize(ref data, read);
                return data;
            }
        }

        /// <summary>Writes the bytes to the line.</summary>
        public byte[] Output
        {
            set { _port.Write(value, 0, value.Length); }
        }

        public bool IsOpen
        {
            get { return _port.IsOpen; }
        }

        public bool Open()
        {
            if (!_port.IsOpen)
                _port.Open();
            return _port.IsOpen;
        }

        public bool Close()
        {
            if (_port.IsOpen)
                _port.Close();
            return true;
        }

        public void Dispose()
        {
            _port.Dispose();
        }
    }
}
