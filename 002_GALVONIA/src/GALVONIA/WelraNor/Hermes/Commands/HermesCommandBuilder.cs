/*
 * Wraps commands in command blocks addressed by service and target ID, splitting them when they
 * are too large, and records the built blocks in the inherited command list. Each single-command
 * overload puts the command into a one-element list and ends in the list overload. AddCMDBlock
 * builds through these overloads and then adds the result under a lock.
 */
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.Hermes.Commands
{
	/// <summary>
	/// Builds commands needed for a Command Sequence.
	/// </summary>
	class HermesCommandBuilder : CommandBuilderBase, IHermes
	{
		public static ICommand CreateCMDBlock(HermesService serviceID, int targetID, IList<byte> data)
		{
			ICommand cmd = ProtocolFactory.CreateCommand(data);
			return CreateCMDBlock(serviceID, targetID, cmd);
		}

		public static ICommand CreateCMDBlock(HermesService serviceID, int targetID, ICommand cmd)
		{
			ICommandList cmdlist = ProtocolFactory.CreateCommandList();
			cmdlist.Add(cmd);
			return CreateCMDBlock((int)serviceID, targetID, cmdlist);
		}

		public static ICommand CreateCMDBlock(int serviceID, int targetID, ICommand cmd)
		{
			ICommandList cmdlist = ProtocolFactory.CreateCommandList();
			cmdlist.Add(cmd);
			return CreateCMDBlock(serviceID, targetID, cmdlist);
		}


		public static ICommand CreateCMDBlock(int serviceID, int targetID, ICommandList commands)
		{
			// Up to 232 bytes of command data go into one CommandBlock. Beyond that, the commands
			// are spread over several blocks with the same service and target, which are returned
			// together as a command list.
			if (commands.RawDataLength > 232)
			{
				// if more then 232 bytes are sent a composite command is necessary
				ICommandList completeCmdList = ProtocolFactory.CreateCommandList();

				CommandBlock newCmd = new CommandBlock();
				newCmd.ServiceByVal = serviceID;
				newCmd.ID = targetID;
				completeCmdList.Add(newCmd);

				for (int commandIndex = 0; commandIndex < commands.Count; commandIndex++)
				{
					if (commands[commandIndex].RawDataLength > 232)
						throw new System.ArgumentOutOfRangeException("The max. command length in the commandlist is " + 232 + "!");

					// Opens a new block when adding the command would pass 232. For example, if
					// the current block's commands report 200 and the next command reports 40,
					// then 240 exceeds 232 and that command starts a new block; command order is
					// kept.
					if (newCmd.Commands.RawDataLength + commands[commandIndex].RawDataLength > 232)
					{
						// if the command is too large create a commandblock and
						// insert the command 
						newCmd = new CommandBlock();
						newCmd.ServiceByVal = serviceID;
						newCmd.ID = targetID;
						completeCmdList.Add(newCmd);
					}
					newCmd.Commands.Add(commands[commandIndex]);
				}

				return completeCmdList;
			}
			else
			{
				return new CommandBlock(serviceID, targetID, commands);
			}
		}

		/// <summary>
		/// Adds under the lock HermesDevice.Transmit takes the list with.
		/// </summary>
		protected internal override void CommandCreated(ICommand cmd)
		{
			lock (this)
				base.CommandCreated(cmd);
		}

		public ICommand AddCMDBlock(int serviceID, int targetID, ICommand data)
		{
			ICommand cmd = null;
			// A list is passed on as it is, so it does not get wrapped inside another one-element
			// list.
			if (data is ICommandList)
				cmd = CreateCMDBlock(serviceID, targetID, (ICommandList)data);
			else
				cmd = CreateCMDBlock(serviceID, targetID, data);
			this.CommandCreated(cmd);
			return cmd;

		}
	}
}
