/*
 * Entry point for the service process. The static constructor installs handlers for unhandled
 * exceptions and unresolved resources, and creates a machine-wide named mutex that any account may
 * open. Main exits with code 1 if another process holds the mutex, and otherwise hands the service
 * to the service control manager. Fatal failures go to an error file and the event log, then end
 * the process with code 2 (resource) or 3 (exception).
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Reflection;
using System.IO;

namespace IXVEVO.ActiveHealth.Service
{
    static class Program
    {
        private static readonly Mutex singleInstanceMutex;

        private const string LOG_NAME = "Application";
        private const string SOURCE_NAME = "IXVEVO Active Health";

        static Program() {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.ResourceResolve += CurrentDomain_ResourceResolve;

            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            MutexSecurity cfg = new MutexSecurity();
            cfg.AddAccessRule(rule);
            // The Global prefix makes the mutex visible across sessions. The world full-control
            // rule lets instances running under other accounts still open it.
            singleInstanceMutex = new Mutex(false, "Global\\IXVEVO Active Health Service Multiple Instance Blocker");
            // Hosts without Windows access control (Mono) keep the mutex's default rights.
            try { singleInstanceMutex.SetAccessControl(cfg); } catch (PlatformNotSupportedException) { }
        }

        static void Main()
        {
            // A zero timeout makes this a non-blocking test: false means another live process owns
            // the mutex.
            if (!singleInstanceMutex.WaitOne(TimeSpan.Zero, true))
            {
                EventLog.WriteEntry(SOURCE_NAME, "IXVEVO Active Health Service already running", EventLogEntryType.Warning, 92);
                Environment.Exit(1);
            }

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new ActiveHealthService()
            };
            ServiceBase.Run(ServicesToRun);
        }

        private static Assembly CurrentDomain_ResourceResolve(object sender, ResolveEventArgs args) {
            string message = string.Format("Unable to link to a resource. Service will terminate immediately.\nResource name: {0}"
                ,args.Name
                );
            WriteLog(message, 90);
            EventLog.WriteEntry(SOURCE_NAME, message, EventLogEntryType.Error, 90);
            Environment.Exit(2);
            // Environment.Exit does not return, so this return exists only to satisfy the
            // delegate's signature.
            return null;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            string message = string.Format("Unhandled Exception. Service will terminate immediately.\nSent from: {0}\nIs terminating: {1}\nException object: {2}\n"
                , sender == null ? "[NULL]" : sender.ToString()
                , e.IsTerminating
                , e.ExceptionObject == null ? "[NULL]" : e.ExceptionObject.ToString()
                );

            WriteLog(message, 91);

            Environment.Exit(3);
        }

        /// <summary>
        /// The file name carries the local time to the second under the common application data
        /// folder. Both writes share one try, so a failure of the file write also skips the event
        /// log entry, and nothing escapes to the caller.
        /// </summary>
        private static void WriteLog(string message, int errorCode) {
            try {
                string errorFile = string.Format("{0}\\MellaDor\\IXVEVO Active Health\\SERVICE-FATAL-{1:dd-MM-yyyy H-mm-ss}.err"
                    , Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                    , DateTime.Now
                    );
                File.WriteAllText(errorFile, message);

                EventLog.WriteEntry(SOURCE_NAME, message, EventLogEntryType.Error, errorCode);
            } catch (Exception) {
                // nothing
            }
        }
    }
}
