/*
 * Reports the highest .NET Framework version it can find in the HKLM setup registry keys. It
 * checks the v4 Client key first, then v3.5, and returns the first match as text.
 */
using System;
using Microsoft.Win32; 				 				

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public class DotNetUtils
    {
        public enum DotNetVersions
        {
            DOTNET35,
            DOTNET40,
            DOTNET45
        };

        public static string LatestVersion
        {
            get
            {
                try
                {
                    using (RegistryKey net40VersionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client"))
                    {
                        // An Install value equal to the integer 1 marks the version as installed;
                        // any other value or type falls through to the v3.5 check.
                        if (net40VersionKey != null && net40VersionKey.GetValue("Install") as int? == 1)
                        {
                            // Under the v4 key, the presence of a Release value alone
                            // distinguishes "4.5" from "4.0", whatever that value is.
                            return (net40VersionKey.GetValue("Release") != null) ? "4.5" : "4.0";
                        }
                    }
                    using (RegistryKey net35VersionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5"))
				    {
                        if (net35VersionKey != null && net35VersionKey.GetValue("Install") as int? == 1)
                        {
                            return "3.5";
                        }
                    }
                }
                catch (Exception)
                {
                }

                // This is reached when neither key reports an install, or when any registry access
                // throws, since the empty catch swallows the error.
                return "Unknown/Other";
            }
        }

    }
}
