using System.Windows;
using System.Windows.Controls;
using ObvoFen.Models;

namespace ObvoFen.Views.UserControls
{
    /// <summary>The printer could not be installed.</summary>
    public partial class InstallPrinterFailed : UserControl
    {
        public InstallPrinterFailed()
        {
            InitializeComponent();
            CommonUtils.SetFlowDirection(this);
            tbMessage.Text = CommonUtils.GetTranslationFor("POC_InstallFailed");
            btnRetry.Content = CommonUtils.GetTranslationFor("POC_Retry");
            btnContact.Content = CommonUtils.GetTranslationFor("POC_ContactSupport");
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            CommonUtils.MainVMInstance.ShowPrinters();
        }

        private void btnContact_Click(object sender, RoutedEventArgs e)
        {
            CommonUtils.LaunchContactHP();
        }
    }
}
