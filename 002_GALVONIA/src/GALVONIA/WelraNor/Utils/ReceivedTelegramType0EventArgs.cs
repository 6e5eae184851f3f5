namespace GALVONIA.WelraNor.Utils
{
  /// <summary>
  /// Provides data for the TeleGrammReceived event.
  /// </summary>
  internal class ReceivedTelegramType0EventArgs : ReceivedTelegramEventArgs
  {
    /// <summary>
    /// internal constructor to enforce the usage of the event args from within the dll (TelegramManager)
    /// </summary>
    internal ReceivedTelegramType0EventArgs ()
    {
    }
    
    /// <summary>
    /// Creates the event args for the given telegram.
    /// </summary>
    public ReceivedTelegramType0EventArgs (ITelegramType0 tele) : base ((ITelegram)tele)
    {
    }
    
    /// <summary>
    /// Gets the received telegram.
    /// </summary>
    public new ITelegramType0 Telegram
    {
        // Returns null when the stored telegram, set through the base setter, is not
        // ITelegramType0; the assert only fires in debug builds.
        get { ITelegramType0 tele = base.Telegram as ITelegramType0;
              System.Diagnostics.Debug.Assert (tele != null);
              return tele; }
    }
  }
}
