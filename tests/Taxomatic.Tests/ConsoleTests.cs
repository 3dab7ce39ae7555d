/*
 * Runs Taxomatic.Console.exe under Mono through script, which gives it a terminal, types the keys
 * for its confirmation prompt and checks what it prints and what it leaves in the farm file. xUnit
 * builds a new instance for each test, so each test gets its own farm from TestFarm.Create.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Privolix.SharePoint.Common;
using Privolix.SharePoint.Taxomatic.DTO;
using Xunit;

namespace Taxomatic.Tests
{
    /// <summary>
    /// Taxomatic.Console.exe run under Mono in a terminal (script gives it one), answered at its prompts.
    /// </summary>
    public class ConsoleTests
    {
        private readonly string farm = TestFarm.Create();

        private string Run(string keys, string arguments)
        {
            string exe = Path.Combine(TestFarm.Folder, "Taxomatic.Console.exe");
            // script -q runs quietly, -e passes on the child's exit status and -c names the
            // command; its typescript goes to /dev/null, so only the program's own output comes
            // back on standard output.
            var info = new ProcessStartInfo("script", "-qec \"mono " + exe + " " + arguments + "\" /dev/null")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // The stub SharePoint layer inside the child process finds its farm file through this
            // variable.
            info.EnvironmentVariables["SHAREPOINT_FARM"] = this.farm;
            using (Process process = Process.Start(info))
            {
                // Enter in a terminal is a carriage return. Closing input afterwards means no
                // further keys follow, so any later read gets end of input rather than waiting.
                process.StandardInput.Write(keys + "\r");
                process.StandardInput.Close();
                // All output is read before WaitForExit, so a full output pipe cannot stall the
                // child while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// The default "y" confirms the import; AbortAndErrorsArePrinted passes "n" to decline it.
        /// </summary>
        private string Import(string keys = "y")
        {
            return this.Run(keys, "mode:import url:" + TestFarm.SiteUrl + " input:" + TestFarm.WriteTemp(TestFarm.Taxonomy, ".xml"));
        }

        [Fact]
        public void NoArgumentsShowTheUsage()
        {
            string output = this.Run(string.Empty, string.Empty);

            Assert.Contains("Taxomatic, Console Edition", output);
            Assert.Contains("Taxomatic.Console.exe <args>", output);
        }

        [Fact]
        public void ImportFillsTheStore()
        {
            string output = this.Import();

            Assert.DoesNotContain("Exception", output);
            Assert.Single(TestFarm.Terms(this.farm, "Mitte"));
            Assert.Single(TestFarm.Terms(this.farm, "Hardware"));
        }

        [Fact]
        public void ExportWritesTheStoreBack()
        {
            this.Import();
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

            this.Run("y", "mode:export url:" + TestFarm.SiteUrl + " output:" + output);

            // The export is read back into the DTOs to check the tree Geography > Countries >
            // Germany > Berlin > Mitte, plus Germany's German label (language 1031).
            TermStores stores = ServiceBase.Instance.XMLDeSerialize<TermStores>(File.ReadAllText(output));
            TaxonomyGroup geography = stores.Single().TaxonomyGroups.Single(g => g.Name == "Geography");
            Term germany = geography.Termsets.Single().Terms.Single();
            Assert.Equal("Countries", geography.Termsets.Single().Name);
            Assert.Equal("Berlin", germany.Terms.Single().Name);
            Assert.Equal("Mitte", germany.Terms.Single().Terms.Single().Name);
            Assert.Contains(germany.Labels, l => l.Language == 1031 && l.Value == "Deutschland");
        }

        [Fact]
        public void SyncRefreshesTheHiddenList()
        {
            this.Import();
            XDocument document = XDocument.Load(this.farm);
            // Adds a hidden-list entry with a stale label for term ...0004. Sync must replace the
            // stale label with that term's label from the store, "Hardware".
            document.Root.Element("Site").Add(new XElement("HiddenListItem", new XAttribute("IdForTerm", "33333333-0000-0000-0000-000000000004"), new XAttribute("Term", "Stale")));
            document.Save(this.farm);

            this.Run("y", "mode:sync url:" + TestFarm.SiteUrl);

            Assert.Equal("Hardware", (string)XDocument.Load(this.farm).Descendants("HiddenListItem").Single().Attribute("Term"));
        }

        [Fact]
        public void AbortAndErrorsArePrinted()
        {
            Assert.Contains("Aborted!", this.Import("n"));
            Assert.Empty(TestFarm.Terms(this.farm, "Mitte"));
            Assert.Contains("Input file missing", this.Run(string.Empty, "mode:import url:" + TestFarm.SiteUrl));
            // The stub SPSite throws FileNotFoundException when no site URL in the farm is a
            // prefix of the requested URL; the console prints the exception.
            Assert.Contains("FileNotFoundException", this.Run("y", "mode:sync url:http://unknown"));
        }
    }
}
