namespace WELRORA.NuGet.DataSigningService.ServiceUI
{
    /// <summary>
    /// Checks that data was signed with the private key belonging to a public key.
    /// </summary>
    public interface IDataSigningServiceUi
    {
        /// <summary>
        /// True when the signature (RSA, PKCS#1 v1.5, SHA-256) of the data verifies against the
        /// public key, given as PEM text ("BEGIN PUBLIC KEY" or "BEGIN RSA PUBLIC KEY").
        /// A signature that does not verify or cannot be read gives false.
        /// </summary>
        bool VerifyData(byte[] data, byte[] signature, string publicKey);
    }
}
