/*
 * Runs a one-shot watchdog: start arms a countdown, retrigger restarts it, and on expiry the timer
 * stops, detaches its handler and raises Elapsed.
 */
using System.Timers;

namespace EldaTor
{
    class Watchdog
    {
        
        public double Timeout
        {
            get
            {
                return _timer.Interval;
            }
            set
            {
                _timer.Interval = value;
            }
        }

        /// <summary>
        /// Interval is in milliseconds, and Timeout reads and writes it directly.
        /// </summary>
        private Timer _timer = new Timer(3000);

        public event ElapsedEventHandler Elapsed;

        public void start()
        {
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _timer.Start();
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping here makes the repeating timer fire only once per start.
            _timer.Stop();
            _timer.Elapsed -= new ElapsedEventHandler(_timer_Elapsed);
            if (Elapsed != null)
                Elapsed(this, e);
        }

        public void stop()
        {
            _timer.Stop();
            _timer.Elapsed -= new ElapsedEventHandler(_timer_Elapsed);
        }

        public void retrigger()
        {
            _timer.Stop();
            // Stopping and then starting resets the countdown to a full interval.
            _timer.Start();
        }

        
    }
}
