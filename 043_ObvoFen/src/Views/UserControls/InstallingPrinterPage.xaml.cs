using System.Windows;
using System.Windows.Controls;
using ObvoFen.Models;

namespace ObvoFen.Views.UserControls
{
    /// <summary>Shown while a network printer is installed.</summary>
    public partial class InstallingPrinterPage : UserControl
    {
        public InstallingPrinterPage()
        {
            InitializeComponent();
            CommonUtils.SetFlowDirection(this);
            tbMessage.Text = CommonUtils.GetTranslationFor("POC_Installing");
        }
    }
}
