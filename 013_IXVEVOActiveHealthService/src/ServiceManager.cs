/*
 * Static helpers that install or uninstall the service through ProjectInstaller, and start, stop
 * or query it by name through the service control manager.
 */
using log4net;
using System;
using System.ServiceProcess;
using IXVEVO.ActiveHealth.Commons.Utils;

namespace IXVEVO.ActiveHealth.Service
{
    public class ServiceManager
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ServiceManager));
        public static void Install() {
            LOG.Info("Installing service");
            ServiceUtils.InstallService(new ProjectInstaller());
        }

        public static void Uninstall() {
            LOG.Info("Uninstalling service");
            ServiceUtils.UninstallService(new ProjectInstaller());
        }

        public static void Start() {
            LOG.Info("Starting service");
            using (ServiceController controller = new ServiceController(ActiveHealthService.SERVICE_NAME)) {
                // Start and Stop send the request and return without waiting for the service to
                // reach the new state.
                controller.Start();
            }
        }

        public static void Stop() {
            LOG.Info("Stopping service");
            using (ServiceController controller = new ServiceController(ActiveHealthService.SERVICE_NAME)) {
                controller.Stop();
            }
        }

        public static bool IsInstalled() {
            try {
                using (ServiceController controller = new ServiceController(ActiveHealthService.SERVICE_NAME)) {
                    // Reading Status throws when no service with this name is registered, so any
                    // exception here is reported as not installed.
                    ServiceControllerStatus status = controller.Status;
                    return true;
                }
            }
            catch (Exception) {
                // nothing
            }
            return false;
        }

        public static bool IsRunning() {
            try {
                using (ServiceController controller = new ServiceController(ActiveHealthService.SERVICE_NAME)) {
                    // Pending states such as StartPending count as not running, as do errors from
                    // a missing service.
                    return controller.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception) {
                // nothing
            }
            return false;
        }
    }
}
