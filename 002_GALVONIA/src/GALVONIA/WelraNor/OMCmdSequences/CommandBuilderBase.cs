/*
 * Turns byte sequences into commands and collects each created command in a list that is created
 * on first access. SendSequence checks the length, copies the bytes, builds the command through
 * ProtocolFactory and passes it to CommandCreated. Subclasses can override CommandCreated to
 * change how commands are stored.
 */
using System;
using System.Collections.Generic;
using NLog;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences
{
	/// <summary>
	/// Base class for builders that collect the commands they create in a command list.
	/// </summary>
	class CommandBuilderBase : ICommands
	{
		private Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.OMCmdSequences.CommandBuilder");
		private ICommandList _cmdList = null;

		public CommandBuilderBase()
		{
		}

		public virtual ICommandList CommandList
		{
			get
			{
				// Setting the list to null only resets it; the next read creates a new empty list.
				if (_cmdList == null)
					_cmdList = ProtocolFactory.CreateCommandList();
				return _cmdList;
			}
			set { _cmdList = value; }
		}

		protected internal virtual void CommandCreated(ICommand cmd)
		{
			if (CommandList != null)
				CommandList.Add(cmd);
		}

		public virtual ICommand SendSequence(IList<byte> data)
		{
			byte[] sequence = new byte[data.Count];
			data.CopyTo(sequence, 0);
			return SendSequence(sequence);
		}

		public virtual ICommand SendSequence(params byte[] data)
		{
			if (data.Length > 238)
			{
				string message = "It is only allowed to send telgrams with a length of 238 bytes maximum. Your telegram have a length of "
					+ data.Length.ToString() + " byte.";
				_logger.Error(message);
				throw new ArgumentOutOfRangeException("Telegram length", message);
			}

			// Because of this copy, later changes to the caller's array do not reach the telegram
			// given to the factory.
			byte[] telegram = new byte[data.Length];
			data.CopyTo(telegram, 0);

			_logger.Debug("CommandBuilder.SendSequence start");
			// The hex dump is built only when Info logging is enabled.
			if (_logger.IsInfoEnabled)
				_logger.Info("SendSequence: {0}", GALVONIA.Text.Convert.ToAsciiHex(telegram));

			ICommand cmd = ProtocolFactory.CreateCommand(telegram);
			CommandCreated(cmd);
			_logger.Debug("CommandBuilder.SendSequence end");
			return cmd;
		}
	}
}
