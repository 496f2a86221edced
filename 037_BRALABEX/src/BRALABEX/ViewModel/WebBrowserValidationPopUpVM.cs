/*
 * View model for a pop-up that asks whether to close open web browsers. The constructor binds
 * YesCommand and NoCommand to RelayCommand handlers. Both handlers hide the navigator overlay, and
 * only the Yes path first calls WebBrowsers.CloseAnyWebBrowserRunning. Exceptions in either
 * handler are caught and written to the debug log only when debug logging is on.
 */
using IXVEVO.SupportFramework.UI.ViewModel;
using RalraVex.ViewModels;
using BRALABEX.Model;
using System;
using static IXVEVO.SSF.Common.DebugLog;
using IXVEVO.SupportFramework.UI.Navigation;
namespace BRALABEX.ViewModel
{
    public class WebBrowserValidationPopUpVM : ViewModelBase
    {
        public System.Windows.Input.ICommand YesCommand { get; set; }
        public System.Windows.Input.ICommand NoCommand { get; set; }
        private MainWindowVM _mainWindow;
        public MainWindowVM MainWindow
        {
            get { return _mainWindow; }
            set { _mainWindow = value; }
        }
        public  WebBrowserValidationPopUpVM()
        {
           
            this.YesCommand = new RelayCommand(HandleYes);
            this.NoCommand = new RelayCommand(HandleNo);
        }


        /// <summary>
        /// Handles NO
        /// </summary>
        /// <param name="sender"></param>
        private void HandleNo(object sender)
        {
            try
            {
                // No leaves running browsers untouched and only dismisses the overlay.
                Navigator.SetOverlayVisibility(false);
            }
            catch (Exception ex)
            {
                if (IsDebug) LogDebugMessage("exception in SFCExtendedTimeMessageVM HandleContinue(): " + System.Environment.NewLine + ex.ToString(), IndentType.None);
            }
        }

        /// <summary>
        /// Handles YES
        /// </summary>
        /// <param name="sender"></param>
        private void HandleYes(object sender)
        {
            try
            {
                 // Browsers are closed before the overlay is hidden; if closing throws, the catch
                 // below runs and the overlay stays visible.
                 WebBrowsers.CloseAnyWebBrowserRunning();
                Navigator.SetOverlayVisibility(false);      
            }
            catch (Exception ex)
            {
                if (IsDebug) LogDebugMessage("exception in SFCExtendedTimeMessageVM HandleCancel(): " + System.Environment.NewLine + ex.ToString(), IndentType.None);

            }
        }
    }
}
