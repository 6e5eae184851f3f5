/*
 * Holds the start and finish times of a log download.
 */
using System;

namespace EldaTor
{
    class LogFileHermes
    {
        public DateTime _downloadStarted;
        public DateTime _downloadFinished;
    }
}
