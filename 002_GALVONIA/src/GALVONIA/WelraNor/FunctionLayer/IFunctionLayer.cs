using System;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Utils.Hermes;

namespace GALVONIA.WelraNor.FunctionLayer
{
    /// <summary>
    /// Represents a function layer
    /// Responsible with initiating and coordinating the communication between Device and Company
    /// </summary>
    internal interface IFunctionLayer : IDisposable
    {
        /// <summary>
        /// Event firing when a connection to a Device is established
        /// </summary>
        event EventHandler Connected;
        
        /// <summary>
        /// Event firing when an error occurs.
        /// </summary>
        event EventHandler<ErrorProviderEventArgs> ErrorProvider;

        /// <summary>
        /// Holds a reference to the OM classic mode communication interface
        /// </summary>
        IOMComm Comm { get; }
        
        /// <summary>
        /// Holds a reference to the OM Hermes Mode communication interface
        /// </summary>
        IHermesComm HermesComm { get; }
 
        /// <summary>
        /// Starts the FunctionLayer
        /// </summary>
        void Start();
    }
}
