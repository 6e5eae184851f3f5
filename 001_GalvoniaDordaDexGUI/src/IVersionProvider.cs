namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Gives the version the main window shows in its title.
    /// </summary>
    internal interface IVersionProvider
    {
        string GetVersion();
    }
}
