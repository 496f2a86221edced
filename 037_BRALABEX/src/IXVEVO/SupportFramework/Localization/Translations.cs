using System;
using System.Reflection;
using System.Xml;

namespace IXVEVO.SupportFramework.Localization
{
    /// <summary>
    /// The framework's translated texts (Translations.xml beside this file, built into the library:
    /// one element a language, one child a text). The tune-up program only keeps an instance (its
    /// texts are the application's string resources, read through its settings); a program with
    /// texts of its own derives from it with its file and language.
    /// </summary>
    public class Translations
    {
        public static Translations Instance { get; } = new Translations();

        /// <summary>The language of the texts, e.g. "ja-JP"; a language without texts gives en-US's.</summary>
        public static string UILanguage { get; set; } = "en-US";

        private readonly Assembly assembly;
        private readonly string resourceName;
        private readonly Func<string> language;
        private XmlDocument texts;

        public Translations()
            : this(typeof(Translations).Assembly, "IXVEVO.SupportFramework.Localization.Translations.xml", () => UILanguage)
        {
        }

        /// <summary>The texts of the file built into the assembly under the resource name, in the language that the function gives.</summary>
        protected Translations(Assembly assembly, string resourceName, Func<string> language)
        {
            this.assembly = assembly;
            this.resourceName = resourceName;
            this.language = language;
        }

        /// <summary>The text of the key in the language (else in en-US); the key itself when there is none.</summary>
        public string GetTranslationFromKey(string key)
        {
            if (texts == null)
            {
                texts = new XmlDocument();
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                    texts.Load(stream);
            }
            XmlNode text = texts.DocumentElement.SelectSingleNode(language() + "/" + key) ?? texts.DocumentElement.SelectSingleNode("en-US/" + key);
            return text == null ? key : text.InnerText;
        }
    }
}
