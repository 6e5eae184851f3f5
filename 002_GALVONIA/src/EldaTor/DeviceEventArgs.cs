/*
 * Event arguments that carry the one Device an event is about.
 */
using System;

namespace EldaTor
{
    class DeviceEventArgs : EventArgs
    {
        public readonly Device device;
        public DeviceEventArgs(Device device) : base()
        {
            this.device = device;
        }   
    }
}
