using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public static class SecurityUtils
    {
        /// <summary>
        /// True only when the file carries a signature whose certificate has exactly this subject.
        /// </summary>
        public static bool VerifyFileSignature(FileInfo file, string subject)
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(file.FullName).Subject == subject;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
