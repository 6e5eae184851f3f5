using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Utils.Hermes
{
    /// <summary>
    /// Helper-class to create hermes messages.
    /// </summary>
    internal class BlockPacketizer
    {
        private Queue<RawCommandBlock> _blocks = new Queue<RawCommandBlock>();

        /// <summary>
        /// Queues a command block so that it will be sent to the device within the next packet.
        /// </summary>
        /// <param name="block">the command block to enqueue</param>
        public void Enqueue(RawCommandBlock block)
        {
            _blocks.Enqueue(block);
        }

        /// <summary>
        /// Queues a list of command blocks.
        /// </summary>
        /// <param name="blocks">the list of blocks to enqueue</param>
        public void Enqueue(IEnumerable<RawCommandBlock> blocks)
        {
            foreach (RawCommandBlock block in blocks)
            {
                Enqueue(block);
            }
        }

        /// <summary>
        /// Returns whether the queue is empty
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return _blocks.Count == 0;
            }
        }

        /// <summary>
        /// Adds the data for the next packet, adds nothing if the queue is empty.
        /// </summary>
        /// <param name="packetData">The list where the method should add its data.</param>
        /// <param name="maxSize">the maximum amount of bytes which could be added.</param>
        public void GetPacket(List<byte> packetData, int maxSize)
        {
            // iterate as long as there are command blocks available and the size limit for the packet is not reached
            int commandBlockDataSize = 0;
            // -1 cannot equal a real service ID or address, so the first block always opens a new
            // block header.
            int lastIdInPacket = -1;
            int lastAddressInPacket = -1;
            int lastSizeIndex = -1;
            while (!IsEmpty)
            {
                RawCommandBlock block = _blocks.Peek();

                bool createNewCommandBlock = (lastIdInPacket!=block.ServiceId || lastAddressInPacket!=block.Address);
                int commandBlockSize = block.Data.Count;
                // The size byte in the header holds at most 255, so a block that would pass that
                // gets a new header even for the same target.
                if (!createNewCommandBlock && (commandBlockSize + commandBlockDataSize)>255)
                {
                    createNewCommandBlock = true;
                }
                if (createNewCommandBlock)
                    commandBlockSize += 4;
                // Blocks are never split; one that does not fit stays queued for the next packet.
                // One larger than maxSize on its own is never sent.
                if (packetData.Count + commandBlockSize > maxSize)
                {
                    break;
                }

                if (createNewCommandBlock)
                {
                    if (lastSizeIndex >= 0)
                    {
                        // The size of the block just finished is written into its placeholder
                        // byte.
                        packetData[lastSizeIndex] = (byte)commandBlockDataSize;
                    }

                    // The size counts the 2 address bytes plus the data, e.g. 2 + 10 data bytes =
                    // 12.
                    commandBlockDataSize = 2;
                    // add new command block
                    packetData.Add((byte)block.ServiceId);
                    lastSizeIndex = packetData.Count;
                    packetData.Add(0);
                    packetData.Add((byte)(block.Address & 0xFF));
                    // The address is written little-endian; only its low 16 bits are kept.
                    packetData.Add((byte)((block.Address & 0xFF00) >> 8));

                    lastIdInPacket = block.ServiceId;
                    lastAddressInPacket = block.Address;
                }

                // add data to command block
                packetData.AddRange(block.Data);
                commandBlockDataSize += block.Data.Count;

                // we have done this block
                _blocks.Dequeue();
            }

            // fixate size of last block
            if (lastSizeIndex >= 0)
            {
                packetData[lastSizeIndex] = (byte)commandBlockDataSize;
            }
        }

    }
}
