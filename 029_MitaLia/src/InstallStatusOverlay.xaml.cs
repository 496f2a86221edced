using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MitaLia.Localization;

namespace MitaLia
{
    /// <summary>Tells the user which updates the last scan found installed or no longer offered; once seen they are notified.</summary>
    public partial class InstallStatusOverlay : UserControl
    {
        private readonly List<Update> updates;

        public InstallStatusOverlay(List<Update> updates)
        {
            InitializeComponent();
            this.updates = updates;
            tbTitle.Text = TranslationManager.Instance.GetString("Update_Installed");
            icUpdates.ItemsSource = updates;
            ol.Closed += btnOK_Click;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            foreach (Update update in updates)
            {
                update.IsNotified = true;
                FileUtil.SaveToFile(new List<Update> { update }, false, update.SerialNumber, false);
            }
            (Application.Current.MainWindow as MainWindow).ccTopOverlay.Content = null;
        }
    }

    /// <summary>The alert that the updates shown are those of the last check, for there is no connection.</summary>
    public class NoInternet : AlertBox
    {
        public NoInternet()
            : base(TranslationManager.Instance.GetString("Update_NoInternet"))
        {
        }
    }
}
