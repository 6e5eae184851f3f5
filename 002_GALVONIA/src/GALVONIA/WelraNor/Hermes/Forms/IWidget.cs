namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Represents a widget that knows the container it has been added to.
    /// </summary>
    internal interface IWidget
    {
        /// <summary>
        /// The container the widget was added to.
        /// </summary>
        IWidgetContainer Parent { get; }
    }
}
