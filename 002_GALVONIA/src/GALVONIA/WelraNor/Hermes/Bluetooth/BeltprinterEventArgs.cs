/*
 * Carries a printer job's result code to the subscribers of the Result event. The printer reads
 * this code from the job response data, starting at index 2.
 */
using System;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Arguments of <see cref="BeltPrinter.Result"/> event.
    /// </summary>
    class BeltprinterEventArgs: EventArgs
   
    {
        BeltPrinterJobResultCode _errorCode;

        public BeltPrinterJobResultCode ErrorCode
        {
            get
            {
                return _errorCode;
            }
        }

        internal BeltprinterEventArgs(BeltPrinterJobResultCode errorCode)
            : base()
        {
            _errorCode = errorCode;
        }
    }
}
