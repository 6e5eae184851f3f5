/*
 * Relays text messages and progress values from a device-side connector to any subscribers through
 * two events. The constructor links itself into the given Device, so code holding only the Device
 * reaches this connector through dev.Connector, which is how SolHome subscribes.
 */
using System;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Devices;

namespace EldaTor
{
    class Connector
    {
        public event MessageEventHandler MessageReceived;
        public event ProgressEventHandler ProgressReceived;
        public delegate void MessageEventHandler(Object source, String msg);
        public delegate void ProgressEventHandler(Object source, int value);
        protected Device _eldaTorDevice;

        public Connector(Device dev)
        {
            _eldaTorDevice = dev;
            _eldaTorDevice.Connector = this;
        }

        public virtual void sendMessage(String s)
        {
            // With no subscribers the event is null and the message is dropped.
            if (MessageReceived != null)
            {
                this.MessageReceived(this, s);
            }
        }

        public virtual void sendProgress(int progress)
        {
            if (ProgressReceived != null)
            {
                this.ProgressReceived(this, progress);
            }
        }
    }
}
