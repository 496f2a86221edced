using System.Text.RegularExpressions;

namespace JalleTro
{
    /// <summary>The offer's call-to-action button of the page: the address it leads to.</summary>
    public class CTAButton
    {
        public static CTAButton Instance { get; } = new CTAButton();

        public string OfferURL { get; private set; }

        /// <summary>Takes the button's address from its href or data-url attribute.</summary>
        public void SetOutHtml(string outerHtml)
        {
            Match url = Regex.Match(outerHtml ?? string.Empty, "(?:href|data-url)\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase);
            OfferURL = url.Success ? url.Groups[1].Value : null;
        }
    }
}
