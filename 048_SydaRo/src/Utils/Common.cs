using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using SydaRo.Models;
using SydaRo.Resources.Controls;
using SydaRo.Resources.UserControls;

namespace SydaRo.Utils
{
    /// <summary>
    /// The dashboard's shared state: its registry keys (the checker's own settings and the
    /// framework's Warranty key that BRIVAZA fills), its switches, and the helpers that fill a
    /// product row's parts.
    /// </summary>
    public static class Common
    {
        public static App AppInstance
        {
            get { return (App)Application.Current; }
        }

        public static string HPActiveSupportRegKeyPath
        {
            get { return @"SOFTWARE\" + DORDALIOCommon.Set64BitPath() + @"IXVEVO\HPActiveSupport"; }
        }

        public static string WarrantyCheckerRegKeyPath { get; private set; }

        private static RegistryKey warrantyCheckerRegKey;
        private static RegistryKey hpsfWarrantyRegKey;

        /// <summary>The checker's key; read before SetRegKeyPaths, it opens the keys as they are.</summary>
        public static RegistryKey WarrantyCheckerRegKey
        {
            get { EnsureRegKeyPaths(); return warrantyCheckerRegKey; }
        }

        public static RegistryKey HPSFWarrantyRegKey
        {
            get { EnsureRegKeyPaths(); return hpsfWarrantyRegKey; }
        }

        private static void EnsureRegKeyPaths()
        {
            if (WarrantyCheckerRegKeyPath == null)
                SetRegKeyPaths(false, "");
        }

        /// <summary>
        /// Opens the checker's key (Resources\SydaRo, or a subkey of it) and the framework's
        /// Warranty key, both writable; createKeys makes them when missing.
        /// </summary>
        public static void SetRegKeyPaths(bool createKeys, string subKeyName)
        {
            WarrantyCheckerRegKeyPath = Path.Combine(HPActiveSupportRegKeyPath + @"\Resources\SydaRo", subKeyName ?? string.Empty);
            warrantyCheckerRegKey = Open(WarrantyCheckerRegKeyPath, createKeys);
            hpsfWarrantyRegKey = Open(HPActiveSupportRegKeyPath + @"\HPSF\Warranty", createKeys);
        }

        private static RegistryKey Open(string path, bool create)
        {
            return create ? Registry.LocalMachine.CreateSubKey(path) : Registry.LocalMachine.OpenSubKey(path, true);
        }

        private static string Setting(string name, string defaultValue)
        {
            return WarrantyCheckerRegKey == null ? defaultValue : WarrantyCheckerRegKey.GetValue(name, defaultValue).ToString();
        }

        /// <summary>The user's consent for warranty checks: BRIVAZA asks only when Optin is 1.</summary>
        public static bool OptedIn
        {
            get { return HPSFWarrantyRegKey != null && HPSFWarrantyRegKey.GetValue("Optin", "0").ToString() == "1"; }
            set { HPSFWarrantyRegKey?.SetValue("Optin", value ? "1" : "0"); }
        }

        public static bool R6OptedIn => Setting("R6Optin", "0") == "1";

        /// <summary>Dates come from the Warranty key's WSD, WED and CED values (BRIVAZA's), else from the entitlement file.</summary>
        public static bool UseOSWSD => Convert.ToBoolean(Setting("UseOSWSD", "True"));
        public static bool UseOSWSDFullSN => Convert.ToBoolean(Setting("UseOSWSDFullSN", "False"));
        public static bool IsSimulatedForSampleUI => Convert.ToBoolean(Setting("SampleUI", "False"));
        public static bool SimulatePCUpgrade => Convert.ToBoolean(Setting("SimulatePCUpgrade", "False"));
        public static bool SimulateR6 => Convert.ToBoolean(Setting("SimulateR6", "False"));
        public static string SavedTimeForSimulation => Setting("SavedTimeForSimulation", string.Empty);

        public static bool TimeLockForBRIVAZA { get; set; }

        public static string BRIVAZAPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BRIVAZA.exe"); }
        }

        public static string BRIVAZAVersion
        {
            get { return FileVersionInfo.GetVersionInfo(BRIVAZAPath).FileVersion ?? "0"; }
        }

        /// <summary>Waits while the window keeps handling its messages.</summary>
        public static void yieldedDelay(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                System.Threading.Thread.Sleep(50);
                System.Windows.Forms.Application.DoEvents();
            }
        }

        public static void SetProductInfo(ProductInfo productInfo, GenericProductBase product, bool showSerial, bool toggleBackground)
        {
            productInfo.txtProductName.Text = product.ProductNameCaption;
            productInfo.txtProductName.ToolTip = product.ProductNameToolTip;
            productInfo.txtProductNumber.Text = product.ProductNumber;
            productInfo.txtSerialNumber.Text = product.SerialNumber;
            productInfo.txtSerialNumber.Visibility = showSerial ? Visibility.Visible : Visibility.Collapsed;
        }

        public static void ResetProductOffer(ProductOffer productOffer)
        {
            foreach (object child in productOffer.stpOffers.Children)
                ((UIElement)child).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the offer header of the product's kind (PC or printer, consumer or commercial) and
        /// its warranty stage, with the care pack and offer details links.
        /// </summary>
        public static void SetProductOffer(ProductOffer productOffer, GenericProductBase product, bool showLinks)
        {
            warrantyInfo warranty = product.Warranty;
            bool inIwPw = warranty.IsProductInIwPw();
            bool commercialPrinter = warrantyInfo.IsCommercialPrinter(product.ProductLineCode);
            FrameworkElement header;
            if (product.IsPCProduct)
                header = !inIwPw ? productOffer.txtOfferHeaderPC_Ow : product.ProductLineGroup == "CPC" || product.ProductLineGroup == "BPC" ? productOffer.txtOfferHeaderDesktop_IwPw : productOffer.txtOfferHeaderNotebook_IwPw;
            else if (commercialPrinter)
                header = inIwPw ? productOffer.txtOfferHeaderPrinter_Comm_IwPw : productOffer.txtOfferHeaderPrinter_Comm_Ow;
            else
                header = inIwPw ? productOffer.txtOfferHeaderPrinter : productOffer.txtOfferHeaderPrinter_Ow;
            header.Visibility = Visibility.Visible;
            productOffer.stpCarepackInfo.Visibility = Visibility.Visible;
            if (warranty.IsPhoneOfferOnly())
                productOffer.txtPhoneOfferLimited.Visibility = Visibility.Visible;
            if (showLinks)
            {
                productOffer.txtCarePackLink.Visibility = Visibility.Visible;
                (product.IsPCProduct ? productOffer.txtOfferDetailsLink : commercialPrinter ? productOffer.txtOfferDetailsLinkPrinter_Comm : productOffer.txtOfferDetailsLinkPrinter_Ow).Visibility = Visibility.Visible;
            }
            if (warranty.IsProductInOOW())
                productOffer.upgradeImage.Visibility = Visibility.Visible;
        }

        /// <summary>Shows the warranty's stage and its end date, or "not available" for an unknown date.</summary>
        public static void SetProductWarrantyStatus(ProductWarranty productWarranty, GenericProductBase product)
        {
            warrantyInfo warranty = product.Warranty;
            string stage = warranty == null ? "txtNotAvailable" : "txtStatus_" + warranty.CampaignCode;
            productWarranty.txtExpiryStatus.Text = Localization.GetLocalizedEntry(stage, string.Empty, string.Empty);
            productWarranty.txtExpiryDate.Text = warranty == null || warranty.overallWarrantyEndDate.Year == 1
                ? Localization.GetLocalizedEntry("txtNotAvailable", string.Empty, string.Empty)
                : warranty.overallWarrantyEndDate.ToShortDateString();
        }

        public static void SetOfferDetailsType(OfferDetails offerDetails, GenericProductBase product)
        {
            offerDetails.txtOfferDetails.Text = Localization.GetLocalizedEntry("txtOfferDetails_" + product.Warranty.CampaignCode, string.Empty, string.Empty);
        }
    }
}
