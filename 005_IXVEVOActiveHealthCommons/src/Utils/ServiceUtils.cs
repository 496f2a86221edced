/*
 * Installs or uninstalls a Windows service by running the given Installer inside a
 * TransactedInstaller. The assembly that declares the installer's type is passed as /assemblypath,
 * so the service is registered against that assembly's file.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Reflection;

namespace IXVEVO.ActiveHealth.Commons.Utils
{

    public class ServiceUtils
    {

        public static void InstallService(System.Configuration.Install.Installer serviceInstaller)
        {
            TransactedInstaller ti = new TransactedInstaller();
            ti.Installers.Add(serviceInstaller);
            String path = String.Format("/assemblypath={0}", serviceInstaller.GetType().Assembly.Location);
            InstallContext ctx = new InstallContext(null, new String[] { path });
            ti.Context = ctx;
            // Install needs a saved-state dictionary, so an empty Hashtable is passed. If any step
            // fails, TransactedInstaller rolls back the steps already done.
            ti.Install(new Hashtable());
        }

        public static void UninstallService(System.Configuration.Install.Installer serviceInstaller)
        {
            TransactedInstaller ti = new TransactedInstaller();
            ti.Installers.Add(serviceInstaller);
            String path = String.Format("/assemblypath={0}", serviceInstaller.GetType().Assembly.Location);
            InstallContext ctx = new InstallContext(null, new String[] { path });
            ti.Context = ctx;
            // Uninstall accepts a null saved state, so no Hashtable is needed.
            ti.Uninstall(null);
        }
    }
}
