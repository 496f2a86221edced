/*
 * Code-behind for a feedback overlay whose data context is a fresh FeedbackVM. The exit button
 * hides the overlay and the privacy button hands off to the app instance. The feedback button
 * takes a query string from the view model, checks the signature of a report executable under
 * Program Files, then calls a method on that executable from a new thread and hides the overlay.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using JalleTro.Resources.Controls;
using JalleTro.Utils;
using JalleTro.ViewModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace JalleTro.Resources.UserControls
{ 
    /// <summary>
    /// Interaction logic for Feedback.xaml
    /// </summary>
    public partial class Feedback : UserControl
    {
        public Feedback()
        {
            InitializeComponent();
            // Each instance gets its own view model, and btnFeedback_Click casts DataContext back
            // to FeedbackVM, so replacing DataContext with another type would make that cast yield
            // null.
            DataContext = new FeedbackVM();
        }

        #region events

        /// <summary>
        /// Close Feedback overlay
        /// </summary>
        private void btnExit_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            WindowControl.HideOverlay(this);
        }

        private void btnPrivacy_Click(object sender, RoutedEventArgs e)
        {
            Common.AppInstance.LaunchPrivacy();
        }

        private void btnFeedback_Click(object sender, RoutedEventArgs e)
        {
             // The query string is built here on the UI thread, before any thread starts, so the
             // worker lambda captures only the finished string and never touches the view model.
             string querystr = (DataContext as FeedbackVM).BuildQueryString();
             string reportAssembly = Common.ProgramFilesPath + @"\IXVEVO\IXVEVO Support Framework\Resources\HPSFReport.exe";            
             // Verify the signing of the certificate for HPSFReport.exe if it is exist. 
             if (!IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(reportAssembly)) return;
             try
             {
                 new Thread(
                           () =>
                           {
                               // A foreground thread keeps the process alive until the dynamic
                               // call returns, even if the app's windows close first.
                               Thread.CurrentThread.IsBackground = false;
                               IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke(reportAssembly, "HPSFReport.HPSF9.CustomerFeedback",
                                          "SeedFeedback", new object[] { querystr }, null, false, false);
                               if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Call seedFeedback successfully.", DebugLog.IndentType.None); }
                           }).Start();
             }
             catch
             {
             }
             // Reached once the thread has started or its creation threw; when the signature check
             // fails the method has already returned, so the overlay stays open.
             WindowControl.HideOverlay(this);
         }
        #endregion

    }
}
