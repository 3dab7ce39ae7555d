using System;
using System.Collections.Generic;
using System.Linq;
using Privolix.SharePoint.Taxomatic.DTO;
using System.Collections.ObjectModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using System.Web;
using Microsoft.SharePoint.WebControls;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.IO;

namespace Privolix.SharePoint.Taxomatic.Service
{
  /// <summary>
  /// class to help with taxonomy.
  /// </summary>
  public class TaxonomyHelper
  {
    //Instance object.
    private static TaxonomyHelper _instance = null;
    //LockObject for thread-safe instance only.
    private static object _lockObj = "none";
    //private string to use for term path items
    private const string DELIMITER ="";
    private int iTermCount = 0;

    /// <summary>
    /// Construtor
    /// </summary>
    public TaxonomyHelper()
    {

    }

    /// <summary>
    /// Creates new instance.
    /// </summary>
    public static TaxonomyHelper Instance
    {
      get
      {
        // Creation is locked so that concurrent first callers all get the same instance.
        lock (_lockObj)
        {
          if (_instance == null)
            _instance = new TaxonomyHelper();
        }
        return _instance;

      }
    }

    /// <summary>
    /// Syncs that hidden list.
    /// </summary>
    /// <param name="siteUrl">The site URL.</param>
    public void SyncHiddenList(string siteUrl)
    {
      using (SPSite site = new SPSite(siteUrl))
      {
        TaxonomySession.SyncHiddenList(site);
        site.Dispose();
      }
    }

    /// <summary>
    /// Gets the single term.
    /// </summary>
    /// <param name="termId">The term id.</param>
    /// <returns></returns>    
    public DTO.Term GetSingleTerm(string termId)
    {
      DTO.Term result = null;
      SPSite context = SPContext.Current.Site;
      TaxonomySession session = new TaxonomySession(context);
      Microsoft.SharePoint.Taxonomy.Term term = session.GetTerm(new System.Guid(termId));

      if (null != term)
      {
        result = ConvertToDTO(term, 0);
      }

      return result;
    }

    /// <summary>
    /// Gets the term tree.
    /// </summary>
    /// <returns></returns>
    public TermStores GetTermTree()
    {
      TermStores result = new TermStores();
      DTO.TermStore ts = null;
      DTO.TaxonomyGroup tg = null;
      DTO.Termset tm = null;

      SPSite context = SPContext.Current.Site;
      TaxonomySession session = new TaxonomySession(context);
      TermStoreCollection storeCollection = session.TermStores;

      foreach (Microsoft.SharePoint.Taxonomy.TermStore store in storeCollection)
      {
        //skip system - system is not an exportable store
        if (store.Name.Equals("System"))
          continue;

        ts = new DTO.TermStore();
        ts.Id = store.Id;
        ts.Name = store.Name;
        ts.WorkingLanguage = store.WorkingLanguage;
        // The store's language codes are copied one by one into the DTO collection.
        foreach (int i in store.Languages)
        {
          ts.Languages.Add(i);
        }

        foreach (Group g in store.Groups)
        {
          tg = new DTO.TaxonomyGroup();
          tg.Id = g.Id;
          tg.Name = g.Name;
          tg.CreatedDate = g.CreatedDate;
          tg.Description = g.Description;

          foreach (TermSet t in g.TermSets)
          {
            tm = new DTO.Termset();
            tm.Id = t.Id;
            tm.Name = t.Name;
            tm.Description = t.Description;
            tm.CreatedDate = t.CreatedDate;
            tm.IsAvailableForTagging = t.IsAvailableForTagging;
            tm.IsOpenForTermCreation = t.IsOpenForTermCreation;
            tm.LastModifiedDate = t.LastModifiedDate;
            foreach (Microsoft.SharePoint.Taxonomy.Term te in t.Terms)
            {
              tm.Terms = TraverseTermSet(t.Terms);
            }

            tg.Termsets.Add(tm);
          }

          ts.TaxonomyGroups.Add(tg);
        }

        result.Add(ts);
      }

      return result;
    }

    /// <summary>
    /// Exports the taxonomy.
    /// </summary>
    /// <returns></returns>
    public string ExportTaxonomy()
    {
      TermStores result = GetTermTree();
      return Common.ServiceBase.Instance.XMLSerialize(result);
    }

    /// <summary>
    /// Converts the taxonomy.
    /// </summary>
    public void ConvertTaxonomy(string xmlFileName, string csvFile)
    {
      TermStores taxonomy = null;

      using (StreamReader reader = new StreamReader(xmlFileName))
      {
        // The whole XML file is read into memory before it is deserialized.
        taxonomy = Common.ServiceBase.Instance.XMLDeSerialize<TermStores>(reader.ReadToEnd());
      }

      using (StreamWriter writer = new StreamWriter(csvFile, false))
      {
        // The header names only five columns, while the rows below are indented by how deep each
        // item sits.
        writer.WriteLine("Id, Taxonomy Store, Group, Termset, Top Level Term");

        foreach (DTO.TermStore store in taxonomy)
        {
          writer.WriteLine(string.Format("\"{0}\",\"{1}\"", store.Id, store.Name));

          foreach (DTO.TaxonomyGroup group in store.TaxonomyGroups)
          {
            writer.WriteLine(string.Format("\"{0}\",,\"{1}\"", group.Id, group.Name));
            foreach (DTO.Termset termset in group.Termsets)
            {
              writer.WriteLine(string.Format("\"{0}\",,,\"{1}\"", termset.Id, termset.Name));

              foreach (DTO.Term term in termset.Terms)
              {
                // Four commas put top-level terms in column 5, "Top Level Term". Deeper terms go
                // past the five header columns.
                writer.WriteLine(string.Format("\"{0}\",,,,\"{1}\"", term.Id, term.Name));

                foreach (DTO.Term aTerm in term.Terms)
                {
                  // Children start at indent 5, one column right of their top-level term.
                  WriteTerm(writer, aTerm, 5);
                }
              }
            }
          }
        }

        writer.Close();
      }
    }

    /// <summary>
    /// Writes the term.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="term">The term.</param>
    /// <param name="indentLevel">The indent level.</param>
    private void WriteTerm(StreamWriter writer, DTO.Term term, int indentLevel)
    {
      // The comma count sets the column. With indentLevel 5 the line is "id",,,,,"name", which
      // puts the name in column 6. Each deeper level moves one column to the right.
      writer.WriteLine(string.Format("\"{0}\"{1}\"{2}\"", term.Id, new string(',', indentLevel), term.Name));

      indentLevel++;
      foreach (DTO.Term t in term.Terms)
      {
        WriteTerm(writer, t, indentLevel);
      }
    }

    /// <summary>
    /// Imports the taxonomy.
    /// </summary>
    /// <param name="xmlFileName">The XML file name.</param>
    public bool ImportTaxonomy(string xmlFileName, ref List<string> log, ref List<string> errorLog, string spSite)
    {
      log = new List<string>();
      errorLog = new List<string>();
      bool result = true;
      int termSetCount = 0;
      int termCount = 0;
      TermStores taxonomy = null;

      using (StreamReader reader = new StreamReader(xmlFileName))
      {
        taxonomy = Common.ServiceBase.Instance.XMLDeSerialize<TermStores>(reader.ReadToEnd());
      }

      Microsoft.SharePoint.Taxonomy.TermStore locatedStore = null;
      TaxonomySession session = null;

      // The site is opened from the given URL and disposed at the end, so this overload needs no
      // request context.
      using (SPSite ctxSite = new SPSite(spSite))
      {

        try
        {
          log.Add("Starting import...");

          foreach (DTO.TermStore store in taxonomy)
          {
            termSetCount = 0;
            termCount = 0;
            iTermCount = 0;
            // A fresh session is opened for each exported store.
            session = new TaxonomySession(ctxSite);
            TermStoreCollection storeCollection = session.TermStores;
            //find the first termstore that matches name or ID
            locatedStore = storeCollection.FirstOrDefault(s => s.Name == store.Name || s.Id == store.Id);
            // This exception is caught only by the outer catch, so one missing store ends the
            // import for it and for every store after it.
            if (null == locatedStore)
            {
              //throw exception and stop processing
              throw new ArgumentException(string.Format("Termstore '{0}' was not found. Please create a termstore with this name and try again.", store.Name));
            }

            log.Add("Clearing existing taxonomy...");
            log.Add("Existing taxonomy cleared.");

            //create groups
            foreach (TaxonomyGroup group in store.TaxonomyGroups)
            {
              try
              {
                //skip system - system is not an importable entity
                if (group.Name.ToLower().Equals("system"))
                  continue;

                CreateGroup(store, group, locatedStore, log);

                //create termsets
                foreach (Termset termset in group.Termsets)
                {
                  try
                  {
                    // Counted before CreateTermSet runs, so skipped Keywords and Orphaned Terms
                    // sets and failed term sets are still included.
                    termSetCount++;
                    CreateTermSet(store, termset, group, locatedStore, log);

                    //create parent terms - one level at a time because the taxonomy can be 
                    //very, very deep.
                    foreach (DTO.Term term in termset.Terms)
                    {
                      try
                      {
                        termCount++;
                        // iTermCount is instance state on a shared singleton. It is reset for each
                        // store and also incremented inside CreateChildTerm.
                        iTermCount++;
                        CreateParentTerm(store, termset, term, locatedStore, log);

                        #region iterate through multiple levels

                        //iterate through child terms one level at a time
                        if (term.Terms != null && term.Terms.Count > 0)
                        {
                          foreach (DTO.Term t in term.Terms)
                          {
                            CreateChildTerm(term, t, store, locatedStore, log, errorLog);
                          }//end iterate through terms

                        }//end null check for terms 
                        #endregion
                      }
                      catch (Exception ex2)
                      {
                        result = false;
                        errorLog.Add(ex2.ToString() ?? "");
                        log.Add(ex2.ToString() ?? "");
                      }

                    }//end iterate through parent terms
                  }
                  catch (Exception ex3)
                  {
                    result = false;
                    errorLog.Add(ex3.ToString() ?? "");
                    log.Add(ex3.ToString() ?? "");
                  }

                }//end iterate through termsets
              }
              catch (Exception ex4)
              {
                result = false;
                errorLog.Add(ex4.ToString() ?? "");
                log.Add(ex4.ToString() ?? "");
              }

            }//end iterate through groups

            // The group count comes from the XML, so a skipped System group is still counted.
            log.Add(string.Format("Processed termstore: '{0}' containing {1} groups, {2} termsets, {3} top level terms and a total of {4} terms.", store.Name, store.TaxonomyGroups.Count, termSetCount, termCount, iTermCount));
          }//end iterating through termstores
        }
        catch (Exception ex)
        {
          result = false;
          errorLog.Add(ex.ToString() ?? "");
        }
      }//end site

      return result && errorLog.Count == 0;
    }


    /// <summary>
    /// Imports the taxonomy.
    /// </summary>
    /// <param name="xmlFileName">The XML file name.</param>
    public bool ImportTaxonomy(string xmlFileName, ref List<string> log, ref List<string> errorLog)
    {
      log = new List<string>();
      errorLog = new List<string>();
      bool result = true;
      int termSetCount = 0;
      int termCount = 0;
      TermStores taxonomy = null;

      using (StreamReader reader = new StreamReader(xmlFileName))
      {
        taxonomy = Common.ServiceBase.Instance.XMLDeSerialize<TermStores>(reader.ReadToEnd());
      }

      Microsoft.SharePoint.Taxonomy.TermStore locatedStore = null;
      TaxonomySession session = null;
      // Needs a current SharePoint request, because the site comes from SPContext.
      SPSite ctxSite = SPContext.Current.Site;

      try
      {
        log.Add("Starting import...");

        foreach (DTO.TermStore store in taxonomy)
        {
          termSetCount = 0;
          termCount = 0;
          iTermCount = 0;
          session = new TaxonomySession(ctxSite);
          TermStoreCollection storeCollection = session.TermStores;
          //find the first termstore that matches name or ID
          locatedStore = storeCollection.FirstOrDefault(s => s.Name == store.Name || s.Id == store.Id);
          if (null == locatedStore)
          {
            //throw exception and stop processing
            throw new ArgumentException(string.Format("Termstore '{0}' was not found. Please create a termstore with this name and try again.", store.Name));
          }

          log.Add("Clearing existing taxonomy...");
          log.Add("Existing taxonomy cleared.");

          //create groups
          foreach (TaxonomyGroup group in store.TaxonomyGroups)
          {
            try
            {
              //skip system - system is not an importable entity
              if (group.Name.ToLower().Equals("system"))
                continue;

              CreateGroup(store, group, locatedStore, log);

              //create termsets
              foreach (Termset termset in group.Termsets)
              {
                try
                {
                  termSetCount++;
                  CreateTermSet(store, termset, group, locatedStore, log);

                  //create parent terms - one level at a time because the taxonomy can be 
                  //very, very deep.
                  foreach (DTO.Term term in termset.Terms)
                  {
                    try
                    {
                      termCount++;
                      iTermCount++;
                      CreateParentTerm(store, termset, term, locatedStore, log);

                      #region iterate through multiple levels

                      //iterate through child terms one level at a time
                      if (term.Terms != null && term.Terms.Count > 0)
                      {
                        foreach (DTO.Term t in term.Terms)
                        {
                          CreateChildTerm(term, t, store, locatedStore, log, errorLog);
                        }//end iterate through terms

                      }//end null check for terms 
                      #endregion
                    }
                    catch (Exception ex2)
                    {
                      result = false;
                      errorLog.Add(ex2.ToString() ?? "");
                      log.Add(ex2.ToString() ?? "");
                    }

                  }//end iterate through parent terms
                }
                catch (Exception ex3)
                {
                  result = false;
                  errorLog.Add(ex3.ToString() ?? "");
                  log.Add(ex3.ToString() ?? "");
                }

              }//end iterate through termsets
            }
            catch (Exception ex4)
            {
              result = false;
              errorLog.Add(ex4.ToString() ?? "");
              log.Add(ex4.ToString() ?? "");
            }

          }//end iterate through groups

          log.Add(string.Format("Processed termstore: '{0}' containing {1} groups, {2} termsets, {3} top level terms and a total of {4} terms.", store.Name, store.TaxonomyGroups.Count, termSetCount, termCount, iTermCount));
        }//end iterating through termstores
      }
      catch (Exception ex)
      {
        result = false;
        errorLog.Add(ex.ToString() ?? "");
      }

      return result && errorLog.Count == 0;
    }

    #region Private Implementations

    /// <summary>
    /// Traverses the term set.
    /// </summary>
    /// <param name="tc">The tc.</param>
    private Collection<DTO.Term> TraverseTermSet(TermCollection tc)
    {
      Collection<DTO.Term> result = new Collection<DTO.Term>();
      DTO.Label la = null;
      DTO.Term current = null;
      foreach (Microsoft.SharePoint.Taxonomy.Term t in tc)
      {
        current = new DTO.Term();
        current.Id = t.Id;
        current.Name = t.Name;
        current.IsAvailableForTagging = t.IsAvailableForTagging;
        current.IsDeprecated = t.IsDeprecated;
        current.IsKeyword = t.IsKeyword;
        current.IsReused = t.IsReused;
        current.IsRoot = t.IsRoot;
        current.IsSourceTerm = t.IsSourceTerm;

        foreach (Microsoft.SharePoint.Taxonomy.Label l in t.Labels)
        {
          la = new DTO.Label();
          la.Language = l.Language;
          la.Value = l.Value;
          la.IsDefaultForLanguage = l.IsDefaultForLanguage;

          current.Labels.Add(la);
        }

        result.Add(current);

        if (null != t.Terms)
        {
          current.Terms = TraverseTermSet(t.Terms);
        }
      }

      return result;
    }

    /// <summary>
    /// Converts a taxonomy term to its DTO.
    /// </summary>
    /// <param name="term">The term.</param>
    /// <returns></returns>
    private DTO.Term ConvertToDTO(Microsoft.SharePoint.Taxonomy.Term term, int level)
    {
      DTO.Label la = null;

      DTO.Term result = new DTO.Term();
      // Needs a live HttpContext. Description and default label are read in the current web's
      // language.
      int lcid = HarvestCurrentLCID(HttpContext.Current);
      result.Id = term.Id;
      result.Name = term.Name;
      result.Owner = term.Owner;
      result.Description = term.GetDescription(lcid);
      result.DefaultLabel = term.GetDefaultLabel(lcid);
      result.LastModifiedDate = term.LastModifiedDate;
      if (level == 0)
      {
        // The source term is converted only at level 0 and with level 1. Without this guard, a
        // term whose source term is itself would recurse forever.
        result.SourceTerm = ConvertToDTO(term.SourceTerm, 1);
      }

      result.IsAvailableForTagging = term.IsAvailableForTagging;

      foreach (Microsoft.SharePoint.Taxonomy.Label l in term.Labels)
      {
        la = new DTO.Label();
        la.IsDefaultForLanguage = l.IsDefaultForLanguage;
        la.Language = l.Language;
        la.Value = l.Value;
        result.Labels.Add(la);
      }

      return result;
    }


    /// <summary>
    /// Harvests the current LCID.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    private int HarvestCurrentLCID(System.Web.HttpContext context)
    {
      int result = (int)SPControl.GetContextWeb(context).Language;
      return result;
    }


    /// <summary>
    /// Clears the taxonomy term.
    /// </summary>
    /// <param name="term">The term.</param>
    private void ClearTaxonomyTerm(Microsoft.SharePoint.Taxonomy.TermStore store, Microsoft.SharePoint.Taxonomy.Term term)
    {
      foreach (Microsoft.SharePoint.Taxonomy.Term t in term.Terms)
      {
        ClearTaxonomyTerm(store, t);
      }

      //check that the supplied term was not deleted as a result of the above foreach
      Microsoft.SharePoint.Taxonomy.Term workingTerm = store.GetTerm(term.Id);
      if (null != workingTerm)
      {
        term.Delete();
        store.CommitAll();
      }
    }

    /// <summary>
    /// Clears the taxonomy.
    /// </summary>
    private void ClearTaxonomy(DTO.TermStore store)
    {
      TaxonomySession session = new TaxonomySession(SPContext.Current.Site);
      Microsoft.SharePoint.Taxonomy.TermStore locatedStore = session.TermStores.FirstOrDefault(s => s.Name == store.Name);
      if (null != locatedStore)
      {
        foreach (Microsoft.SharePoint.Taxonomy.Group g in locatedStore.Groups)
        {
          //Delete the termsets
          foreach (Microsoft.SharePoint.Taxonomy.TermSet t in g.TermSets)
          {
            foreach (Microsoft.SharePoint.Taxonomy.Term term in t.Terms)
            {
              // The Orphaned Terms and Keywords term sets and their terms are left alone. The
              // System group is kept below.
              if (!(t.Name.Equals("Orphaned Terms") || t.Name.Equals("Keywords")))
              {
                ClearTaxonomyTerm(locatedStore, term);
              }
            }

            if (!(t.Name.Equals("Orphaned Terms") || t.Name.Equals("Keywords")))
            {
              t.Delete();
            }
          }

          //Don't delete the 'system' group - you can not delete it. Delete all other groups.
          if (!g.Name.Equals("System"))
          {
            g.Delete();
          }
        }

        locatedStore.CommitAll();
      }
    }

    /// <summary>
    /// Creates the group.
    /// </summary>
    /// <param name="group">The group.</param>
    private void CreateGroup(DTO.TermStore store, DTO.TaxonomyGroup group, Microsoft.SharePoint.Taxonomy.TermStore locatedStore, List<string> log)
    {
      Group result = null;
      if (null != locatedStore)
      {
        //skip the 'System' group - it is not an importable entity
        if (group.Name.Equals("System"))
        {
          return;
        }

        // Groups are matched by name with a case-sensitive compare. An existing group only gets
        // its description overwritten.
        result = locatedStore.Groups.FirstOrDefault(g => g.Name == group.Name);
        if (null == result)
        {
          log.Add("Creating group '" + group.Name + "'...");
          result = locatedStore.CreateGroup(group.Name);
          log.Add("Group: '" + group.Name + "' created");
        }

        result.Description = group.Description;
        locatedStore.CommitAll();
      }
    }

    /// <summary>
    /// Creates the term set.
    /// </summary>
    /// <param name="termset">The termset.</param>
    /// <param name="group">The group.</param>
    private void CreateTermSet(DTO.TermStore store, DTO.Termset termset, DTO.TaxonomyGroup group, Microsoft.SharePoint.Taxonomy.TermStore locatedStore, List<string> log)
    {
      Group result = null;
      TermSet workingTermset = null;

      if (null != locatedStore)
      {
        //skip keywords - keywords is not an importable entity
        if (termset.Name.Equals("Keywords"))
        {
          return;
        }

        //skip 'Orphaned Terms' - it is not an importable entity
        if (termset.Name.Equals("Orphaned Terms"))
        {
          return;
        }

        result = locatedStore.Groups.FirstOrDefault(g => g.Name == group.Name);
        if (null != result)
        {
          // Term sets are matched by Id, but their group is found by name. An existing term set
          // keeps its own description and flags.
          workingTermset = result.TermSets.FirstOrDefault(t => t.Id == termset.Id);
          if (null == workingTermset)
          {
            log.Add("Creating termset '" + termset.Name + "'...");
            workingTermset = result.CreateTermSet(termset.Name, termset.Id, store.WorkingLanguage);
            workingTermset.Description = termset.Description;
            workingTermset.IsAvailableForTagging = termset.IsAvailableForTagging;
            workingTermset.IsOpenForTermCreation = termset.IsOpenForTermCreation;
            locatedStore.CommitAll();
            log.Add("Termset '" + termset.Name + "' created.");
          }
        }
      }
    }

    /// <summary>
    /// Creates the parent term.
    /// </summary>
    /// <param name="term">The term.</param>
    private void CreateParentTerm(DTO.TermStore store, DTO.Termset termset, DTO.Term term, Microsoft.SharePoint.Taxonomy.TermStore locatedStore, List<string> log)
    {
      //'Orphaned Terms' is not an importable entity
      if (termset.Name.Equals("Orphaned Terms"))
      {
        return;
      }

      //keywords is not an importable entity
      if (termset.Name.Equals("Keywords"))
      {
        return;
      }

      Microsoft.SharePoint.Taxonomy.Term result = null;

      if (null != locatedStore)
      {
        TermSet workingTermset = locatedStore.GetTermSet(termset.Id);
        if (null != workingTermset)
        {
          // The term is looked up store-wide by Id. An existing term is updated where it already
          // is, not moved into this term set.
          result = locatedStore.GetTerm(term.Id);
          if (null == result)
          {
            log.Add("Creating top level term: '" + term.Name + "'...");
            result = workingTermset.CreateTerm(term.Name, store.WorkingLanguage, term.Id);
            result.IsAvailableForTagging = term.IsAvailableForTagging;

            foreach (DTO.Label l in term.Labels)
            {
              // Default labels are skipped because CreateTerm already made the default label from
              // the term name in the store's working language.
              if (!l.IsDefaultForLanguage)
              {
                //check to see if the label exists
                if (null == result.Labels.FirstOrDefault(a => a.Value == l.Value))
                {
                  result.CreateLabel(l.Value, l.Language, l.IsDefaultForLanguage);
                }
              }
            }
            locatedStore.CommitAll();

            log.Add("Top level term '" + term.Name + "' created");
          }
          else
          {
            log.Add("Term '" + term.Name + "' already exists, attempting to overwrite");
            //already exists - update instead
            result.IsAvailableForTagging = term.IsAvailableForTagging;

            // On update only tagging availability and missing non-default labels change. Name and
            // default label stay as they are.
            foreach (DTO.Label l in term.Labels)
            {
              if (!l.IsDefaultForLanguage)
              {
                if (null == result.Labels.FirstOrDefault(a => a.Value == l.Value))
                {
                  result.CreateLabel(l.Value, l.Language, l.IsDefaultForLanguage);
                }
              }
            }
            locatedStore.CommitAll();

            log.Add("Top level term '" + term.Name + "' overwritten");
          }
        }
      }
    }

    /// <summary>
    /// Creates the child term.
    /// </summary>
    /// <param name="term">The term.</param>
    /// <param name="parentTerm">The parent term.</param>
    private void CreateChildTerm(DTO.Term parentTerm, DTO.Term term, DTO.TermStore store, Microsoft.SharePoint.Taxonomy.TermStore locatedStore, List<string> log, List<string> errorLog)
    {
      Microsoft.SharePoint.Taxonomy.Term parTerm = null;
      Microsoft.SharePoint.Taxonomy.Term foundTerm = null;

      try
      {
        if (null != locatedStore)
        {
          log.Add("Creating term: '" + term.Name + "'");
          parTerm = locatedStore.GetTerm(parentTerm.Id);

          if (null != parTerm)
          {
            // The child is looked up across the whole store by Id, not just under this parent, so
            // a term that already exists elsewhere is found here.
            foundTerm = locatedStore.GetTerm(term.Id);
            // An existing term is linked under this parent by reuse. A missing term goes through
            // CreateTerm with the exported Id.
            if (null == foundTerm)
            {
              foundTerm = parTerm.CreateTerm(term.Name, store.WorkingLanguage, term.Id);
              foundTerm.IsAvailableForTagging = term.IsAvailableForTagging;

              foreach (DTO.Label l in term.Labels)
              {
                if (!l.IsDefaultForLanguage)
                {
                  //check to see if the label exists
                  if (null == foundTerm.Labels.FirstOrDefault(a => a.Value == l.Value))
                  {
                    foundTerm.CreateLabel(l.Value, l.Language, l.IsDefaultForLanguage);
                  }
                }
              }

              // Counts only child terms created here. Reused terms are not counted, and top-level
              // terms are counted by the caller.
              iTermCount++;
              locatedStore.CommitAll();

              log.Add("Term: '" + term.Name + "' created");
            }
            else
            {
              // Reuse only when the parent has no child with this Id yet, so running the import
              // again adds no second link.
              if (null == parTerm.Terms.FirstOrDefault(t => t.Id == term.Id))
              {
                parTerm.ReuseTerm(foundTerm, true);
                locatedStore.CommitAll();
              }
            }
          }
        }

        //iterate to next level
        if (term.Terms != null && term.Terms.Count > 0)
        {
          // This recursion sits inside the try, so a failure at one term skips all of its
          // descendants while its siblings still go on.
          foreach (DTO.Term t in term.Terms)
          {
            CreateChildTerm(term, t, store, locatedStore, log, errorLog);
          }
        }
      }
      catch (Exception ex)
      {
        // Child failures go only to errorLog, which the callers check before they return.
        errorLog.Add(ex.ToString() ?? "");
      }
    }
    #endregion
  }
}
