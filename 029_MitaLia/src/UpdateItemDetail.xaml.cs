using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MitaLia.Localization;
using MitaLia.Utils;

namespace MitaLia
{
    /// <summary>An update's details, and its install.</summary>
    public partial class UpdateItemDetail : UserControl
    {
        public event EventHandler StatusChanged;

        public UpdateItemDetail()
        {
            InitializeComponent();
            btnInstall.Content = TranslationManager.Instance.GetString("Update_Install");
            Loaded += (sender, e) => btnInstall.IsEnabled = (DataContext as UpdateItemVM)?.IsApplicable == true;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).ccUpdateDetail.Content = null;
        }

        private async void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            Update update = (DataContext as UpdateItemVM).Update;
            btnInstall.IsEnabled = false;
            tbStatus.Text = TranslationManager.Instance.GetString("Update_Installing");
            // Off the window's thread: the window stays live, and its close waits for the install.
            if (!await Task.Run(() => Install(update)))
            {
                tbStatus.Text = TranslationManager.Instance.GetString("Update_Install_Failed");
                return;
            }
            StatusChanged?.Invoke(this, EventArgs.Empty);
            if (update.IsPending)
                new Reboot().Show();
        }

        /// <summary>
        /// Downloads the update and runs it silently (an .msi through msiexec, else the file with its
        /// silent command's arguments) once Windows Installer is free. Exit code 0 installs it, 3010
        /// installs it pending a restart ("3"); the outcome is saved and logged. False when it failed.
        /// </summary>
        internal static bool Install(Update update)
        {
            SharedCommon.IsInstalling = true;
            try
            {
                if (!MsiUtils.PreCheckMSIMutex(new List<Update> { update }))
                    return false;
                string file = Path.Combine(Path.GetTempPath(), "MitaLia", update.SPName);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                int exitCode;
                try
                {
                    using (WebClient client = new WebClient())
                        client.DownloadFile(update.UrlResultUI, file);
                    ProcessStartInfo start = file.EndsWith(".msi", StringComparison.OrdinalIgnoreCase)
                        ? new ProcessStartInfo("msiexec", "/i \"" + file + "\" /qn /norestart")
                        : new ProcessStartInfo(file, update.SilentInstallCmd ?? string.Empty);
                    start.UseShellExecute = false;
                    using (Process process = Process.Start(start))
                    {
                        process.WaitForExit();
                        exitCode = process.ExitCode;
                    }
                }
                catch (Exception ex) when (ex is WebException || ex is IOException || ex is System.ComponentModel.Win32Exception)
                {
                    exitCode = -1;
                }
                if (!MsiUtils.PostCheckMSIMutex(update))
                    return false;
                bool installed = exitCode == 0 || exitCode == 3010;
                update.Result = installed ? IssueResult.Resolved : IssueResult.Failed;
                update.CanBeDetected = exitCode == 3010 ? "3" : installed ? "1" : "0";
                update.IsNotified = installed;
                update.StatusChangeDate = DateTime.UtcNow;
                FileUtil.SaveToFile(new List<Update> { update }, false, update.SerialNumber);
                ReportUtil.SendUpdateInstallIISLog(update, installed);
                return installed;
            }
            finally
            {
                SharedCommon.IsInstalling = false;
            }
        }
    }
}
