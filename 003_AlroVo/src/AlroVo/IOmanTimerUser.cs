using System;

namespace AlroVo
{
    internal interface IOmanTimerUser
    {
        /// <summary>
        /// Information for stacktrace log about the user
        /// </summary>
        String LogId { get; }
        /// <summary>
        /// Delegate function called by OmanTimer when timer counts down within argument ms of Watch function
        /// </summary>
        /// <param name="callbackArg">The callback argument was specified within the <see cref="OmanTimer.Watch(IOmanTimerUser, int, int)"/> function. </param>
        void OmanTimerElapsed(int callbackArg);
    }
}
