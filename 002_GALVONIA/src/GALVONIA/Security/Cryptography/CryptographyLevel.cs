/*
 * Names the supported encryption levels: PLAIN is 0 and TRIPLE_DES is 30.
 */
namespace GALVONIA.Security.Cryptography
{
  enum CryptographyLevel
  {
    PLAIN = 0,
    TRIPLE_DES = 30
  } 
}
