/*
 * Verifies RSA signatures. VerifyData gives false for null data, a null signature or a blank key.
 * Otherwise it turns the PEM text into RSAParameters through a small DER reader, ReadPublicKey,
 * which accepts both SubjectPublicKeyInfo and bare PKCS#1 keys. It then checks the signature
 * length against the key size before verifying with SHA-256.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace WELRORA.NuGet.DataSigningService.ServiceUI
{
    public class DataSigningServiceUi : IDataSigningServiceUi
    {
        public bool VerifyData(byte[] data, byte[] signature, string publicKey)
        {
            if (data == null || signature == null || string.IsNullOrWhiteSpace(publicKey))
            {
                return false;
            }

            RSAParameters parameters = ReadPublicKey(publicKey);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(parameters);
                // The signature must be exactly as long as the modulus in bytes. With a 2048-bit
                // key that is 2048 / 8 = 256, so a 255- or 257-byte signature gives false without
                // any verification.
                if (signature.Length != rsa.KeySize / 8)
                {
                    return false;
                }
                try
                {
                    // CryptoConfig maps "SHA256" to its OID. A CryptographicException thrown
                    // during verification is turned into false.
                    return rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), signature);
                }
                catch (CryptographicException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the modulus and exponent from a PEM public key: SubjectPublicKeyInfo
        /// (SEQUENCE { SEQUENCE { algorithm }, BIT STRING { RSAPublicKey } }) or a bare PKCS#1
        /// RSAPublicKey (SEQUENCE { INTEGER modulus, INTEGER exponent }).
        /// </summary>
        private static RSAParameters ReadPublicKey(string pem)
        {
            // Removes the BEGIN/END armour lines and all whitespace, leaving only the base64 body.
            string base64 = Regex.Replace(pem, "-----[^-]+-----|\\s", string.Empty);
            byte[] der = Convert.FromBase64String(base64);
            var reader = new BinaryReader(new MemoryStream(der));

            ReadHeader(reader, 0x30);
            // Peeks at the next byte without consuming it. After the outer SEQUENCE header, a
            // SubjectPublicKeyInfo goes on with the algorithm SEQUENCE (0x30), while a PKCS#1 key
            // goes on with the modulus INTEGER (0x02).
            if (der[reader.BaseStream.Position] == 0x30)
            {
                // SubjectPublicKeyInfo: skip the algorithm identifier, enter the bit string.
                int algorithmLength = ReadHeader(reader, 0x30);
                reader.ReadBytes(algorithmLength);
                ReadHeader(reader, 0x03);
                reader.ReadByte(); // unused bits
                ReadHeader(reader, 0x30);
            }

            // The modulus is read before the exponent, in the order RSAPublicKey stores them.
            return new RSAParameters
            {
                Modulus = ReadUnsignedInteger(reader),
                Exponent = ReadUnsignedInteger(reader)
            };
        }

        private static byte[] ReadUnsignedInteger(BinaryReader reader)
        {
            // DER gives a positive integer a leading zero byte when its top bit is set, as in 00
            // C3 ..., and the loop strips such zeros. It stops at the last byte, so a zero value
            // stays a single 00.
            byte[] value = reader.ReadBytes(ReadHeader(reader, 0x02));
            int start = 0;
            while (start < value.Length - 1 && value[start] == 0)
            {
                start++;
            }
            byte[] trimmed = new byte[value.Length - start];
            Array.Copy(value, start, trimmed, 0, trimmed.Length);
            return trimmed;
        }

        /// <summary>Reads a DER tag, which must be the expected one, and returns its length.</summary>
        private static int ReadHeader(BinaryReader reader, byte expectedTag)
        {
            byte tag = reader.ReadByte();
            if (tag != expectedTag)
            {
                throw new CryptographicException($"Unexpected DER tag 0x{tag:X2} in the public key, expected 0x{expectedTag:X2}.");
            }
            // ReadHeader leaves the reader at the start of the content. A length byte below 0x80
            // is the length itself.
            int length = reader.ReadByte();
            if ((length & 0x80) != 0)
            {
                // In long form, the low seven bits count the big-endian length bytes that follow.
                // For example, 82 01 0A gives two bytes and a length of 0x010A = 266.
                int lengthBytes = length & 0x7F;
                length = 0;
                for (int i = 0; i < lengthBytes; i++)
                {
                    length = (length << 8) | reader.ReadByte();
                }
            }
            return length;
        }
    }
}
