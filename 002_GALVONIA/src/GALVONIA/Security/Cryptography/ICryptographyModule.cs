using System;

namespace GALVONIA.Security.Cryptography
{
  /// <summary>
  /// CryptographyModule interfaces. Methods declared in this interface are meant to be 
  /// implemented as thread-safe.
  /// </summary>
  internal interface ICryptographyModule : IDisposable
  {
    byte[] Decrypt(byte[] data);

    /// <summary>
    /// Decrypt reverses Encrypt for the same module and key.
    /// </summary>
    byte[] Encrypt(byte[] data);
  }
}
