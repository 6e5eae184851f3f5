using System;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Guess what - represents a bluetooth service
    /// </summary>
    internal interface IBTService
    {
        /// <summary>
        /// Gets BT Service Type
        /// </summary>
        /// <value>
        /// The BT Service type.
        /// </value>
        BTServiceType BTServiceType { get; }
    }
}
