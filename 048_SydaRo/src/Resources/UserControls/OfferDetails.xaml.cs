using System.Windows.Controls;
using SydaRo.Models;

namespace SydaRo.Resources.UserControls
{
    /// <summary>The details of the offer for one product's warranty stage (Common.SetOfferDetailsType).</summary>
    public partial class OfferDetails : UserControl
    {
        public GenericProductBase AssociatedProduct;

        public OfferDetails()
        {
            InitializeComponent();
        }
    }
}
