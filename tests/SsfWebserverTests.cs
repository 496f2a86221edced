using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using IXVEVO.SSF.Common;
using IXVEVO.SSF.WebService;
using Xunit;

namespace SupportTests
{
    public class SsfWebserverTests : IDisposable
    {
        private const int Port = 18092;
        private readonly SsfWebserver _server = new SsfWebserver(Port);

        public SsfWebserverTests()
        {
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
        }

        internal static string Get(string url, string origin, out int status)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (origin != null) request.Headers["Origin"] = origin;
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) { response = (HttpWebResponse)e.Response; }
            status = (int)response.StatusCode;
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        private string Get(string path, out int status, string origin = "https://support.hp.com")
        {
            return Get("http://localhost:" + Port + path, origin, out status);
        }

        [Fact]
        public void RoutesToTheControllerDefaultAction()
        {
            int status;
            string body = Get("/elritraversion", out status);
            Assert.Equal(200, status);
            Assert.Contains("\"Version\":\"", body);
            Assert.Contains("\"status\":\"Success\"", body);
        }

        [Fact]
        public void RefusesOriginsOutsideTheDomain()
        {
            int status;
            Assert.Contains("origin_not_hp", Get("/elritraversion", out status, "https://evilhp.com"));
            Assert.Equal(403, status);
            Assert.Contains("malformed_origin", Get("/elritraversion", out status, null));
            Assert.Equal(403, status);
        }

        [Fact]
        public void UnknownControllerOrActionIsNotFound()
        {
            int status;
            Assert.Contains("controller_not_found", Get("/nosuch", out status));
            Assert.Equal(404, status);
            Assert.Contains("action_not_found", Get("/pit/nosuch", out status));
            Assert.Equal(404, status);
            Assert.Contains("controller_not_provided", Get("/", out status));
        }

        [Fact]
        public void JsonpWrapsTheAnswerAndRefusesBadCallbacks()
        {
            int status;
            var request = (HttpWebRequest)WebRequest.Create("http://localhost:" + Port + "/elritraversion?callback=cb");
            request.Referer = "https://support.hp.com/page";
            using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
                Assert.StartsWith("cb({", reader.ReadToEnd());
            request = (HttpWebRequest)WebRequest.Create("http://localhost:" + Port + "/elritraversion?callback=alert(1)");
            request.Referer = "https://support.hp.com/page";
            try { request.GetResponse(); Assert.Fail("expected 400"); }
            catch (WebException e)
            {
                Assert.Equal(400, (int)((HttpWebResponse)e.Response).StatusCode);
                using (var reader = new StreamReader(e.Response.GetResponseStream()))
                    Assert.Contains("invalid_jsonp_callback", reader.ReadToEnd());
            }
        }

        [Fact]
        public void ElritraRecordsTheDownloadRequestAndKeepsTheUserSetting()
        {
            // Started as its own program, for ELRITRA names the files and the process after the entry assembly.
            string exe = Path.Combine(TestFolder.Path, "IXVEVO.SSF.WebService.dll");
            var host = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            try
            {
                Assert.StartsWith("Listening", host.StandardOutput.ReadLine());
                int status;
                string url = "http://example.com/" + Guid.NewGuid() + ".exe";
                string query = "?RemoteFile=" + url + "&FileTitle=A&LC=en&CC=us&Source=web";
                Get("http://localhost:8092/elritra/run" + query, "https://support.hp.com", out status);
                Assert.Contains("\"Status\":\"OK\"", Get("http://localhost:8092/elritra/results" + query, "https://support.hp.com", out status));
                SolutionsFrameworkService.ELRITRA.Utils.CommonUtils.InitFolders();
                Assert.Contains("<DownloadUrl>" + url + "</DownloadUrl>", File.ReadAllText(SolutionsFrameworkService.ELRITRA.Utils.CommonUtils.ELRITRADataXmlFile));
                Get("http://localhost:8092/elritrasettings?IsSetter=true&UserOptin=no", "https://support.hp.com", out status);
                Assert.Contains("\"UserOptin\":\"no\"", Get("http://localhost:8092/elritrasettings?IsSetter=false", "https://support.hp.com", out status));
            }
            finally
            {
                host.StandardInput.WriteLine();
                if (!host.WaitForExit(10000)) host.Kill();
            }
        }

        [Fact]
        public void PitScansReportTheLookedUpSoftwareAsNotInstalled()
        {
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.GetTempPath());
            Environment.SetEnvironmentVariable("ProgramFiles", Path.GetTempPath());
            Environment.SetEnvironmentVariable("ProgramData", Path.GetTempPath());
            // Stands in for the lookup service at the address of the web service's settings.
            var lookup = StandInServer.Serve("http://localhost:8093/", context =>
            {
                string product = context.Request.QueryString["ProductNumber"];
                byte[] body = Encoding.UTF8.GetBytes("[{\"ProductNumber\":\"" + product + "\",\"UpgradeCode\":\"{1}\",\"Version\":\"2.0\"}]");
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            try
            {
                // More scans than the two connections that the runtime keeps to one host.
                // A '#' option code stays part of the product number in the lookup.
                foreach (string product in new[] { "CZ993A", "CZ994A", "CZ995A#B1H" })
                {
                    int status;
                    Get("/pit/run?ProductNumber=" + Uri.EscapeDataString(product) + "&OS=win10", out status);
                    Assert.Equal(200, status);
                    string body = "";
                    for (int i = 0; i < 50 && !body.Contains("\"Progress\":100"); i++)
                    {
                        Thread.Sleep(100);
                        body = Get("/pit/results?ProductNumber=" + Uri.EscapeDataString(product) + "&OS=win10", out status);
                    }
                    Assert.Contains("\"ProductNumber\":\"" + product + "\"", body);
                    Assert.Contains("\"Status\":\"not installed\"", body);
                }
            }
            finally
            {
                lookup.Close();
            }
        }
    }
}
