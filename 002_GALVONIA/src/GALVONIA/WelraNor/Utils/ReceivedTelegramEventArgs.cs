using System;

namespace GALVONIA.WelraNor.Utils
{
  /// <summary>
  /// Provides data for the TeleGrammReceived event.
  /// </summary>
  internal class ReceivedTelegramEventArgs : EventArgs
  {
    /// <summary>
    /// Null when built by the parameterless constructor until Telegram is set.
    /// </summary>
    private ITelegram _tele = null;

    /// <summary>
    /// internal constructor to enforce the usage of the event args from within the dll (TelegramManager)
    /// </summary>
    internal ReceivedTelegramEventArgs ()
    {
    }

    /// <summary>
    /// Creates the event args for the given telegram.
    /// </summary>
    public ReceivedTelegramEventArgs (ITelegram tele)
    {
      this._tele = tele;
    }

    /// <summary>
    /// Gets or sets the received telegram.
    /// </summary>
    public ITelegram Telegram
    {
      get { return _tele; }
      // The setter lets args built without a telegram be filled in afterwards.
      set { _tele = value; }
    }
  }
}
