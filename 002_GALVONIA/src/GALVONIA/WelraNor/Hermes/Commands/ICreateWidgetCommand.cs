using GALVONIA.WelraNor.Hermes.Forms;

namespace GALVONIA.WelraNor.Hermes.Commands
{
    /// <summary>
    /// Represents the command to create a widget on the device.
    /// </summary>
    internal interface ICreateWidgetCommand : Utils.ICommand
    {
        /// <summary>
        /// Ges or sets the name of the element to create.
        /// </summary>
        /// <value>
        /// The name of the element.
        /// </value>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the element to create.
        /// </summary>
        /// <value>
        /// The type of the element.
        /// </value>
        WidgetType Type { get; set; }

        /// <summary>
        /// Gets or sets the hermes target id of the element to create.
        /// </summary>
        /// <value>
        /// The hermes reseource reference id.
        /// </value>
        int ID { get; set; }

        /// <summary>
        /// The widget this command creates.
        /// </summary>
        Widget Widget { get; }
    }
}
