namespace MitaLia.Localization
{
    /// <summary>
    /// The program's own texts (Strings.xml beside this file, built into the program), in the
    /// command line's locale, else in en-US; the key itself when no language has it.
    /// </summary>
    public class TranslationManager : IXVEVO.SupportFramework.Localization.Translations
    {
        public static new TranslationManager Instance { get; } = new TranslationManager();

        private TranslationManager()
            : base(typeof(TranslationManager).Assembly, "MitaLia.Localization.Strings.xml", () => SharedCommon.Locale)
        {
        }

        public string GetString(string key)
        {
            return GetTranslationFromKey(key);
        }
    }
}
