/*
 * Builds a MastiffRequest from a product and fills an HTML template with its values.
 * GetMastiffRequest copies product fields, maps the product type to a numeric code, and derives
 * audience, language and display scale; when the low-ink simulation flag is on, it overwrites a
 * set of fields with fixed printer values. UpdateHtmlText calls it and replaces each %Name%
 * placeholder with the matching request value, plus the script URL from LocalConstants.
 */
using JalleTro.Models;
using JalleTro.Utils;
using System;
using System.IO.Packaging;
using JalleTro.ViewModel;
using System.Globalization;
using System.Windows.Interop;
using System.Drawing;

namespace JalleTro.Utils
{
    /// <summary>
    /// Has only static members and keeps no state between calls.
    /// </summary>
    static class VMBuilder
    {
        internal static MastiffRequest GetMastiffRequest(GenericProductBase product)
        {
            MastiffRequest vm = new MastiffRequest();
            // A family code of 0 becomes an empty string; any other value becomes its decimal
            // text, so 12 gives "12".
            string familyCode = product.HardwareFamilyCode == 0 ? "" : product.HardwareFamilyCode.ToString();
            vm.HardwareFamilyCode = familyCode;
   
            vm.PL2LetterCode = product.ProductLineCode;

            vm.PopupCampaign = "";

            // "com" when the product is a commercial PC or commercial printer, otherwise "cons".
            vm.ProductAudience = (product.IsCommercialPC || product.IsCommercialPrinter) ? "com" : "cons";

            // ProductLineGroup must be non-IXVEVO (NHP) machine while running the App on Non-IXVEVO machine
            // in order for it to be able to show popup  
            vm.ProductLineGroup = (product.ProductLineGroup == "PRN") && !ComputerProduct.IsHPMachine ? "NHP" : product.ProductLineGroup;

            vm.ProductName = product.ProductName;
            vm.ProductNumber = product.ProductNumber;
            vm.SerialNumber = product.SerialNumber;
            vm.ProductNameOID = product.ProductNameOID;
            vm.ProductSeriesOID = product.ProductSeriesOID;

            vm.ProductType = GetMappedProductType(product.ProductType);
            vm.UserCountryCode = SystemInfo.CountryCode;
            // The first two characters of the code are kept; a code shorter than two characters
            // would make Substring throw.
            vm.UserLanguage = LangCountry.getLangCountryCodeForTranslationXML(SystemInfo.CountryCode, SystemInfo.LanguageCode).Substring(0, 2); //This should be two char code like EN, FR
            // The invariant culture keeps the digits and yyyyMMdd order fixed whatever the user's
            // culture.
            vm.BornOnDate = product.BornOnDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            vm.UUID = LocalConstants.UUID;
            // bool.ToString gives "True" or "False".
            vm.IIEligible = product.IIEligible.ToString();
            vm.IISubscribed = product.IISubscriebed.ToString();
            // When the flag is set, the values copied above are overwritten with one fixed
            // printer's data.
            if (LocalConstants.PrinterLowInkSimulation)
            {
                vm.PL2LetterCode = "4H";
                // This also writes "PRN" back into the caller's product object, not only into the
                // request.
                vm.ProductLineGroup = product.ProductLineGroup = "PRN";
                vm.ProductName = "IXVEVO OFFICEJET 5255 ALL - IN - ONE PRINTER";
                vm.ProductNumber = "M2U75A";
                vm.SerialNumber = "TH026BG1JV";
                vm.ProductNameOID = "14095787";
                vm.ProductSeriesOID = "14095737";
                vm.ProductType = GetMappedProductType("Printer");
                vm.PopupCampaign = "";
            }
            //solve blurry screen problem
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                // Dividing by 96 gives the display scale, e.g. 144 DPI becomes 1.5. ToString uses
                // the invariant culture, so the text always has a dot decimal separator.
                vm.ScaleX = (g.DpiX / 96.0).ToString(CultureInfo.InvariantCulture);
                vm.ScaleY = (g.DpiY / 96.0).ToString(CultureInfo.InvariantCulture);
            }
            // ScaleX and ScaleY are read from the primary display at the moment of the call.
            return vm;

        }

        /// <summary>
        /// Rewrites the caller's string in place. Each placeholder takes the request value; if a
        /// value is null, string.Replace removes the placeholder. Fields this class never sets,
        /// such as PopupReminder, WED, WSD, CED and MFGDate, get whatever MastiffRequest holds for
        /// them.
        /// </summary>
        internal static void UpdateHtmlText(GenericProductBase product, ref string htmlText)
        {
            MastiffRequest vm = GetMastiffRequest(product);


            // The script URL is the only value taken from LocalConstants rather than from the
            // request.
            htmlText = htmlText.Replace("%MastiffScriptUrl%", LocalConstants.MastiffScriptUrl);
            htmlText = htmlText.Replace("%HardwareFamilyCode%", vm.HardwareFamilyCode);
            htmlText = htmlText.Replace("%PL2LetterCode%", vm.PL2LetterCode);
            htmlText = htmlText.Replace("%PopupCampaign%", vm.PopupCampaign);
            htmlText = htmlText.Replace("%PopupReminder%", vm.PopupReminder);
            htmlText = htmlText.Replace("%ProductAudience%", vm.ProductAudience);
            htmlText = htmlText.Replace("%ProductLineGroup%", vm.ProductLineGroup);
            htmlText = htmlText.Replace("%ProductName%", vm.ProductName);
            htmlText = htmlText.Replace("%ProductNumber%", vm.ProductNumber);
            htmlText = htmlText.Replace("%SerialNumber%", vm.SerialNumber);
            htmlText = htmlText.Replace("%ProductSeriesOID%", vm.ProductSeriesOID);
            htmlText = htmlText.Replace("%ProductNameOID%", vm.ProductNameOID);
            htmlText = htmlText.Replace("%ProductType%", vm.ProductType);
            htmlText = htmlText.Replace("%UserCountryCode%", vm.UserCountryCode);
            htmlText = htmlText.Replace("%UserLanguage%", vm.UserLanguage);
            htmlText = htmlText.Replace("%WED%", vm.WED);
            htmlText = htmlText.Replace("%WSD%", vm.WSD);
            htmlText = htmlText.Replace("%CED%", vm.CED);
            htmlText = htmlText.Replace("%BornOnDate%", vm.BornOnDate);
            htmlText = htmlText.Replace("%MFGDate%", vm.MFGDate);
            htmlText = htmlText.Replace("%IIEligible%", vm.IIEligible);
            htmlText = htmlText.Replace("%IISubscribed%", vm.IISubscribed);
            htmlText = htmlText.Replace("%UUID%", vm.UUID);
            htmlText = htmlText.Replace("%ScaleX%", vm.ScaleX);
            htmlText = htmlText.Replace("%ScaleY%", vm.ScaleY);
        }

        /// <summary>
        /// Maps a product type name to a numeric code string; matching is exact and case-sensitive,
        /// and unknown names or null fall to "2", the same code as "NoteBook".
        /// </summary>
        internal static string GetMappedProductType(string productType)
        {
            switch (productType)
            {
                case "NoteBook":
                    return "2";
                case "Desktop":
                    return "5";
                case "Printer":
                    return "1";
                default:
                    return "2";
            }
        }

    }
}
