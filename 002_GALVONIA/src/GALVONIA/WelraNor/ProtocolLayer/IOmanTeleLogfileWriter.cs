/*
 * Byte log writer that also records sent and received telegrams and can be disposed.
 */
using GALVONIA.WelraNor.Utils;
using System;

namespace GALVONIA.WelraNor.ProtocolLayer
{
  internal interface IOmanTeleLogfileWriter : ILogfileWriter, IDisposable
  {
    void WriteReceivedTele(ITelegram tele);

    void WriteSendTele(ITelegram tele);
  }
}
