/*
 * Downloads a named file by asking a redirector page for the real link and saving the result in a
 * fixed temp folder. The file is accepted only if its signature check passes. GetRedirectorURL
 * picks the page address, and DownloadFile fetches that page, cuts the link out of its script
 * text, and downloads to DownloadsFolder plus the given name. Failures return false instead of
 * throwing.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Security;

namespace LHAdmin.Utilities
{
    public static class DownloadUtil
    {
        /// <summary>
        /// Ends with a backslash so a bare file name can be appended directly.
        /// </summary>
        public static readonly string DownloadsFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Hewlett-Calmelix\IXVEVO Support Framework\Temp\";
        private static readonly string DORDALIOProductUrl = "http://redirector.example/helpandsupport/npc/npcRedirectorPage.asp?Context=softpaqforLH";

        internal static string GetRedirectorURL()
        {
            // The registry override is read only when debug logging is on; otherwise the fixed
            // address is used.
            if (!IXVEVO.SSF.Common.DebugLog.IsDebug)
            {
                return DORDALIOProductUrl;
            }
            try
            {
                // If the key is missing, regKey1 is null and GetValue throws, which the catch
                // turns into the default address.
                using (RegistryKey regKey1 = Registry.LocalMachine.OpenSubKey("Software\\" + SharedCommon.Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\HPSFTest"))
                {
                object obj1 = regKey1.GetValue("RedirectServer");
                if (obj1 == null)
                {
                    return DORDALIOProductUrl;
                }
                else
                {
                    // Appends the same Context query that the default address carries, so an
                    // override only replaces the server and page part.
                    return obj1.ToString() + "?Context=softpaqforLH";
                }
                }
            }
            catch
            {
                return DORDALIOProductUrl;
            }
        }

        public static bool DownloadFile(string fileName)
        {
            string redirectorUrl = GetRedirectorURL();
            if (string.IsNullOrEmpty(redirectorUrl))
            {
                return false;
            }

            string destinationPath = DownloadsFolder + fileName;
            string downloadLink = string.Empty;

            try
            {
                string responseString;
                using (var wc = new WebClient())
                {
                    responseString = wc.DownloadString(redirectorUrl);
                }
                if (!string.IsNullOrEmpty(responseString))
                {
                    // The link is the text between these two markers in the page. If the end
                    // marker is missing, IndexOf gives -1, Substring throws, and the method
                    // returns false.
                    var tempString1 = @"var redirectUrl = '";
                    string tempString2 = @"';</script>";
                    int urlStartIndex = responseString.IndexOf(tempString1);
                    if (urlStartIndex > 0)
                    {
                        urlStartIndex += tempString1.Length;
                        int urlEndIndex = responseString.IndexOf(tempString2, urlStartIndex);
                        downloadLink = responseString.Substring(urlStartIndex, urlEndIndex - urlStartIndex);
                    }
                }

                if (string.IsNullOrEmpty(downloadLink))
                {
                    return false;
                }

                if (!Directory.Exists(DownloadsFolder))
                {
                    Directory.CreateDirectory(DownloadsFolder);
                }

                // An older copy is removed first so a leftover file cannot pass the final
                // existence check in place of this download.
                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }

                using (WebClient newClient = new WebClient())
                {
                    newClient.DownloadFile(new Uri(downloadLink), destinationPath);
                }
            }
            catch
            {
                return false;
            }

            // The file counts as downloaded only if it exists and WinTrust.VerifyHPSignature
            // accepts it.
            if (File.Exists(destinationPath))
            {
                return WinTrust.VerifyHPSignature(destinationPath);
            }

            return false;
        }
    }
}
