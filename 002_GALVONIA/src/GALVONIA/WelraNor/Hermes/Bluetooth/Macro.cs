/*
 * Writes a set of command blocks to the device file system as a numbered macro file, through the
 * device's file IO service. The commands must be assigned through the Commands property before
 * Write is called.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Hermes.FileIO;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    class Macro<CMD_TYPE, CMD_TYPE_IF> : IMacro<CMD_TYPE_IF>
        where CMD_TYPE : ICommandBlockSource, CMD_TYPE_IF
    {
        private IHermesDevice _device;
        private FileIOService _service;
        private CMD_TYPE _commands;

        internal Macro(IHermesDevice device)
        {
           _device = device;
        
           _service = ((HermesDevice)_device).FileIO as FileIOService;            
        }

        #region IMacro<CMD_TYPE> Members

        public  CMD_TYPE_IF Commands
        {
            get
            {
                return _commands;
            }
            set
            {
                _commands = (CMD_TYPE)value;
            }
        }

        public void Write(int macroId)
        {            
            if (macroId < 0 || macroId > 65535)
                throw new Exception(String.Format("macroId out of range:{0}", macroId));

            //for ease
            IList<ICommandBlock> commandBlocks = _commands.CommandBlocks;

            // With no blocks, no file is opened, so an existing macro file stays unchanged.
            if (commandBlocks.Count == 0)
                return;
           
            // Ids from 0 to 65535 are accepted, and the format pads to at least four digits: id 42
            // gives data/printer/0042, and 65535 gives data/printer/65535.
            string fileName = String.Format("data/printer/{0:0000}", macroId);

            //open the file in write erase mode
            using (File file = File.Open(_service.Device, fileName, OpenFileMode.WriteErase))
            {                               
                List<byte> rawdata = new List<byte>();
                
                // A fixed five-byte header comes before the joined raw block data in the file.
                byte[] test = new byte[] { 0x3A, 0x29, 0xA3, 0xC5, 0x01 };
                rawdata.AddRange(test);
               
                foreach (CommandBlock block in commandBlocks)
                {                    
                    rawdata.AddRange(block.RawData);
                }

                file.Write(rawdata);
            }
        }

        #endregion
    }
}
