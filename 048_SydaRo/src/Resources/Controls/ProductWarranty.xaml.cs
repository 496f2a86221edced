using System.Windows.Controls;

namespace SydaRo.Resources.Controls
{
    /// <summary>A part of a product's row (ProductView's template); Common fills it.</summary>
    public partial class ProductWarranty : UserControl
    {
        public ProductWarranty()
        {
            InitializeComponent();
        }
    }
}
