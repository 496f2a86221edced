using SydaRo.Resources.Controls;
using SydaRo.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Forms;    //for screen resolution. 

namespace SydaRo.Views
{
    public partial class Dashboard
    {
        #region Instance Variables

        /// <summary>
        /// The popup flags only mirror the last value set through their properties; setting a
        /// popup's Visibility directly bypasses them.
        /// </summary>
        private bool m_IsAdditionalInfoPopupVisible;     //Flag to indicate if popup is visible.
        /// <summary>
        /// userCosing and userChoice are public and are not read or written in this class.
        /// </summary>
        public bool userCosing;
        public int userChoice;
        private bool m_IsSchedulerPopupVisible;
        private bool m_IsOfferDetailsPopupVisible;

        #endregion

        #region WarrantyChecker events

        /// <summary>
        /// ApplyDragHandlerToList
        /// </summary>
        public void ApplyDragHandlerToList()
        {
            // Only ProductView children get drag handlers; call this again after products are
            // added to stpProducts, since controls added later are not hooked. Calling it twice on
            // the same controls attaches Move_Main twice.
            foreach (FrameworkElement ctl in this.stpProducts.Children)
            {
                if (ctl is ProductView)
                {
                    // The is-check above guarantees this cast succeeds.
                    ProductView ProductViewControl = (ProductView)ctl;
                    foreach (FrameworkElement element in ProductViewControl.MoveableElements)
                    {
                        element.MouseLeftButtonDown += Move_Main;
                    }
                }
            }
        }

        /// <summary>
        /// Move_Main
        /// </summary>

        public void Move_Main(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is still down, so a
            // failed drag is ignored rather than crashing the window.
            try
            {
                this.DragMove();
            }
            catch { }
        }

        /// <summary>
        /// btnExit_MouseLeftButtonUp
        /// </summary>

        private void btnExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Metrics are only recorded for real warranty checks, never in sample UI mode.
            if (!Common.IsSimulatedForSampleUI)
            {
                Common.AppInstance.MetricsObj.AddTracking((int)Metrics.Task.WarrantyResultWindowClose);
            }

            /* In Sample UI mode, exit button clicks are ignored till
             * Status Window is open to simulate actual warranty check
             * app behavior. */
            if (Common.IsSimulatedForSampleUI && Common.AppInstance.StatusWindow != null &&
                Common.AppInstance.StatusWindow.IsLoaded && Common.AppInstance.StatusWindow.IsVisible)
            {
                /* As this is a window, firing close will raise the Window closing event. From there 
                 * the status window is taken care off. */
                this.Close();
            }
            /* else no action in sample UI mode. 
             * else for actual application s.t. 'Done' is clicked for actual warranty checking*/
            else if (!Common.IsSimulatedForSampleUI)
            {
                /* As this is a window, firing close will raise the Window closing event. From there 
                 * the status window is taken care off. */
                this.Close();
            }
        }

        /// <summary>
        /// The three popup properties keep at most one popup visible: showing one collapses the
        /// other two. Hiding one always collapses the shared overlay, even if another popup was set
        /// visible elsewhere.
        /// </summary>
        public bool IsAdditionalInfoPopupVisible
        {
            get { return m_IsAdditionalInfoPopupVisible; }
            set
            {
                // The field is stored before the UI is updated, so the getter reflects the request
                // even if a named element is missing and the update below throws.
                m_IsAdditionalInfoPopupVisible = value;
                if (m_IsAdditionalInfoPopupVisible)
                {
                    this.additionalInfoPopup.Visibility = Visibility.Visible;
                    this.schedulerPopup.Visibility = Visibility.Collapsed;
                    this.offerDetailsPopup.Visibility = Visibility.Collapsed;

                    // The overlay on WarrantyWindowInstance sits behind the popup and covers the
                    // product list while a popup is open.
                    this.WarrantyWindowInstance.OverlayVisibility = Visibility.Visible;
                }
                else
                {
                    this.additionalInfoPopup.Visibility = Visibility.Collapsed;
                    this.WarrantyWindowInstance.OverlayVisibility = Visibility.Collapsed;
                }
            }
        }

        public bool IsSchedulerPopupVisible
        {
            get { return m_IsSchedulerPopupVisible; }
            set
            {
                m_IsSchedulerPopupVisible = value;
                if (m_IsSchedulerPopupVisible)
                {
                    this.schedulerPopup.Visibility = Visibility.Visible;
                    this.additionalInfoPopup.Visibility = Visibility.Collapsed;
                    this.offerDetailsPopup.Visibility = Visibility.Collapsed;

                    this.WarrantyWindowInstance.OverlayVisibility = Visibility.Visible;
                }
                else
                {
                    this.schedulerPopup.Visibility = Visibility.Collapsed;
                    this.WarrantyWindowInstance.OverlayVisibility = Visibility.Collapsed;
                }
            }
        }

        public bool IsOfferDetailsPopupVisible
        {
            get { return m_IsOfferDetailsPopupVisible; }
            set
            {
                m_IsOfferDetailsPopupVisible = value;
                if (m_IsOfferDetailsPopupVisible)
                {
                    this.offerDetailsPopup.Visibility = Visibility.Visible;
                    this.additionalInfoPopup.Visibility = Visibility.Collapsed;
                    this.schedulerPopup.Visibility = Visibility.Collapsed;

                    this.WarrantyWindowInstance.OverlayVisibility = Visibility.Visible;
                }
                else
                {
                    this.offerDetailsPopup.Visibility = Visibility.Collapsed;
                    this.WarrantyWindowInstance.OverlayVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// txtAdditionalInfo_MouseLeftButtonUp
        /// </summary>

        private void txtAdditionalInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Common.IsSimulatedForSampleUI)
            {
                /*taggin that the user has clicked on on product additional info*/
                Common.AppInstance.MetricsObj.AddTracking((int)Metrics.Task.ViewAdditionalInformation);
            }
            // Opening this popup collapses the scheduler and offer details popups.
            this.IsAdditionalInfoPopupVisible = true;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Dashboard()
        {
            InitializeComponent();
            // Dashboard_LayoutUpdated has an empty body, so this subscription currently has no
            // effect.
            this.LayoutUpdated += Dashboard_LayoutUpdated;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Dashboard_Loaded
        /// </summary>

        private void Dashboard_Loaded(object sender, RoutedEventArgs e)
        {
            // The title area of WarrantyWindowInstance also drags the window; product rows are
            // hooked separately by ApplyDragHandlerToList.
            foreach (FrameworkElement element in this.WarrantyWindowInstance.MoveableElements)
            {
                element.MouseLeftButtonDown += Move_Main;
            }

            /* Show the X button */
            this.WarrantyWindowInstance.ShowXButton = true;

            /* Set Exit button's mouse click handler. */
            this.WarrantyWindowInstance.ExitButton.MouseLeftButtonUp += btnExit_MouseLeftButtonUp;

            /* Escape key to exit. */
            this.KeyUp += this.WarrantyWindowInstance.WarrantyWindow_KeyUp;
        }

        /// <summary>
        /// Handles Closing event of WarrantyWindow.
        /// </summary>
        /// <param name="sender">WarrantyWindow</param>
        /// <param name="e">CancelEventArgs</param>
        private void Dashboard_Closing(object sender, CancelEventArgs e)
        {
            /* Sample UI won't close this window. Status window will remain
             * till timer pops. The timer function forcibly closes this window;
             * so in that case cancelling this won't work; because timer close
             * will override that. Ah well, wait till deadline/before that if
             * user is being proactive. Still who would close result window 
             * when progress window is showing up? Hence not hiding anything
             * over here. Show results anyway. That is important. */
            if (Common.IsSimulatedForSampleUI && (Common.AppInstance.StatusWindow == null ||
                !Common.AppInstance.StatusWindow.IsLoaded ||
                !Common.AppInstance.StatusWindow.IsVisible))
            { 
                /* Firing Close from here: stop it. Firing Close from Applcation's method will 
                 * result in Closing getting called again. */
                e.Cancel = true;
            }
            /* Close all other windows too. */
            else if (Common.AppInstance.StatusWindow == null ||
                !Common.AppInstance.StatusWindow.IsLoaded)
                    {
                        /* on pre-scan error warranty window is not launched,only warrantychecker exe has to be closed */
                        Common.AppInstance.Shutdown();
                    }
            else if (Common.AppInstance.StatusWindow.IsVisible)
            {
                /*When the window should not be disturbed by any other window opening it forcefully.
                 while system diagnostics goes to 100% its launches and go disturb it. There could be an inconsistency in friend launch. 
                 */
                Common.AppInstance.StatusWindow.Topmost = true;
            }
        }

        /// <summary>
        /// LayoutUpdated fires after every layout pass, so any work added here runs very often.
        /// </summary>
        private void Dashboard_LayoutUpdated(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Positions the window
        /// </summary>
        public void PositionWindow()
        {
            PresentationSource source = PresentationSource.FromVisual(this);

            // Auto-positioning is on unless the registry value "AutoPositionWindow" says
            // otherwise; a missing value counts as "True". A null source means the window has no
            // presentation source yet, so nothing is moved until it is shown.
            if (source != null && Convert.ToBoolean(Common.WarrantyCheckerRegKey.GetValue("AutoPositionWindow", "True")))
            {
                // center the window                 
                Screen scrn = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                // WorkingArea is in device pixels while Left/Top are in device-independent units,
                // so the width is scaled by M11 first. E.g. a 1920 px wide area at 150% scaling
                // gives M11 = 0.667, so 1280 / 2 = 640, minus half of an 800-unit window gives
                // Left = 240 for a working area at the origin. The working area's own offset is
                // added, so this centres on the window's own screen.
                this.Left = (scrn.WorkingArea.Left + scrn.WorkingArea.Width / 2.0) * source.CompositionTarget.TransformFromDevice.M11 - this.ActualWidth / 2;
                // M11 is used for the height as well, so this relies on horizontal and vertical
                // scaling being equal.
                this.Top = (scrn.WorkingArea.Top + scrn.WorkingArea.Height / 2.0) * source.CompositionTarget.TransformFromDevice.M11 - this.ActualHeight / 2;
            }
        }
    }
}
