/*
 * Raises ReceivedTelegram when a telegram is received.
 */
using System;

namespace GALVONIA.WelraNor.Utils
{
  internal interface IOMCommIn
  {
    event EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram;
  }
}
