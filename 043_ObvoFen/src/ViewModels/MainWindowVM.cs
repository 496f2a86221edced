using System.Threading.Tasks;
using ObvoFen.Models;

namespace ObvoFen.ViewModels
{
    /// <summary>
    /// The main window's page and the check's steps: the printer of the command line (else one
    /// that the user picks or adds) is checked, then its results are shown.
    /// </summary>
    internal class MainWindowVM : RalraVex.ViewModels.ViewModelBase
    {
        private object currentPage;

        public object CurrentPage
        {
            get { return currentPage; }
            set { currentPage = value; OnPropertyChanged("CurrentPage"); }
        }

        /// <summary>Where in the steps the user gives feedback (1: the serial number matched no printer).</summary>
        public int FeedbackContext { get; set; }

        private static TaskScheduler UI => TaskScheduler.FromCurrentSynchronizationContext();

        internal void Start()
        {
            CommonUtils.ReportingAgent = new DataReporting();
            CommonUtils.PrinterDeviceHandler = new PrinterDeviceHandler();
            PrinterDevice printer = CommonUtils.PrinterDeviceHandler.FindPrinter(CommandLineParser.PrinterSerialNumber);
            if (printer != null)
                RunCheck(printer);
            else if (!string.IsNullOrEmpty(CommandLineParser.PrinterSerialNumber))
                CurrentPage = CommonUtils.GetMatchSerialNumberPage();
            else
                ShowPrinters();
        }

        /// <summary>Lists the printers to pick from; none gives the discovery error page.</summary>
        internal void ShowPrinters()
        {
            CurrentPage = CommonUtils.GetDiscoveringPrintersPage();
            Task.Run(() => CommonUtils.PrinterDeviceHandler.GetPrinters()).ContinueWith(found =>
            {
                if (found.Result.Count == 0)
                {
                    CurrentPage = CommonUtils.GetDiscoverPrinterErrorPage();
                    return;
                }
                var page = CommonUtils.GetSelectPrinterPage();
                page.lbPrinters.ItemsSource = found.Result;
                CurrentPage = page;
            }, UI);
        }

        /// <summary>Checks the printer (status, firmware, driver and Windows updates, with the offline fix) and shows the results.</summary>
        internal void RunCheck(PrinterDevice printer)
        {
            CommonUtils.CurrentPrinterDevice = printer;
            CurrentPage = CommonUtils.GetDiagnosticRunningPage();
            Task.Run(() =>
            {
                CommonUtils.PrinterOfflineCheckObj = new PrinterOfflineDiag();
                CommonUtils.PrinterOfflineCheckObj.RunScan();
            }).ContinueWith(done => CurrentPage = CommonUtils.GetPrinterOfflineInfoPage(), UI);
        }

        /// <summary>Installs the network printer at the address, then lists the printers again.</summary>
        internal void InstallPrinter(string ipAddress)
        {
            CurrentPage = CommonUtils.GetInstallingPrinterPage();
            Task.Run(() => PSDRHandler.InstallPrinter(ipAddress, string.Empty)).ContinueWith(installed =>
            {
                if (installed.Result)
                    ShowPrinters();
                else
                    CurrentPage = CommonUtils.GetInstallPrinterFailed();
            }, UI);
        }
    }
}
