/*
 * A channel that reports which underlying channel and which cryptography level it uses.
 */
using GALVONIA.Net.Sockets;

namespace GALVONIA.Security.Cryptography
{
  internal interface ICryptographyHandler : ICommChannel
  {
    ICommChannel UsedCommChannel { get; }

    CryptographyLevel UsedLevel { get; }
  }
}
