/*
 * Supplies the Triple DES and AES module implementations behind the base factory's creation
 * methods, each call returning a new module instance.
 */
using System.Security.Cryptography;
using TDESKEY = System.Collections.Generic.LinkedList<byte>;
using TDESKEY_Enumerator = System.Collections.Generic.LinkedList<byte>.Enumerator;
using System.Collections.Generic;

namespace GALVONIA.Security.Cryptography.Win32
{
    internal class CryptoModuleFactory : CryptoModuleFactoryImpl
    {
        public CryptoModuleFactory() : base()
        {
        }//end of function CryptoModuleFactory

        #region FUNCTIONS
        public override ICryptographyModule CreateTripleDESCryptoModule()
        {
            // Uses the standard Triple DES key held by the base factory.
            return new TripleDESModule(CryptoModuleFactoryImpl._stdTripleDESKey);
        }//end of function CreateTripleDESCryptoModule

        public override ICryptographyModule CreateTripleDESCryptoModule(TripleDESKey key)
        {
            return new TripleDESModule(key);
        }//end of function CreateTripleDESCryptoModule

        public override ICryptographyModule CreateAESCryptoModule()
        {
            // Each call produces a fresh random key and IV, so two modules from this overload
            // cannot decrypt each other's output.
            return new AESModule();
        }

        public override ICryptographyModule CreateAESCryptoModule(AESKey key)
        {
            return new AESModule(key);
        }

        public override ICryptographyModule CreateAESCryptoModule(byte[] key, byte[] IV)
        {
            // Raw key and IV bytes are wrapped into an AESKey; mode and padding stay at the module
            // defaults of ECB and no padding.
            AESKey realKey = new AESKey(key, IV);

            return new AESModule(realKey);
        }

        public override ICryptographyModule CreateAESCryptoModule(AESKey key, System.Security.Cryptography.CipherMode mode)
        {
            // Padding stays None here; only the three-argument overload below also sets it.
            return new AESModule(key, mode);
        }

        public override ICryptographyModule CreateAESCryptoModule(AESKey key, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode paddingMode)
        {
            return new AESModule(key, mode, paddingMode);
        }
        #endregion


    }//end of class CryptoModuleFactory
}
