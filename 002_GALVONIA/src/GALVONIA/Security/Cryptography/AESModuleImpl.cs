/*
 * Abstract base for encryption modules that keeps one AES key; subclasses supply Encrypt, Decrypt
 * and Dispose and read or replace the key through the protected Key property.
 */
using System;

namespace GALVONIA.Security.Cryptography
{
    internal abstract class AESModuleImpl : ICryptographyModule, IDisposable
    {
        [CLSCompliant(false)]
        private AESKey _currentKey;

        /// <summary>
        /// Leaves the key at the struct default, whose AESKEY and AESIV are null until Key is set.
        /// </summary>
        public AESModuleImpl()
        {
        }

        public AESModuleImpl(AESKey key)
        {
            _currentKey = key;
        }

        protected AESKey Key
        {
            get
            {
                return _currentKey;
            }
            set
            {
                _currentKey = value;
            }
        }

        #region ICryptographyModule Members

        public abstract byte[] Decrypt(byte[] data);

        public abstract byte[] Encrypt(byte[] data);

        #endregion

        #region IDisposable Members

        public abstract void Dispose();

        #endregion
    }
}
