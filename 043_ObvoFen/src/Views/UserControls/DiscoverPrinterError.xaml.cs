using System.Windows;
using System.Windows.Controls;
using ObvoFen.Models;

namespace ObvoFen.Views.UserControls
{
    /// <summary>No printer was found; the user adds one by its address or looks again.</summary>
    public partial class DiscoverPrinterError : UserControl
    {
        public DiscoverPrinterError()
        {
            InitializeComponent();
            CommonUtils.SetFlowDirection(this);
            tbMessage.Text = CommonUtils.GetTranslationFor("POC_NoPrinter");
            btnAdd.Content = CommonUtils.GetTranslationFor("POC_AddPrinter");
            btnRetry.Content = CommonUtils.GetTranslationFor("POC_Retry");
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(tbIpAddress.Text))
                CommonUtils.MainVMInstance.InstallPrinter(tbIpAddress.Text.Trim());
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            CommonUtils.MainVMInstance.ShowPrinters();
        }
    }
}
