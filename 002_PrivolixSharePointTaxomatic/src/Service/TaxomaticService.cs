/*
 * Implements the service contract. GetTerms opens a TaxonomySession on the current request's site,
 * walks every term store, group and term set, and copies each into the DTO tree. It uses
 * TraverseTermSet to copy terms and their children recursively. The result goes into a
 * WebServiceResponse that Json.NET serializes to a string. Any exception in the walk or the
 * serialization is turned into a failed response instead of leaving the method.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.SharePoint;
using System.ServiceModel.Activation;
using Privolix.SharePoint.Taxomatic.DTO;
using Microsoft.SharePoint.Taxonomy;
using Newtonsoft.Json;
namespace Privolix.SharePoint.Taxomatic.Service
{
    /// <summary>
    /// Makes the host run this service in ASP.NET compatibility mode, where SPContext.Current is
    /// read.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class TaxomaticService : ITaxomaticService
    {
        public string GetTerms()
        {
            WebServiceResponse response = new WebServiceResponse();

            string strDataContract = string.Empty;
            List<DTO.TermStore> ListTermstore = new List<DTO.TermStore>();
            DTO.TermStore termstore = null;
            TaxonomyGroup grp = null;
            Termset term_set = null;

            try
            {
                // The context site belongs to the request, so it is not disposed here.
                SPSite site = SPContext.Current.Site;
                TaxonomySession session = new TaxonomySession(site);
                TermStoreCollection termStoreCollection = session.TermStores;
                foreach (Microsoft.SharePoint.Taxonomy.TermStore termStore in termStoreCollection)
                {
                    termstore = new DTO.TermStore();
                    // Only Id and Name are copied, so other DTO fields keep their defaults; for
                    // example, WorkingLanguage stays 1033 and Languages stays empty.
                    termstore.Id = termStore.Id;
                    termstore.Name = termStore.Name;
                    foreach (var group in termStore.Groups)
                    {
                        grp = new TaxonomyGroup();
                        grp.Id = group.Id;
                        grp.Name = group.Name;
                        foreach (Microsoft.SharePoint.Taxonomy.TermSet ts in group.TermSets)
                        {
                            term_set = new Termset();
                            term_set.Id = ts.Id;
                            term_set.Name = ts.Name;
                            // With no terms in the set, this body never runs and Terms stays the
                            // empty collection from the Termset constructor.
                            foreach (Microsoft.SharePoint.Taxonomy.Term term in ts.Terms)
                            {
                                term_set.Terms = TraverseTermSet(ts.Terms);
                            }
                            grp.Termsets.Add(term_set);
                        }
                        termstore.TaxonomyGroups.Add(grp);
                    }
                    ListTermstore.Add(termstore);
                }
                response.Payload = ListTermstore;
                response.IsSuccess = true;
                // Serialization sits inside the try, so a failure while writing the payload also
                // yields the error response.
                strDataContract = JsonConvert.SerializeObject(response);
            }
            catch (Exception ee)
            {
                response.IsSuccess = false;
                // ToString includes the exception type, message and stack trace, while
                // ErrorStackTrace holds the trace alone.
                response.ErrorMessage = ee.ToString();
                response.FriendlyErrorMessage = "An error occured in the business logic service.";
                response.ErrorStackTrace = ee.StackTrace;
                // Serializes without a payload list, so Payload keeps the constructor's
                // placeholder string.
                strDataContract = JsonConvert.SerializeObject(response);
            }
            return strDataContract;
        }

        /// <summary>
        /// Recursion depth equals the depth of term nesting. For a term A with child B, the result
        /// is [A{Terms:[B{Terms:[]}]}].
        /// </summary>
        private Collection<DTO.Term> TraverseTermSet(TermCollection tc)
        {
                Collection<DTO.Term> list = new Collection<DTO.Term>();
                DTO.Term t = null;
                foreach (Microsoft.SharePoint.Taxonomy.Term term in tc)
                {
                    t = new DTO.Term();
                    t.Id = term.Id;
                    t.Name = term.Name;
                    // Added before its children are filled; the list holds the same object, so the
                    // later assignment to t.Terms still shows up.
                    list.Add(t);
                    if (null != term.Terms)
                    {
                        // A term with no children gives an empty collection here, not null.
                        t.Terms = TraverseTermSet(term.Terms);
                    }
                }
                return list;
        }
        public string Test()
        {
            // A fixed reply, so a caller can confirm that the endpoint is reachable without
            // touching taxonomy data.
            return "Service says hello";
        }
    }
}
