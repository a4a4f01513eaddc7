using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;

namespace WELRORA.UtilsManaged {
    /// <summary>
    /// Uses DPAPI with the CurrentUser scope, so only the same Windows user can decrypt what was
    /// encrypted.
    /// </summary>
    public static class UtilsPasswordEncryption {
        /// <summary>
        /// The same entropy must be passed to Protect and Unprotect; changing it makes values
        /// stored earlier undecryptable.
        /// </summary>
        private static byte[] entropy = Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        /// <summary>
        /// Converts the secure string input parameter into an encrypted string. From encryptString the original
        /// secure string may be recovered.
        /// </summary>
        /// <param name="input"></param>
        /// <returns>Encrypted data</returns>
        /// <exception cref="NotSupportedException">When the platform does not support this method.  For example, Windows 95 and Windows 
        /// 98 do not support this method.</exception>
        public static string EncryptString(System.Security.SecureString input) {
            // Text is encoded as UTF-16 and the result as Base64; DecryptString reverses both in
            // the same order.
            return Convert.ToBase64String(
                ProtectedData.Protect(
                    Encoding.Unicode.GetBytes(ToInsecureString(input)),
                    entropy,
                    DataProtectionScope.CurrentUser)
                );
        }

        /// <summary>
        /// Converts the encrypted string parameter into a secure string. input may be instantiated by a call to encryptString.
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <returns>the decrypted data or an empty SecureString if unable to decrypt</returns>
        public static System.Security.SecureString DecryptString(string encryptedData) {
            // Bad Base64, another user's data or different entropy all end in the catch, so an
            // empty result means either failure or an empty original.
            try {
                byte[] decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    entropy,
                    DataProtectionScope.CurrentUser);
                return ToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch (Exception ex) {
                Utils.HandleExpectedException(ex, true, false);
                return new SecureString();
            }
        }

        /// <summary>
        /// Converts the input string parameter into a secure string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static System.Security.SecureString ToSecureString(string input) {
            SecureString secure = new SecureString();
            foreach (var c in input) {
                secure.AppendChar(c);
            }
            // Read-only so callers cannot append to the returned value.
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// Converts the SecureString input parameter into a string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToInsecureString(SecureString input) {
            // The BSTR is zeroed before it is freed, but the returned managed string stays in
            // memory until collected.
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try {
                return Marshal.PtrToStringBSTR(ptr);
            }
            finally {
                Marshal.ZeroFreeBSTR(ptr);
            }
        }

        /// <summary>
        /// Compares two secure strings
        /// </summary>
        /// <param name="secureString1"></param>
        /// <param name="secureString2"></param>
        /// <returns></returns>
        public static bool CompareSecureStrings(SecureString secureString1, SecureString secureString2) {
            if (secureString1 == null)
            {
                throw new ArgumentNullException("secureString1");
            }
            if (secureString2 == null)
            {
                throw new ArgumentNullException("secureString2");
            }

            // Different length strings are not equal
            if (secureString1.Length != secureString2.Length) {
                return false;
            }
            IntPtr sString1 = IntPtr.Zero;
            IntPtr sString2 = IntPtr.Zero;
            try
            {
                // The two secure strings are alocated in unmanaged memory
                // We will use the actual characters in both secure strings
                // to compare them

                sString1 = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(secureString1);
                sString2 = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(secureString2);

                string s1 = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(sString1);
                string s2 = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(sString2);

                // string.Equals is ordinal and case-sensitive.
                return s1.Equals(s2);
            }
            finally
            {
                // free the unmanaged memory
                if (sString1 != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(sString1);
                }
                if (sString2 != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(sString2);
                }
            }
        }
    }
}
