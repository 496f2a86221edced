using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MitaLia;

namespace House.Windows.Media
{
    /// <summary>Shows, in the host border, the data that a check for updates sends about the device.</summary>
    public class HTMLViewer
    {
        private readonly Border host;

        public HTMLViewer(Border host)
        {
            this.host = host;
        }

        public void Open()
        {
            StringBuilder html = new StringBuilder("<html><body><table>");
            foreach (string name in new[] { "ProductNumber", "ProductName", "PID", "ProductLine" })
                html.AppendFormat("<tr><td>{0}</td><td>{1}</td></tr>", name, WebUtility.HtmlEncode(DeviceUtil.GetDeviceKeyValue(name, SharedCommon.SerialNumberToScan)));
            html.AppendFormat("<tr><td>Locale</td><td>{0}</td></tr></table></body></html>", WebUtility.HtmlEncode(SharedCommon.Locale));
            WebBrowser browser = new WebBrowser();
            browser.NavigateToString(html.ToString());
            Button close = new Button { Content = "X", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
            close.Click += (sender, e) => host.Child = null;
            host.Child = new Grid { Children = { browser, close } };
        }
    }
}
