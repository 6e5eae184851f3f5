namespace GALVONIA.WelraNor.Hermes.Resources
{
    /// <summary>
    /// Represents a callback delegate to track the progress of the resource download.
    /// </summary>
    /// <param name="percent">A value between 0 and 100, indicating the progress in percent.</param>
    internal delegate void ProgressDelegate(int percent);
}
