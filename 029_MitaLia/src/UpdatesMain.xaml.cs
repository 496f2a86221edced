using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MitaLia.Localization;

namespace MitaLia
{
    /// <summary>The updates to install of the device being scanned, with its last and next check.</summary>
    public partial class UpdatesMain : UserControl
    {
        public UpdatesMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the device's updates to install whose postponement is over, the most important
        /// first. A scheduled or background run's scan step starts the scan. In the weekly run's
        /// install step the critical ones are installed when the user opted in; a scheduled or
        /// background run then ends.
        /// </summary>
        public void LoadData()
        {
            List<UpdateItemVM> items = FileUtil.LoadFromFileWithoutHistory(new List<string> { SharedCommon.SerialNumberToScan })
                .FindAll(update => update.CanBeDetected == "0" && update.IsPostponeOver)
                .Select(update => new UpdateItemVM(update)).ToList();
            items.Sort(UpdateItemVM.SortByImportance);
            if (SharedCommon.AutoStep == Enums.AutoScanStep.Scan && SharedCommon.ScanMode != Enums.ScanType.Manual && SharedCommon.ScanMode != Enums.ScanType.WindowsUpdate && SharedCommon.ScanMode != Enums.ScanType.PendingValidate)
            {
                // A scheduled or background run scans first, as "Check for updates" does; without a network it ends.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    Dispatcher.BeginInvoke(new Action(() => (Application.Current.MainWindow as MainWindow).btnRefresh.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent))));
                    return;
                }
                SharedCommon.AutoStep = Enums.AutoScanStep.Complete;
            }
            if (SharedCommon.AutoStep == Enums.AutoScanStep.Install)
            {
                if (!string.IsNullOrEmpty(SharedCommon.InstallLevel) && SharedCommon.InstallLevel[0] == '1')
                    foreach (UpdateItemVM item in items.FindAll(item => item.IsApplicable && item.Update.Importance == 0))
                        UpdateItemDetail.Install(item.Update);
                SharedCommon.AutoStep = Enums.AutoScanStep.Complete;
            }
            if (SharedCommon.AutoStep == Enums.AutoScanStep.Complete && SharedCommon.ScanMode != Enums.ScanType.Manual && SharedCommon.ScanMode != Enums.ScanType.WindowsUpdate)
            {
                Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
                return;
            }
            icUpdates.ItemsSource = items.FindAll(item => item.Update.CanBeDetected == "0");
            tbNoUpdates.Text = TranslationManager.Instance.GetString("Update_NoUpdates");
            tbNoUpdates.Visibility = items.Exists(item => item.Update.CanBeDetected == "0") ? Visibility.Collapsed : Visibility.Visible;
            SetLastNextDate();
        }

        /// <summary>The device's last check, and the next scheduled one (the command line's, else a week after the last).</summary>
        public void SetLastNextDate()
        {
            DateTime? last = SharedCommon.CurrentDeviceLastCheck;
            tbLastCheck.Text = last.HasValue ? string.Format(TranslationManager.Instance.GetString("Update_LastCheck"), last.Value.ToLocalTime()) : string.Empty;
            DateTime? next = SharedCommon.NextCheck ?? last?.ToLocalTime().AddDays(7);
            tbNextCheck.Text = next.HasValue && SharedCommon.InstallLevel != null && SharedCommon.InstallLevel.StartsWith("1") ? string.Format(TranslationManager.Instance.GetString("Update_NextCheck"), next.Value) : string.Empty;
        }

        private void UpdateItem_StatusChanged(object sender, EventArgs e)
        {
            LoadData();
        }
    }
}
