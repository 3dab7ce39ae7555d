using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Privolix.SharePoint.Common;
using Privolix.SharePoint.Taxomatic.DTO;
using Privolix.SharePoint.Taxomatic.Service;
using Xunit;

namespace Taxomatic.Tests
{
    /// <summary>
    /// The stand-in web application (stubs/site/start) on a farm that holds the hand-written export.
    /// </summary>
    public sealed class Site : IDisposable
    {
        internal const string Url = "http://127.0.0.1:8095";

        internal readonly string Farm = TestFarm.Create(Url);

        internal readonly HttpClient Client = new HttpClient();

        private readonly Process process;

        public Site()
        {
            var log = new List<string>();
            var errors = new List<string>();
            // The import's result and logs are ignored here; the tests only depend on the farm
            // file it fills before the server starts reading it.
            new TaxonomyHelper().ImportTaxonomy(TestFarm.WriteTemp(TestFarm.Taxonomy, ".xml"), ref log, ref errors, Url);

            var info = new ProcessStartInfo("bash", Path.Combine(TestFarm.Root, "stubs", "site", "start")) { UseShellExecute = false };
            info.EnvironmentVariables["PORT"] = "8095";
            info.EnvironmentVariables["SHAREPOINT_FARM"] = this.Farm;
            this.process = Process.Start(info);
            // Tries at most 120 times, one second apart, so about two minutes, and stops early if
            // the server process has already exited. Wait wraps both connection failures and
            // non-success status codes in an AggregateException, so only a successful answer from
            // the handler ends the loop.
            for (int i = 0; i < 120 && !this.process.HasExited; i++)
            {
                try
                {
                    this.Client.GetStringAsync(Url + SiteTests.Handler).Wait();
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(1000);
                }
            }

            throw new InvalidOperationException("The site did not start.");
        }

        public void Dispose()
        {
            // Sends SIGTERM through kill so the server can shut down, then waits up to 30 seconds
            // for it to exit.
            Process.Start("kill", "-TERM " + this.process.Id).WaitForExit();
            this.process.WaitForExit(30000);
        }
    }

    /// <summary>
    /// All tests share one farm, so a test that changes the store, such as
    /// ImportAnswersTheLogsAndFillsTheStore, uses a new term id and leaves the terms that other
    /// tests check untouched.
    /// </summary>
    public class SiteTests : IClassFixture<Site>
    {
        internal const string Handler = "/_layouts/Privolix/SharePoint/Taxomatic/Taxomatic.ashx";

        private const string Pages = Site.Url + "/_layouts/Privolix/SharePoint/Taxomatic/";

        private const string Service = Site.Url + "/_vti_bin/Privolix.SharePoint.Taxomatic/TaxomaticService.svc";

        private readonly Site site;

        public SiteTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// A null fileName sends the form without a file part, which produces the "No upload files"
        /// error. The file part is named filUpload, as on the pages.
        /// </summary>
        private HttpResponseMessage Upload(string url, string fileName, string content, IEnumerable<KeyValuePair<string, string>> fields = null)
        {
            var form = new MultipartFormDataContent();
            foreach (var field in fields ?? new Dictionary<string, string>())
            {
                form.Add(new StringContent(field.Value), field.Key);
            }

            if (fileName != null)
            {
                form.Add(new StringContent(content), "filUpload", fileName);
            }

            return this.site.Client.PostAsync(url, form).Result;
        }

        private static JObject Json(HttpResponseMessage response)
        {
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Opens the page and posts the taxonomy as a browser does: its form, to the form's action.
        /// </summary>
        private HttpResponseMessage PostThroughPage(string page)
        {
            string html = this.site.Client.GetStringAsync(Pages + page).Result;
            // The form's action attribute and its hidden and submit inputs, with their values, are
            // copied into the post so it looks like the page's own postback.
            string action = WebUtility.HtmlDecode(Regex.Match(html, "<form[^>]* action=\"([^\"]*)\"").Groups[1].Value);
            var fields = Regex.Matches(html, "<input type=\"(?:hidden|submit)\" name=\"([^\"]*)\"[^>]* value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value));
            Assert.Contains("type=\"file\" name=\"filUpload\"", html);
            // The action is resolved against the page's URL, because it may be relative.
            return this.Upload(new Uri(new Uri(Pages + page), action).AbsoluteUri, "taxonomy.xml", TestFarm.Taxonomy, fields);
        }

        [Fact]
        public void HandlerWithoutModeAnswersAbout()
        {
            Assert.Contains("<b>Taxomatic</b>", this.site.Client.GetStringAsync(Site.Url + Handler).Result);
        }

        [Fact]
        public void ExportDownloadsTheTreeCompressedWhenAccepted()
        {
            // HttpClient does not decompress by itself here, so the gzip body is inflated by hand.
            // The second request, without Accept-Encoding, must come back as plain XML with no
            // Content-Encoding.
            var request = new HttpRequestMessage(HttpMethod.Get, Site.Url + Handler + "?mode=export");
            request.Headers.Add("Accept-Encoding", "gzip");
            HttpResponseMessage response = this.site.Client.SendAsync(request).Result;

            Assert.Equal("gzip", response.Content.Headers.ContentEncoding.Single());
            string xml = new StreamReader(new GZipStream(response.Content.ReadAsStreamAsync().Result, CompressionMode.Decompress)).ReadToEnd();
            TermStores stores = ServiceBase.Instance.XMLDeSerialize<TermStores>(xml);
            // The index path goes store, Geography group, Countries term set, Germany, Berlin,
            // Mitte.
            Assert.Equal("Mitte", stores.Single().TaxonomyGroups[0].Termsets[0].Terms[0].Terms[0].Terms[0].Name);

            HttpResponseMessage plain = this.site.Client.GetAsync(Site.Url + Handler + "?mode=export").Result;
            Assert.Empty(plain.Content.Headers.ContentEncoding);
            Assert.StartsWith("<?xml", plain.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ImportAnswersTheLogsAndFillsTheStore()
        {
            // Renames Mitte and changes its id ...0003 to ...0005, so the import creates a new
            // term instead of updating Mitte.
            string taxonomy = TestFarm.Taxonomy.Replace("Mitte", "Kreuzberg").Replace("-000000000003", "-000000000005");

            JObject result = Json(this.Upload(Site.Url + Handler + "?mode=import", "taxonomy.xml", taxonomy));

            Assert.True((bool)result["IsSuccess"]);
            Assert.Contains("Term: 'Kreuzberg' created", result["Payload"]["FullLog"].Values<string>());
            Assert.Empty(result["Payload"]["ErrorLog"]);
            Assert.Single(TestFarm.Terms(this.site.Farm, "Kreuzberg"));
        }

        [Theory]
        [InlineData("import")]
        [InlineData("convert")]
        public void UploadErrorsAnswerJson(string mode)
        {
            string url = Site.Url + Handler + "?mode=" + mode;

            // Three failures per mode: no file, a non-.xml file name, and malformed XML, which
            // gives a JSON answer with IsSuccess false and a generic message.
            Assert.Equal("No upload files were specified.", (string)Json(this.Upload(url, null, null))["ErrorMessage"]);
            Assert.Equal("File extension is not XML", (string)Json(this.Upload(url, "taxonomy.txt", TestFarm.Taxonomy))["ErrorMessage"]);
            JObject broken = Json(this.Upload(url, "broken.xml", "<TermStores>"));
            Assert.False((bool)broken["IsSuccess"]);
            Assert.Equal("An error occured in the business logic service.", (string)broken["FriendlyErrorMessage"]);
        }

        [Fact]
        public void ConvertDownloadsTheTreeAsCsv()
        {
            HttpResponseMessage response = this.Upload(Site.Url + Handler + "?mode=convert", "taxonomy.xml", TestFarm.Taxonomy);

            Assert.Equal("Taxomatic.csv", response.Content.Headers.ContentDisposition.FileName);
            string csv = response.Content.ReadAsStringAsync().Result;
            Assert.StartsWith("Id, Taxonomy Store, Group, Termset, Top Level Term", csv);
            // The store, group and term set columns are empty on term rows, and each name sits in
            // the column for its depth: Germany is a top-level term in column 5, and Mitte, two
            // levels deeper, is in column 7.
            Assert.Contains("\n\"33333333-0000-0000-0000-000000000001\",,,,\"Germany\"", csv);
            Assert.Contains("\n\"33333333-0000-0000-0000-000000000003\",,,,,,\"Mitte\"", csv);
        }

        [Fact]
        public void ServiceTestSaysHello()
        {
            // The WCF JSON endpoint wraps the return value in a "d" member.
            Assert.Equal("{\"d\":\"Service says hello\"}", this.site.Client.GetStringAsync(Service + "/Test").Result);
        }

        [Fact]
        public void ServiceGetTermsAnswersTheTermStores()
        {
            HttpResponseMessage response = this.site.Client.PostAsync(Service + "/GetTerms", new StringContent("{}", System.Text.Encoding.UTF8, "application/json")).Result;

            // "d" holds the result as a JSON string, which is parsed a second time.
            JObject result = JObject.Parse((string)Json(response)["d"]);
            Assert.True((bool)result["IsSuccess"]);
            JToken geography = result["Payload"][0]["TaxonomyGroups"].Single(g => (string)g["Name"] == "Geography");
            Assert.Equal("Berlin", (string)geography["Termsets"][0]["Terms"][0]["Terms"][0]["Name"]);
        }

        [Fact]
        public void TaxomaticPageLoadsTheServiceProxy()
        {
            string html = this.site.Client.GetStringAsync(Pages + "Taxomatic.aspx").Result;

            // The page links the service's generated JavaScript proxy (TaxomaticService.svc/js),
            // which is fetched relative to the page to check that it defines GetTerms.
            string proxy = Regex.Match(html, "src=\"([^\"]*TaxomaticService.svc/js[^\"]*)\"").Groups[1].Value;
            Assert.Contains("Sys.WebForms.PageRequestManager._initialize('ScriptManager1'", html);
            Assert.Contains("service.GetTerms(", html);
            Assert.Contains("GetTerms:function", this.site.Client.GetStringAsync(new Uri(new Uri(Pages + "Taxomatic.aspx"), proxy)).Result);
        }

        [Fact]
        public void ImportPagePostsToTheHandler()
        {
            Assert.True((bool)Json(this.PostThroughPage("ImportTaxonomy.aspx"))["IsSuccess"]);
        }

        [Fact]
        public void ConvertPagePostsToTheHandler()
        {
            Assert.StartsWith("Id, Taxonomy Store", this.PostThroughPage("ConvertTaxonomy.aspx").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void VersionPageShowsTheAssemblyVersion()
        {
            // The expected version is the file version of the assembly that holds ServiceBase.
            string version = FileVersionInfo.GetVersionInfo(typeof(ServiceBase).Assembly.Location).FileVersion;

            Assert.Contains("Taxomatic version " + version, this.site.Client.GetStringAsync(Pages + "Version.aspx").Result);
        }
    }
}
