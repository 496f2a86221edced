using Microsoft.Win32;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    internal static class RegistryUtil
    {
        /// <summary>The value of the key that the full path names (from its hive, e.g. HKEY_LOCAL_MACHINE\...) as text; empty when missing.</summary>
        internal static string GetRegistryValue(string keyPath, string valueName)
        {
            return Registry.GetValue(keyPath, valueName, null)?.ToString() ?? string.Empty;
        }
    }
}
