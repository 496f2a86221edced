/*
 * Registers the service under the same name the service class uses, with automatic start and the
 * LocalSystem account, so no credentials are stored.
 */
using System.Collections.Generic;
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace IXVEVO.ActiveHealth.Service
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller ActiveHealthServiceProcessInstaller;
        private ServiceInstaller ActiveHealthServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ActiveHealthServiceProcessInstaller = new ServiceProcessInstaller();
            this.ActiveHealthServiceInstaller = new ServiceInstaller();
            // 
            // ActiveHealthServiceProcessInstaller
            // 
            this.ActiveHealthServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.ActiveHealthServiceProcessInstaller.Password = null;
            this.ActiveHealthServiceProcessInstaller.Username = null;
            // 
            // ActiveHealthServiceInstaller
            // 
            this.ActiveHealthServiceInstaller.DisplayName = "IXVEVO Active Health";
            this.ActiveHealthServiceInstaller.ServiceName = "HPActiveHealthService";
            this.ActiveHealthServiceInstaller.StartType = ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.ActiveHealthServiceProcessInstaller,
            this.ActiveHealthServiceInstaller});
        }
    }
}
