using System.Windows;
using System.Windows.Controls;
using ObvoFen.Models;

namespace ObvoFen.Views.Controls
{
    /// <summary>Shown while the printer is checked.</summary>
    public partial class DiagnosticRunning : UserControl
    {
        public DiagnosticRunning()
        {
            InitializeComponent();
            CommonUtils.SetFlowDirection(this);
            tbMessage.Text = string.Format(CommonUtils.GetTranslationFor("POC_Running"), CommonUtils.CurrentPrinterDevice?.Name);
        }
    }
}
