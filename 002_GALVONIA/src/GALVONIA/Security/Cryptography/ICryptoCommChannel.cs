/*
 * A communication channel that carries a crypto module and wraps another channel, which can be
 * replaced through UndecoratedCommChannel.
 */
using GALVONIA.Net.Sockets;

namespace GALVONIA.Security.Cryptography
{
  internal interface ICryptoCommChannel : ICommChannel
  {
    ICryptographyModule CryptoModule { get; }

    ICommChannel UndecoratedCommChannel { get; set; }
  }
}
