/*
 * Concrete sealed command type with no behavior of its own; both constructors only forward to
 * CommandImpl.
 */
using System.Collections.Generic;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.ProtocolLayer
{
    sealed class BaseCommand : CommandImpl
    {
        public BaseCommand()
            : base()
        {
        }

        public BaseCommand(IList<byte> commandData)
            : base(commandData)
        {
        }
    }
}
