/*
 * Returns the Base64 text of the SHA-1 digest of the string's UTF-8 bytes; the digest is 20 bytes,
 * so the result is always 28 characters long.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WELRORA.UtilsManaged
{
    public static class UtilsCryptoHash
    {
        public static string Hash ( string s )
        {
            var SomeBytes = Encoding.UTF8.GetBytes ( s );
            using (var sha1 = new SHA1CryptoServiceProvider ())
            {
                SomeBytes = sha1.ComputeHash ( SomeBytes );
            }

            return Convert.ToBase64String ( SomeBytes );
        }
    }
}
