using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Serialization;
using System.Diagnostics;
using System.Xml;
using NLog;


namespace GALVONIA.WelraNor.ProtocolLayer
{
    /// <summary>
    /// This class represents the general command bytes. The commanddata are
    /// held in an IList of bytes. 
    /// This is the base class for all other command classes.
    /// The command-class must override the RawData property, to identify themself.
    /// </summary>
    internal abstract class CommandImpl : ICommand, ISerialization
    {
        #region Konstruktor and Destructor

        private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.ProtocolLayer.CommandImpl");

        /// <summary>
        /// Holds either a byte[] or any other IList&lt;byte&gt;; RawData copies the latter on each
        /// read.
        /// </summary>
        private IList<byte> _commandData;

        /// <summary>
        /// Creates a new OMDrvCommand-Instance.
        /// </summary>
        public CommandImpl()
        {
            _commandData = new byte[0];
        }

        /// <summary>
        /// Creates a new OMDrvCommand-Instance.
        /// </summary>
        /// <param name="commandData">The byte[] that the will be used to create an OMCommand.</param>
        public CommandImpl(IList<byte> commandData)
        {
            _commandData = commandData;
        }

        ~CommandImpl()
        {
        }

        /// <see cref="GALVONIA.WelraNor.Utils.ICommand.RawData"/>
        public virtual byte[] RawData
        {
            get
            {
                //Return the commandData as byte[]; a list that is not a byte[] is copied into a new array.
                byte[] cmdData = null;

                // A byte[] is returned as is, not copied, so a caller changing it changes the
                // command.
                if (_commandData is byte[])
                {   // if commandData is a byte[]	
                    cmdData = (byte[])_commandData;
                }
                else
                {
                    cmdData = new byte[_commandData.Count];
                    _commandData.CopyTo(cmdData, 0);
                }
                return cmdData;
            }
            set
            {
                _commandData = value;
            }
        }

        /// <see cref="GALVONIA.WelraNor.Utils.ICommand.RawDataLength"/>
        public int RawDataLength
        {
            get
            {
                return RawData.Length;
            }
        }


        /// <summary>
        /// Determines whether the specified Object is equal to the current object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current object.</param>
        /// <returns>TRUE, if the objects are equal, otherwise FALSE </returns>
        public override bool Equals(object obj)
        {
            try
            {
                // Any object that is not ICommand or ICommandList counts as unequal; a failed cast
                // or a short array is caught below and also gives false.
                if (null == obj ||
                    !(
                    obj is ICommand ||
                    obj is ICommandList
                    ))
                    return false;

                ICommand cmd = (ICommand)obj;

                bool ret = false;

                // Commands are equal when their raw bytes match; the type does not matter.
                if (this.RawDataLength == cmd.RawDataLength)
                {
                    ret = true;
                    byte[] thisData = RawData;
                    byte[] objData = cmd.RawData;
                    for (int index = 0; index < thisData.Length; index++)
                    {
                        if (thisData[index] != objData[index])
                        {
                            ret = false;
                            break;
                        }
                    }
                }
                return ret;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a hash code built from the command data.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            int hash = 0;
            int index = 0;

            // Walks the data in four-byte words while more than four bytes remain. Each word
            // replaces hash instead of mixing into it, so only the last full word counts.
            while (index + 4 < _commandData.Count)
            {
                hash = _commandData[index++];
                hash ^= _commandData[index++] << 8;
                hash ^= _commandData[index++] << 16;
                hash ^= _commandData[index++] << 24;
            }

            // The trailing Count % 4 bytes are XORed into the hash, each shifted by 8 bits per
            // position.
            int remainingbytes = _commandData.Count % 4;
            for (index = 0; index < remainingbytes; index++)
            {
                hash ^= _commandData[_commandData.Count - remainingbytes + index] << 8 * index;
            }

            return hash;
        }

        #endregion

        #region ISerialization member implementations

        /// <see cref="GALVONIA.WelraNor.Serialization.ISerialization.InitFromXmlNode(XmlElement)"/>
        public virtual bool InitFromXmlNode(XmlElement node)
        {
            try
            {
                // Base64 is the only form read back here; text written by ToXmlNode as hex does
                // not load through this method.
                _commandData = Convert.FromBase64String(node.InnerText);
                return true;
            }
            catch (Exception e)
            {
                _logger.Fatal("CommandImpl.InitFromXmlNode node=" + node.InnerXml + " Exception=" + e.ToString());
                Debug.Assert(false, "CommandImpl.InitFromXmlNode: " + e.Message);
                return false;
            }
        }

        /// <see cref="GALVONIA.WelraNor.Serialization.ISerialization.ToXmlNode(bool)"/>
        public virtual XmlElement ToXmlNode(bool bEncodeBinToBase64)
        {
            // The element belongs to a throwaway document, so callers have to import it before
            // they append it to their own document.
            XmlDocument dummydoc = new XmlDocument();
            XmlElement ret = dummydoc.CreateElement("cmd");
            if (bEncodeBinToBase64)
                ret.InnerText = Convert.ToBase64String(this.RawData, 0, this.RawDataLength);
            else
            {
                ret.InnerText = Helper.Bytes2HexString(this.RawData);
            }
            return ret;
        }

        #endregion
    }
}
