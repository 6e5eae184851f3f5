/*
 * Wraps raw bytes as a protocol command by passing them unchanged to
 * ProtocolFactory.CreateCommand.
 */
using System.Collections.Generic;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;


namespace GALVONIA.WelraNor.Hermes.Commands
{
	static class CmdBuilder
	{
		public static ICommand CreateCommand(IList<byte> data)
		{
			return ProtocolFactory.CreateCommand(data);
		}
	}
}
