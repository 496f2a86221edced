using System.Windows;
using System.Windows.Controls;
using ObvoFen.Models;

namespace ObvoFen.Views.Controls
{
    /// <summary>A serial number of the command line that matches no printer; the user picks one.</summary>
    public partial class MatchSerialNumberPage : UserControl
    {
        public MatchSerialNumberPage()
        {
            InitializeComponent();
            CommonUtils.SetFlowDirection(this);
            tbMessage.Text = string.Format(CommonUtils.GetTranslationFor("POC_SerialNotFound"), CommandLineParser.PrinterSerialNumber);
            btnSelect.Content = CommonUtils.GetTranslationFor("POC_SelectPrinter");
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            CommonUtils.MainVMInstance.ShowPrinters();
        }
    }
}
