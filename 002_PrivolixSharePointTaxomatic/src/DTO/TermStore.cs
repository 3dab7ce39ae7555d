using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Privolix.SharePoint.Taxomatic.DTO
{
    /// <summary>
    /// Data contract types that mirror the taxonomy tree: store, group, term set, term.
    /// </summary>
    [DataContract]
    public class TermStore
    {
        [DataMember]
        public Guid Id = Guid.Empty;

        [DataMember]
        public string Name = string.Empty;

        [DataMember]
        public List<TaxonomyGroup> Groups = new List<TaxonomyGroup>();

        public TermStore()
        {
       
        }
    }
    [DataContract]
    public class TaxonomyGroup
    {
        [DataMember]
        public Guid Id = Guid.Empty;

        [DataMember]
        public string Name = string.Empty;

        [DataMember]
        public List<Termset> Termsets = new List<Termset>();

        public TaxonomyGroup()
        {
       
        }
    }

    [DataContract]
    public class Termset
    {
        [DataMember]
        public Guid Id = Guid.Empty;

        [DataMember]
        public string Name = string.Empty;

        [DataMember]
        public List<Term> Terms = new List<Term>();
        public Termset()
        {
       
        }
    }

    [DataContract]
    public class Term
    {
        [DataMember]
        public Guid Id = Guid.Empty;

        [DataMember]
        public string Name = string.Empty;

        /// <summary>
        /// Child terms nest recursively; a term without children keeps an empty list rather than
        /// null.
        /// </summary>
        [DataMember]
        public List<Term> Terms = new List<Term>();
        public Term()
        {
       
        }
    }
}
