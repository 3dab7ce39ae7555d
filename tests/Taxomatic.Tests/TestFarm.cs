using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

// Each test points SHAREPOINT_FARM at a farm file of its own, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Taxomatic.Tests
{
    /// <summary>
    /// Copies of the sample farm, and the hand-written export in taxonomy.xml.
    /// </summary>
    internal static class TestFarm
    {
        internal const string SiteUrl = "http://127.0.0.1:8080";

        internal static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        internal static readonly string Taxonomy = File.ReadAllText(Path.Combine(Folder, "taxonomy.xml"));

        internal static string Root
        {
            get
            {
                string folder = Folder;
                while (!File.Exists(Path.Combine(folder, "Taxomatic.slnx")))
                {
                    folder = Path.GetDirectoryName(folder);
                }

                return folder;
            }
        }

        /// <summary>
        /// A copy of stubs/farm.xml with its site at siteUrl, made this process's farm.
        /// </summary>
        internal static string Create(string siteUrl = SiteUrl)
        {
            string farm = WriteTemp(File.ReadAllText(Path.Combine(Root, "stubs", "farm.xml")).Replace(SiteUrl, siteUrl), ".xml");
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", farm);
            return farm;
        }

        internal static string WriteTemp(string content, string extension)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            File.WriteAllText(path, content);
            return path;
        }

        internal static XElement[] Terms(string farm, string name)
        {
            return XDocument.Load(farm).Descendants("Term").Where(t => (string)t.Attribute("Name") == name).ToArray();
        }
    }
}
