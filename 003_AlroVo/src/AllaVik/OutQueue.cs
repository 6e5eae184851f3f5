using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Timers;
using AlroVo;

namespace AllaVik
{
    /// <summary>
    /// sending OutQueue. telegrams are added to the queue. the queue is sent when the last telegram was acked,
    /// or in case of the last telegram after a timeout.if there is no communication anymore, a MustAbort-event is fired and timer gets stopped
    /// </summary>
    class OutQueue
    {
        private int nrSent = 0;
        Queue<Telegram> _outBuffer = new Queue<Telegram>();
        Timer _timer = new Timer();
        byte _telegramCounter = 0;
        int _sentSuccessfullyCount = 0;
        Telegram _toSend = null;
        int _nrToSendNull = 0;
        bool _checkToSendNull = false;
        System.DateTime _telegramSentAt = System.DateTime.MaxValue;
        int lastAcked = 0;


        private static OutQueue INSTANCE;
        private EventHandler MustAbortHandler = null;  // list of event subscriber
        private bool nowReactingToAck = false;

        private OutQueue()
        {
            _timer.Elapsed += new ElapsedEventHandler(onTimerElapsed);
            // 10 s tick. Combined with the 5 s resend threshold, a resend happens at most once per
            // tick.
            _timer.Interval = 10000;
            _timer.Start();
        }

        /// <summary>
        /// OutQueue is a singleton
        /// </summary>
        public static OutQueue getInstance()
        {
            if (INSTANCE == null)
            {
                INSTANCE = new OutQueue();
            }
            return INSTANCE;
        }

        /// <summary>
        /// Closes the serial port and drops the singleton with its timer, so nothing of it is sent,
        /// resent or aborted any more.
        /// </summary>
        public static void DeleteInstance()
        {
            Rs232.Close();
            if (INSTANCE != null)
                INSTANCE._timer.Stop();
            INSTANCE = null;
        }

        public void flush()
        {
            _outBuffer.Clear();
            _toSend = null;
            SentSuccessfullyCounter = 0;
            lastAcked = 0;
            nrSent = 0;
        }

        public void Enqueue(Telegram telegram)
        {
            // The byte counter wraps after 255. Acks are matched on this number, so it must be
            // unique only among telegrams in flight.
            telegram.TelNumber = _telegramCounter++;
            _outBuffer.Enqueue(telegram);
        }







        public int SentSuccessfullyCounter
        {
            get
            {
                return this._sentSuccessfullyCount;
            }
            private set
            {
                ZalmetroLog.WriteLine("_sentSuccessfullyCount " + this._sentSuccessfullyCount + "->" + value);
                this._sentSuccessfullyCount = value;
            }
        }




        [MethodImpl(MethodImplOptions.Synchronized)]
        public void notifyAck(Telegram telegram)
        {
            // Set so the timer thread skips its tick while an ack is being handled. This is not a
            // lock.
            nowReactingToAck = true;
            ZalmetroLog.WriteLine("START notifyAck(" + telegram.TelNumber + " _toSend=" + (_toSend == null ? "null" : _toSend.TelNumber.ToString()));
            if (_toSend != null)
            {
                ZalmetroLog.WriteLine("_toSend=" + _toSend.TelNumber + " telegram=" + telegram.TelNumber);
                // An ack for any other number is logged and ignored. The current telegram stays in
                // flight until it times out.
                if (_toSend.TelNumber == telegram.TelNumber)
                {
                    _toSend = null;
                    SentSuccessfullyCounter += 1;
                    ZalmetroLog.WriteLine("Acked: " + SentSuccessfullyCounter);
                    ZalmetroProtocol.getInstance().fireFirmwareProgressChangedEvent();
                    sendOneTelegram();
                }
                else
                    ZalmetroLog.WriteLine("telegram-numbers unequal");
            }
            else
                ZalmetroLog.WriteLine("_toSend is null!");
            ZalmetroLog.WriteLine("END notifyAck");
            nowReactingToAck = false;
        }

        public void sendOneTelegram()
        {
            ZalmetroLog.WriteLine("START sendOneTelegram() _toSend=" + (_toSend == null ? "null" : _toSend.TelNumber.ToString()));

            // While a telegram is still unacked, this call resends _toSend instead of taking the
            // next one.
            if (_toSend == null)  // no telegram sent at the moment?
            {
                // get telegram from OutQueue
                if (_outBuffer.Count > 0)
                {
                    ZalmetroLog.WriteLine("Get next telegram from _outbuffer : " + _outBuffer.Count + " to be sent");
                    _toSend = _outBuffer.Dequeue();
                    _nrToSendNull = 0;
                    // Starts the watchdog that aborts if the queue sits idle with nothing in
                    // flight for three ticks.
                    _checkToSendNull = true;
                }
                else
                {
                    // all telegrams sent
                    ZalmetroLog.WriteLine("no tele to send -> dont check _toSend");
                    _checkToSendNull = false;
                }
            }

            // actually send the telegram
            if (_toSend != null)
            {
                ZalmetroLog.WriteLine("send telegram " + _toSend.TelNumber);
                Rs232.sendBytes(_toSend.getBytes());
                nrSent++;

                _telegramSentAt = System.DateTime.Now;
                ZalmetroLog.WriteLine("Sent: " + nrSent + " SentSuccessfully: " + SentSuccessfullyCounter + " _telegramSentAt=" + _telegramSentAt);
            }
            ZalmetroLog.WriteLine("END sendoneTelegram");
            // now wait for the ack (or the telegram is sent again if no ack is received at the next timer event
        }


        #region eventhandling - MustAbort

        /// <summary>
        /// add an event handler MustAbort
        /// </summary>
        public event EventHandler MustAbort
        {
            add
            {
                MustAbortHandler = (EventHandler)Delegate.Combine(MustAbortHandler, value);
            }
            remove
            {
                MustAbortHandler = (EventHandler)Delegate.Remove(MustAbortHandler, value);
            }
        }




        /// <summary>
        /// the timer-event is responsible for resending telegrams if neccessary and sending the next telegram if neccessary
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void onTimerElapsed(Object source, ElapsedEventArgs e)
        {
            if (nowReactingToAck)
                return;

            ZalmetroLog.WriteLine("START onTimerElapsed timer _toSend=" + (_toSend == null ? "null" : "not null") + " Sent Successfully/lastacked=" + SentSuccessfullyCounter + "/" + lastAcked);
            bool mustAbort = false;
            if (_toSend != null)
            {
                // A resend is allowed only if at least one ack arrived since the last resend. Two
                // ticks without progress abort the transfer.
                if (SentSuccessfullyCounter > lastAcked)
                {
                    TimeSpan sentSince = System.DateTime.Now - _telegramSentAt;
                    if (sentSince.TotalMilliseconds > 5000)
                    {
                        ZalmetroLog.WriteLine("resending _toSend");
                        Rs232.sendBytes(_toSend.getBytes());
                        nrSent++;
                        ZalmetroLog.WriteLine("Sent from timer: " + nrSent + " SentSuccessfully: " + SentSuccessfullyCounter);

                        // Records progress at resend time, so the next tick aborts unless a new
                        // ack has arrived.
                        lastAcked = SentSuccessfullyCounter;
                    }
                    ZalmetroLog.WriteLine("Telegram is NOT resent because only " + sentSince.TotalMilliseconds + " ms since it was sent!");
                }
                else
                {
                    mustAbort = true;
                    ZalmetroLog.WriteLine("no communication happened -> abort " + (MustAbortHandler == null ? " nobody hangs in event" : " raise event"));
                }
            }
            else
            {
                if (_checkToSendNull)
                {
                    // The third consecutive tick, about 30 s at 10 s each, triggers the abort.
                    if (++_nrToSendNull > 2) // do it 3 times -> wait 30 seconds until _tosend is null!
                    {
                        mustAbort = true;
                        ZalmetroLog.WriteLine("no telegram to send for 30 seconds -> abort " + (MustAbortHandler == null ? " nobody hangs in event" : " raise event"));
                    }
                }
            }

            if (mustAbort)
            {
                // The timer stays stopped. Only a new OutQueue instance starts it again.
                _timer.Stop();
                if (MustAbortHandler != null)
                    MustAbortHandler(this, EventArgs.Empty);
            }
            ZalmetroLog.WriteLine("END onTimerElapsed");
        }

    }
        #endregion
}
