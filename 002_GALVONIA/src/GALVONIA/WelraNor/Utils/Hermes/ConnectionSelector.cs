/*
 * Presents several Hermes channels as one: command blocks received on any channel are re-raised
 * with this object as sender, and sends to a device go to the channel it last connected through.
 * When a device connects on one channel, every other channel is told to drop it and the
 * device-to-channel map is updated. Sending to a device that has not connected throws. Start
 * starts only the channels that implement IStartable, and Dispose disposes every channel.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace GALVONIA.WelraNor.Utils.Hermes
{
    internal class ConnectionSelector : IHermesComm, IDisposable, IStartable
    {
        /// <summary>
        /// Copied from the constructor argument, so later changes to the caller's list do not add
        /// or remove channels here.
        /// </summary>
        private List<IHermesCommChannel> _channels;
        private static Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.Utils.Hermes.ConnectionSelector");

        private Dictionary<int, IHermesCommChannel> _deviceChannels = new Dictionary<int, IHermesCommChannel>();

        public ConnectionSelector(IList<IHermesCommChannel> channels)
        {
            // create copy
            _channels = new List<IHermesCommChannel>(channels);

            // register events for enlisted channels
            foreach (IHermesCommChannel channel in _channels)
            {
                channel.ClientConnected += new EventHandler<ClientConnectedEventArgs>(channel_ClientConnected);
                channel.Received += new EventHandler<CommandBlocksReceivedEventArgs>(channel_Received);
            }

        }

        void channel_Received(object sender, CommandBlocksReceivedEventArgs e)
        {
            if (Received != null) Received(this, e);
        }

        void channel_ClientConnected(object sender, ClientConnectedEventArgs e)
        {
            IHermesCommChannel connectedChannel = (IHermesCommChannel)sender;

            // tell all other clients to disconnect the affected client. this way we are sure that no 2 hermes channels handle one client simultaneously.
            foreach (IHermesCommChannel channel in _channels)
            {
                if (channel != connectedChannel) channel.DisconnectClient(e.SerialNumber);
            }

            _logger.Info("Client #{0} connected via {1}; using this channel", e.SerialNumber, connectedChannel);
            // A connect on another channel overwrites the earlier entry; this class never removes
            // entries, so a device stays mapped to its last channel.
            _deviceChannels[e.SerialNumber] = connectedChannel;
        }

        public void Send(int receiverId, IEnumerable<RawCommandBlock> commandBlocks)
        {
            IHermesCommChannel channel;

            // Only devices that raised ClientConnected on some channel are in the map; any other
            // receiverId causes InvalidOperationException.
            if (_deviceChannels.TryGetValue(receiverId, out channel))
            {
                channel.Send(receiverId, commandBlocks);
            }
            else
            {
                throw new InvalidOperationException(string.Format("Client with the serial number {0} is not connected while trying to send", receiverId));
            }

        }

        public event EventHandler<CommandBlocksReceivedEventArgs> Received;

        public void Dispose()
        {
            foreach (IHermesCommChannel channel in _channels)
            {
                channel.Dispose();
            }
        }

        public void Start()
        {
            foreach (IHermesCommChannel channel in _channels)
            {
                IStartable startableInterface = channel as IStartable;

                if (startableInterface != null)
                {
                    startableInterface.Start();
                }
            }
        }
    }

}
