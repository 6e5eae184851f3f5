/*
 * Builds macro-service command payloads, each a command byte followed by either a path or a 16-bit
 * ID, and queues them with the base class's AddCommand. RunMacro and LoadForm place their
 * AddCommand between two Device.Transmit calls; the path setters and RunPrinterMacro only queue,
 * so their commands wait for whatever transmit comes next.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes
{
#region MacroService

	/// <summary>
	/// Service to define, load and execute macros on the terminal.
	/// </summary>
    internal class Macros : ServiceBase, IMacros
    {
        public Macros(IHermesDevice target)
            : base(target, HermesService.MACROS)
		{
		}

        public void SetMacroResourcePath(string path)
        {
            // Path payloads are a growable list: the command byte goes in first, then
            // CommandBlock.AddPath appends the encoded path after it.
            List<byte> data = new List<byte>();
            data.Add((byte)Forms.HermesMacroCommand.SET_MACRO_RESOURCE_PATH);
            CommandBlock.AddPath(data, path);
            AddCommand(data);
        }

        public void SetPrinterMacroResourcePath(string path)
        {
            List<byte> data = new List<byte>();
            data.Add((byte)Forms.HermesMacroCommand.SET_PRINTERMACRO_RESOURCE_PATH);
            CommandBlock.AddPath(data, path);
            AddCommand(data);
        }

        public void RunMacro(int macroID)
        {
            // The ID is later cast to ushort, so anything outside 0..0xFFFF is rejected rather
            // than wrapped; 70000, for example, would otherwise become 4464.
            if (macroID > 0xFFFF || macroID < 0)
            {
                throw new ArgumentOutOfRangeException("macroID", "Macro IDs must have a range of 0 to 0xFFFF.");
            }
            Device.Transmit();
            // Fixed three-byte payload: command byte at index 0 and the ID written by SetShort
            // starting at index 1.
            byte[] data = new byte[3];
            data[0] = (byte)Forms.HermesMacroCommand.RUN_MACRO;
            CommandBlock.SetShort((ushort)macroID, data, 1);
            AddCommand(data);
            Device.Transmit();
        }

        public void RunPrinterMacro(int macroID)
        {
            if (macroID > 0xFFFF || macroID < 0)
            {
                throw new ArgumentOutOfRangeException("macroID", "Printer Macro IDs must have a range of 0 to 0xFFFF.");
            }
            byte[] data = new byte[3];
            data[0] = (byte)Forms.HermesMacroCommand.RUN_PRINTERMACRO;
            CommandBlock.SetShort((ushort)macroID, data, 1);
            AddCommand(data);
        }

        public void SetFormResourcePath(string path)
        {
            List<byte> data = new List<byte>();
            data.Add((byte)Forms.HermesMacroCommand.SET_FORM_RESOURCE_PATH);
            CommandBlock.AddPath(data, path);
            AddCommand(data);
        }

        public void LoadForm(int formID)
        {
            if (formID > 0xFFFF || formID < 0)
            {
                throw new ArgumentOutOfRangeException("macroID", "Macro IDs must have a range of 0 to 0xFFFF.");
            }
            // Same ID check, payload layout and surrounding Transmit calls as RunMacro, with the
            // LOAD_FORM command byte.
            Device.Transmit();
            byte[] data = new byte[3];
            data[0] = (byte)Forms.HermesMacroCommand.LOAD_FORM;
            CommandBlock.SetShort((ushort)formID, data, 1);
            AddCommand(data);
            Device.Transmit();
        }
    }
#endregion
}
