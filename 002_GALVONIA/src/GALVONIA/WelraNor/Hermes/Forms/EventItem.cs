/*
 * Holds one event action as a command block plus a Target saying whether it runs on the client or
 * the host. Both constructors start with Target set to Client, and any later change to Target goes
 * through a change monitor whose callback sets IsModified. GetCommands wraps the block's raw data
 * behind the add-action command id and the target byte so EventActions can send it.
 */
using System.Collections.Generic;
using GALVONIA.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Commands;
namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal class EventItem : CommandBlock
	{
        public enum EventTarget : byte { Client = 0, Host = 1 }

        private ObjectChangeMonitor<EventTarget> _target;

		public EventItem()
		{
			_cmdList = ProtocolFactory.CreateCommandList(227);
			_target = new ObjectChangeMonitor<EventTarget>(
					new ObjectChangeMonitor<EventTarget>.ModifiedDelegate(OnModified),
					EventTarget.Client);
			
		}

		public EventItem(HermesService service, int id, ICommandList cmds)
		{
			_cmdList = ProtocolFactory.CreateCommandList(227);
			ID = id;
			Service= service;
			this.Commands.Add(cmds);
			
			
			_target = new ObjectChangeMonitor<EventTarget>(
				new ObjectChangeMonitor<EventTarget>.ModifiedDelegate(OnModified),
				EventTarget.Client);
		}


		/// <summary>
		/// Gets or sets the target of the event action in the server
		/// </summary>
		public EventTarget Target
		{
			get { return _target.Value; }
			set { _target.Value = value; }
		}

		private void OnModified(object sender, object oldVal, object newVal)
		{
			IsModified = true;
		}		

		/// <summary>
		/// Output layout is addActionCmd, the target byte, then RawData; with target Host and four
		/// bytes of raw data the command is six bytes long.
		/// </summary>
		internal ICommand GetCommands(HermesFrontendCommand addActionCmd)
		{
			List<byte> cmd = new List<byte>(RawDataLength + 1);

			cmd.Add((byte)addActionCmd);
			cmd.Add((byte)Target);
			cmd.AddRange(RawData);

            return ProtocolFactory.CreateCommand(cmd);
		}
	}
}
