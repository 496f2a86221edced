namespace IXVEVO.SupportFramework.Localization
{
    /// <summary>
    /// The program's translated texts; the tune-up program only keeps an instance (its texts are
    /// the application's string resources, read through its settings).
    /// </summary>
    public class Translations
    {
    }
}
