using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Files
{
    /// <summary>
    /// Saves sequence blocks in the terminal: ESC, 0xB8, the sync number, 1 to run the blocks
    /// after saving (else 0), then each block as its length byte and its bytes.
    /// </summary>
    internal class SaveSquenceBlock : CommandImpl, ISaveSequenceBlockCommand
    {
        private ISequenceBlock[] _blocks;

        public SaveSquenceBlock(ISequenceBlock[] blocks) : base()
        {
            _blocks = blocks;
        }

        public byte SyncNumber { get; set; }

        public bool ExecuteAfterSave { get; set; }

        public override byte[] RawData
        {
            get
            {
                List<byte> data = new List<byte>(new byte[] { 27, 0xB8, SyncNumber, (byte)(ExecuteAfterSave ? 1 : 0) });
                foreach (ISequenceBlock block in _blocks)
                {
                    byte[] blockData = block.RawData;
                    data.Add((byte)blockData.Length);
                    data.AddRange(blockData);
                }
                return data.ToArray();
            }
            set { throw new NotSupportedException("SaveSquenceBlock is built from its blocks"); }
        }
    }
}
