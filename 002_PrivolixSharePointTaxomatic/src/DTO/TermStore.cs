/*
 * Data-contract classes that form a tree of taxonomy data: a term store holds groups, a group
 * holds term sets, a term set holds terms, and each term holds its own child terms, so nesting can
 * go to any depth. Every member is a public serializable field. Strings and collections start
 * empty rather than null, so a fresh object can be filled in or serialized without null checks on
 * them. DateTime fields are left at DateTime.MinValue and SourceTerm at null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Privolix.SharePoint.Taxomatic.DTO
{
    [DataContract]
    public class TermStore
    {
        [DataMember]
        public Guid Id = Guid.Empty;

        [DataMember]
        public string Name = string.Empty;

        [DataMember]
        public int WorkingLanguage = 1033;

        [DataMember]
        public List<int> Languages = new List<int>();

        /// <summary>
        /// Filled one group at a time by the service, in the order the term store returns them.
        /// </summary>
        [DataMember]
        public List<TaxonomyGroup> TaxonomyGroups = new List<TaxonomyGroup>();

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
        public DateTime CreatedDate;

        [DataMember]
        public string Description = string.Empty;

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
        public string Description = string.Empty;

        [DataMember]
        public DateTime CreatedDate;

        /// <summary>
        /// Starts true, unlike the other flags here, which start false.
        /// </summary>
        [DataMember]
        public bool IsAvailableForTagging = true;

        [DataMember]
        public bool IsOpenForTermCreation;

        [DataMember]
        public DateTime LastModifiedDate;

        /// <summary>
        /// Replaced as a whole by the service with the result of its recursive term copy, rather
        /// than filled item by item.
        /// </summary>
        [DataMember]
        public Collection<Term> Terms = new Collection<Term>();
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
        /// Child terms of this term, with the same shape; an empty collection marks a leaf.
        /// </summary>
        [DataMember]
        public Collection<Term> Terms = new Collection<Term>();

        [DataMember]
        public bool IsAvailableForTagging = true;

        [DataMember]
        public bool IsDeprecated;

        [DataMember]
        public bool IsKeyword;

        [DataMember]
        public bool IsReused;

        [DataMember]
        public bool IsRoot;

        [DataMember]
        public bool IsSourceTerm;

        [DataMember]
        public List<Label> Labels = new List<Label>();

        [DataMember]
        public string Owner = string.Empty;

        [DataMember]
        public string Description = string.Empty;

        [DataMember]
        public string DefaultLabel = string.Empty;

        [DataMember]
        public DateTime LastModifiedDate;

        /// <summary>
        /// Refers to another Term object and is null unless assigned; the service never sets it.
        /// </summary>
        [DataMember]
        public Term SourceTerm;
        public Term()
        {
       
        }
    }
}
