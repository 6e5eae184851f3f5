/*
 * Sends maintenance commands to a device and turns its replies into events. Each outgoing command
 * is a byte list whose first byte is the command code, queued through Device.Commands.AddCMDBlock
 * under the MAINTENANCE service with a subsystem ID as target. Incoming command blocks are
 * dispatched first by block ID (IOC, setup, messaging) and then by their first byte. A payload is
 * only parsed when the matching event has a subscriber. The small EventArgs classes carry the
 * decoded UID, setup exit mode or message text to those subscribers.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.Hermes.Maintenance
{
    internal class UidReceivedEventArgs : EventArgs 
    {
        private List<byte> m_uid = new List<byte>();
	
        public IList<byte> Uid
        {
            get
            {
                return m_uid;
            }
        }

        /// <summary>
        /// Keeps the list passed in rather than filling the initial empty one.
        /// </summary>
        internal UidReceivedEventArgs(List<byte> uid)
        {
            m_uid = uid;
        }
    }

    internal class SetupExitedEventArgs : EventArgs 
    {
        /// <summary>
        /// Cancelled is only a field initializer; the constructor always overwrites it.
        /// </summary>
        SetupExitModes exitMode = SetupExitModes.Cancelled;
        internal SetupExitedEventArgs(SetupExitModes exitMode)
        {
            this.exitMode = exitMode;
        }
        public SetupExitModes ExitMode
        {
            get
            {
                return exitMode;
            }
        }
    }

    internal class ReceivedMessageEventArgs : EventArgs
    {
        string message = string.Empty;

        internal ReceivedMessageEventArgs(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get
            {
                return message;
            }
        }
    }

    internal class MaintenanceService : ServiceBase, IMaintenance
    {
        #region Constants

        /// <summary>
        /// Used as target IDs for outgoing commands; all but the service ID are also matched
        /// against incoming block IDs.
        /// </summary>
        public const int ServiceSubsystemID = 0;

        public const int IocSubsystemID = 1;

        public const int SetupSubsystemID = 2;

        public const int MessagingSubsystemID = 3;

        /// <summary>
        /// Upper bound in bytes on a message's UTF-8 text, checked by the messaging wrapper before
        /// it calls SendMessage.
        /// </summary>
        public const int MAX_MESSAGE_SEND_SIZE = 229;

        #endregion Constants

        internal MaintenanceService(IHermesDevice target) 
            :base(target, HermesService.MAINTENANCE)
        {
            // Subscribed once in the constructor, so replies are decoded for the whole life of the
            // service.
            ReceivedCommandBlock += new EventHandler<ReceivedCommandBlockEventArgs>(MaintenanceService_ReceivedCommandBlock);
        }

        void MaintenanceService_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
        {
            if (e.Block.ID == IocSubsystemID)
            {
               
                switch (e.Block.Commands.RawData[0])
                {
                    case (byte)HermesMaintenanceCommand.GetUid:
                        if (UidReceived != null)
                        {
                            List<byte> uid = new List<byte>();
                            // Reply layout is [GetUid][length][length bytes of UID]; with length
                            // 12 the loop copies bytes 2 through 13.
                            int uidLength = e.Block.Commands.RawData[1];
                            for (int i = 2; i < uidLength + 2; i++)
                                uid.Add(e.Block.Commands.RawData[i]);
                            UidReceived(this, new UidReceivedEventArgs(uid));
                        }
                        break;
                }
            }
            else if (e.Block.ID == SetupSubsystemID)
            {
                switch (e.Block.Commands.RawData[0])
                {
                    case (byte)HermesMaintenanceCommand.SetupExited:
                        if (SetupExited != null)
                            SetupExited(this, new SetupExitedEventArgs((SetupExitModes)e.Block.Commands.RawData[1]));
                        break;
                    case (byte)HermesMaintenanceCommand.SetMarker:
                        break;
                }
            }
            else if (e.Block.ID == MessagingSubsystemID)
            {
                switch (e.Block.Commands.RawData[0])
                {
                    case (byte)HermesMaintenanceCommand.ReceiveMessage:
                        if (MessageReceived != null)
                        {
                            int bytesConsumed;
                            // The text starts right after the command byte; the consumed byte
                            // count is not used.
                            string msg = CommandBlock.GetText(e.Block.Commands.RawData, 1, out bytesConsumed);
                            MessageReceived(this, new ReceivedMessageEventArgs(msg));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Every send goes through here, so all maintenance commands carry the MAINTENANCE service
        /// ID with the subsystem as target.
        /// </summary>
        void SendCommand(List<byte> data, int targetId)
        {
            Device.Commands.AddCMDBlock((int)HermesService.MAINTENANCE, targetId, ProtocolFactory.CreateCommand(data));
        }

        public void StartUpdateDownload()
        {
            List<byte> buff = new List<byte>();
            buff.Add((byte)HermesMaintenanceCommand.StartUpdateDownload);
            SendCommand(buff, ServiceSubsystemID);
        }

        public void UpdateDownloadFinished(string path)
        {
            List<byte> buff = new List<byte>();
            buff.Add((byte)HermesMaintenanceCommand.UpdateDownLoadFinished);
            // The path follows the command byte in the encoding that CommandBlock.AddPath
            // produces.
            CommandBlock.AddPath(buff, path);
            SendCommand(buff, ServiceSubsystemID);
        }

        public void AbortUpdateDownload(byte reason)
        {
            List<byte> buff = new List<byte>();
            buff.Add((byte)HermesMaintenanceCommand.AbortUpdateDownLoad);
            // Layout is [AbortUpdateDownLoad][reason], two bytes in all.
            buff.Add(reason);
            SendCommand(buff, ServiceSubsystemID);
        }

        public void UpdateDownloadProgress(byte percent)
        {
            List<byte> buff = new List<byte>();
            buff.Add((byte)HermesMaintenanceCommand.UpdateDownloadProgress);
            // Layout is [UpdateDownloadProgress][percent]; the byte is sent as given, with no
            // range check.
            buff.Add(percent);
            SendCommand(buff, ServiceSubsystemID);
        }

        public void RestartSol()
        {
            List<byte> buff = new List<byte>();
            buff.Add((byte)HermesMaintenanceCommand.RestartSol);
            SendCommand(buff, ServiceSubsystemID);
        }

        public void SetUid(IList<byte> uid)
        {
            // Any length other than 12 throws before anything is sent. The command is
            // [SetUid][12][12 UID bytes], the same layout as the GetUid reply.
            if (uid.Count != 12)
                throw new Exception("SetUid: Uid must be 12 bytes long");
            List<byte> command = new List<byte>();
            command.Add((byte)HermesMaintenanceCommand.SetUid);
            command.Add((byte)uid.Count);
            command.AddRange(uid);
            SendCommand(command, IocSubsystemID);
        }

        public void GetUid()
        {
            List<byte> command = new List<byte>();
            // Only a request; the UID arrives later through UidReceived.
            command.Add((byte)HermesMaintenanceCommand.GetUid);
            SendCommand(command, IocSubsystemID);
        }

        public event EventHandler<UidReceivedEventArgs> UidReceived;

        public void ShowSetup(SetupDialogId1 id1, SetupDialogId2 id2)
        {
            List<byte> command = new List<byte>();
            // Layout is [ShowSetup][id1][id2]; the result comes back as SetupExited.
            command.Add((byte)HermesMaintenanceCommand.ShowSetup);
            command.Add((byte)id1);
            command.Add((byte)id2);
            SendCommand(command, SetupSubsystemID);
        }

        public event EventHandler<SetupExitedEventArgs> SetupExited;

        public void EnableMessaging()
        {
            List<byte> command = new List<byte>();
            command.Add((byte)HermesMaintenanceCommand.EnableMessaging);
            SendCommand(command, MessagingSubsystemID);
        }

        public void SendMessage(string sender, string message)
        {
            List<byte> command = new List<byte>();
            command.Add((byte)HermesMaintenanceCommand.SendMessage);
            // The message text is written before the sender, so the order of these two calls is
            // part of the command format.
            CommandBlock.AddText(command, message);
            CommandBlock.AddText(command, sender);
            SendCommand(command, MessagingSubsystemID);
        }

        public event EventHandler<ReceivedMessageEventArgs> MessageReceived;
    }
}
