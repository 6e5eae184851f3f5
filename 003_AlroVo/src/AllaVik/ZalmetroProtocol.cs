using AlroVo;
using System;
using System.Collections.Generic;
using AllaVik.FirmwareData;

namespace AllaVik
{
    /// <summary>
    /// Singleton that turns incoming telegrams into protocol state changes and feeds the firmware
    /// packets to OutQueue. Not thread-safe: telegrams arrive on the serial receive thread and are
    /// processed there at once.
    /// </summary>
    public class ZalmetroProtocol
    {
        public bool updateOMTSAsMaster = true;


        private Queue<Telegram> _telegrams = new Queue<Telegram>();
        static ZalmetroProtocol INSTANCE = null;

        // state in which the protocol is in
        private ZalmetroProtocol.States _currentState = States.uninitialized;
        // current device to be updated (contains the absolute path of the correct firmware binary file and the serialnumber of the device)
        private IUpdateable _iUpdateable = null;

        /// <summary>
        /// Static, so the checksum method is shared by every instance and survives DeleteInstance.
        /// </summary>
        static private Telegram.ChecksumMethods _checksumMethod = Telegram.ChecksumMethods.crc;

        // serialnumber of boot request telegram for recognition of newly responding OMB2
        int _bootRequestSerialNumber = -1;

        private ZalmetroProtocol() { }

        /// <summary>
        /// ZalmetroProtocol is a singleton
        /// </summary>
        public static ZalmetroProtocol getInstance()
        {
            if (INSTANCE == null)
            {
                INSTANCE = new ZalmetroProtocol();
            }
            return INSTANCE;
        }

        /// <summary>
        /// free singleton ZalmetroProtocol-object, together with the OutQueue singleton, which
        /// closes the serial port first, so no frame arrives before a new instance is made.
        /// </summary>
        public static void DeleteInstance()
        {
            OutQueue.DeleteInstance();
            INSTANCE = null;
        }

        public enum ZalmetroInstructionCodes:int
        {
            BOOT_REQ_INSTR = 99,
            ACK_INSTR = 64,
            ROUTER_CMD_INSTR = 112
        }

        public static Telegram.ChecksumMethods ChecksumMethod
        {
            get
            {
                return ZalmetroProtocol._checksumMethod;
            }
            set
            {
                ZalmetroProtocol._checksumMethod = value;
            }
        }

        #region eventhandling
        public delegate void ProtocolStateChanged(object sender, EventArgs a);

        public event ProtocolStateChanged ProtocolStateChangedEvent = null;

        public void fireProtocolStateChangedEvent()
        {
            ZalmetroLog.WriteLine(ProtocolStateChangedEvent == null ? "nobody wants event" : " raise event");
            if (ProtocolStateChangedEvent != null)
            {
                ProtocolStateChangedEvent(this, new EventArgs());
            }
        }


        public event EventHandler FirmwareProgressChangedEvent = null;

        public void fireFirmwareProgressChangedEvent()
        {
            // omb2 is only then regarded as update-candidate, if one, and only one ack was received after boot_request
            if (OutQueue.getInstance().SentSuccessfullyCounter > 1)
                _bootRequestSerialNumber = -1;

            if (FirmwareProgressChangedEvent != null)
            {
                FirmwareProgressChangedEvent(this, new EventArgs());
            }
        }
                
        internal event DeviceTypeDeterminedEventHandler DeviceTypeDeterminedEvent = null;

        #endregion

        /// <summary>
        /// Receive FIFO shared by all callers. It holds bytes after the last complete packet,
        /// including partial packets and bytes before a start sequence.
        /// </summary>
        static byte[] _buffer = new byte[0];
        /// <summary>
        /// Daten von der seriellen Schnittstelle kommen hier als Event herein. Das Event ist im SeriellenInterface definiert.
        /// the data is written to a buffer
        /// a call to this method with multiple or partial syvevo-packets behaves work OK
        /// </summary>
        public static void appendInputDataToBuffer(byte[] buffer)
        {
            // append new bytes from clients to the FIFO _buffer
            _buffer = ByteArray.enlarge(_buffer, buffer.Length);
            // The new bytes are placed at the tail of the enlarged buffer, after the older unread
            // data.
            buffer.CopyTo(_buffer, _buffer.Length - buffer.Length);

            int start = -1;
            int end = -1;

            // look for start sequence in fifo
            for (int i = 0; i < _buffer.Length - 1; i++)
            {
                if (_buffer[i] == (byte)Protocol.GALVONIAPROTOCOL.DLE && _buffer[i + 1] == (byte)Protocol.GALVONIAPROTOCOL.STX)
                {
                    start = i;
                    break;
                }
            }

            // look for end sequence in fifo (only if start was found before)
            if (start >= 0)
            {
                // The end search needs three bytes after DLE (ETX, method, two checksum bytes
                // minus the counted DLE). A trailer that is still incomplete is therefore not
                // matched, and the packet waits for more data.
                for (int i = start; i < _buffer.Length - 3; i++)
                {
                    // a doubled DLE is a data byte 0x10, even when 0x03 follows it
                    if (_buffer[i] == (byte)Protocol.GALVONIAPROTOCOL.DLE && _buffer[i + 1] == (byte)Protocol.GALVONIAPROTOCOL.DLE)
                        i++;
                    else if (_buffer[i] == (byte)Protocol.GALVONIAPROTOCOL.DLE && _buffer[i + 1] == (byte)Protocol.GALVONIAPROTOCOL.ETX)
                    {
                        // For a DLE found at i, the packet ends at i+3. Example: DLE at 10 gives
                        // end 13, so bytes 10..13 close the frame.
                        end = i + 3;  // etx, checkumMethod, checksumH, checksumL -> count towards end.
                        break;
                    }
                }
            }

            // Only one packet is extracted per call. Any further complete packet left in the FIFO
            // waits until the next receive event.
            if (start >= 0 && end > 0)  // start and end in the FIFO -> we have a telegram in the FIFO!
            {
                // make the found packet
                byte[] packet = new byte[end - start + 1];
                Buffer.BlockCopy(_buffer, start, packet, 0, end - start + 1);

                // write back the unused portion of the FIFO
                byte[] buff = new byte[_buffer.Length - end - 1];
                // Bytes before start are discarded together with the packet. Example: length 20,
                // end 13 leaves bytes 14..19 (6 bytes).
                Buffer.BlockCopy(_buffer, end + 1, buff, 0, _buffer.Length - end - 1);
                _buffer = buff;

                // create and send the telegram
                Telegram t = Telegram.buildTelegramFromRawdata(packet);
                // A packet that fails to parse is dropped silently, and its bytes are already
                // removed from the FIFO.
                if (t != null)
                {
                    t.debug("Read : ");
                    ZalmetroLog.WriteLine(ByteArray.getDebugStringFromByteArray("rs232read: ", t.getBytes()));
                    // and process the telegram
                    ZalmetroProtocol.getInstance().enqueueTelegram(t);
                }
            }
        }

        #region public accessable methods, events and members

        public ZalmetroProgress Progress
        {
            get
            {
                // Sent > 0 means sending of binary image has been started
                // Total_count_of_telegrams = true number of telegrams that are to be sent
                ZalmetroProgress op = new ZalmetroProgress();
                op.Sent = OutQueue.getInstance().SentSuccessfullyCounter;
                // Throws if read before any ack has loaded firmware, because _firmware is null
                // until then.
                op.Total_count_of_telegrams = _firmware.Count;

                return op;
            }
        }

        #endregion

        public void enqueueTelegram(Telegram telegram)
        {
            _telegrams.Enqueue(telegram);
            // Each enqueue processes exactly one telegram, so the queue never holds more than the
            // current one.
            process();
        }


        public States CurrentState
        {
            get
            {
                return this._currentState;
            }
            private set
            {
                ZalmetroLog.WriteLine("statechange. " + "old state: " + this._currentState + " new state: " + value);
                this._currentState = value;
                // Every assignment raises ProtocolStateChangedEvent, even when the value does not
                // change.
                fireProtocolStateChangedEvent();
            }
        }

        /// <summary>
        /// the ZalmetroProtocol object has a IUpdateable Object to keep track of the settings needed for updating
        /// </summary>
        public IUpdateable Iupdateable
        {
            get
            {
                return this._iUpdateable;
            }
            set
            {
                this._iUpdateable = value;
            }
        }
        


        /// <summary>
        /// the protocol has states it is in. Depending on its state a telegram has to be handled in a specific way
        /// </summary>
        public enum States
        {
            uninitialized = 0,
            boot_req_received_and_determine_omb1_vs_omb2 = 1,
            boot_req_received_and_boot_req_acked = 2,
            boot_req_acked = 3,
            aborted = 4
        }


        private void outQueue_MustAbort(object sender, EventArgs e)
        {
            ZalmetroLog.WriteLine("OutQueue aborted");
            // Sets the field directly and raises the event itself, so the state-change log line is
            // skipped.
            this._currentState = States.aborted;
            fireProtocolStateChangedEvent();
        }

        LinkedList<byte[]> _firmware = null;
        private void process()
        {
            ZalmetroLog.WriteLine("=== process: " + _telegrams.Count);

            Telegram t = _telegrams.Dequeue();
            ZalmetroLog.WriteLine("=== process: " + t.InstructionCode);
            if (t.InstructionCode == (int)ZalmetroProtocol.ZalmetroInstructionCodes.BOOT_REQ_INSTR)
            {
                Telegram ack = t.getAck();

                // Removing before adding keeps exactly one subscription across repeated boot
                // requests.
                OutQueue.getInstance().MustAbort -= new EventHandler(outQueue_MustAbort);
                OutQueue.getInstance().MustAbort += new EventHandler(outQueue_MustAbort);

                // Telegrams still pending from an earlier update are discarded first, so the ack
                // is the one sent right away; flush then resets the counters.
                OutQueue.getInstance().flush();
                OutQueue.getInstance().Enqueue(ack);
                OutQueue.getInstance().sendOneTelegram();
                OutQueue.getInstance().flush();

                this._iUpdateable = IUpdateable.getDeviceByBootparameter(t);
                if (_iUpdateable == null)
                {
                    // Both this call and the ones below throw if nobody subscribed to
                    // DeviceTypeDeterminedEvent.
                    this.DeviceTypeDeterminedEvent(t, new DeviceTypeDeterminedEventArgs(DeviceTypeDeterminedError.UnknownDevicetype));
                }
                else if (string.IsNullOrEmpty(_iUpdateable.AbsolutePath))
                {
                    this.DeviceTypeDeterminedEvent(this, new DeviceTypeDeterminedEventArgs(DeviceTypeDeterminedError.OMB));
                }
                else
                {
                    // A boot request from the same OMB2 serial number as the last one that never
                    // got past one ack is reported instead of being updated again. This prevents
                    // an update loop.
                    if (_iUpdateable is OMB_2 && t.SerialNumber == _bootRequestSerialNumber)
                    {
                        this.DeviceTypeDeterminedEvent(this, new DeviceTypeDeterminedEventArgs(DeviceTypeDeterminedError.NewOMB2WithIncompatibleFirmware));
                    }
                    else
                    {
                        // remember serial number to recognize newly responding OMB2 for update-cancel-prevention (v1.15.x)
                        _bootRequestSerialNumber = t.SerialNumber;
                        this.StartUpdate(t);
                    }

                }

            }
            else if (Iupdateable != null && this.Iupdateable.SerialNumber == t.SerialNumber)
            {
                if (this.CurrentState == States.boot_req_received_and_boot_req_acked)
                {
                    if (t.InstructionCode == (int)ZalmetroProtocol.ZalmetroInstructionCodes.ACK_INSTR)
                    {
                        this.CurrentState = States.boot_req_acked;
                        PreventShutdownChanged.getInstance().PreventShutdown = true;

                        // All firmware packets are queued at once. If no firmware is found, the
                        // state stays at boot_req_acked with nothing queued.
                        this._firmware = FirmwareData.FirmwareData.getFirmwareBytes(this.Iupdateable.SerialNumber);

                        if (_firmware != null)
                        {
                            // send all telegrams with firmware in it to the OutQueue (and then send them)
                            foreach (byte[] payload in _firmware)
                            {
                                // The address comes from the ack's serial bytes, so packets are
                                // sent to the device that acknowledged.
                                Telegram tele = Telegram.buildTelegramFromPayload(t.SnrL, t.SnrH, 0, (int)ZalmetroProtocol.ZalmetroInstructionCodes.ROUTER_CMD_INSTR, payload);
                                OutQueue.getInstance().Enqueue(tele);
                            }
                            // Only the first packet is sent here. Each following one is sent after
                            // the previous one is acked.
                            OutQueue.getInstance().sendOneTelegram();  // send the first telegram
                            return;
                        }
                    }
                }
                // A state still at boot_req_received_and_boot_req_acked was left unchanged above.
                // Only after the move to boot_req_acked are later acks routed to notifyAck.
                if (this.CurrentState == States.boot_req_acked)
                {
                    if (t.InstructionCode == (int)ZalmetroProtocol.ZalmetroInstructionCodes.ACK_INSTR)
                    {
                        ZalmetroLog.WriteLine("ack auf tele: " + t.TelNumber + " queue sent: " + OutQueue.getInstance().SentSuccessfullyCounter);
                        OutQueue.getInstance().notifyAck(t);
                    }
                }
            }
        }
          
        /// <summary>
        /// after receiving a boot request and finding out which device it is send by the correct firmware will be written.
        /// </summary>
        internal void StartUpdate(Telegram telegram)
        {
            this.Iupdateable.SerialNumber = telegram.SerialNumber;

            this.DeviceTypeDeterminedEvent(this, new DeviceTypeDeterminedEventArgs(DeviceTypeDeterminedError.None));
            
            // The state is set last, so subscribers see the device type before the protocol starts
            // accepting the ack.
            this.CurrentState = States.boot_req_received_and_boot_req_acked;                    
        }
    }
}
