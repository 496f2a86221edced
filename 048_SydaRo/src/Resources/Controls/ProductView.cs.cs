/*
 * Shows one product row on a dashboard, with its info, offer and warranty template parts, and
 * keeps reminder-scheduling state in dependency properties that the template binds to. CreateView
 * stores the product and the dashboard, calls UpdateView to choose which reminder texts to show,
 * and subscribes the row's own handlers to its schedule, care pack and offer-details events.
 * OnApplyTemplate hooks clicks on template text blocks to those events and then calls
 * SetProductDetails, which reads AssociatedProduct, so CreateView has to run before the template
 * is applied. The scheduler and offer-details popups belong to the parent dashboard and are shared
 * by every row, so each row attaches its popup handlers when it opens a popup and removes them
 * when the popup closes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualBasic;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Input;

using SydaRo.Utils;
using SydaRo.Resources.UserControls;
using SydaRo.Views;
using SydaRo.Models;
using SystemInfo = JalleTro.Models.SystemInfo;
using System.Windows.Threading;
using System.Windows.Interop;
using System.IO.IsolatedStorage;
using System.Collections.ObjectModel;

namespace SydaRo.Resources.Controls
{
	public class ProductView : ContentControl
	{
		#region ---------------- CLASS MEMBERS -------------------

		private const string datePlaceHolder = "XXXX/XX/XX";

		/// <summary>
		/// Product this row displays. Every handler reads it, and every event passes it as its only
		/// argument.
		/// </summary>
		public SydaRo.Models.GenericProductBase AssociatedProduct;
		/// <summary>
		/// Dashboard that owns the shared popups this row fills. Only CreateView sets it, so the
		/// popup handlers need CreateView to have run first.
		/// </summary>
		private Dashboard ParentDashboard;

		/// <summary>
		/// Texts for the reminder area. UpdateView sets these and the template reads them.
		/// </summary>
		public static DependencyProperty ScheduleAReminderTextProperty = DependencyProperty.Register("ScheduleAReminderText", typeof(string), typeof(ProductView));
		public static DependencyProperty NextReminderTextProperty = DependencyProperty.Register("NextReminderText", typeof(string), typeof(ProductView));
		public static DependencyProperty ScheduledTextProperty = DependencyProperty.Register("ScheduledText", typeof(string), typeof(ProductView));
		public static DependencyProperty UpdateScheduleTextProperty = DependencyProperty.Register("UpdateScheduleText", typeof(string), typeof(ProductView));


		/// <summary>
		/// UpdateView collapses both of these panels first and then makes at most one of them
		/// visible, so the row never shows both the schedule link and a scheduled date.
		/// </summary>
		public static readonly DependencyProperty ShowScheduleAReminderProperty
			= DependencyProperty.Register("ShowScheduleAReminder", typeof(Visibility), typeof(ProductView));

		public static readonly DependencyProperty ShowScheduledProperty
			= DependencyProperty.Register("ShowScheduled", typeof(Visibility), typeof(ProductView));

		#endregion

		#region ------------------- PROPERTIES --------------------

		public string ScheduleAReminderText
		{
			get { return (string)GetValue(ScheduleAReminderTextProperty); }
			set { SetValue(ScheduleAReminderTextProperty, value); }
		}

		public string NextReminderText
		{
			get { return (string)GetValue(NextReminderTextProperty); }
			set { SetValue(NextReminderTextProperty, value); }
		}

		public string ScheduledText
		{
			get { return (string)GetValue(ScheduledTextProperty); }
			set { SetValue(ScheduledTextProperty, value); }
		}

		public string UpdateScheduleText
		{
			get { return (string)GetValue(UpdateScheduleTextProperty); }
			set { SetValue(UpdateScheduleTextProperty, value); }
		}

		public Visibility ShowScheduleAReminder
		{
			get { return (Visibility)GetValue(ShowScheduleAReminderProperty); }
			set { SetValue(ShowScheduleAReminderProperty, value); }
		}

		public Visibility ShowScheduled
		{
			get { return (Visibility)GetValue(ShowScheduledProperty); }
			set { SetValue(ShowScheduledProperty, value); }
		}

		#endregion

		/// <summary>
		/// Fills and restyles the template's info, offer and warranty children for
		/// AssociatedProduct. The expiry star is hidden first and shown again only for an
		/// in-warranty product that has more than a phone offer, so calling this again resets it
		/// correctly. The offer styling and localization run only when both the offer part and the
		/// product's warranty exist.
		/// </summary>
		public void SetProductDetails()
		{
			ProductInfo productInfo = (ProductInfo)GetTemplateChild("productInfo");
			Common.SetProductInfo(productInfo, AssociatedProduct, true, m_toggleBackground);
			productInfo.Margin = new Thickness(15, 0, 0, 0);

			ProductOffer productOffer = (ProductOffer)GetTemplateChild("productOffer");
			ProductWarranty productWarranty = (ProductWarranty)GetTemplateChild("productWarranty");
			productWarranty.txtExpiryStar.Visibility = System.Windows.Visibility.Hidden;


			if (productOffer != null && AssociatedProduct.Warranty != null)
			{
				// For these four status-only UI types there is no offer to show, so the offer
				// panel is hidden while it keeps its layout space.
				if ((AssociatedProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.InWarrantyStatusOnly)
				|| (AssociatedProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.PostWarrantyStatusOnly)
				|| (AssociatedProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.SecondCPStatusOnly)
				|| (AssociatedProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.OOWStatusOnly))
				{
					productOffer.Visibility = Visibility.Hidden;
				}
				else
				{
					productOffer.MinWidth = 320;

					SydaRo.Utils.Common.ResetProductOffer(productOffer);
					Common.SetProductOffer(productOffer, AssociatedProduct, true);
				}

				Localization.LocalizeUIElement(productInfo, null, AssociatedProduct);
				// The offer text is localized with a country suffix: a country code of "us"
				// becomes the suffix "_US".
				Localization.LocalizeUIElement(productOffer, "_" + SystemInfo.CountryCode.ToUpper(), AssociatedProduct);

				// A render transform shrinks the care pack headers to 90% without changing the
				// space that layout reserves for them.
				TextBlock[] carePackTextBlocks = new TextBlock[] { productOffer.txtCarePackLink, productOffer.txtOfferHeaderDesktop_IwPw, productOffer.txtOfferHeaderNotebook_IwPw, productOffer.txtOfferHeaderPC_Ow, productOffer.txtOfferHeaderPrinter, productOffer.txtOfferHeaderPrinter_Comm_IwPw, productOffer.txtOfferHeaderPrinter_Comm_Ow, productOffer.txtOfferHeaderPrinter_Ow };
				foreach (TextBlock carePackTextBlock in carePackTextBlocks)
				{
					carePackTextBlock.RenderTransform = new ScaleTransform(0.9, 0.9);
				}

				// These header and phone-offer texts are forced to align left, so they line up
				// against the left edge of the offer column.
				TextBlock[] carePackTextBlocksLeft = new TextBlock[] { productOffer.txtOfferHeaderDesktop_IwPw, productOffer.txtOfferHeaderNotebook_IwPw, productOffer.txtOfferHeaderPC_Ow, productOffer.txtOfferHeaderPrinter, productOffer.txtPhoneOfferPC_Iw, productOffer.txtPhoneCouponPC_Iw, productOffer.txtPhoneOfferPrinter, productOffer.txtPhoneCouponPrinter, productOffer.txtOfferHeaderPrinter_Comm_IwPw, productOffer.txtOfferHeaderPrinter_Comm_Ow, productOffer.txtOfferHeaderPrinter_Ow, productOffer.txtPhoneOfferPrinter_Comm_Iw, productOffer.txtPhoneOfferPrinter_Comm_Pw, productOffer.txtPhoneOfferPrinter_Comm_Ow, productOffer.txtPhoneCouponPrinter_Comm_Iw, productOffer.txtPhoneCouponPrinter_Comm_Pw, productOffer.txtPhoneOfferPrinter_Comm_Iw, productOffer.txtPhoneOfferPrinter_Comm_Iw };
				foreach (TextBlock carePackTextBlockLeft in carePackTextBlocksLeft)
				{
					carePackTextBlockLeft.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
					carePackTextBlockLeft.TextAlignment = System.Windows.TextAlignment.Left;
				}

				productOffer.txtRebateText.TextWrapping = System.Windows.TextWrapping.Wrap;

				if ((AssociatedProduct.Warranty != null) && AssociatedProduct.Warranty.IsProductInIwPw() && !AssociatedProduct.Warranty.IsPhoneOfferOnly())
				{
					productWarranty.txtExpiryStar.Visibility = System.Windows.Visibility.Visible;
				}
			}
			// The warranty part is localized and styled whether or not the product has a warranty
			// or an offer part.
			Localization.LocalizeUIElement(productWarranty, null, AssociatedProduct);
			if (AssociatedProduct.IsPCProduct)
			{
				productWarranty.Margin = new Thickness(10, 0, 0, 0);
			}
			// Shrinks the whole warranty block to 85% as it is drawn. Layout still reserves its
			// full size.
			productWarranty.RenderTransform = new ScaleTransform(0.85, 0.85);
			productWarranty.stpExpiryStatus.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			productWarranty.stpExpiryMsg.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			Common.SetProductWarrantyStatus(productWarranty, AssociatedProduct);
		}

		#region Events Declaration

		/// <summary>
		/// These events pass the product instead of the clicked element, so subscribers do not need
		/// to know which text block raised them.
		/// </summary>
		public delegate void OnScheduleEventHandler(SydaRo.Models.GenericProductBase productInst);
		public event OnScheduleEventHandler OnSchedule;

		public delegate void OnCarepackLinkClickEventHandler(SydaRo.Models.GenericProductBase productInst);
		public event OnCarepackLinkClickEventHandler OnCarepackLinkClick;

		public delegate void OnOfferDetailsClickEventHandler(SydaRo.Models.GenericProductBase productInst);
		public event OnOfferDetailsClickEventHandler OnOfferDetailsClick;

		#endregion

		/// <summary>
		/// Requires the template to define txtScheduleAReminder, txtUpdate and productOffer. If any
		/// of these parts is missing, the cast gives null and the subscription throws. The schedule
		/// link and the update link both raise OnSchedule, and the three offer-details links all
		/// raise OnOfferDetailsClick.
		/// </summary>
		public override void OnApplyTemplate()
		{
			((TextBlock)GetTemplateChild("txtScheduleAReminder")).MouseLeftButtonUp += new MouseButtonEventHandler(txtSchedule_MouseLeftButtonUp);

			((TextBlock)GetTemplateChild("txtUpdate")).MouseLeftButtonUp += new MouseButtonEventHandler(txtSchedule_MouseLeftButtonUp);
			ProductOffer productOffer = (ProductOffer)GetTemplateChild("productOffer");
			TextBlock txtCarePackLink = productOffer.txtCarePackLink;
			txtCarePackLink.MouseLeftButtonUp += new MouseButtonEventHandler(txtCarePackLink_MouseLeftButtonUp);

			TextBlock txtOfferDetails = productOffer.txtOfferDetailsLink;
			productOffer.txtOfferDetailsLink.MouseLeftButtonUp += new MouseButtonEventHandler(txtOfferDetails_MouseLeftButtonUp);
			productOffer.txtOfferDetailsLinkPrinter_Ow.MouseLeftButtonUp += new MouseButtonEventHandler(txtOfferDetails_MouseLeftButtonUp);
			productOffer.txtOfferDetailsLinkPrinter_Comm.MouseLeftButtonUp += new MouseButtonEventHandler(txtOfferDetails_MouseLeftButtonUp);

			// Called last, after the click handlers are attached, so that the template children it
			// fills already exist.
			SetProductDetails();
		}

		/// <summary>
		/// Raises OnSchedule with the row's product. When nothing has subscribed, the click is
		/// ignored.
		/// </summary>
		private void txtSchedule_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (OnSchedule != null)
				OnSchedule(AssociatedProduct);
		}

		private void txtCarePackLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (OnCarepackLinkClick != null)
				OnCarepackLinkClick(AssociatedProduct);
		}

		private void txtOfferDetails_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (OnOfferDetailsClick != null)
				OnOfferDetailsClick(AssociatedProduct);
		}

		/// <summary>
		/// Template part names that the MoveableElements property looks up.
		/// </summary>
		string[] moveableElementsList = new string[]{
		    "productOffer.stpRebate",
		    "productOffer.stpCarepackInfo",
		    "productOffer.stpLAPhones",
		    "productOffer.upgradeImage",
		    "productOffer.stpPhoneHeaderTextPrinter",
		    "productOffer.txtOfferHeaderPC_Ow",
		    "productOffer.txtPhoneOfferPC_Iw",
		    "productOffer.txtPhoneOfferPC_Ow",
		    "productOffer.txtOfferHeaderPrinter_Ow",
		    "productOffer.txtPhoneOfferPrinter_Ow",
		    "productOffer.txtPhoneOfferLimited_Ow",

		    "productOffer.txtOfferHeaderPrinter_Comm_IwPw",
		    "productOffer.txtOfferHeaderPrinter_Comm_Ow",
		    "productOffer.txtPhoneOfferPrinter_Comm_Iw",
		    "productOffer.txtPhoneOfferPrinter_Comm_Pw",
		    "productOffer.txtPhoneOfferPrinter_Comm_Ow",
		    "productOffer.txtPhoneCouponPrinter_Comm_Iw",
		    "productOffer.txtPhoneCouponPrinter_Comm_Pw",
		    "productOffer.txtPhoneOfferLimited",

		    "productOffer.stpPhoneInstructionsPrinter",
		    "productOffer.stpPhoneInstructionsPC_Ow"
		    };

		/// <summary>
		/// Yields each listed element that the applied template actually contains and silently
		/// skips names it cannot find. The lookup runs lazily, again on every enumeration.
		/// </summary>
		public System.Collections.IEnumerable MoveableElements
		{
			get
			{
				foreach (string item in moveableElementsList)
				{
					FrameworkElement uiElement = (FrameworkElement)Template.FindName(item, this);
					if (uiElement != null)
					{
						yield return Template.FindName(item, this);
					}
				}
			}
		}

		/// <summary>
		/// A year of 1 is the default DateTime and means no date is set. In that case the target
		/// gets the localized not-available text. Any other date is formatted as a short date in
		/// the current culture.
		/// </summary>
		private void SetDateTextboxValues(ref string strTarget, DateTime sourceDate)
		{
			if (sourceDate.Year == 1)
			{
				strTarget = Localization.GetLocalizedEntry("txtNotAvailable", string.Empty, string.Empty);
			}
			else
			{
				strTarget = sourceDate.ToShortDateString();
			}
		}

		/// <summary>
		/// Stores the striping choice so that later refreshes, such as the one after the OK button
		/// and the one in SetProductDetails, keep the row's background.
		/// </summary>
		bool m_toggleBackground;
		/// <summary>
		/// Resets the reminder texts and panels, paints the row background, and then decides
		/// whether to offer scheduling. Each early return leaves both panels collapsed, showing the
		/// default "not scheduled" and "not available" texts.
		/// </summary>
		public void UpdateView(bool toggleBackground)
		{
			m_toggleBackground = toggleBackground;

			NextReminderText = Localization.GetLocalizedEntry("txtNotScheduled", string.Empty, string.Empty);
			UpdateScheduleText = Localization.GetLocalizedEntry("txtNotAvailable", string.Empty, string.Empty);
			ShowScheduleAReminder = System.Windows.Visibility.Collapsed;
			ShowScheduled = System.Windows.Visibility.Collapsed;

			System.Windows.Media.Color rowBackgroundColor = Colors.White;
			if (toggleBackground)
			{
				// Alternate rows get a light grey background. Other rows stay white.
				rowBackgroundColor = (Color)ColorConverter.ConvertFromString("#F4F4F4");
				Background = new SolidColorBrush(rowBackgroundColor);
			}
			else
			{
				Background = new SolidColorBrush(Colors.White);
			}

			// For rows whose product line group is "MON", scheduling is hidden once the
			// application's computer product has a care pack.
			if (AssociatedProduct.ProductLineGroup == "MON")
			{
				if (SydaRo.Utils.Common.AppInstance.ComputerProductInst.Warranty != null && SydaRo.Utils.Common.AppInstance.ComputerProductInst.Warranty.carePackFound)
				{
					return;
				}
			}

			if (AssociatedProduct.Warranty == null)
			{
				return;
			}

			// A product without a care pack can always be scheduled. A product with a care pack
			// can be scheduled only when it is out of warranty according to IsProductInOOW.
			bool eligibleForScheduler = false;
			if (AssociatedProduct.Warranty.carePackFound)
			{
				if (AssociatedProduct.Warranty.IsProductInOOW())
				{
					eligibleForScheduler = true;
				}
			}
			else
			{
				eligibleForScheduler = true;
			}

			if (eligibleForScheduler && AssociatedProduct.IsEligbleForOffers() && AssociatedProduct.IsEntitlementAvailable)
			{
				AssociatedProduct.UpdateDiscountIfNeeded();

				// Scheduling is offered only outside the final reminder period, before the
				// eligibility period ends, and when a warranty end date is set, meaning its year
				// is not 1.
				if (AssociatedProduct.Warranty.IsFinalReminderPeriod() == false
					&& AssociatedProduct.Warranty.IsPastEligibilityPeriod() == false && AssociatedProduct.Warranty.WarrantyEndDate.Year != 1)
				{
					List<warrantyInfo.UserOptions> userChoiceList = AssociatedProduct.Warranty.GetUserChoices(false);
					if (userChoiceList != null && userChoiceList.Count > 0)
					{
						DateTime nextScheduleTime = AssociatedProduct.NextScheduledTaskDate;
						// An unset next date, or a pending "FutureCampaignTask", shows the
						// schedule link. Any other date shows the scheduled panel instead: a task
						// due on 5 March shows that date as a short date, next to the update link.
						if (nextScheduleTime.Year == 1 || AssociatedProduct.CurrentScheduledTask == "FutureCampaignTask")
						{
							ShowScheduleAReminder = Visibility.Visible;
							ScheduleAReminderText = Localization.GetLocalizedEntry("txtScheduleAReminder", string.Empty, string.Empty);
						}
						else
						{
							ShowScheduled = Visibility.Visible;
							ScheduledText = Localization.GetLocalizedEntry("txtReminderScheduled", string.Empty, string.Empty);
							NextReminderText = AssociatedProduct.NextScheduledTaskDate.ToShortDateString();
							UpdateScheduleText = Localization.GetLocalizedEntry("txtUpdate", string.Empty, string.Empty);
						}
					}
				}
			}
		}

		/// <summary>
		/// Order matters here. The fields are set before UpdateView reads them, and the handlers
		/// are subscribed afterwards. The care pack and offer-details handlers are attached only
		/// when the product has a warranty.
		/// </summary>
		public void CreateView(SydaRo.Models.GenericProductBase productInst, Dashboard containerDashboard, bool toggleBackground)
		{
			m_toggleBackground = toggleBackground;
			this.AssociatedProduct = productInst;
			this.ParentDashboard = containerDashboard;

			UpdateView(toggleBackground);
			OnSchedule += new OnScheduleEventHandler(ProductView_OnSchedule);

			if (this.AssociatedProduct.Warranty != null)
			{
				OnOfferDetailsClick += new OnOfferDetailsClickEventHandler(ProductView_OnOfferDetailsClick);
				OnCarepackLinkClick += new OnCarepackLinkClickEventHandler(ProductView_OnCarepackLinkClick);
			}
		}

		/// <summary>
		/// Acts only while the shared popup is visible. It detaches both popup handlers first, so
		/// another row can reuse the popup without this row reacting to its OK click. Tracking IDs
		/// are derived from the chosen option: option 2 records 30 + 2 = 32, and diagnostic slot
		/// ProductBaseMetricsIndex + 7 gets the value 2.
		/// </summary>
		private void HandleScheduleOKButton(object sender, RoutedEventArgs e)
		{
			if (ParentDashboard.schedulerPopup.Visibility == System.Windows.Visibility.Visible)
			{
				ParentDashboard.schedulerPopup.txtOK.Click -= HandleScheduleOKButton;
				ParentDashboard.schedulerPopup.btnExit.MouseLeftButtonUp -= SchedulerPopupExit_MouseLeftButtonUp;

				warrantyInfo.UserOptions selectedOption = 0;
				// The options panel holds only the radio buttons that ProductView_OnSchedule
				// added, and the Tag of each one carries its option. If no button is checked, the
				// option stays 0.
				foreach (RadioButton myButton in ParentDashboard.schedulerPopup.stpReminderOptions.Children)
				{
					if (myButton.IsChecked.Value)
						selectedOption = (warrantyInfo.UserOptions)(myButton.Tag);
				}
                // Lets pending window messages run before the wait cursor is shown and the
                // reminder is stored.
                System.Windows.Forms.Application.DoEvents();
				this.Cursor = Cursors.Wait;
				SydaRo.Utils.Common.AppInstance.MetricsObj.AddTracking(30 + (int)selectedOption);
				SydaRo.Utils.Common.AppInstance.MetricsObj.AddTracking(74);
                SydaRo.Utils.Common.AppInstance.MetricsObj.AddDiagnosticInfo(AssociatedProduct.ProductBaseMetricsIndex + 7, (int)selectedOption);
				SydaRo.Utils.Common.AppInstance.SetUserReminder(selectedOption, AssociatedProduct);
				ParentDashboard.IsSchedulerPopupVisible = false;
				// Refreshes the row so that the new scheduled date and update link appear.
				UpdateView(m_toggleBackground);
				this.Cursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Rebuilds the shared scheduler popup for this product with one radio button for each user
		/// choice. The popup opens only when there is at least one choice. In the simulated sample
		/// UI, no tracking is recorded and the OK button is not wired, so the popup can only be
		/// closed.
		/// </summary>
		private void ProductView_OnSchedule(SydaRo.Models.GenericProductBase product)
		{
			if (Common.IsSimulatedForSampleUI == false)
			{
				SydaRo.Utils.Common.AppInstance.MetricsObj.AddTracking(72);
			}
			List<warrantyInfo.UserOptions> userChoiceList = product.Warranty.GetUserChoices(false);
			if (userChoiceList != null && userChoiceList.Count > 0)
			{
				ParentDashboard.schedulerPopup.stpReminderOptions.Children.Clear();

				ParentDashboard.schedulerPopup.txtProductName.Text = product.ProductNameCaption;
				ParentDashboard.schedulerPopup.txtProductName.ToolTip = product.ProductNameToolTip;

				foreach (warrantyInfo.UserOptions userChoice in userChoiceList)
				{
					RadioButton opt = new RadioButton();
					TextBlock txtblock = new TextBlock();
					txtblock.Margin = new Thickness(4, 0, 0, 0);
					txtblock.Style = (Style)ParentDashboard.FindResource("CompactFont");
					txtblock.Text = Localization.GetLocalizedEntry(Localization.GetTranslationKeyForUserChoice(userChoice, false, product), string.Empty, string.Empty);
					opt.Margin = new Thickness(4, 0, 0, 15);
					opt.Content = txtblock;
					opt.Tag = userChoice;

					// The panel was cleared above, so only the first option added finds it empty
					// and starts checked. With three choices, the first is selected and the other
					// two are not.
					if (ParentDashboard.schedulerPopup.stpReminderOptions.Children.Count == 0)
					{
						opt.IsChecked = true;
					}
					ParentDashboard.schedulerPopup.stpReminderOptions.Children.Add(opt);
				}

				if (Common.IsSimulatedForSampleUI == false)
				{
					ParentDashboard.schedulerPopup.txtOK.Click += HandleScheduleOKButton;
				}
				// The exit handler is always attached, so the popup can be closed even when the OK
				// button is not wired.
				ParentDashboard.schedulerPopup.btnExit.MouseLeftButtonUp += SchedulerPopupExit_MouseLeftButtonUp;
				ParentDashboard.IsSchedulerPopupVisible = true;
			}
		}

		/// <summary>
		/// Opens the warranty extension page. The source value is 3 by default and 4 when the
		/// application runs in dashboard view mode.
		/// </summary>
		private void ProductView_OnCarepackLinkClick(SydaRo.Models.GenericProductBase product)
		{
			if (Common.IsSimulatedForSampleUI == false)
			{
				SydaRo.Utils.Common.AppInstance.MetricsObj.AddTracking(71);
			}
			int source = 3;
			if (CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.DashboardView)
			{
				source = 4;
			}
			SydaRo.Utils.Common.AppInstance.LaunchWarrantyExtensionURL(source, product);
		}

		/// <summary>
		/// Points the shared offer-details popup at this row's product, sets its offer type and
		/// shows it. Its exit handler removes itself when the popup is closed.
		/// </summary>
		private void ProductView_OnOfferDetailsClick(SydaRo.Models.GenericProductBase product)
		{
			if (Common.IsSimulatedForSampleUI == false)
			{
				SydaRo.Utils.Common.AppInstance.MetricsObj.AddTracking(81);
			}
			ParentDashboard.offerDetailsPopup.AssociatedProduct = AssociatedProduct;

			ParentDashboard.offerDetailsPopup.btnExit.MouseLeftButtonUp += OfferDetailsPopupExit_MouseLeftButtonUp;
			Common.SetOfferDetailsType(ParentDashboard.offerDetailsPopup, AssociatedProduct);
			ParentDashboard.IsOfferDetailsPopupVisible = true;
		}

		/// <summary>
		/// Removes both popup handlers, including OK, which may never have been attached in sample
		/// UI mode. Removing a delegate that is not subscribed does nothing, so this is harmless.
		/// </summary>
		private void SchedulerPopupExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (Common.IsSimulatedForSampleUI == false)
			{
				SydaRo.Utils.Common.AppInstance.MetricsObj.AddTracking(75);
			}
			ParentDashboard.schedulerPopup.txtOK.Click -= HandleScheduleOKButton;
			ParentDashboard.schedulerPopup.btnExit.MouseLeftButtonUp -= SchedulerPopupExit_MouseLeftButtonUp;
			WarrantyWindow.HideOverlay(ParentDashboard.schedulerPopup);
		}

		/// <summary>
		/// Detaches this row's handler before hiding the popup, so closing the popup later for
		/// another row does not call back into this one.
		/// </summary>
		private void OfferDetailsPopupExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (Common.IsSimulatedForSampleUI == false)
			{
				SydaRo.Utils.Common.AppInstance.MetricsObj.AddTracking(83);
			}
			ParentDashboard.offerDetailsPopup.btnExit.MouseLeftButtonUp -= OfferDetailsPopupExit_MouseLeftButtonUp;
			WarrantyWindow.HideOverlay(ParentDashboard.offerDetailsPopup);
		}
	}
}
