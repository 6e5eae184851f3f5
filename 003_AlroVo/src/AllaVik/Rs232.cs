/*
 * Holds one static serial port, hands every received byte to
 * ZalmetroProtocol.appendInputDataToBuffer and writes outgoing telegram bytes. Bytes reach the
 * reader by two paths, the DataReceived event and a 20 ms polling timer, and both end in
 * comPort_DataReceived. Setting ComPort opens the port, and Close detaches, disposes and clears
 * it.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using AlroVo;

namespace AllaVik
{
    /// <summary>
    /// manages com-port. passes inputdata to ZalmetroProtocol.appendInputDataToBuffer
    /// </summary>
    class Rs232
    {
        static private SerialPort _comPort = null;
        static public SerialPort ComPort
        {
            get
            {
                return Rs232._comPort;
            }
            // The handler is attached before Open. If Open throws, the handler is detached again,
            // the message goes to lastError and the previously stored port stays in place.
            set
            {
                value.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(comPort_DataReceived);
                try
                {
                    value.Open();
                    Rs232._comPort = value;
                }
                catch (Exception e)
                {
                    _lastError = e.Message;
                    value.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(comPort_DataReceived);
                    return;
                }                
            }
        }

        public static void Close()
        {
            // Taking the lock keeps a poll tick from reading the port while it is being closed and
            // disposed.
            lock (lockObject)
            if (Rs232._comPort != null)
            {
                Rs232._comPort.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(comPort_DataReceived);
                Rs232._comPort.Close();
                Rs232._comPort.Dispose();
                Rs232._comPort = null;
            }
        }

        static private string _lastError = "";

        static public string lastError
        {
            get
            {
                return _lastError;
            }
        }

        /// <summary>
        /// Close, the poll timer and the read handler all use this lock. Monitor locks are
        /// reentrant, so the handler's nested lock inside a poll tick does not deadlock.
        /// </summary>
        static Object lockObject = new Object();

        // Mono never raises DataReceived: a poll hands waiting bytes to the same handler.
        static System.Threading.Timer _poll = new System.Threading.Timer(delegate
        {
            lock (lockObject)
                try
                {
                    if (_comPort != null && _comPort.BytesToRead > 0)
                        comPort_DataReceived(_comPort, EventArgs.Empty);
                }
                catch (System.IO.IOException e)
                {
                    // the line is gone (device unplugged): nothing to read until the port is reopened
                    _lastError = e.Message;
                }
        }, null, 20, 20);
        /// <summary>
        /// whenever some data is received via the serial port, this method is called.
        /// it writes the data into a buffer
        /// </summary>
        public static void comPort_DataReceived(object sender, EventArgs e)
        {
            
            if (Rs232._comPort != null)
            {
                lock (lockObject)
                {                    
                    // The buffer is sized to the bytes waiting right now, and bytes that arrive
                    // later are picked up by the next event or poll.
                    byte[] buffer = new byte[_comPort.BytesToRead];
                    int numBytes = _comPort.Read(buffer, 0, buffer.Length);
                    ZalmetroProtocol.appendInputDataToBuffer(buffer);
                }
            }
        }


        public static void sendBytes(byte[] tele)
        {
            ByteArray.debug("Write: ", tele);
            ZalmetroLog.WriteLine(ByteArray.getDebugStringFromByteArray("rs232write: ", tele));
            // Requires an open port: ComPort must have been set successfully, and Close must not
            // have been called since.
            Rs232._comPort.Write(tele, 0, tele.Length);
        }
    }
    
}
