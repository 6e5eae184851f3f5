/*
 * Event data carrying one read-only flag, set in the constructor, that tells handlers whether
 * shutdown should be prevented.
 */
using System;



namespace EldaTor
{
    class ShutdownEventArgs : EventArgs
    {
        private bool _prevent_shutdown;
        public bool PreventShutdown
        {
            get { return _prevent_shutdown; }
        }
        public ShutdownEventArgs(bool prevent_shutdown)
        {
            _prevent_shutdown = prevent_shutdown;
        }

    }
}
