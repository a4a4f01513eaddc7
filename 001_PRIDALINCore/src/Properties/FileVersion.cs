/*
 * Version constants plus test assembly names joined to a public key in friend-assembly form.
 */
namespace PRIDALIN.Core.Properties
{
    internal static class FileVersion
    {
        /// <summary>
        /// Const concatenation is evaluated at compile time, so these values can be used in
        /// attributes, and declaring PublicKeyString below them is fine for constants.
        /// </summary>
        public const string CoreTest = "PRIDALIN.Core.UnitTests" + PublicKeyString;
        public const string IoTest = "PRIDALIN.Core.IO.UnitTests" + PublicKeyString;
        internal const string Version = "1.2";
        internal const string SubVersion = "50";
        private const string PublicKeyString = ", PublicKey=0024000004800000940000000602000000240000525341310004000001000100a15f37ea3869a8c75e2bec16539714c1c01f95e4638dab70167209d26af7ae007d5584443e67bc35aafa83611b6f949ddd4faaa54c06ede389c348fc879acdef01329aef0e2afe5b231255fe930cf626314941be64d5a6322673982e8743ed3824962998e917490bdc281e7e85b0c3f6a45e3e7af6c6a1647b4a784a817486e8";
    }
}
