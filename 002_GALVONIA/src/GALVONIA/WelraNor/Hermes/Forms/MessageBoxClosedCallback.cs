namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Represents a callback delegate for a message box that won't be destroyed but only hidden on close.
    /// </summary>
    /// <param name="reason">
    /// The reason the message box was closed.
    /// <see cref="GALVONIA.WelraNor.Hermes.Forms.MessageBoxCloseReason"/>
    /// </param>
    /// <param name="state">An optional user defined state object.</param>
    internal delegate void MessageBoxClosedCallback(MessageBoxCloseReason reason, object state);
}
