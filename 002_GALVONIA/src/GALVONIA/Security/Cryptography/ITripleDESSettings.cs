/*
 * Crypto settings that also carry a readable and writable Triple DES key.
 */
namespace GALVONIA.Security.Cryptography
{
  internal interface ITripleDESSettings : ICryptoSettings
  {
    TripleDESKey Key { get; set; }
  }
}
