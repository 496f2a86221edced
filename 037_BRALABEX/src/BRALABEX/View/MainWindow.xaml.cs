using IXVEVO.SupportFramework.UI.Navigation;
using System.Windows;

namespace BRALABEX.View
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Navigator.Overlay = Overlay;
        }
    }
}
