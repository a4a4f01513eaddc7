/*
 * Generates RSA key pairs as UTF-8 XML files, loads them back, and signs or verifies byte arrays
 * by importing RSAParameters into a short-lived RSACryptoServiceProvider.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WELRORA.UtilsManaged
{
    public static class UtilsCryptoSign
    {
        /// <summary>
        /// Public and private keys as XML: https://stackoverflow.com/questions/19088177/can-you-export-an-rsa-public-key-to-a-string-that-looks-like-this-opensshv2
        /// </summary>
        public static RSA GenerateKeys(string pathKey, string pathPub)
        {
            var rsa = RSA.Create();
            // true includes the private parameters, so pathKey holds the full key pair and pathPub
            // only the public part; the returned RSA is the caller's to dispose.
            File.WriteAllBytes(pathKey, Encoding.UTF8.GetBytes(rsa.ToXmlString(true)));
            File.WriteAllBytes(pathPub, Encoding.UTF8.GetBytes(rsa.ToXmlString(false)));

            return rsa;
        }


        public static byte[] SignData(HashAlgorithm hashAlgorithm, byte[] data, RSAParameters privateKey)
        {
            using (var rsaCSP = new RSACryptoServiceProvider())
            {
                rsaCSP.ImportParameters(privateKey);
                // Signs with PKCS#1 v1.5 padding and the given hash; the provider is disposed once
                // the signature is made.
                return rsaCSP.SignData(data, hashAlgorithm);
            }
        }

        public static bool VerifyData(HashAlgorithm hashAlgorithm, byte[] bytesToVerify, byte[] signature, RSAParameters publicKey)
        {
            using (var rsaCSP = new RSACryptoServiceProvider())
            {
                rsaCSP.ImportParameters(publicKey);
                // Returns false, rather than throwing, when the signature does not match the data.
                return rsaCSP.VerifyData(bytesToVerify, hashAlgorithm, signature);
            }
        }

        public static RSA RSAFromFile(string path)
        {
            if (!File.Exists(path))
            {
                // A missing file is reported as a UtilsManagedException with the CannotFindFile
                // code.
                throw new UtilsManagedException($"Cannot open the file at '{path}'", UtilsManagedApplicationErrors.CannotFindFile);
            }
            var rsa = RSA.Create();
            // Load XML RSA key file
            byte[] keyBytes = File.ReadAllBytes(path);
            var keyStr = Encoding.UTF8.GetString(keyBytes);
            rsa.FromXmlString(keyStr);
            return rsa;
        }

        public static RSAParameters GetPrivateKey(string pathKey)
        {
            // The file must hold the private parameters, as GenerateKeys writes them to pathKey.
            return RSAFromFile(pathKey).ExportParameters(includePrivateParameters: true);
        }

        public static RSAParameters GetPublicKey(string pathPub)
        {
            return RSAFromFile(pathPub).ExportParameters(includePrivateParameters: false);
        }
    }
}
