using System;
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;
using SydaRo.Models;
using SydaRo.Resources.Controls;
using SydaRo.Utils;
using SydaRo.Views;

namespace SydaRo
{
    /// <summary>
    /// Opens the dashboard: one row for this computer and one for each device whose warranty the
    /// framework's Warranty key holds (a subkey named by serial number).
    /// </summary>
    public partial class App : Application
    {
        public ComputerProduct ComputerProductInst;

        /// <summary>The progress window of a warranty check run; the dashboard alone has none.</summary>
        public Window StatusWindow;

        public JalleTro.Models.UsageMetrics MetricsObj = new JalleTro.Models.UsageMetrics();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            CommandLineOptions.ParseCommandLine(e.Args);
            Common.SetRegKeyPaths(true, "");
            RegistryKey warrantyKey = Common.HPSFWarrantyRegKey;
            ComputerProductInst = (ComputerProduct)new warrantyInfo(Common.HPActiveSupportRegKeyPath + @"\HPSF\Warranty", ref warrantyKey).AssociatedProduct;
            // Without an entitlement yet, the user who consented gets one from BRIVAZA (beside this program).
            if (!ComputerProductInst.IsEntitlementAvailable && Common.OptedIn && ComputerProductInst.Warranty.RunESQuery())
                ComputerProductInst = (ComputerProduct)new warrantyInfo(Common.HPActiveSupportRegKeyPath + @"\HPSF\Warranty", ref warrantyKey).AssociatedProduct;

            Dashboard dashboard = new Dashboard();
            AddProductView(dashboard, ComputerProductInst);
            foreach (string serialNumber in warrantyKey.GetSubKeyNames())
            {
                using (RegistryKey deviceKey = warrantyKey.OpenSubKey(serialNumber))
                    AddProductView(dashboard, new AttachedDevice(deviceKey.GetValue("ProductLineGroup", "PRN").ToString(), deviceKey.GetValue("ProductNumber", string.Empty).ToString(), serialNumber, deviceKey.GetValue("ProductName", string.Empty).ToString()));
            }
            Localization.LocalizeUIElement(dashboard, null, null);
            Localization.LocalizeUIElement(dashboard.schedulerPopup, null, null);
            dashboard.ApplyDragHandlerToList();
            MainWindow = dashboard;
            dashboard.Show();
            dashboard.PositionWindow();
        }

        private static void AddProductView(Dashboard dashboard, GenericProductBase product)
        {
            ProductView view = new ProductView();
            view.CreateView(product, dashboard, dashboard.stpProducts.Children.Count % 2 == 1);
            dashboard.stpProducts.Children.Add(view);
        }

        /// <summary>
        /// Keeps the reminder that the user chose in the product's checker key: the task's name
        /// and the day it is due; the choices without a day clear it.
        /// </summary>
        public void SetUserReminder(warrantyInfo.UserOptions option, GenericProductBase product)
        {
            DateTime endDate = product.Warranty.overallWarrantyEndDate;
            DateTime next = DateTime.MinValue;
            switch (option)
            {
                case warrantyInfo.UserOptions.UpgradeOrExtend:
                    LaunchWarrantyExtensionURL(1, product);
                    return;
                case warrantyInfo.UserOptions.RemindMeIn10:
                    next = DateTime.Today.AddDays(10);
                    break;
                case warrantyInfo.UserOptions.RemindMeIn30:
                    next = DateTime.Today.AddDays(30);
                    break;
                case warrantyInfo.UserOptions.RemindMeCloserToED:
                    next = endDate.AddDays(-60);
                    break;
                case warrantyInfo.UserOptions.RemindMe30BeforeED:
                    next = endDate.AddDays(-30);
                    break;
                case warrantyInfo.UserOptions.RemindMeAfterED:
                    next = endDate.AddDays(1);
                    break;
            }
            using (RegistryKey key = product.CheckerKey(true))
            {
                key.SetValue("ScheduledTask", option.ToString());
                if (next.Year == 1)
                    key.DeleteValue("NextReminder", false);
                else
                    key.SetValue("NextReminder", next.ToString("yyyy-MM-dd"));
            }
        }

        /// <summary>
        /// Opens the warranty extension page that the checker's WarrantyExtensionURL value names,
        /// for this product and country; nothing opens without it.
        /// </summary>
        public void LaunchWarrantyExtensionURL(int source, GenericProductBase product)
        {
            string url = Common.WarrantyCheckerRegKey?.GetValue("WarrantyExtensionURL", string.Empty).ToString();
            if (string.IsNullOrEmpty(url))
                return;
            Process.Start(url + "?pn=" + Uri.EscapeDataString(product.ProductNumber) + "&sn=" + Uri.EscapeDataString(product.SerialNumberForWarranty)
                + "&cc=" + JalleTro.Models.SystemInfo.CountryCode + "&source=" + source);
        }
    }
}
