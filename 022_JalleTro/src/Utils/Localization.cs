using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Xml;
using JalleTro.Models;
using JalleTro.Resources.Controls;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;


namespace JalleTro.Utils
{
    /// <summary>
    /// Central location to store the Translations XML and methods to localize the UI
    /// </summary>
    public class Localization
    {
        private static XmlDataProvider LocXMLDataProvider;
        public static string LangCountryForTranslationXml;
        private static XmlDocument LocalizationXmlDoc = new XmlDocument();
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily", Justification = "In order to keep code legible it is better.")]
        private static XmlNode LangNode = null;

        /// <summary>
        /// initialize this object
        /// </summary>
        /// <returns>Returns false if no app object is found to use the localization resources. Providing the default english local</returns>
        private static bool Initialize()
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("loading localizations from xml", DebugLog.IndentType.None);
            // Without a running WPF Application there are no resources to search, so callers fall
            // back to their own defaults.
            if (null == Application.Current) return false;

            LangCountryForTranslationXml = LangCountry.getLangCountryCodeForTranslationXML(SystemInfo.CountryCode, SystemInfo.LanguageCode);

            if (null == LocXMLDataProvider)
            {
                // A provider declared in the application resources as "App_Trans" takes precedence
                // over the bundled file.
                LocXMLDataProvider = (XmlDataProvider)Application.Current.TryFindResource("App_Trans");
            }
            if (null == LocXMLDataProvider)
            {
                Uri locUri = new Uri("pack://application:,,,/JalleTro;component/Resources/Strings/JalleTro_Trans.xml");
                LocXMLDataProvider = new XmlDataProvider();
                // Synchronous loading is needed so that Document is ready on the next read. If it
                // were asynchronous, Document would still be null here.
                LocXMLDataProvider.IsAsynchronous = false;
                LocXMLDataProvider.Source = locUri;
            }

            if (null != LocXMLDataProvider)
            {
                // Reading Document can leave the field null. The check below then reports the
                // provider's load error and returns false, so later calls find LocalizationXmlDoc
                // null and throw.
                LocalizationXmlDoc = LocXMLDataProvider.Document;
            }
            if (null == LocalizationXmlDoc)
            {
                if (null != LocXMLDataProvider.Error)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Error in translation xml: " + LocXMLDataProvider.Error.Message, DebugLog.IndentType.None);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// update the XmlDataProvider object with the latest locale ID
        /// </summary>
        /// <returns>
        /// returns false if no app object is found to use the localization resources.
        /// Providing the default english local
        /// </returns>
        public static bool UpdateLocalizationSource()
        {
            // The file is loaded only once. Later calls only recompute the language node, so a
            // change of country or language takes effect on the next call.
            if (LocalizationXmlDoc.DocumentElement == null)
            {
                if (!Initialize()) return false;
            }
            return SetLangNodeForTrans();
        }

        /// <summary>
        /// set the LangNode object based on a lang-country code format
        /// </summary>
        /// <returns>returns false if a node is not found and the default to english locale node is not found</returns>
        private static bool SetLangNodeForTrans()
        {
            LangCountryForTranslationXml = LangCountry.getLangCountryCodeForTranslationXML(SystemInfo.CountryCode, SystemInfo.LanguageCode);
            LangNode = LocalizationXmlDoc.DocumentElement.SelectSingleNode(LangCountryForTranslationXml);

            // The provider XPath is set to the requested node even when that node does not exist
            // and the code falls back to en-US below. Bindings through the provider can then find
            // nothing.
            LocXMLDataProvider.XPath = "JalleTro_Trans/" + LangCountryForTranslationXml;
            if (null == LangNode) // if definition not found pick default to US
            {
                LangCountryForTranslationXml = "en-US";
                LangNode = LocalizationXmlDoc.DocumentElement.SelectSingleNode(LangCountryForTranslationXml);
            }
            return (null != LangNode); // else if not null return correct definition request (or null if even the default is not found)
        }

        #region localize based on name string and Document node
        /// <summary>
        /// Localizes all UI in current Window using text from the Localization XML File
        /// </summary>
        /// <param name="currentWindow"></param>
        public static void LocalizeUI(Window currentWindow)
        {
            if (null == currentWindow) return;

            try
            {
                if (UpdateLocalizationSource())
                {
                    LocalizeUIElement(currentWindow);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in localizeUI: " + ex.Message, DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Localizes the given FrameworkElement and its named child elements
        /// </summary>
        /// <param name="uiElementObj">UI control object that needs to be localized (this may be a Window too)</param>
        public static void LocalizeUIElement(FrameworkElement uiElementObj, GenericProductBase forProduct = null)
        {
            try
            {
                // Each translation node name is looked up as an element name in the given element's name scope.
                foreach (XmlNode translatedString in LangNode.ChildNodes)
                {
                    object wpfMediaObject = null;

                    // FindName searches only the element's own name scope. Translation entries
                    // whose names are not found, or whose controls are of other types, are skipped
                    // without any message.
                    wpfMediaObject = uiElementObj.FindName(translatedString.Name);

                    if (null != wpfMediaObject)
                    {
                        // Cast the found object to its type and assign the translated text
                        if (wpfMediaObject is Button)
                        {
                            ((Button)wpfMediaObject).Content = translatedString.InnerText;
                        }
                        else if (wpfMediaObject is TextBlock)
                        {
                            ((TextBlock)wpfMediaObject).Text = translatedString.InnerText;
                        }
                        else if (wpfMediaObject is Run)
                        {
                            ((Run)wpfMediaObject).Text = translatedString.InnerText;
                        }
                        else if (wpfMediaObject is WindowControl)
                        {
                            ((WindowControl)wpfMediaObject).SetValue(WindowControl.TextProperty, translatedString.InnerText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in LocalizeUIElement: " + ex.Message, DebugLog.IndentType.None);
            }
        }
        #endregion localize based on name string and Document node

        /// <summary>
        /// Get localized entry
        /// </summary>
        /// <param name="id">Control name (key to be looked up)</param>
        /// <param name="localeCode">Lang-Country code pair</param>
        /// <param name="countryCode">2-char country code like US, DE, JP, etc.</param>
        /// <returns>The string in the respective culture, from the Localization XML file</returns>
        public static string GetLocalizedEntry(string id, string localeCode="", string countryCode="")
        {
            try
            {
                // Load the localization XML if it is not loaded yet
                if(null == LocalizationXmlDoc.DocumentElement)
                {
                    if (!Initialize()) return string.Empty;
                }

                // The default locale is the one computed during the last initialize or update.
                // Before any of those it may be null, and the XPath then starts with "/".
                if (string.IsNullOrEmpty(localeCode))
                {
                    localeCode = LangCountryForTranslationXml;
                }

                // A country-specific entry "id_CC" takes priority, then plain "id". A missing
                // entry gives an empty string, not the key.
                XmlNode node = LocalizationXmlDoc.DocumentElement.SelectSingleNode(localeCode + "/" + id + (countryCode==string.Empty?string.Empty:"_"+countryCode));
                if (null == node)
                {
                    node = LocalizationXmlDoc.DocumentElement.SelectSingleNode(localeCode + "/" + id);
                }

                return (null == node ? string.Empty : node.InnerText);

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in getLocalizedEntry for localeCode=" + localeCode + ", id=" + id + ": " + ex.Message, DebugLog.IndentType.None);
                return string.Empty;
            }
        }
    }
    
}
