using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MitaLia;
using MitaLia.Localization;

namespace House.Windows
{
    /// <summary>
    /// The update settings: whether to check and install on their own (the install level's first
    /// character), and the day (every day, or one day of the week) and hour of the scheduled check.
    /// </summary>
    public partial class Settings : UserControl
    {
        public event EventHandler SettingChanged;

        /// <summary>Shows the settings at once, without their opening animation.</summary>
        public bool DisableAnimation { get; set; }

        private readonly bool loading = true;

        public Settings()
        {
            InitializeComponent();
            chkOptin.Content = TranslationManager.Instance.GetString("Update_Setting_Optin");
            tbDay.Text = TranslationManager.Instance.GetString("Update_Setting_Day");
            tbTime.Text = TranslationManager.Instance.GetString("Update_Setting_Time");
            CultureInfo culture = CultureInfo.CurrentUICulture;
            cbDay.Items.Add("*");
            foreach (string day in culture.DateTimeFormat.DayNames)
                cbDay.Items.Add(day);
            foreach (int hour in Enumerable.Range(0, 24))
                cbTime.Items.Add(new DateTime(2000, 1, 1, hour, 0, 0).ToString("t", culture));
            chkOptin.IsChecked = !string.IsNullOrEmpty(SharedCommon.InstallLevel) && SharedCommon.InstallLevel[0] == '1';
            cbDay.SelectedIndex = Math.Min(SharedCommon.FrequencyInReg, cbDay.Items.Count - 1);
            cbTime.SelectedIndex = Math.Min(SharedCommon.RuntimeInReg, cbTime.Items.Count - 1);
            loading = false;
        }

        private void Setting_Changed(object sender, RoutedEventArgs e)
        {
            if (loading)
                return;
            string level = string.IsNullOrEmpty(SharedCommon.InstallLevel) ? "1011111" : SharedCommon.InstallLevel;
            SharedCommon.InstallLevel = (chkOptin.IsChecked == true ? "1" : "0") + level.Substring(1);
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
