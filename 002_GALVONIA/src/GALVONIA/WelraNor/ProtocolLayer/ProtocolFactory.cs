/*
 * Builds the serial communication stack and the telegram, command-list and command objects for the
 * protocol layer. CreateTeleProcessor makes a ProtocolHandler, gives it a log writer and a
 * communicator from CreateSerialCommunicator, then wraps it in one TeleProcessingImpl returned
 * through both out parameters. The communicator type depends on whether the process runs on
 * Windows CE. Configuration is static, so one OMConfig is shared by all callers until the setter
 * replaces it. Several creation methods log their arguments when debug logging is enabled.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using OpenNETCF.IO.Serial;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Utils.Hermes;

namespace GALVONIA.WelraNor.ProtocolLayer
{
    /// <summary>
    /// Class to create the protocol objects
    /// </summary>
    class ProtocolFactory
    {
        /// <summary>
        /// Statistic group key for serial port send buffer size
        /// Used when sendig a package via serial port.
        /// </summary>
        public const string STATISTIC_GROUP_KEY_SEND_BUF_SIZE = "GALVONIA.ProtocolLayer.Device.SEND_BUF_SIZE";
        /// <summary>
        /// One static logger serves every method of the class.
        /// </summary>
        private static NLog.Logger _logger =NLog.LogManager.GetLogger("GALVONIA.WelraNor.ProtocolLayer.ProtocolFactory");
        #region fields
        /// <summary>
        /// Starts as a fresh OMConfig, so readers get a default object before any setter call.
        /// </summary>
        private static OMConfig _configuration = new OMConfig();
 
 
        #endregion

        ~ProtocolFactory()
        {
        }

        #region Properties
        internal static OMConfig Configuration
        {
            set { _configuration = value; }
            get { return ProtocolFactory._configuration; }
        }

       

        #endregion

        #region Public methods

        /// <summary>
        /// Returns ProtocolFramer with OpenNETCF port settings on Windows CE, and ProtocolFramer20
        /// on any other platform.
        /// </summary>
        internal static ICommunication CreateSerialCommunicator(string serialPort, GALVONIA_BaudRate baudRate)
        {
            _logger.Debug("ProtocolFactory.CreateSerialCommunicator start; serialPort={0}, baudRate={1}",
                serialPort, baudRate);
            ICommunication comm;

            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                BasicPortSettings settings = new BasicPortSettings();
                // The numeric cast keeps the underlying value, so GALVONIA_BaudRate members must
                // have the same values as the OpenNETCF BaudRate members.
                settings.BaudRate = (OpenNETCF.IO.Serial.BaudRate)baudRate;
                comm = new ProtocolFramer(serialPort, settings);
            }
            else
            {
                // Passes the enum's underlying integer as the baud rate instead of a settings
                // object.
                comm = new ProtocolFramer20(serialPort, (int)baudRate);
            }
            _logger.Debug("ProtocolFactory.CreateSerialCommunicator end");
            return comm;
        }


        internal static void CreateTeleProcessor(
            string serialPort
            , GALVONIA_BaudRate baudRate
            , out IOMComm omComm
            , out IHermesCommChannel hermesComm)
        {
            _logger.Debug("ProtocolFactory.CreateTeleProcessor start; serialPort={0}, baudRate={1}",
                serialPort, baudRate);

            ProtocolHandler handler = new ProtocolHandler();
            handler.LogWriter = new OmanTeleLog();

            // The communicator is attached before the handler is wrapped, so TeleProcessingImpl
            // receives a handler that already has its serial framer.
            handler.Communicator = CreateSerialCommunicator(serialPort, baudRate);

            _logger.Debug("ProtocolFactory.CreateTeleProcessor end");

            // A single instance is handed out as both interfaces, so both callers share one
            // handler and one serial port.
            TeleProcessingImpl telep = new TeleProcessingImpl(handler);
            omComm = telep;
            hermesComm = telep;

        }

        #endregion

        #region Creation of objects

        public static ITelegramType0 CreateTelegramType0(int serialNumber, Type0_Instruction instruction)
        {
            // The IsDebugEnabled check skips building the log call when debug output is off.
            if (_logger.IsDebugEnabled) _logger.Debug("ProtocolFactory.CreateTelegramType0 serialNumber={0}, instr={1}",
                serialNumber, instruction);
            return new TelegramType0Impl(serialNumber, instruction);
        }

        public static ITelegramType0 CreateHermesTelegram(int serialNumber)
        {
            if (_logger.IsDebugEnabled) _logger.Debug("ProtocolFactory.CreateHermesTelegram serialNumber={0}",
                serialNumber);
            return new HermesTelegram(serialNumber);
        }

        public static ITelegramType0 CreateTelegramType0(int serialNumber, byte instructionAsValue)
        {
            if (_logger.IsDebugEnabled) _logger.Debug("ProtocolFactory.CreateTelegramType0 serialNumber={0}, instr={1}",
                serialNumber, instructionAsValue);
            return new TelegramType0Impl(serialNumber, instructionAsValue);
        }




        public static ITelegramType0 CreateHermesTelegram()
        {
            return new HermesTelegram();
        }

        public static ITelegramType0 CreateTelegramType0()
        {
            return new TelegramType0Impl();

        }


        public static ICommandList CreateCommandList()
        {
            return new CommandListImpl();
        }

        public static ICommandList CreateCommandList(int maxDataSize)
        {
            return new CommandListImpl(maxDataSize);
        }


        public static ICommand CreateCommand()
        {
            return new BaseCommand();
        }

        public static ICommand CreateCommand(IList<byte> commandData)
        {
            if (_logger.IsDebugEnabled)
            {
                // Capacity allows three characters per byte (up to two hex digits and a space)
                // plus 64 for the prefix; ten bytes reserve 94 characters.
                System.Text.StringBuilder sb = new System.Text.StringBuilder(commandData.Count * 3 + 64);
                sb.Append("ProtocolFactory.CreateCommand data=");
                foreach (byte i in commandData)
                {
                    // "X" gives uppercase hex without padding, so 0x0A appends "A" and 0xFD
                    // appends "FD".
                    sb.Append(i.ToString("X"));
                    sb.Append(' ');
                }
                // An empty list writes no log entry at all.
                if (commandData.Count > 0)
                {
                    // When the first byte is 0xfd, a fixed text is logged in place of the byte
                    // dump.
                    if (commandData[0] == 0xfd)
                        _logger.Debug("ENCRYPTED INFORMATION");
                    else
                        _logger.Debug(sb.ToString());
                }
            }
            return new BaseCommand(commandData);
        }
        #endregion

    }
}
