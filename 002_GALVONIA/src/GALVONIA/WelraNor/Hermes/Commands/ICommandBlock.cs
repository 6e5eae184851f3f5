using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.Hermes.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// Represents a Hermes command block.
    /// </summary>
    internal interface ICommandBlock : ICommand, ISerialization
    {
        /// <summary>
        /// Service identifier.
        /// </summary>
        /// <value>
        /// The service to access.
        /// </value>
        HermesService Service { get; set; }

        /// <summary>
        /// Gets or sets the service by its integer value.
        /// </summary>
        /// <value>
        /// The service as integer value.
        /// </value>
        int ServiceByVal { get; set;}

        /// <summary>
        /// Target id within the service, such as a widget or resource id.
        /// </summary>
        int ID { get; set; }

        /// <summary>
        /// Commands that make up this block.
        /// </summary>
        ICommandList Commands { get; }

        /// <summary>
        /// The serialized payload of this block.
        /// </summary>
        DataPackageView CommandData { get; }
    }
}
