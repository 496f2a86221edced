using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IXVEVO.SUDFClient.Common
{
    public static class SharedCommon
    {
        /// <summary>Where the client keeps the service's answers, under the common application data folder.</summary>
        public static string ProgramDataDeviceDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVEVO", "SUDF", "Devices"); }
        }

        /// <summary>The same text always gives the same GUID (its MD5 hash).</summary>
        public static Guid ToGuid(string text)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }
    }
}
