using System.Windows;
using System.Windows.Controls;
using ObvoFen.Models;

namespace ObvoFen.Views.UserControls
{
    /// <summary>The printers to check, and the address of a network printer to add.</summary>
    public partial class SelectPrinterPage : UserControl
    {
        public SelectPrinterPage()
        {
            InitializeComponent();
            CommonUtils.SetFlowDirection(this);
            tbMessage.Text = CommonUtils.GetTranslationFor("POC_SelectPrinter");
            btnCheck.Content = CommonUtils.GetTranslationFor("POC_CheckPrinter");
            btnAdd.Content = CommonUtils.GetTranslationFor("POC_AddPrinter");
        }

        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            if (lbPrinters.SelectedItem is PrinterDevice printer)
                CommonUtils.MainVMInstance.RunCheck(printer);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(tbIpAddress.Text))
                CommonUtils.MainVMInstance.InstallPrinter(tbIpAddress.Text.Trim());
        }
    }
}
