/*
 * Calls TaxonomyHelper in-process against a fresh farm per test and checks the result by loading
 * the farm file as XML. The tests cover groups and term sets, reuse of a term under a second
 * parent, updating an existing term on a second import, a store that is not found, reading a term
 * in the site's language, and hidden-list sync.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Privolix.SharePoint.Taxomatic.Service;
using Xunit;

namespace Taxomatic.Tests
{
    /// <summary>
    /// The library's public calls, and the import rules that the jobs rest on.
    /// </summary>
    public class LibraryTests
    {
        private readonly string farm = TestFarm.Create();

        /// <summary>
        /// Not readonly because it is passed by ref, which C# allows for a readonly field only
        /// inside a constructor. Both lists keep growing across every Import call in one test.
        /// </summary>
        private List<string> log = new List<string>();

        private List<string> errors = new List<string>();

        private bool Import(string taxonomy)
        {
            // Returns the helper's success flag, which is false when the taxonomy's term store is
            // not found (see ImportFailsWhenTheStoreIsNotFound).
            return new TaxonomyHelper().ImportTaxonomy(TestFarm.WriteTemp(taxonomy, ".xml"), ref this.log, ref this.errors, TestFarm.SiteUrl);
        }

        private XElement[] TermsWithId(string id)
        {
            // Searches the whole farm, so a reused copy of a term counts too: a reused copy
            // carries the same Id as its source.
            return XDocument.Load(this.farm).Descendants("Term").Where(t => (string)t.Attribute("Id") == id).ToArray();
        }

        [Fact]
        public void ImportSkipsSystemKeywordsAndOrphanedTermsAndReusesATermUnderASecondParent()
        {
            Assert.True(this.Import(TestFarm.Taxonomy));
            Assert.Empty(this.errors);

            XDocument document = XDocument.Load(this.farm);
            Assert.Equal(new[] { "Geography", "Products" }, document.Descendants("Group").Select(g => (string)g.Attribute("Name")));
            Assert.Equal(new[] { "Countries", "Lines" }, document.Descendants("TermSet").Select(t => (string)t.Attribute("Name")));
            // Berlin appears twice in document order: first as the source term under Germany, then
            // as a reused copy under Hardware, which has IsReused set.
            XElement[] berlin = this.TermsWithId("33333333-0000-0000-0000-000000000002");
            Assert.Equal(2, berlin.Length);
            Assert.Equal("Germany", (string)berlin[0].Parent.Attribute("Name"));
            Assert.Equal("Hardware", (string)berlin[1].Parent.Attribute("Name"));
            Assert.NotNull(berlin[1].Attribute("IsReused"));
        }

        [Fact]
        public void ImportUpdatesAnExistingTermRatherThanDuplicatingIt()
        {
            // The first import also sets Mitte not available for tagging. The second renames the
            // label Deutschland to Allemagne, so the test sees whether labels are added or
            // replaced.
            string taxonomy = TestFarm.Taxonomy.Replace("<Name>Mitte</Name>", "<Name>Mitte</Name><IsAvailableForTagging>false</IsAvailableForTagging>");
            this.Import(taxonomy);

            Assert.True(this.Import(taxonomy.Replace("Deutschland", "Allemagne")));
            Assert.Empty(this.errors);
            Assert.Contains("Term 'Germany' already exists, attempting to overwrite", this.log);
            XElement germany = this.TermsWithId("33333333-0000-0000-0000-000000000001").Single();
            // The old label Deutschland stays and Allemagne is added next to it, and Berlin still
            // has two elements, so reimporting did not reuse it again.
            Assert.Equal(new[] { "Germany", "Deutschland", "Allemagne" }, germany.Elements("Label").Select(l => (string)l.Attribute("Value")));
            Assert.Equal(2, this.TermsWithId("33333333-0000-0000-0000-000000000002").Length);
        }

        [Fact]
        public void ImportFailsWhenTheStoreIsNotFound()
        {
            // Both the store's name and its id prefix are changed, so the import finds the store
            // neither way and writes no group.
            Assert.False(this.Import(TestFarm.Taxonomy.Replace("Managed Metadata Service", "Elsewhere").Replace("6a1e0d0c", "00000000")));

            Assert.Contains("Termstore 'Elsewhere' was not found", this.errors.Single());
            Assert.Empty(XDocument.Load(this.farm).Descendants("Group"));
        }

        [Fact]
        public void GetSingleTermReadsTheTermInTheSiteLanguage()
        {
            this.Import(TestFarm.Taxonomy);
            XDocument document = XDocument.Load(this.farm);
            // Switching the site to 1031 and making Germany's last label the default for that
            // language sets up the expectation that Deutschland becomes the default label.
            document.Root.Element("Site").SetAttributeValue("Language", 1031);
            XElement germany = document.Descendants("Term").First(t => (string)t.Attribute("Name") == "Germany");
            germany.Elements("Label").Last().SetAttributeValue("IsDefaultForLanguage", true);
            germany.Add(new XElement("Description", new XAttribute("Language", 1031), "Ein Land"));
            document.Save(this.farm);
            // The stub SPContext takes the site from HttpContext.Current's request URL, so a fake
            // request under the site's URL lets GetSingleTerm find it.
            HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, TestFarm.SiteUrl + "/_layouts/page.aspx", string.Empty), new HttpResponse(TextWriter.Null));

            Privolix.SharePoint.Taxomatic.DTO.Term term = TaxonomyHelper.Instance.GetSingleTerm("33333333-0000-0000-0000-000000000001");

            // Cleared before the asserts, so a failing assert cannot leave the fake context set
            // for other tests.
            HttpContext.Current = null;
            Assert.Equal("Deutschland", term.DefaultLabel);
            Assert.Equal("Ein Land", term.Description);
            Assert.Equal(2, term.Labels.Count);
            Assert.Equal(term.Id, term.SourceTerm.Id);
        }

        [Fact]
        public void SyncHiddenListRefreshesTheEntries()
        {
            this.Import(TestFarm.Taxonomy);
            XDocument document = XDocument.Load(this.farm);
            document.Root.Element("Site").Add(new XElement("HiddenListItem", new XAttribute("IdForTerm", "33333333-0000-0000-0000-000000000003"), new XAttribute("Term", "Stale")));
            document.Save(this.farm);

            // A URL below the site still resolves: the stub SPSite picks the longest site URL that
            // the requested URL starts with.
            TaxonomyHelper.Instance.SyncHiddenList(TestFarm.SiteUrl + "/sites/news");

            Assert.Equal("Mitte", (string)XDocument.Load(this.farm).Descendants("HiddenListItem").Single().Attribute("Term"));
        }
    }
}
