using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace ProductConfig
{
    internal static class Common
    {
        /// <summary>The installed support framework's version, e.g. "8.1.0.0", from its HPActiveSupport key; empty when none is set.</summary>
        internal static string GetDORDALIOVersion
        {
            get { return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\" + DORDALIOCommon.Set64BitPath() + @"IXVEVO\HPActiveSupport", "Version", string.Empty) ?? string.Empty; }
        }
    }
}
