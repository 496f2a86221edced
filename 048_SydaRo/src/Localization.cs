using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using SydaRo.Models;

namespace SydaRo
{
    /// <summary>
    /// The dashboard's texts, from the translation file built into the program
    /// (Resources/Strings/SydaRo_Trans.xml: one element a language, one child a text).
    /// </summary>
    public static class Localization
    {
        private static XmlDocument translations;

        private static XmlNode LanguageNode(string localeCode)
        {
            if (translations == null)
            {
                translations = new XmlDocument();
                using (var stream = typeof(Localization).Assembly.GetManifestResourceStream("SydaRo.Resources.Strings.SydaRo_Trans.xml"))
                    translations.Load(stream);
            }
            if (string.IsNullOrEmpty(localeCode))
                localeCode = JalleTro.Models.SystemInfo.LanguageCode + "-" + JalleTro.Models.SystemInfo.CountryCode;
            return translations.DocumentElement.SelectSingleNode(localeCode) ?? translations.DocumentElement.SelectSingleNode("en-US");
        }

        /// <summary>The text "id_countryCode" when there is one, else "id"; empty when neither is.</summary>
        public static string GetLocalizedEntry(string id, string localeCode, string countryCode)
        {
            XmlNode language = LanguageNode(localeCode);
            XmlNode node = (string.IsNullOrEmpty(countryCode) ? null : language.SelectSingleNode(id + "_" + countryCode)) ?? language.SelectSingleNode(id);
            return node == null ? string.Empty : node.InnerText;
        }

        /// <summary>
        /// Gives each named text of the element its translation; a text named with the suffix
        /// (e.g. the country, "_US") then wins over the plain one.
        /// </summary>
        public static void LocalizeUIElement(FrameworkElement element, string suffix, GenericProductBase product)
        {
            XmlNode language = LanguageNode(string.Empty);
            foreach (XmlNode text in language.ChildNodes)
                SetText(element, text.Name, text.InnerText);
            if (!string.IsNullOrEmpty(suffix))
                foreach (XmlNode text in language.ChildNodes)
                    if (text.Name.EndsWith(suffix))
                        SetText(element, text.Name.Substring(0, text.Name.Length - suffix.Length), text.InnerText);
        }

        private static void SetText(FrameworkElement element, string name, string text)
        {
            object found = element.FindName(name);
            if (found is TextBlock textBlock)
                textBlock.Text = text;
            else if (found is ContentControl control)
                control.Content = text;
        }

        /// <summary>The text key of a reminder choice, e.g. "txtUserChoice_RemindMeIn30" (the reminder screen's "txtReminderChoice_...").</summary>
        public static string GetTranslationKeyForUserChoice(warrantyInfo.UserOptions userChoice, bool forReminderScreen, GenericProductBase product)
        {
            return (forReminderScreen ? "txtReminderChoice_" : "txtUserChoice_") + userChoice;
        }
    }
}
