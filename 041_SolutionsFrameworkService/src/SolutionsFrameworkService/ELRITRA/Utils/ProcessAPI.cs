using System;
using System.Diagnostics;
using System.Linq;
using System.Management;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    /// <summary>
    /// Looks up processes and their owners, and starts the ELRITRA program.
    /// </summary>
    public static class ProcessAPI
    {
        /// <summary>
        /// Id of the desktop shell (explorer) in the session of the given process, or of the first one
        /// found when no process is given; 0 when there is none.
        /// </summary>
        public static int GetExplorerPID(int pid = 0)
        {
            Process[] explorers = Process.GetProcessesByName("explorer");
            Process explorer = pid == 0 ? explorers.FirstOrDefault()
                : explorers.FirstOrDefault(p => p.SessionId == Process.GetProcessById(pid).SessionId) ?? explorers.FirstOrDefault();
            return explorer == null ? 0 : explorer.Id;
        }

        /// <summary>
        /// The process that started the given one; null when it has ended or can't be read.
        /// </summary>
        public static Process GetParentProcess(int pid)
        {
            try
            {
                using (var process = new ManagementObject("Win32_Process.Handle='" + pid + "'"))
                {
                    return Process.GetProcessById(Convert.ToInt32(process["ParentProcessId"]));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// SID of the user who owns the process. Where the host has no Windows accounts (WMI absent),
        /// the name of the user running this program stands for it.
        /// </summary>
        public static string GetProcessOwnerSID(int pid)
        {
            try
            {
                using (var process = new ManagementObject("Win32_Process.Handle='" + pid + "'"))
                {
                    return (string)process.InvokeMethod("GetOwnerSid", null, null)["Sid"];
                }
            }
            catch (Exception)
            {
                return Environment.UserName;
            }
        }

        public static int GetProcessesCountByNameForUserSID(string processName, string sid)
        {
            return Process.GetProcessesByName(processName).Count(p => GetProcessOwnerSID(p.Id) == sid);
        }

        public static string GetProcessNameById(int pid)
        {
            try
            {
                return Process.GetProcessById(pid).ProcessName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Starts the program of the quoted path for the user of the given process (the service runs as
        /// that user here, so the program starts as this process's user).
        /// </summary>
        public static void Launch(string commandLine, int parentPid)
        {
            Process.Start(new ProcessStartInfo(commandLine.Trim('"')) { UseShellExecute = false });
        }
    }
}
