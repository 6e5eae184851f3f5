using System;
using System.Collections.Generic;
using System.Text;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Utils.Hermes
{
    /// <summary>
    /// A commmand Block is a part of a hermes data packet that is addressed to a specific service.
    /// It is never directly sent to the device, but is used to be packetized by the BlockPacketizer.
    /// </summary>
    internal class RawCommandBlock
    {
        private int _serviceId;
        private int _address;
        private IList<byte> _data;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serviceId">The ID of the service that should receive that data</param>
        /// <param name="address">the service internal address of the receiver, for example a specific menu</param>
        /// <param name="data">the actual data</param>
        public RawCommandBlock(int serviceId, int address, IList<byte> data)
        {
            _serviceId = serviceId;
            _address = address;
            // The list is kept as given, not copied.
            _data = data;
        }

        /// <summary>
        /// The ID of the service that should receive that data.
        /// </summary>
        public int ServiceId
        {
            get
            {
                return _serviceId;
            }
        }

        /// <summary>
        /// the service internal address of the receiver, for example a specific menu
        /// </summary>
        public int Address
        {
            get
            {
                return _address;
            }
        }

        /// <summary>
        /// the actual data
        /// </summary>
        public IList<byte> Data
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// returns the command block formated as human readable string.
        /// </summary>
        /// <returns>Get a readable string for the commands block.</returns>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append("CommandBlock: SID = 0x");
            str.Append(_serviceId.ToString("X"));
            str.Append("; Address = 0x");
            str.Append(_address.ToString("X"));
            str.Append("; Data =");
            foreach (byte b in _data)
            {
                str.Append(' ');
                str.Append(b.ToString("X02"));
            }
            return str.ToString();
        }
        
        /// <summary>
        /// Use this method to create a RawCommandBlock from a specified array of bytes.
        /// </summary>
        /// <param name="data">the bytes which should be transformed into one or more command blocks.</param>
        /// <param name="start">the first index of the byte which should be parsed.</param>
        /// <param name="size">the number of byte which should be used.</param>
        /// <returns>a list of all commandBlocks which was within the given byte-stream.</returns>
        /// <example>
        /// Example for using this method:
        ///  public void DecodeReceived
        ///  {
        ///      -- used when receiving ESC message about hermes command block transfer
        ///      -- returns up to 128 command blocks 
        ///      byte[] telegram = new byte[e.frame.dataLength - 2];
        ///      for (i = 2; i < e.frame.dataLength - 2; i++) telegram[i - 2] = e.frame.data[i];
        ///      
        ///      -- transfer the command blocks to H/W ctrl
        ///      IEnumerable<RawCommandBlock> BlocksRaw = RawCommandBlock.GetCommandBlocks(telegram);
        ///      
        ///      foreach (RawCommandBlock block in BlocksRaw)
        ///      {      
        ///          -- filter-out frame commands, version request, show screen, clear screen, and parse the received data as any other data
        ///           DecodeReceivedCommandBlock(block);
        ///      }
        ///  }
        /// </example>
        internal static IList<RawCommandBlock> GetCommandBlocks(IList<byte> data, int start, int size)
        {
            List<RawCommandBlock> blocks = new List<RawCommandBlock>();
            int i = start;
            // size counts the bytes from start, so the loop ends at the absolute index start + size;
            // the telegram overload passes RawDataLength - start, which reaches the end of the data.
            while (i < start + size)
            {
                if (start + size - i < 4)
                {
                    throw new System.InvalidOperationException("Data too small for command block");
                }
                // parse block header
                int sid = data[i];
                // The length byte counts the 2 address bytes plus the data; a length under 2 or
                // one running past the buffer throws.
                int length = data[i + 1];
                if (length < 2 || i + 2 + length > data.Count)
                {
                    throw new System.InvalidOperationException("Invalid command block length");
                }
                // The address is read little-endian from 2 bytes.
                int address = data[i + 2] | (data[i + 3] << 8);
                // create data view
                DataView blockData = new DataView(data, i + 4, length - 2);

                RawCommandBlock block = new RawCommandBlock(sid, address, blockData);
                blocks.Add(block);

                // Moves past the service-ID and length bytes plus length, e.g. 2 + 12 = 14 bytes.
                i += length + 2;
            }
            return blocks;
        }

        /// <summary>
        /// Use this method to create a RawCommandBlock from a specified array of bytes.
        /// </summary>
        /// <param name="tele">the bytes which should be transformed into one or more command blocks.</param>
        /// <returns>a list of all commandBlocks which was within the given byte-stream.</returns>
        /// <example>
        /// Example for using this method:
        ///  public void DecodeReceived
        ///  {
        ///      -- used when receiving ESC message about hermes command block transfer
        ///      -- returns up to 128 command blocks 
        ///      byte[] telegram = new byte[e.frame.dataLength - 2];
        ///      for (i = 2; i < e.frame.dataLength - 2; i++) telegram[i - 2] = e.frame.data[i];
        ///      
        ///      -- transfer the command blocks to H/W ctrl
        ///      IEnumerable<RawCommandBlock> BlocksRaw = RawCommandBlock.GetCommandBlocks(telegram);
        ///      
        ///      foreach (RawCommandBlock block in BlocksRaw)
        ///      {      
        ///          -- filter-out frame commands, version request, show screen, clear screen, and parse the received data as any other data
        ///           DecodeReceivedCommandBlock(block);
        ///      }
        ///  }
        /// </example>
        [Obsolete("This version shopuld be removed after the switch has been completed. Move it to the RF specific class. It has nothing to do with general hermes")]
        internal static IList<RawCommandBlock> GetCommandBlocks(ITelegramType0 tele)
        {
            switch (tele.Instruction)
            {
                case Type0_Instruction.HERMES_DATA_INSTR:
                {
                    // The data is parsed after a 1-byte prefix for data telegrams and after a
                    // 3-byte prefix for power-on telegrams.
                    return GetCommandBlocks(tele.Data.RawData, 1, tele.Data.RawDataLength - 1);
                }
                case Type0_Instruction.GALVONIA_POWER_ON_INSTR:
                {
                    return GetCommandBlocks(tele.Data.RawData, 3, tele.Data.RawDataLength - 3);
                }
            }
            // return an empty list for all other instruction types
            return new List<RawCommandBlock>();
        }
    }
}
