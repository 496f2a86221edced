using System.Windows;
using System.Windows.Controls;
using ObvoFen.Models;

namespace ObvoFen.Views.Controls
{
    /// <summary>The check's results, with the firmware setting, a new check and the way to support.</summary>
    public partial class PrinterOfflineInfo : UserControl
    {
        public PrinterOfflineInfo()
        {
            InitializeComponent();
            CommonUtils.SetFlowDirection(this);
            PrinterOfflineDiag results = CommonUtils.PrinterOfflineCheckObj;
            imgPrinter.Source = CommonUtils.GetPrinterImage();
            tbPrinter.Text = CommonUtils.CurrentPrinterDevice.Name;
            tbPrinterStatus.Text = CommonUtils.GetTranslationFor("POC_PrinterStatus") + " " + results.PrinterStatus;
            tbFirmware.Text = CommonUtils.GetTranslationFor("POC_Firmware") + " " + results.AutomaticFirmwareUpdateStatus;
            tbDriver.Text = CommonUtils.GetTranslationFor("POC_Driver") + " " + results.PrinterDriverStatus;
            tbWindowsUpdate.Text = CommonUtils.GetTranslationFor("POC_WindowsUpdate") + " " + results.WindowsUpdateStatus;
            btnEnableFirmware.Content = CommonUtils.GetTranslationFor("POC_EnableFirmware");
            btnEnableFirmware.Visibility = results.AutomaticFirmwareUpdateStatus == EAutoFirmwareUpdateStatus.Disabled ? Visibility.Visible : Visibility.Collapsed;
            btnCheckAgain.Content = CommonUtils.GetTranslationFor("POC_CheckAgain");
            btnContact.Content = CommonUtils.GetTranslationFor("POC_ContactSupport");
        }

        private void btnEnableFirmware_Click(object sender, RoutedEventArgs e)
        {
            if (CommonUtils.PrinterOfflineCheckObj.EnableAutomaticFirmwareUpdate(true) == EAutoFirmwareStatusChangedResult.Success)
                btnEnableFirmware.Visibility = Visibility.Collapsed;
            tbFirmware.Text = CommonUtils.GetTranslationFor("POC_Firmware") + " " + CommonUtils.PrinterOfflineCheckObj.AutomaticFirmwareUpdateStatus;
        }

        private void btnCheckAgain_Click(object sender, RoutedEventArgs e)
        {
            CommonUtils.MainVMInstance.RunCheck(CommonUtils.CurrentPrinterDevice);
        }

        private void btnContact_Click(object sender, RoutedEventArgs e)
        {
            CommonUtils.LaunchContactHP();
        }
    }
}
