/*
 * A link that opens and closes, sends telegrams with a retry count, and raises ReceivedData; its
 * log writer can only be set.
 */
using GALVONIA.WelraNor.Utils;
using System;

namespace GALVONIA.WelraNor.ProtocolLayer
{
  internal interface ICommunication : IDisposable
  {
    bool IsOpen { get; }

    IOmanTeleLogfileWriter LogWriter { set; }

    bool Open();

    void Close();

    void SendTelegram(ITelegram data, int RetryCounter);

    event ReceivedDataEventHandler ReceivedData;
  }

  internal delegate void ReceivedDataEventHandler(object sender, EventArgs e);
}
