/*
 * Settings contract exposing only the chosen cryptography level, read-only.
 */
namespace GALVONIA.Security.Cryptography
{
  interface ICryptoSettings
  {
    CryptographyLevel CryptoLevel { get; }
  }
}
