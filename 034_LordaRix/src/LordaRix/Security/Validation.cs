using System.Security.Cryptography.X509Certificates;
using IXVEVO.SupportFramework.Common.Security;

namespace LordaRix.Security
{
    static class Validation
    {
        /// <summary>
        /// True when the file carries a valid embedded signature whose signer's name holds the
        /// publisher given, e.g. "hp inc", in any case.
        /// </summary>
        public static bool VerifyHPSignature(string fileName, string publisher)
        {
            try
            {
                return WinTrust.VerifyEmbeddedSignature(fileName)
                    && X509Certificate.CreateFromSignedFile(fileName).Subject.ToLowerInvariant().Contains(publisher.ToLowerInvariant());
            }
            catch
            {
                return false;
            }
        }
    }
}
