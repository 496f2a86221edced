using System;
using System.Diagnostics;
using System.ServiceProcess;
using Ixvevo.PrintScanDoctor.Enums;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>The state of the doctor's Windows services (PSDrService and its monitor) that run its fixes elevated.</summary>
    internal static class UacUtil
    {
        private static PsdrServiceStatus Status(string serviceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                    return service.Status == ServiceControllerStatus.Running ? PsdrServiceStatus.RunningInElevatedMode : PsdrServiceStatus.Stopped;
            }
            catch (InvalidOperationException)
            {
                return PsdrServiceStatus.NotInstalled;
            }
        }

        internal static PsdrServiceStatus GetPsdrServiceStatus()
        {
            return Status("PSDrService");
        }

        internal static PsdrServiceStatus GetPsdrMonitorServiceStatus()
        {
            return Status("PSDrMonitorService");
        }

        /// <summary>The file version of the service's program (its ImagePath); empty when it is not installed.</summary>
        internal static string GetPsdrNTServiceVersion()
        {
            string imagePath = RegistryUtil.GetRegistryValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\PSDrService", "ImagePath").Trim('"');
            return string.IsNullOrEmpty(imagePath) ? string.Empty : FileVersionInfo.GetVersionInfo(imagePath).FileVersion;
        }
    }
}
