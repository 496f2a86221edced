using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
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
            string dir = Path.GetDirectoryName(typeof(WpfResourceTests).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "Support.slnx"))) dir = Path.GetDirectoryName(dir);
            var exe = Assembly.LoadFile(Path.Combine(dir, "build", program, "bin", "Debug", "net48", program + ".exe"));
            using (var reader = new ResourceReader(exe.GetManifestResourceStream(program + ".g.resources")))
            {
                var stored = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
                Assert.All(uris.Split(' '), uri => Assert.Contains(uri, stored));
            }
        }
    }
}
