/*
 * A WPF user control that shows one update entry and takes its data from an UpdateItemVM in
 * DataContext. On load it reads the view model to set the date's visibility, whether install is
 * enabled and the accessible name. The delete and postpone buttons each set a postpone status on
 * the underlying Update, stamp the change time in UTC, save it to file for
 * SharedCommon.SerialNumberToScan, send a report and raise StatusChanged. Install opens an
 * UpdateItemDetail in the main window's ccUpdateDetail area with the same DataContext. When that
 * detail view reports a change, this control re-raises it and clears the area.
 */
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MitaLia.Localization;
using IXVEVO.SupportFramework.Localization;
using LogUtil = IXVEVO.SSF.Common.DebugLog;

namespace MitaLia
{
    /// <summary>
    /// Interaction logic for UpdateItem.xaml
    /// </summary>
    public partial class UpdateItem : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Raised with null event args after this item is marked never, postponed, or changed
        /// through the detail view; subscribers can only tell items apart by sender.
        /// </summary>
        public event EventHandler StatusChanged;

        #region Constructor

        /// <summary>
        /// Constructor
        /// Initializes a new instance of the UpdateItem class.
        /// </summary>
        public UpdateItem()
        {
            InitializeComponent();
            // Setup that reads DataContext waits for Loaded rather than running in the
            // constructor.
            this.Loaded += new RoutedEventHandler(UpdateItem_Loaded);
        }

        #endregion

        private void UpdateItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage($"UpdateItem_Loaded", LogUtil.IndentType.None);
                }
                // The as-cast gives null for any other DataContext type; every exception in this
                // block is caught below and only logged when debug logging is on.
                UpdateItemVM upvm = this.DataContext as UpdateItemVM;
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage($"txtDate", LogUtil.IndentType.None);
                }
                // Collapsed takes no layout space, so a null or "" date removes the date text
                // entirely.
                txtDate.Visibility = string.IsNullOrEmpty(upvm.Date) ? Visibility.Collapsed : Visibility.Visible;
                // Calls the checkbox handler directly with null arguments to run its logic once at
                // load.
                chkSelected_Click(null, null);
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage($"chkSelected_Click", LogUtil.IndentType.None);
                }
                btnInstall.IsEnabled = upvm.IsApplicable;
                // The accessible name joins importance tooltip, title and date with no separators.
                AutomationProperties.SetName(Expander_content, $"{upvm.ImportanceTooptip}{upvm.Title}{upvm.Date}");
            }
            catch (Exception ex)
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage($"chkSelected_Click{ex.Message}", LogUtil.IndentType.None);
                }
            }

        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Update updateInfo = (this.DataContext as UpdateItemVM).Update;
            // Same sequence as Postpone, except that the status is PostponeNever.
            updateInfo.PostponeStatus = IssueResult.PostponeNever;
            updateInfo.StatusChangeDate = DateTime.UtcNow;
            // Saves a one-element list holding just this update, with the same arguments Postpone
            // uses.
            FileUtil.SaveToFile(new List<Update> { updateInfo }, false, SharedCommon.SerialNumberToScan);
            ReportUtil.SendUpdateIISLog(updateInfo, false);//log for IIS server
            // Checked for null because there may be no subscribers.
            if (this.StatusChanged != null)
            {
                this.StatusChanged(this, null);
            }
        }

        private void btnTomorrow_Click(object sender, RoutedEventArgs e)
        {
            UpdateItemVM postponeData= this.DataContext as UpdateItemVM;
            // Nothing happens if DataContext is not an UpdateItemVM.
            if (postponeData!=null)
                Postpone(postponeData, "Day");
        }

        private void btnOneWeek_Click(object sender, RoutedEventArgs e)
        {
            UpdateItemVM postponeData = this.DataContext as UpdateItemVM;
            if (postponeData != null)
                Postpone(postponeData, "Week");
        }

        private void btnOneMonth_Click(object sender, RoutedEventArgs e)
        {
            UpdateItemVM postponeData = this.DataContext as UpdateItemVM;
            if (postponeData != null)
                Postpone(postponeData, "Month");
        }

        /// <summary>
        /// Maps "Day", "Week" and "Month" to the matching IssueResult; for example, btnOneWeek
        /// passes "Week", which gives Postpone1Week. Any other string leaves PostponeStatus as it
        /// was, but the date is still stamped, the update saved and reported, and StatusChanged
        /// raised.
        /// </summary>
        private void Postpone(UpdateItemVM curPostponeItem, string postponeOption)
        {
            DateTime postponeDate = DateTime.UtcNow;
            Update updateInfo = curPostponeItem.Update;
            switch (postponeOption)
            {
                case "Day":
                    updateInfo.PostponeStatus = IssueResult.Postpone1Day;
                    break;
                case "Month":
                    updateInfo.PostponeStatus = IssueResult.Postpone1Month;
                    break;
                case "Week":
                    updateInfo.PostponeStatus = IssueResult.Postpone1Week;
                    break;
                default:
                    break;
            }
            updateInfo.StatusChangeDate = DateTime.UtcNow;
            // The update is saved to file before the report is sent, the same order as in delete.
            FileUtil.SaveToFile(new List<Update> { updateInfo }, false, SharedCommon.SerialNumberToScan);
            ReportUtil.SendUpdateIISLog(updateInfo, false);

            if (this.StatusChanged != null)
            {
                this.StatusChanged(this, null);
            }
        }

        private void chkSelected_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            UpdateItemDetail detail = new UpdateItemDetail();
            // The detail view shares this item's view model instead of getting a copy.
            detail.DataContext = this.DataContext;
            // Lets this item forward the detail's change and clear the detail host afterwards.
            detail.StatusChanged += new EventHandler(Detail_StatusChanged);
            (System.Windows.Application.Current.MainWindow as MainWindow).ccUpdateDetail.Content = detail;
        }

        /// <summary>
        /// Re-raises the detail view's change as this item's own, then sets ccUpdateDetail content
        /// to null, which removes the detail view.
        /// </summary>
        private void Detail_StatusChanged(object sender, EventArgs e)
        {
            if (this.StatusChanged != null)
            {
                this.StatusChanged(this, null);
            }

            (System.Windows.Application.Current.MainWindow as MainWindow).ccUpdateDetail.Content = null;
        }

        private void Filter_reminder_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
