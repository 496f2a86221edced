/*
 * Accepts an executable only if its embedded signature verifies and its signing certificate's
 * subject contains one of several accepted publisher phrases; every failure yields false.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace HPSFReport
{
    internal static class Validation
    {
        /// <summary>
        /// Verifies embedded signature and publisher Subject.
        /// </summary>
        /// <param name="fileName">Exe name</param>
        /// <returns>true if verified</returns>
        public static bool VerifyHPSignature(string fileName)
        {
            try
            {
                // The signature must verify before the certificate is read, so an unsigned or
                // tampered file returns false without its subject being inspected.
                if (!IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyEmbeddedSignature(fileName))
                {
                    return false;
                }
                else
                {
                    X509Certificate cert = X509Certificate.CreateFromSignedFile(fileName);
                    // Matching lowercases the subject and checks for substrings, so any subject
                    // containing a listed phrase in any letter case passes.
                    String sub = cert.Subject;

                    //Acceptable "ballpark" Subjects including older ones
                    if (sub.ToLowerInvariant().Contains("velvito-calmelix") ||
                        sub.ToLowerInvariant().Contains("velvito calmelix") ||
                        sub.ToLowerInvariant().Contains("hp inc"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception, such as an unreadable file, yields false instead of propagating.
                return false;
            }
        }
    }
}
