/*
 * Encrypts and decrypts byte arrays with one RijndaelManaged instance, using the key and IV held
 * in Key and the CipherMode and Padding properties, which default to ECB and no padding. Each call
 * copies mode and padding onto the algorithm, streams the input through a CryptoStream in chunks,
 * and returns the output, or null when any exception occurs inside the stream work. Both methods
 * are synchronized on the instance because they share and reconfigure the algorithm object.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace GALVONIA.Security.Cryptography.Win32
{
    /// <summary>
    /// AES (Rijndael) cryptography module.
    /// </summary>
    internal class AESModule : AESModuleImpl
    {
        public AESModule() : base()
        {
            // Creates a random key; the IV read from the algorithm in the next line is generated
            // as well, and the pair becomes the module's key.
            this._aesAlgorithm.GenerateKey();

            this.Key = new AESKey(this._aesAlgorithm.Key, this._aesAlgorithm.IV);
        }

        public AESModule(AESKey key) : base()
        {
            Key = key;
        }

        /// <summary>
        /// Sets only the mode; Padding keeps its default of None.
        /// </summary>
        public AESModule(AESKey key, CipherMode mode)
        {
            Key = key;

            _cipherMode = mode;
        }

        public AESModule(AESKey key, CipherMode mode, PaddingMode paddingMode)
        {
            Key = key;

            CipherMode = mode;

            Padding = paddingMode;

            // Each Encrypt and Decrypt call copies these settings from the properties again.
            _aesAlgorithm.Mode = CipherMode;

            _aesAlgorithm.Padding = Padding;
        }

        private RijndaelManaged _aesAlgorithm = new RijndaelManaged();

        /// <summary>
        /// The cipher mode used in AES decryption and encryption.
        /// </summary>
        public CipherMode CipherMode
        {
            get { return _cipherMode; }
            set { _cipherMode = value; }
        }
        CipherMode _cipherMode = CipherMode.ECB;

        /// <summary>
        /// Padding mode of AES Encryption.	
        /// </summary>
        public PaddingMode Padding
        {
            get { return _paddingMode; }
            set { _paddingMode = value; }
        }
        public PaddingMode _paddingMode = PaddingMode.None;

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override byte[] Decrypt(byte[] data)
        {
            // Key length is checked in bits against the algorithm's legal sizes: a 16-byte key
            // gives 128 and passes, while a 10-byte key gives 80 and throws before any stream is
            // created.
            if (!_aesAlgorithm.ValidKeySize(Key.AESKEY.Length * 8))
                throw new Exception();

            MemoryStream inStream = new MemoryStream(data);

            MemoryStream outStream = new MemoryStream(data.Length + 512);

            CryptoStream cStream = null;

            try
            {
                // Copied on every call so changes to the CipherMode or Padding properties after
                // construction take effect.
                _aesAlgorithm.Mode = CipherMode;

                _aesAlgorithm.Padding = Padding;

                outStream.SetLength(0);

                // BlockSize is in bits, so chunks are up to BlockSize bytes, e.g. 128 bytes for
                // the default 128-bit block; chunk size does not change the output because
                // CryptoStream buffers partial blocks.
                byte[] bytes = new byte[_aesAlgorithm.BlockSize];

                long pos = 0;

                long len = inStream.Length;

                cStream = new CryptoStream(outStream, _aesAlgorithm.CreateDecryptor(Key.AESKEY, Key.AESIV), CryptoStreamMode.Write);

                while (pos < len)
                {
                    int readLen = inStream.Read(bytes, 0, _aesAlgorithm.BlockSize);

                    cStream.Write(bytes, 0, readLen);

                    pos += readLen;
                }

                // With PaddingMode.None the input length must be a multiple of the block size, 16
                // bytes for 128-bit blocks, or this throws and the method returns null.
                cStream.FlushFinalBlock();

                return outStream.ToArray();
            }
            catch (Exception e)
            {
                string message = e.Message;
                return null;
            }
            finally
            {
                inStream.Close();
                outStream.Close();
            }



        }//end of function Decrypt

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override byte[] Encrypt(byte[] data)
        {
            if (!_aesAlgorithm.ValidKeySize(Key.AESKEY.Length * 8))
                throw new Exception();

            MemoryStream inStream = new MemoryStream(data);

            MemoryStream outStream = new MemoryStream(data.Length + 512);

            CryptoStream cStream = null;

            try
            {
                _aesAlgorithm.Mode = CipherMode;

                _aesAlgorithm.Padding = Padding;

                outStream.SetLength(0);

                byte[] bytes = new byte[_aesAlgorithm.BlockSize];

                long pos = 0;

                long len = inStream.Length;

                cStream = new CryptoStream(outStream, _aesAlgorithm.CreateEncryptor(Key.AESKEY, Key.AESIV), CryptoStreamMode.Write);

                while (pos < len)
                {
                    int readLen = inStream.Read(bytes, 0, _aesAlgorithm.BlockSize);

                    cStream.Write(bytes, 0, readLen);

                    pos += readLen;
                }

                cStream.FlushFinalBlock();

                return outStream.ToArray();
            }
            catch (Exception e)
            {
                string message = e.Message;
                return null;
            }
            finally
            {
                inStream.Close();
                outStream.Close();
            }

        }//end of function Encrypt

        public override void Dispose()
        {
            if (_aesAlgorithm != null)
            {
                _aesAlgorithm.Clear();

                // Nulling the field makes a second Dispose, for example from the finalizer, a
                // no-op.
                _aesAlgorithm = null;
            }
        }
        ~AESModule()
        {
            Dispose();
        }

    }//end of class AESModule
}
