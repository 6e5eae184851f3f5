namespace GALVONIA.WelraNor.Hermes
{
    /// <summary>
    /// The Hermes frontend service of a device: the top container of its forms.
    /// </summary>
    internal interface IFrontend : IHermesService, Forms.IWidgetContainer
    {
    }
}
