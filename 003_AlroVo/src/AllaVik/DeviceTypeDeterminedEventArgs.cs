/*
 * Event arguments that carry one DeviceTypeDeterminedError, set in the constructor and exposed
 * read-only through Result.
 */
using System;

namespace AllaVik
{
    class DeviceTypeDeterminedEventArgs : EventArgs
    {
        /// <summary>
        /// The only constructor always overwrites this None default.
        /// </summary>
        private DeviceTypeDeterminedError result = DeviceTypeDeterminedError.None;
        public DeviceTypeDeterminedEventArgs(DeviceTypeDeterminedError result)
        {
            this.result = result;
        }
        public DeviceTypeDeterminedError Result
        {
            get {
                return this.result;
            }
        }
    }
}
