/*
 * Holds an AES key and IV as two byte arrays, and can create a fresh random pair with the
 * framework's Rijndael class.
 */
using System.Security.Cryptography;

namespace GALVONIA.Security.Cryptography
{
    internal struct AESKey
    {
        private byte[] _aesKey;
        private byte[] _aesIV;

        /// <summary>
        /// The caller's arrays are stored as given, not copied, so later changes to them show
        /// through the properties.
        /// </summary>
        public AESKey(byte[] key, byte[] IV)
        {
            _aesKey = key;
            _aesIV = IV;
        }

        public byte[] AESKEY
        {
            get { return _aesKey; }
        }

        public byte[] AESIV
        {
            get { return _aesIV; }
        }

        public static AESKey CreateKey()
        {
            RijndaelManaged rjman = new RijndaelManaged();

            rjman.GenerateKey();
            rjman.GenerateIV();
            return new AESKey(rjman.Key, rjman.IV);
        }
    }
}
