using System;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Basic interface for a Bluetooth job
    /// </summary>
    /// <typeparam name="CMD_TYPE"></typeparam>
    /// <typeparam name="RESULT_TYPE"></typeparam>
    internal interface IJob<CMD_TYPE, RESULT_TYPE>
       where RESULT_TYPE: EventArgs
    {
        /// <summary>
        /// Commands added here belong to this job.
        /// </summary>
        CMD_TYPE Commands
        {
            get;
        }

        /// <summary>
        /// Ends the job; its result comes through Completed.
        /// </summary>
        void Close();

        /// <summary>
        /// Raised once with the job result.
        /// </summary>
        event EventHandler<RESULT_TYPE> Completed;
    }
}
