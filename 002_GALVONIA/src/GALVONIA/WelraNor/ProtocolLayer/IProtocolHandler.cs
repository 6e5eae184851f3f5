/*
 * Protocol handler contract: Init, Send for telegrams, an optimizer flag, a log writer, and events
 * for connection, errors and received telegrams, each with its own delegate type.
 */
using System;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.ProtocolLayer
{
  internal delegate void Connected_Delegate(EventArgs e);

  internal delegate void ErrorProvider_Delegate(ErrorProviderEventArgs e);

  internal delegate void ReceivedTelegram_Delegate(ReceivedTelegram_EventArgs e);

  internal interface IProtocolHandler : IDisposable
  {
    IOmanTeleLogfileWriter LogWriter { get; set; }

    bool TeleOptimizer { get; set; }

    void Send(ITelegram tele);

    void Init();

    event Connected_Delegate Connected;

    event ErrorProvider_Delegate ErrorProvider;

    event ReceivedTelegram_Delegate ReceivedTelegram;
  }
}
