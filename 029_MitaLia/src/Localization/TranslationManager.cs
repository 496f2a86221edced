using System.Xml;

namespace MitaLia.Localization
{
    /// <summary>
    /// The program's own texts (Strings.xml beside this file, built into the program: one element a
    /// language, one child a text), in the command line's locale, else in en-US.
    /// </summary>
    public class TranslationManager
    {
        public static TranslationManager Instance { get; } = new TranslationManager();

        private readonly XmlDocument texts = new XmlDocument();

        private TranslationManager()
        {
            using (var stream = typeof(TranslationManager).Assembly.GetManifestResourceStream("MitaLia.Localization.Strings.xml"))
                texts.Load(stream);
        }

        /// <summary>The key's text; the key itself when no language has it.</summary>
        public string GetString(string key)
        {
            XmlNode text = texts.DocumentElement.SelectSingleNode(SharedCommon.Locale + "/" + key) ?? texts.DocumentElement.SelectSingleNode("en-US/" + key);
            return text == null ? key : text.InnerText;
        }
    }
}
