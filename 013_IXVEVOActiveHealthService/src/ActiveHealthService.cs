/*
 * Runs the agent orchestrator as a Windows service. The constructor points log4net at an embedded
 * XML configuration chosen by the test-mode property. OnStart builds the orchestrator, then calls
 * Initialize and then Start, in that order. OnStop asks it to stop and returns only once its
 * agents have finished.
 */
using System.ServiceProcess;
using System.IO;
using System.Reflection;
using IXVEVO.ActiveHealth.Service.Agents;
using IXVEVO.ActiveHealth.Commons.Utils;
using log4net;
using IXVEVO.Talsatro.TransferInterface.CpsConfig;
using IXVEVO.ActiveHealth.Commons.Properties;

namespace IXVEVO.ActiveHealth.Service {
    public class ActiveHealthService : ServiceBase {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ActiveHealthService));
        
        internal const string SERVICE_NAME = "HPActiveHealthService";
        
        private Agents.ServiceAgentsOrchestrator _orchestrator;

        private System.ComponentModel.IContainer components;

        public ActiveHealthService() {
            InitializeComponent();
            // This assignment runs after InitializeComponent, so SERVICE_NAME replaces the name
            // set there and matches the name the installer registers.
            ServiceName = SERVICE_NAME;
            InitializeLog();
        }
        
        private void InitializeLog() {
            
            // Both branches load their configuration from resources embedded in this assembly, so
            // no file on disk is needed.
            if (BaseActiveHealthProperties.TestMode) {
                using (Stream input = this.GetType().Assembly.GetManifestResourceStream("ActiveHealthService.Resources.log4net_debug.xml"))
                    log4net.Config.XmlConfigurator.Configure(input);
            } else {
                using (Stream input = this.GetType().Assembly.GetManifestResourceStream("ActiveHealthService.Resources.log4net_release.xml"))
                    log4net.Config.XmlConfigurator.Configure(input);
            }
        }

        protected override void OnStart(string[] args) {
            LOG.Info("Service Started");
            _orchestrator = new Agents.ServiceAgentsOrchestrator();
            _orchestrator.Initialize();
            _orchestrator.Start();
        }

        protected override void OnStop() {
            LOG.Info("Stop requested...");
            // RequestStop blocks until running agents end and their controllers are closed, so the
            // second log line marks a completed stop.
            _orchestrator.RequestStop();
            LOG.Info("Stopping now");
        }
       
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.ServiceName = "SetInCode";
        }
    }
}
