using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Used to track the container-object a widget has been added to.
    /// Makes it possible to distinguish between opened popups for example.
    /// </summary>
    internal interface IWidgetContainer : IWidget
    {
        /// <summary>
        /// Records the widget as a child of this container.
        /// </summary>
        void AddChild(Widget widget);
        /// <summary>
        /// Removes the widget from this container's children.
        /// </summary>
        void RemoveChild(Widget widget);
    }
}
