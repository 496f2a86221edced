using System;
using System.Diagnostics;

namespace IXVEVO.SupportFramework.UI
{
    /// <summary>
    /// Opens the support framework's web page for an action through the framework's RegURL.exe,
    /// which is given the action, the serial number and any further parameters.
    /// </summary>
    public class RegURL
    {
        /// <summary>The framework's folder, as LordaRix finds it.</summary>
        public static string FrameworkFolder
        {
            get
            {
                return Environment.GetFolderPath(IntPtr.Size == 8 ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles) + @"\HP\HP Support Framework\";
            }
        }

        public void OpenRegURL(string action, string serialNumber, string parameters)
        {
            Process.Start(new ProcessStartInfo(FrameworkFolder + "RegURL.exe", string.Join(" ", new[] { action, serialNumber, parameters }).Trim()));
        }
    }

    /// <summary>Opens the user guides' page of the framework.</summary>
    public class UserGuide
    {
        public void LaunchUserGuide()
        {
            new RegURL().OpenRegURL("/hpuserguide", string.Empty, string.Empty);
        }
    }
}
