// Stand-in for Windows Update's COM interop (WUApiLib): what the programs ask of it, answered from
// the registry key by which Windows Update marks a pending restart.
using Microsoft.Win32;

namespace WUApiLib
{
    public class SystemInformation
    {
        /// <summary>Windows Update waits for a restart while its RebootRequired key exists.</summary>
        public bool RebootRequired
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired"))
                    return key != null;
            }
        }
    }
}
