// A stand-in for SharePoint's server object model (Microsoft.SharePoint), not SharePoint: SharePoint
// needs a SharePoint farm, which can't be had here. It holds only the members that Taxomatic calls.
// The farm is one XML file that the environment variable SHAREPOINT_FARM names (stubs/farm.xml is a
// sample): its sites, with their language and hidden taxonomy list, and its term stores.
namespace Microsoft.SharePoint
{
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Web;
    using System.Xml.Linq;

    /// <summary>
    /// The farm file, loaded when a site is opened and written back by TermStore.CommitAll.
    /// </summary>
    internal class Farm
    {
        internal readonly string Path = Environment.GetEnvironmentVariable("SHAREPOINT_FARM");
        internal readonly XDocument Document;

        internal Farm()
        {
            if (string.IsNullOrEmpty(this.Path))
            {
                throw new InvalidOperationException("SHAREPOINT_FARM names no farm file.");
            }

            this.Document = XDocument.Load(this.Path);
        }

        internal void Save()
        {
            this.Document.Save(this.Path);
        }
    }

    /// <summary>
    /// A site of the farm: the one whose URL the requested url starts with.
    /// </summary>
    public class SPSite : IDisposable
    {
        internal readonly Farm Farm = new Farm();
        internal readonly XElement Element;

        public SPSite(string requestUrl)
        {
            this.Element = this.Farm.Document.Root.Elements("Site")
                .Where(s => requestUrl.StartsWith((string)s.Attribute("Url"), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(s => ((string)s.Attribute("Url")).Length)
                .FirstOrDefault();
            if (this.Element == null)
            {
                throw new FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
            }
        }

        internal int Language
        {
            get { return (int)this.Element.Attribute("Language"); }
        }

        public void Dispose()
        {
        }
    }

    public class SPWeb
    {
        private readonly SPSite site;

        internal SPWeb(SPSite site)
        {
            this.site = site;
        }

        public uint Language
        {
            get { return (uint)this.site.Language; }
        }
    }

    /// <summary>
    /// The context of the current request. Mono runs a WCF call without HttpContext.Current, so the
    /// request's URL then comes from the current OperationContext.
    /// </summary>
    public class SPContext
    {
        private SPContext(Uri url)
        {
            this.Site = new SPSite(url.AbsoluteUri);
        }

        public static SPContext Current
        {
            get
            {
                if (HttpContext.Current != null)
                {
                    return new SPContext(HttpContext.Current.Request.Url);
                }

                return OperationContext.Current == null ? null : new SPContext(OperationContext.Current.IncomingMessageHeaders.To);
            }
        }

        public SPSite Site { get; private set; }
    }
}
