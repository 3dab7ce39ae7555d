// A stand-in for SharePoint's managed metadata object model (Microsoft.SharePoint.Taxonomy), not
// SharePoint: each object reads and changes its element of the farm file (see SharePoint.cs), and
// TermStore.CommitAll writes the file.
namespace Microsoft.SharePoint.Taxonomy
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Linq;

    public class TaxonomySession
    {
        private readonly SPSite site;

        public TaxonomySession(SPSite site)
        {
            this.site = site;
        }

        public TermStoreCollection TermStores
        {
            get { return new TermStoreCollection(this.site.Farm.Document.Root.Elements("TermStore").Select(e => new TermStore(this.site.Farm, e)).ToList()); }
        }

        public Term GetTerm(Guid termId)
        {
            return this.TermStores.Select(s => s.GetTerm(termId)).FirstOrDefault(t => t != null);
        }

        /// <summary>
        /// Refreshes each entry of the site's hidden taxonomy list from the term with its id.
        /// </summary>
        public static void SyncHiddenList(SPSite site)
        {
            var session = new TaxonomySession(site);
            foreach (XElement entry in site.Element.Elements("HiddenListItem"))
            {
                Term term = session.GetTerm((Guid)entry.Attribute("IdForTerm"));
                if (term != null)
                {
                    entry.SetAttributeValue("Term", term.GetDefaultLabel(site.Language));
                }
            }

            site.Farm.Save();
        }
    }

    public class TermStoreCollection : ReadOnlyCollection<TermStore>
    {
        internal TermStoreCollection(IList<TermStore> list) : base(list)
        {
        }
    }

    public class TermCollection : ReadOnlyCollection<Term>
    {
        internal TermCollection(IList<Term> list) : base(list)
        {
        }
    }

    public abstract class TaxonomyItem
    {
        internal readonly Farm Farm;
        internal readonly XElement Element;

        internal TaxonomyItem(Farm farm, XElement element)
        {
            this.Farm = farm;
            this.Element = element;
        }

        public Guid Id
        {
            get { return (Guid)this.Element.Attribute("Id"); }
        }

        public string Name
        {
            get { return (string)this.Data.Attribute("Name"); }
        }

        public DateTime CreatedDate
        {
            get { return (DateTime)this.Data.Attribute("CreatedDate"); }
        }

        public DateTime LastModifiedDate
        {
            get { return (DateTime)this.Data.Attribute("LastModifiedDate"); }
        }

        /// <summary>
        /// The element that holds the item's own values; a reused term's are its source term's.
        /// </summary>
        internal virtual XElement Data
        {
            get { return this.Element; }
        }

        internal TermStore Store
        {
            get { return new TermStore(this.Farm, this.Element.AncestorsAndSelf("TermStore").First()); }
        }

        public void Delete()
        {
            this.Element.Remove();
        }

        internal string Text(string name)
        {
            return (string)this.Data.Attribute(name) ?? string.Empty;
        }

        internal bool Flag(string name, bool absent)
        {
            return (bool?)this.Data.Attribute(name) ?? absent;
        }

        internal void Set(string name, object value)
        {
            this.Data.SetAttributeValue(name, value);
            this.Data.SetAttributeValue("LastModifiedDate", DateTime.UtcNow);
        }

        internal static XElement New(string tag, string name, Guid id)
        {
            DateTime now = DateTime.UtcNow;
            return new XElement(tag, new XAttribute("Id", id), new XAttribute("Name", name), new XAttribute("CreatedDate", now), new XAttribute("LastModifiedDate", now));
        }

        /// <summary>
        /// Creates a term below this item with its default label in the given language.
        /// </summary>
        internal Term NewTerm(string name, int lcid, Guid newTermId)
        {
            if (this.Store.GetTerm(newTermId) != null)
            {
                throw new InvalidOperationException("A term with the id " + newTermId + " already exists in the term store.");
            }

            XElement element = New("Term", name, newTermId);
            element.Add(new XElement("Label", new XAttribute("Language", lcid), new XAttribute("Value", name), new XAttribute("IsDefaultForLanguage", true)));
            this.Element.Add(element);
            return new Term(this.Farm, element);
        }

        internal TermCollection ChildTerms()
        {
            return new TermCollection(this.Element.Elements("Term").Select(e => new Term(this.Farm, e)).ToList());
        }
    }

    public class TermStore : TaxonomyItem
    {
        internal TermStore(Farm farm, XElement element) : base(farm, element)
        {
        }

        public int WorkingLanguage
        {
            get { return (int)this.Element.Attribute("WorkingLanguage"); }
        }

        public ReadOnlyCollection<int> Languages
        {
            get { return this.Text("Languages").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<Group> Groups
        {
            get { return this.Element.Elements("Group").Select(e => new Group(this.Farm, e)).ToList().AsReadOnly(); }
        }

        public Group CreateGroup(string name)
        {
            XElement element = New("Group", name, Guid.NewGuid());
            this.Element.Add(element);
            return new Group(this.Farm, element);
        }

        /// <summary>
        /// The term with that id; of a reused term, its source term.
        /// </summary>
        public Term GetTerm(Guid termId)
        {
            return this.Element.Descendants("Term")
                .Where(e => (Guid)e.Attribute("Id") == termId && e.Attribute("IsReused") == null)
                .Select(e => new Term(this.Farm, e))
                .FirstOrDefault();
        }

        public TermSet GetTermSet(Guid termSetId)
        {
            return this.Element.Descendants("TermSet")
                .Where(e => (Guid)e.Attribute("Id") == termSetId)
                .Select(e => new TermSet(this.Farm, e))
                .FirstOrDefault();
        }

        public void CommitAll()
        {
            this.Farm.Save();
        }
    }

    public class Group : TaxonomyItem
    {
        internal Group(Farm farm, XElement element) : base(farm, element)
        {
        }

        public string Description
        {
            get { return this.Text("Description"); }
            set { this.Set("Description", value); }
        }

        public ReadOnlyCollection<TermSet> TermSets
        {
            get { return this.Element.Elements("TermSet").Select(e => new TermSet(this.Farm, e)).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Creates a term set; the stand-in keeps one name, whatever the language.
        /// </summary>
        public TermSet CreateTermSet(string name, Guid newTermSetId, int lcid)
        {
            XElement element = New("TermSet", name, newTermSetId);
            this.Element.Add(element);
            return new TermSet(this.Farm, element);
        }
    }

    public class TermSet : TaxonomyItem
    {
        internal TermSet(Farm farm, XElement element) : base(farm, element)
        {
        }

        public string Description
        {
            get { return this.Text("Description"); }
            set { this.Set("Description", value); }
        }

        public bool IsAvailableForTagging
        {
            get { return this.Flag("IsAvailableForTagging", true); }
            set { this.Set("IsAvailableForTagging", value); }
        }

        public bool IsOpenForTermCreation
        {
            get { return this.Flag("IsOpenForTermCreation", false); }
            set { this.Set("IsOpenForTermCreation", value); }
        }

        public TermCollection Terms
        {
            get { return this.ChildTerms(); }
        }

        public Term CreateTerm(string name, int lcid, Guid newTermId)
        {
            return this.NewTerm(name, lcid, newTermId);
        }
    }

    /// <summary>
    /// A term. A reused term is an element that holds only its id and IsReused, below its new
    /// parent; its values are its source term's.
    /// </summary>
    public class Term : TaxonomyItem
    {
        internal Term(Farm farm, XElement element) : base(farm, element)
        {
        }

        internal override XElement Data
        {
            get { return this.IsReused ? this.SourceTerm.Element : this.Element; }
        }

        public string Owner
        {
            get { return this.Text("Owner"); }
        }

        public bool IsAvailableForTagging
        {
            get { return this.Flag("IsAvailableForTagging", true); }
            set { this.Set("IsAvailableForTagging", value); }
        }

        public bool IsDeprecated
        {
            get { return this.Flag("IsDeprecated", false); }
        }

        public bool IsKeyword
        {
            get { return (string)this.Element.Ancestors("TermSet").First().Attribute("Name") == "Keywords"; }
        }

        public bool IsReused
        {
            get { return this.Element.Attribute("IsReused") != null; }
        }

        public bool IsRoot
        {
            get { return this.Element.Parent.Name == "TermSet"; }
        }

        public bool IsSourceTerm
        {
            get { return !this.IsReused; }
        }

        public Term SourceTerm
        {
            get { return this.Store.GetTerm(this.Id); }
        }

        public ReadOnlyCollection<Label> Labels
        {
            get { return this.Data.Elements("Label").Select(e => new Label(e)).ToList().AsReadOnly(); }
        }

        public TermCollection Terms
        {
            get { return this.ChildTerms(); }
        }

        public string GetDescription(int lcid)
        {
            return this.Data.Elements("Description").Where(e => (int)e.Attribute("Language") == lcid).Select(e => e.Value).FirstOrDefault() ?? string.Empty;
        }

        public string GetDefaultLabel(int lcid)
        {
            return this.Labels.Where(l => l.Language == lcid && l.IsDefaultForLanguage).Select(l => l.Value).FirstOrDefault() ?? this.Name;
        }

        public Term CreateTerm(string name, int lcid, Guid newTermId)
        {
            return this.NewTerm(name, lcid, newTermId);
        }

        public Label CreateLabel(string labelName, int lcid, bool isDefaultForLanguage)
        {
            // When isDefaultForLanguage is true, this stub adds the label without clearing the
            // flag on the earlier default label for that language, and GetDefaultLabel then
            // returns the first default it finds; SharePoint keeps a single default label per
            // language.
            XElement element = new XElement("Label", new XAttribute("Language", lcid), new XAttribute("Value", labelName), new XAttribute("IsDefaultForLanguage", isDefaultForLanguage));
            this.Data.Add(element);
            return new Label(element);
        }

        /// <summary>
        /// Puts the source term also below this term; with reuseBranch, its child terms too.
        /// </summary>
        public Term ReuseTerm(Term sourceTerm, bool reuseBranch)
        {
            XElement element = Reused(sourceTerm.SourceTerm.Element, reuseBranch);
            this.Element.Add(element);
            return new Term(this.Farm, element);
        }

        private static XElement Reused(XElement source, bool reuseBranch)
        {
            return new XElement("Term", source.Attribute("Id"), new XAttribute("IsReused", true), reuseBranch ? source.Elements("Term").Select(e => Reused(e, true)) : null);
        }
    }

    public class Label
    {
        private readonly XElement element;

        internal Label(XElement element)
        {
            this.element = element;
        }

        public int Language
        {
            get { return (int)this.element.Attribute("Language"); }
        }

        public string Value
        {
            get { return (string)this.element.Attribute("Value"); }
        }

        public bool IsDefaultForLanguage
        {
            get { return (bool)this.element.Attribute("IsDefaultForLanguage"); }
        }
    }
}
