/*
 * Declares a factory for crypto modules: a plain module, Triple DES, and AES built from a given
 * key, a raw key and IV, a cipher mode or a padding mode, each with defaults where omitted.
 */
using GALVONIA.Net.Sockets;
using System.Security.Cryptography;

namespace GALVONIA.Security.Cryptography
{
  interface ICryptoModuleFactory
  {
    ICryptographyModule CreatePlainCryptoModule();

    ICryptographyModule CreateTripleDESCryptoModule();

    ICryptographyModule CreateTripleDESCryptoModule(TripleDESKey key);

    /// <summary>
    /// Pairs an existing channel with a module; the result exposes both the module and the wrapped
    /// channel.
    /// </summary>
    ICryptoCommChannel CreateCryptoCommChannel(ICommChannel commChannel, ICryptographyModule cryptoModule);

    ICryptographyModule CreateAESCryptoModule();

    ICryptographyModule CreateAESCryptoModule(AESKey key);

    ICryptographyModule CreateAESCryptoModule(byte[] key, byte[] IV);

    ICryptographyModule CreateAESCryptoModule(AESKey key, CipherMode mode);

    ICryptographyModule CreateAESCryptoModule(AESKey key, CipherMode mode, PaddingMode paddingMode);
  }

}
