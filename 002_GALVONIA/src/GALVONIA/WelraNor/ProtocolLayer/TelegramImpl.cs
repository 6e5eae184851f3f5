/*
 * Common base for telegrams that holds the target serial number and a command list. Encoding, XML
 * serialization, validity checks and splitting are left to subclasses.
 */
using System.Collections.Generic;
using System.Xml;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.ProtocolLayer
{
    abstract class TelegramImpl : ITelegram
    {
        private NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.ProtocolLayer.TelegramImpl");

        private int _serialNumber = 0;
        private ICommandList _commandList = null;

        public TelegramImpl()
        {
        }

        public TelegramImpl(int serialNumber)
            : this()
        {
            _serialNumber = serialNumber;
        }

        #region ITelegram Members

        public virtual int SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
            }
        }

        /// <summary>
        /// Created through ProtocolFactory on first read, so the getter never returns null. Setting
        /// null makes the next read create a new empty list.
        /// </summary>
        public virtual ICommandList Data
        {
            get
            {
                if (_commandList == null)
                    _commandList = ProtocolFactory.CreateCommandList();

                return _commandList;
            }
            set { _commandList = value; }
        }

        public abstract byte[] BuildTelegram();

        #endregion

        #region ISerialization Members

        public abstract bool InitFromXmlNode(XmlElement node);

        public abstract XmlElement ToXmlNode(bool bEncodeBinToBase64);

        #endregion

        /// <summary>
        /// Subclasses decide the size limit; Split in TelegramType0Impl may only be called when
        /// this is false.
        /// </summary>
        public abstract bool IsValid { get; }

        public abstract IList<ITelegram> Split();
    }
}
