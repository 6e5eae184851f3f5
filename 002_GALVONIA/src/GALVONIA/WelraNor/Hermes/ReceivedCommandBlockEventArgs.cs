/*
 * Carries one received command block to event handlers, such as the frontend's decoder, through a
 * read-only Block property.
 */
using System;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes
{
    internal class ReceivedCommandBlockEventArgs : EventArgs
    {
        private ICommandBlock _block;
        internal ReceivedCommandBlockEventArgs(ICommandBlock block)
        {
            _block = block;
        }

        public ICommandBlock Block { get { return _block; } }

    }
}
