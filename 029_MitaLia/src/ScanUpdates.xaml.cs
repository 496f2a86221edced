using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SUDFClient;
using IXVEVO.SUDFClient.Model;
using IXVEVO.SUDFClient.ScanParams;
using MitaLia.Localization;

namespace MitaLia
{
    /// <summary>
    /// Checks the device being scanned for updates: its numbers (the Devices key) go to the update
    /// client (051), whose answers, compared with what is installed, become the device's saved list.
    /// </summary>
    public partial class ScanUpdates : UserControl
    {
        public event EventHandler ScanFinished;

        public ScanUpdates()
        {
            InitializeComponent();
            tbScanning.Text = TranslationManager.Instance.GetString("Update_Scanning");
        }

        /// <summary>Scans in the background; the saved list (with the user's postponements) is the starting point.</summary>
        public void StartScan(List<Update> updates)
        {
            pbScan.IsIndeterminate = true;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => FileUtil.SaveToFile(Scan(SharedCommon.SerialNumberToScan, updates), true, SharedCommon.SerialNumberToScan);
            worker.RunWorkerCompleted += (sender, e) =>
            {
                pbScan.IsIndeterminate = false;
                (Application.Current.MainWindow as MainWindow).ccOverlay.Content = null;
                ScanFinished?.Invoke(this, EventArgs.Empty);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The device's updates: one for each that the client found, keeping what the user did with
        /// it before; an earlier update to install that the client no longer offers becomes "2".
        /// </summary>
        internal static List<Update> Scan(string serialNumber, List<Update> previous)
        {
            string[] locale = SharedCommon.Locale.Split('-');
            PrinterParams printer = new PrinterParams
            {
                ProductNumber = DeviceUtil.GetDeviceKeyValue("ProductNumber", serialNumber),
                FriendlyName = DeviceUtil.GetDeviceKeyValue("ProductName", serialNumber),
                PID = DeviceUtil.GetDeviceKeyValue("PID", serialNumber),
                ProductLine = DeviceUtil.GetDeviceKeyValue("ProductLine", serialNumber),
                Client = string.IsNullOrEmpty(SharedCommon.Client) ? "MitaLia" : SharedCommon.Client,
                LC = locale[0].ToLowerInvariant(),
                CC = locale.Length > 1 ? locale[1].ToLowerInvariant() : string.Empty
            };
            List<Update> found = new List<Update>();
            foreach (SUDFPrinterUpdate result in PrinterUpdateClient.GetUpdates(printer).Cast<SUDFPrinterUpdate>())
            {
                Update earlier = previous.Find(update => update.SoftwareID == result.SoftwareId && update.Version == result.Version);
                found.Add(new Update
                {
                    SerialNumber = serialNumber,
                    SoftwareID = result.SoftwareId,
                    SPName = System.IO.Path.GetFileName(result.FtpURL ?? string.Empty),
                    Symptom = result.Title,
                    Description = result.Description,
                    Version = result.Version,
                    SPSize = result.FileSize,
                    UrlResultUI = result.FtpURL,
                    SilentInstallCmd = result.SilentInstallCmd,
                    UpgradeCode = result.UpgradeCode,
                    ActionType = string.Equals(result.Type, "Driver", StringComparison.OrdinalIgnoreCase) ? Enums.ActionType.Driver : Enums.ActionType.Software,
                    Importance = result.AutoInstall ? 0 : 1,
                    CanBeDetected = result.Status == "current" ? "1" : "0",
                    DetectedDate = earlier?.DetectedDate ?? DateTime.UtcNow,
                    PostponeStatus = earlier?.PostponeStatus ?? PostPoneChoice.NotPostponed,
                    StatusChangeDate = earlier?.StatusChangeDate ?? DateTime.UtcNow,
                    IsNotified = earlier != null && earlier.IsNotified
                });
            }
            foreach (Update gone in previous.FindAll(update => update.CanBeDetected == "0" && !found.Exists(o => o.SoftwareID == update.SoftwareID)).GroupBy(update => update.SoftwareID).Select(same => same.First()))
            {
                gone.CanBeDetected = "2";
                found.Add(gone);
            }
            return found;
        }
    }
}
