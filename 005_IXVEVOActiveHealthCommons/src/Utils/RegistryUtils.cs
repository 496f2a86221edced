using Microsoft.Win32;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public static class RegistryUtils
    {
        /// <summary>
        /// The value as text, or null when the key or the value is absent.
        /// </summary>
        public static string ReadValue(RegistryKey root, string subkey, string name)
        {
            using (RegistryKey key = root.OpenSubKey(subkey))
                return key == null ? null : key.GetValue(name)?.ToString();
        }
    }
}
