using System.Xml;

namespace IXVEVO.SupportFramework.Localization
{
    /// <summary>
    /// The framework's translated texts (Translations.xml beside this file, built into the library:
    /// one element a language, one child a text). The tune-up program only keeps an instance (its
    /// texts are the application's string resources, read through its settings).
    /// </summary>
    public class Translations
    {
        public static Translations Instance { get; } = new Translations();

        /// <summary>The language of the texts, e.g. "ja-JP"; a language without texts gives en-US's.</summary>
        public static string UILanguage { get; set; } = "en-US";

        private XmlDocument texts;

        /// <summary>The text of the key in the UI language (else in en-US); the key itself when there is none.</summary>
        public string GetTranslationFromKey(string key)
        {
            if (texts == null)
            {
                texts = new XmlDocument();
                using (var stream = typeof(Translations).Assembly.GetManifestResourceStream("IXVEVO.SupportFramework.Localization.Translations.xml"))
                    texts.Load(stream);
            }
            XmlNode text = texts.DocumentElement.SelectSingleNode(UILanguage + "/" + key) ?? texts.DocumentElement.SelectSingleNode("en-US/" + key);
            return text == null ? key : text.InnerText;
        }
    }
}
