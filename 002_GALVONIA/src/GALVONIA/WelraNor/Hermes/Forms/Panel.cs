namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// A panel (or inline form) is a very important widget. It can contain other widgets, so that you can structure your widgets in a form to make them easier to manage.
    ///It is also very important to the frontend system, since it will be the only way that the frontend system will be able to split the rendering itself and that it will be able to relay the relevant PIPLET windows. Therefore, toplevel widgets on user forms should be contained in a panel. This can even be a panel that fills up the entire form.
    ///You can nest Panels, this is one of the most important ways of creating a user interface.
    /// </summary>
    [WidgetType(WidgetType.PANEL)]
    internal class Panel : CompositeWidget
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Panel"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public Panel(IWidgetContainer parent) : base(parent) { }

        /// <summary>
        /// This constructor takes an already chosen id and name, for widgets rebuilt from existing
        /// data rather than created by application code. Only the base class gives it any meaning.
        /// </summary>
        internal Panel(IWidgetContainer parent, int id, string name)
            : base(parent, id, name) { }
    }
}
