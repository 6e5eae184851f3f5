/*
 * A crypto module that can also generate a new Triple DES key.
 */
namespace GALVONIA.Security.Cryptography
{
  internal interface ITripleDESModule : ICryptographyModule
  {
    TripleDESKey CreateKey();
  }
}
