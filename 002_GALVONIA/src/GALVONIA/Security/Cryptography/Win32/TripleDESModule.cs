using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace GALVONIA.Security.Cryptography.Win32
{
    /// <summary>
    /// Triple DES cryptography module.
    /// </summary>
    internal class TripleDESModule : TripleDESImplModule
    {
        #region CONSTRUCTORS and DESTRUCTORS
        /// <summary>
        /// Initializes a new instance of TripleDESModule. 
        /// </summary>
        public TripleDESModule()
            : base()
        {
            // Any key comes from the base constructor. This module reads it as _currentKey on
            // every call.
            _tdes = new TripleDESCryptoServiceProvider();
        }//end of ctor TripleDESModule
        /// <summary>
        /// Initializes a new instance of TripleDESModule with the specified key. 
        /// </summary>
        public TripleDESModule(TripleDESKey key)
            : base(key)
        {
            _tdes = new TripleDESCryptoServiceProvider();
        }//end of ctor TripleDESModule
        /// <summary>
        /// Virtual Destructor.
        /// </summary>
        ~TripleDESModule()
        {
            // Dispose can be called more than once because it checks _tdes for null.
            Dispose();
        }

        #endregion



        #region FUNCTIONS
        /// <summary>
        /// Decrypts the data.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override byte[] Decrypt(byte[] data)
        {
            try
            {
                MemoryStream inStream = new MemoryStream(data);

                MemoryStream outStream = new MemoryStream(data.Length + 512);

                outStream.SetLength(0);

                // The data is fed in 100-byte chunks. CryptoStream buffers partial blocks, so the
                // chunk size need not be a multiple of the 8-byte block.
                byte[] bytes = new byte[100];

                long pos = 0, len = inStream.Length;

                CryptoStream cs = new CryptoStream(outStream, _tdes.CreateDecryptor(_currentKey.TDESKEY, _currentKey.TDESIV), CryptoStreamMode.Write);

                while (pos < len)
                {
                    int readLen = inStream.Read(bytes, 0, 100);

                    cs.Write(bytes, 0, readLen);

                    pos += readLen;
                }

                // Closing the stream writes the final padded block before ToArray reads the
                // result. ToArray still works on a closed MemoryStream.
                cs.Close();

                return outStream.ToArray();
            }//end of try
            catch (Exception e)
            {
                string message = e.Message;
                // Any failure, including a wrong key, bad padding or use after Dispose, returns
                // null.
                return null;
            }//end catch
        }
        /// <summary>
        /// Encrypts the data
        /// </summary>
        /// <param name="data"></param>
        /// <returns>Encrypted data</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override byte[] Encrypt(byte[] data)
        {
            try
            {
                MemoryStream inStream = new MemoryStream(data);

                MemoryStream outStream = new MemoryStream(data.Length + 512);

                outStream.SetLength(0);

                byte[] bytes = new byte[100];

                long pos = 0, len = inStream.Length;


                CryptoStream cs = new CryptoStream(outStream, _tdes.CreateEncryptor(_currentKey.TDESKEY, _currentKey.TDESIV), CryptoStreamMode.Write);

                while (pos < len)
                {
                    int readLen = inStream.Read(bytes, 0, 100);

                    cs.Write(bytes, 0, readLen);

                    pos += readLen;
                }

                // With the provider's default padding, 10 bytes of input encrypt to 16 and 16
                // bytes encrypt to 24.
                cs.Close();

                return outStream.ToArray();
            }//end of try
            catch (Exception e)
            {
                string message = e.Message;
                return null;
            }//end catch
        }

        public override void Dispose()
        {
            if (_tdes != null)
            {
                _tdes.Clear();

                // After this, _tdes is null, so Encrypt and Decrypt fail inside their try blocks
                // and return null.
                _tdes = null;
            }
        }//end of function Dispose 

        TripleDESCryptoServiceProvider _tdes;
        #endregion
    }//end of class TripleDESModule
}
