using System;
using System.IO;
using System.Security.Cryptography;

namespace WELRORA.UtilsManaged
{
    public static class UtilsCrypto
    {
        #region Encryption

        /// <summary>
        /// Usage cipher text = CryptoUtils.EncryptStringToBytes(plainText, key, IV)
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static byte [] EncryptStringToBytes ( string plainText, byte [] key, byte [] IV )
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException ( nameof(plainText) );
            }

            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException ( nameof(key) );
            }

            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException ( nameof(IV) );
            }

            using (var rijAlg = Rijndael.Create ())
            {
                rijAlg.Key = key;
                rijAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                var encryptor = rijAlg.CreateEncryptor ( rijAlg.Key, rijAlg.IV );

                // Create a memory stream for the encrypted data
                using (var memoryStream = new MemoryStream ())
                {
                    // The StreamWriter must be disposed before ToArray, because disposing it
                    // flushes the final padded block.
                    using (var csEncrypt = new CryptoStream ( memoryStream, encryptor, CryptoStreamMode.Write ))
                    {
                        // Create a stream writer for the encrypted data and write the text to it
                        using (var stream = new StreamWriter ( csEncrypt ))
                        {
                            stream.Write ( plainText ); // Write data to the stream.
                        }
                        return memoryStream.ToArray (); // Return the memory stream
                    }
                }
            }
        }

        /// <summary>
        /// Usage plain text = CryptoUtils.DecryptStringFromBytes(cipherText, key, IV);
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static string DecryptStringFromBytes ( byte [] cipherText, byte [] key, byte [] IV )
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException ( nameof(cipherText) );
            }

            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException ( nameof(key) );
            }

            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException ( nameof(IV) );
            }

            using (var rijAlg = Rijndael.Create ())
            {
                rijAlg.Key = key;
                rijAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                var decryptor = rijAlg.CreateDecryptor ( rijAlg.Key, rijAlg.IV );

                // Create the streams used for decryption.
                using (var memoryStream = new MemoryStream ( cipherText ))
                {
                    using (var csDecrypt = new CryptoStream ( memoryStream, decryptor, CryptoStreamMode.Read ))
                    {
                        using (var stream = new StreamReader ( csDecrypt ))
                        {
                            return stream.ReadToEnd (); // Read the decrypted bytes from the decrypting stream and place them in a string.
                        }
                    }
                }
            }
        }

        #endregion Encryption
    }
}
