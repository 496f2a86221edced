/*
 * Shows a message, plus an optional second line, inside the main window's alert overlay.
 * Acknowledging it, or the Closed event of ol, clears that overlay's content, which removes the
 * alert.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using IXVEVO.SupportFramework.Localization;
using MitaLia.Localization;
using static MitaLia.SharedCommon;

namespace MitaLia
{
    /// <summary>
    /// Interaction logic for AlertBox.xaml
    /// </summary>
    public partial class AlertBox : UserControl
    {
        public AlertBox(string message, string subMessage = null)
        {
            InitializeComponent();
            txtMessage.Text = message;
            txtSubMessage.Text = subMessage;
            // A null or empty sub-message collapses its text block so it takes no layout space.
            txtSubMessage.Visibility = String.IsNullOrEmpty(subMessage) ? Visibility.Collapsed : Visibility.Visible;
            ol.Closed += btnClose_Click;
            this.Loaded += AlertBox_Loaded;
            btnClose.Content = Translations.Instance.GetTranslationFromKey("GLB_Acknowledgment");
            AutomationProperties.SetName(btnClose, btnClose.Content.ToString());
        }

        /// <summary>
        /// Focus goes to the acknowledge button once the control is loaded, so the keyboard can
        /// dismiss the alert without a mouse.
        /// </summary>
        private void AlertBox_Loaded(object sender, RoutedEventArgs e)
        {
            btnClose.Focus();
        }

        /// <summary>
        /// Setting ccAlertOverlay.Content to null detaches this control, so the alert disappears.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).ccAlertOverlay.Content = null;
        }
    }
}
