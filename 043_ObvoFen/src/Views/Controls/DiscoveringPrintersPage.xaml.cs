using System.Windows;
using System.Windows.Controls;
using ObvoFen.Models;

namespace ObvoFen.Views.Controls
{
    /// <summary>Shown while the printers are looked for.</summary>
    public partial class DiscoveringPrintersPage : UserControl
    {
        public DiscoveringPrintersPage()
        {
            InitializeComponent();
            CommonUtils.SetFlowDirection(this);
            tbMessage.Text = CommonUtils.GetTranslationFor("POC_Discovering");
        }
    }
}
