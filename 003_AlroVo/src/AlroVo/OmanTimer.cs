using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;

namespace AlroVo
{
    /// <summary>
    /// Single static timer that calls back each registered user after its delay. Each user,
    /// identified by LogId, has at most one pending entry.
    /// </summary>
    internal class OmanTimer
    {
        /// <summary>
        /// Collection of timer events. The object with the earliest event is the first in the list.
        /// </summary>
        private static List<timerUserInfo> timerUsers = new List<timerUserInfo>();

        /// <summary>
        /// Timer, that orders the expected returns. Refer to <seealso cref="OmanTimer.timer_Elapsed"/>.
        /// </summary>
        private static System.Timers.Timer timer = null;


        /// <summary>
        /// The time value, when the next service within the list has to be applied.
        /// </summary>
        private static DateTime nextElapseTime = DateTime.MaxValue;



        /// <summary>
        /// Object used for locking with syncronization statement
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// Internal class to save callback parameters within the <see cref="OmanTimer.timerUsers"/> collection.
        /// </summary>
        private class timerUserInfo : IComparable<timerUserInfo>
        {
            /// <summary>
            /// Holds the implementing object whose OmanTimerElapsed function shall be invoked. 
            /// The callback for the interface function is initiated by the timer function.
            /// </summary>
            private IOmanTimerUser timerUser = null;

            /// <summary>
            /// The time value, when the corresponding user shall be invoked.
            /// </summary>
            private DateTime elapseTime = DateTime.MaxValue;

            private int callbackArg = 0;



            public timerUserInfo(IOmanTimerUser timerUser, int ms, int callbackArg)
            {
                // Delays under 10 ms are refused with an ArgumentException, and the check applies
                // only when an entry is first created.
                if (ms < 10)
                    throw new ArgumentException("Timer < 10 ms not allowed!", "ms");

                this.timerUser = timerUser;
                elapseTime = DateTime.Now.AddMilliseconds(ms);
                this.callbackArg = callbackArg;
            }



            internal IOmanTimerUser TimerUser
            {
                get { return timerUser; }
            }

            internal DateTime ElapseTime
            {
                get { return elapseTime; }
            }  

            internal int CallbackArg
            {
                get { return callbackArg; }
            }

            /// <summary>
            /// Resets the specified time value with a new value.
            /// </summary>
            /// <param name="ms"></param>
            internal void Reset(int ms, int callbackArg)
            {
                // Reset does not repeat the 10 ms check, so re-arming accepts any delay.
                this.elapseTime = DateTime.Now.AddMilliseconds(ms);
                this.callbackArg = callbackArg;
            }

            #region IComparable<timerUserInfo> Members

            /// <summary>
            /// Sorts the list of timer events in ascending order of the <seealso cref="timerUserInfo.elapseTime"/> time value.
            /// </summary>
            public int CompareTo(timerUserInfo cmp)
            {
                return this.ElapseTime.CompareTo(cmp.ElapseTime); 
            }

            #endregion
        }



        // Static constructor
        static OmanTimer()
        {
            timer = new System.Timers.Timer();
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
        }



        /// <summary>
        /// Finds the index of a specifiet TimerUserInfo in <seealso cref="OmanTimer.timerUsers"/>.
        /// </summary>
        /// <returns>The index of the specified object </returns>
        static private int FindTimerUserInfo(IOmanTimerUser timerUser)
        {
            int index = -1;
            for (int i = 0; i < timerUsers.Count; i++)
            {
                // Users are matched by LogId, not by reference, so two objects with the same LogId
                // share one entry.
                if (timerUsers[i].TimerUser.LogId == timerUser.LogId)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }



        /// <summary>
        /// Returns true only if an entry was removed. The lock is re-entrant, so calling this from
        /// timer_Elapsed inside the lock is allowed.
        /// </summary>
        public static bool StopWatching(IOmanTimerUser timerUser)
        {
            lock (lockObject)
            {
                int index = FindTimerUserInfo(timerUser);       
                if (index > -1)
                {
                    timerUsers.RemoveAt(index);
                }

                // If no services (=TimerUserInfo) are available, the timer has the be stopped
                if (timerUsers.Count == 0)
                    timer.Stop();
                LogTimerUsers("After Stop " + timerUser.LogId);

                return (index > -1);
            }
        }



        static private string LogTime(DateTime time)
        {
            return time.ToShortTimeString() + "." + time.Millisecond;
        }



        static private void LogTimerUsers(string text)
        {
        }



        /// <summary>
        /// Must be called under lockObject with at least one entry, because timerUsers[0] is read.
        /// </summary>
        static private void SetTimer()
        {
            timerUsers.Sort();

            // Set timeout for timer to time when next timer event occurs 
            // only if value for nextElapseTime is changed
            if (nextElapseTime != timerUsers[0].ElapseTime)
            {
                timer.Stop();
                nextElapseTime = timerUsers[0].ElapseTime;
                TimeSpan span = nextElapseTime - DateTime.Now;
                // A deadline already in the past still fires after 1 ms, because an interval of 0
                // is not allowed.
                if (span.TotalMilliseconds > 0)
                    timer.Interval = span.TotalMilliseconds;
                else
                    timer.Interval = 1;
            }

            if (!timer.Enabled)
            {
                timer.Start();

            }
        }



        /// <summary>
        /// Watching a user that is already registered moves its deadline and replaces its callback
        /// argument instead of adding a second entry.
        /// </summary>
        static private void WatchTimerUser(IOmanTimerUser timerUser, int ms, int callbackArg)
        {

            lock (lockObject)
            {
                int index = FindTimerUserInfo(timerUser);
                if (index < 0)
                {
                    timerUsers.Add(new timerUserInfo(timerUser, ms, callbackArg));
                    LogTimerUsers("After Add " + timerUser.LogId);
                }
                else
                {
                    timerUsers[index].Reset(ms, callbackArg);
                    LogTimerUsers("After Reset " + timerUser.LogId);
                }
                SetTimer();
            }

        }



        public static void Watch(IOmanTimerUser timerUser, int ms, int callbackArg)
        {
            WatchTimerUser(timerUser, ms, callbackArg);
        }

      



        public static void Watch(IOmanTimerUser timerUser, int ms)
        {
            WatchTimerUser(timerUser, ms, 0);
        }




        /// <summary>
        /// Timers.Timer raises this event on a thread-pool thread, so the callbacks run off the UI
        /// thread.
        /// </summary>
        static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            List<IOmanTimerUser> users = new List<IOmanTimerUser>();
            List<int> callbackArgs = new List<int>();

            lock (lockObject)
            {
                // Entries due within the next 20 ms fire now, which saves a second very short
                // wait.
                for (int i = 0; i < timerUsers.Count; i++)
                {
                    timerUserInfo info = timerUsers[i];
                    if ((DateTime.Now - info.ElapseTime).TotalMilliseconds > -20)
                    {
                        // StopWatching removes the entry from the list, so the following entry
                        // moves into index i; step back so it is checked in this pass.
                        StopWatching(info.TimerUser);
                        i--;
                        users.Add(info.TimerUser);
                        callbackArgs.Add(info.CallbackArg);
                    }
                }
                if (timerUsers.Count == 0)
                    timer.Stop();
                else
                    SetTimer();
            }
            // Callbacks run outside the lock, so a user can call Watch again from its callback
            // without deadlock.
            for (int i = 0; i < users.Count; i++)
            {
                users[i].OmanTimerElapsed(callbackArgs[i]);
            }
        }


    }
}
