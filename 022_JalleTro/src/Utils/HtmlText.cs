using System.IO;

namespace JalleTro.Utils
{
    /// <summary>The page that shows the offer: Resources/PrinterLowInk.html, whose %...% fields VMBuilder fills.</summary>
    public class HtmlText
    {
        public string GetHtmlText()
        {
            using (Stream page = typeof(HtmlText).Assembly.GetManifestResourceStream("JalleTro.Resources.PrinterLowInk.html"))
            {
                return page == null ? string.Empty : new StreamReader(page).ReadToEnd();
            }
        }
    }
}
