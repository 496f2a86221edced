using System.Windows;
using ObvoFen.Models;
using ObvoFen.ViewModels;

namespace ObvoFen
{
    /// <summary>The printer check's window: the view model's current page.</summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = CommonUtils.GetTranslationFor("POC_Title");
            DataContext = CommonUtils.MainVMInstance = new MainWindowVM();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CommonUtils.MainVMInstance.Start();
        }
    }
}
