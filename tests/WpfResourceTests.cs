using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using Xunit;

namespace SupportTests
{
    public class WpfResourceTests
    {
        // The pages and files that the programs' code and XAML name by URI, as the built programs store them.
        [Theory]
        [InlineData("MitaLia", "mainwindow.baml reboot.baml spreboot.baml cellulardata.baml dialogwindow.baml updateoptions.baml datatemplate.baml styles/fonttheme.baml styles/fontthemejp.baml styles/color.baml styles/colorhc.baml styles/colorjp.baml")]
        [InlineData("ObvoFen", "mainwindow.baml resources/images/noprinterimage.png")]
        [InlineData("JalleTro", "resources/strings/jalletro_trans.xml")]
        public void StoresWhatTheCodeLoads(string program, string uris)
        {
            var exe = Assembly.LoadFile(Path.Combine(RepositoryRoot(), "build", program, "bin", "Debug", "net48", program + ".exe"));
            using (var reader = new ResourceReader(exe.GetManifestResourceStream(program + ".g.resources")))
            {
                var stored = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
                Assert.All(uris.Split(' '), uri => Assert.Contains(uri, stored));
            }
        }

        // Each named text of the dashboard's views that neither the XAML nor the code fills has its entry in the built strings file.
        [Fact]
        public void DashboardTextsHaveEntries()
        {
            string root = RepositoryRoot();
            var exe = Assembly.LoadFile(Path.Combine(root, "build", "SydaRo", "bin", "Debug", "net48", "SydaRo.exe"));
            var entries = XDocument.Load(exe.GetManifestResourceStream("SydaRo.Resources.Strings.SydaRo_Trans.xml")).Root.Element("en-US").Elements().Select(e => e.Name.LocalName).ToList();
            string[] setByCode = { "txtProductName", "txtProductNumber", "txtSerialNumber", "txtExpiryStatus", "txtExpiryDate", "txtOfferDetails", "txtScheduleAReminder", "txtUpdate", "opt1" };
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var texts = Directory.GetFiles(Path.Combine(root, "048_SydaRo", "src"), "*.xaml", SearchOption.AllDirectories)
                .SelectMany(f => XDocument.Load(f).Descendants())
                .Where(e => new[] { "TextBlock", "Button", "RadioButton" }.Contains(e.Name.LocalName) && e.Attribute("Text") == null && e.Attribute("Content") == null)
                .Select(e => (string)e.Attribute(x + "Name")).Where(n => n != null && !setByCode.Contains(n)).ToList();
            Assert.NotEmpty(texts);
            Assert.All(texts, name => Assert.Contains(name, entries));
        }

        // The reminder's frame template holds each part that WindowControl looks up, and its offer page the element that the view polls.
        [Fact]
        public void ReminderHoldsWhatItsViewLooksUp()
        {
            var exe = Assembly.LoadFile(Path.Combine(RepositoryRoot(), "build", "JalleTro", "bin", "Debug", "net48", "JalleTro.exe"));
            using (var reader = new ResourceReader(exe.GetManifestResourceStream("JalleTro.g.resources")))
            {
                var app = new StreamReader((Stream)reader.Cast<DictionaryEntry>().First(e => (string)e.Key == "app.baml").Value).ReadToEnd();
                Assert.All("btnExit grdOverlay grdTitle rectOrange rectGreenHead rectWhiteBody PsdLayer rectShadow".Split(' '), part => Assert.Contains(part, app));
            }
            var page = (string)exe.GetType("JalleTro.Utils.HtmlText").GetMethod("GetHtmlText").Invoke(Activator.CreateInstance(exe.GetType("JalleTro.Utils.HtmlText")), null);
            Assert.Contains("id=\"mastiffOffer\"", page);
        }

        private static string RepositoryRoot()
        {
            string dir = Path.GetDirectoryName(typeof(WpfResourceTests).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "Support.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}