using System.Windows.Controls;
using System.Windows.Input;
using SydaRo.Resources.Controls;
using SydaRo.Utils;

namespace SydaRo.Resources.UserControls
{
    /// <summary>The dashboard's additional information about warranties and offers.</summary>
    public partial class AdditionalInfoPopup : UserControl
    {
        public AdditionalInfoPopup()
        {
            InitializeComponent();
            Localization.LocalizeUIElement(this, null, null);
        }

        private void btnExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WarrantyWindow.HideOverlay(this);
        }
    }
}
