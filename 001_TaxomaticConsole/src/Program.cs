/*
 * Reads command-line arguments of the form name:value, asks the operator to confirm with the Y
 * key, then runs one of three SharePoint taxonomy jobs. Import passes an input file to
 * TaxonomyHelper and prints its errors, sync calls TaxonomySession.SyncHiddenList for the site,
 * and export walks every term store into DTO objects and writes them as serialized text to a file.
 * Main parses the arguments into the static fields url, mode, input and outputPath, and the worker
 * methods read them from there. GetTermTree uses the url field rather than a parameter, so Main
 * must set it first.
 */
namespace Taxomatic.Console
{
    using System;
    using System.IO;
    using System.Linq;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Taxonomy;
    using Privolix.SharePoint.Common;
    using Privolix.SharePoint.Taxomatic.DTO;
    using Privolix.SharePoint.Taxomatic.Service;

    /// <summary>
    /// Taxomatic exe.
    /// </summary>
    internal class Program
    {
        #region Fields

        /// <summary>
        /// Output path varaible
        /// </summary>
        private static string outputPath = @"c:\Taxomatic.xml";

        /// <summary>
        /// Base URL
        /// </summary>
        private static string url = string.Empty;

        /// <summary>
        /// Mode
        /// </summary>
        private static string mode = string.Empty;

        /// <summary>
        /// Term import input file
        /// </summary>
        private static string input = string.Empty;

        /// <summary>
        /// Console key input
        /// </summary>
        private static ConsoleKeyInfo key = default(ConsoleKeyInfo);

        #endregion

        #region Methods

        #region Main

        /// <summary>
        /// This main method.
        /// </summary>
        /// <param name="args">
        /// The args.
        /// </param>
        private static void Main(string[] args)
        {
            // Every failure in parsing or in the jobs, including a missing argument, ends up in
            // the catch below, where it is printed instead of ending the process.
            try
            {
                Header();

                // The usage text is shown only when no arguments are given at all. Any other
                // argument list goes on to parsing.
                if (args.Length == 0 && string.IsNullOrEmpty(args.FirstOrDefault(a => a.ToLower().Contains("url:"))))
                {
                    Usage();
                }
                else
                {
                    // First throws InvalidOperationException when no argument contains "mode:",
                    // and that exception is printed by the catch. The whole argument is lowercased
                    // before the prefix is removed, so "Mode:Export" becomes "export".
                    mode = args.First(a => a.ToLower().Contains("mode:")).ToLower().Replace("mode:", string.Empty);
                    url = args.First(a => a.ToLower().Contains("url:")).ToLower().Replace("url:", string.Empty);
                    switch (mode.ToLower())
                    {
                        case "import":

                            // The argument is found by the text "input" without a colon, but only
                            // "input:" is stripped. Like the other values, the path is lowercased,
                            // so "input:C:\Terms.csv" becomes "c:\terms.csv".
                            if (args.FirstOrDefault(a => a.ToLower().Contains("input")) != null)
                            {
                                input = args.First(a => a.ToLower().Contains("input")).ToLower().Replace("input:", string.Empty);
                            }
                            else
                            {
                                // Thrown before any prompt, so an import with no input argument
                                // never touches the site. The catch in Main prints this exception.
                                throw new ApplicationException("Input file missing");
                            }

                            Console.WriteLine("Do you want to import terms for site: {0}", url);
                            Console.WriteLine("If this looks OK, press Y to continue");
                            // ConsoleKey.Y matches both y and Y, since ReadKey reports the key and
                            // not the character. Any other key aborts.
                            key = Console.ReadKey();

                            if (key.Key == ConsoleKey.Y)
                            {
                                // Ends the line after the echoed key character so that later
                                // output starts on a fresh line.
                                Console.WriteLine(string.Empty);
                                Import(url, input);
                            }
                            else
                            {
                                Console.WriteLine("Aborted!");
                            }

                            break;
                        case "sync":

                            // Sync needs only the url argument. Any input or output arguments are
                            // ignored here.
                            Console.WriteLine("Do you want to sync the hidden list for site: {0}", url);
                            Console.WriteLine("If this looks OK, press Y to continue");
                            key = Console.ReadKey();

                            if (key.Key == ConsoleKey.Y)
                            {
                                Console.WriteLine(string.Empty);
                                SyncHiddenList(url);
                            }
                            else
                            {
                                Console.WriteLine("Aborted!");
                            }

                            break;
                        case "export":

                            // When there is no output argument, outputPath keeps its initial value
                            // of c:\Taxomatic.xml.
                            if (args.FirstOrDefault(a => a.ToLower().Contains("output")) != null)
                            {
                                outputPath = args.First(a => a.ToLower().Contains("output")).ToLower().Replace("output:", string.Empty);
                            }

                            Console.WriteLine("Url = {0}", url);
                            Console.WriteLine("Output Path = {0}", outputPath);
                            Console.WriteLine("If this looks OK, press Y to continue");
                            key = Console.ReadKey();
                            if (key.Key == ConsoleKey.Y)
                            {
                                Console.WriteLine(string.Empty);
                                Console.WriteLine("Exporting taxonomy ....");
                                // Builds the whole DTO tree in memory before anything is written,
                                // so the file is created only after the traversal succeeds.
                                var taxonomy = GetTermTree();
                                var serialized = ServiceBase.Instance.XMLSerialize(taxonomy);
                                // WriteAllText creates the file or overwrites an existing one.
                                File.WriteAllText(outputPath, serialized);
                                Console.WriteLine("Taxonomy written to " + outputPath);
                            }
                            else
                            {
                                Console.WriteLine("Aborted!");
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Prints the full exception, including its type and stack trace, which is the only
                // report of a failure.
                Console.WriteLine(ex.ToString());
            }

            // Reached after success, abort and exception alike, so the console window stays open
            // until ENTER is pressed.
            Console.WriteLine("Press ENTER to exit");
            Console.ReadLine();
        }
        #endregion

        #region Header
        /// <summary>
        /// Console header
        /// </summary>
        private static void Header()
        {
            // Console.Clear throws IOException when output is redirected. That exception is caught
            // in Main and printed.
            Console.Clear();
            Console.WriteLine("----------------- Taxomatic, Console Edition--------------");
            Console.WriteLine("This program can be used to either export the SharePoint taxonomy tree to an XML file or to sync the hidden Taxonomy list in a site");
            Console.WriteLine(string.Empty);
            Console.WriteLine("-------- Written by Jane Doe (http://author.example) ---------");
            Console.WriteLine("******** Hosted at Codeplex (http://taxomatic.codeplex.com)***********");
            Console.WriteLine(string.Empty);
        }
        #endregion

        #region Usage
        /// <summary>
        /// Taxomatic usage
        /// </summary>
        private static void Usage()
        {
            Console.WriteLine("Usage:");
            Console.WriteLine("Taxomatic.Console.exe <args>");
            Console.WriteLine("Where Args = ");
            Console.WriteLine("mode:sync|export");
            Console.WriteLine(string.Empty);
            Console.WriteLine("Arguments for mode:sync");
            Console.WriteLine("url:<<site url>>");
            Console.WriteLine("Example: Taxomatic.Console.exe mode:sync url:http://mysite.com");
            Console.WriteLine(string.Empty);
            Console.WriteLine("Arguments for mode:export");
            Console.WriteLine("url:<<site url>>");
            // Prints the current value of outputPath. Usage is called before any output argument
            // is parsed, so this shows the default.
            Console.WriteLine("output:<<file to write taxonomy to>>. By default it will be written to " + outputPath);
            Console.WriteLine("Example: Taxomatic.Console.exe mode:export url://http://mysite.com output:c:\\taxomatic.xml");
            Console.WriteLine(string.Empty);
        }
        #endregion

        #region Import
        /// <summary>
        /// Import terms from a file
        /// </summary>
        /// <param name="siteUrl">The site url</param>
        /// <param name="inputfile">Path of the term file</param>
        public static void Import(string siteUrl, string inputfile)
        {
            // Both lists are passed by ref, so ImportTaxonomy can add to them or replace them.
            // Whatever list errors refers to afterwards is what gets printed.
            var errors = new System.Collections.Generic.List<string>();
            var messages = new System.Collections.Generic.List<string>();

            var th = new TaxonomyHelper();
            // Only the errors list is shown to the operator; anything ImportTaxonomy adds to
            // messages is not printed.
            th.ImportTaxonomy(inputfile, ref messages, ref errors, siteUrl);
            // An import with no errors prints nothing here.
            foreach (var error in errors)
            {
                Console.WriteLine(error);
            }
        }
        #endregion

        #region SyncHiddenList
        /// <summary>
        /// Syncs the hidden term store list
        /// </summary>
        /// <param name="siteUrl">Site url</param>
        /// <returns>True \ false</returns>
        public static bool SyncHiddenList(string siteUrl)
        {
            // The method returns false only in theory. If SyncHiddenList throws, the exception
            // leaves the method before return, and Main ignores the returned value anyway.
            bool result = false;
            Console.WriteLine("Syncing taxonomy for hidden list at site: " + siteUrl);
            // The using block disposes the SPSite on both success and exception.
            using (SPSite site = new SPSite(siteUrl))
            {
                TaxonomySession.SyncHiddenList(site);
                Console.WriteLine("Sucessfull synced taxonomy for hidden list at site: " + siteUrl);
                result = true;
            }

            return result;
        }
        #endregion

        #region GetTermTree
        /// <summary>
        /// Gets the saved term tree
        /// </summary>
        /// <returns>Term tree list it </returns>
        public static TermStores GetTermTree()
        {
            var termStores = new TermStores();

            // These three variables are reused across loop passes. Each pass assigns a new object
            // before it is filled and added, so no two DTOs share an instance.
            Privolix.SharePoint.Taxomatic.DTO.TermStore currentTermStore = null;
            TaxonomyGroup currentTaxonomyGroup = null;
            Termset currentTermSet = null;

            using (SPSite site = new SPSite(url))
            {
                // The session and everything read from it stay valid only inside the using block.
                // The whole tree is therefore copied into DTOs before the site is disposed.
                TaxonomySession session = new TaxonomySession(site);
                TermStoreCollection tss = session.TermStores;
                foreach (Microsoft.SharePoint.Taxonomy.TermStore ts in tss)
                {
                    // Equals here is ordinal and case-sensitive, so only a store named exactly
                    // "System" is left out of the export.
                    if (ts.Name.Equals("System"))
                    {
                        continue;
                    }

                    currentTermStore = new Privolix.SharePoint.Taxomatic.DTO.TermStore();
                    currentTermStore.Id = ts.Id;
                    currentTermStore.Name = ts.Name;
                    currentTermStore.WorkingLanguage = ts.WorkingLanguage;
                    // Copies each language identifier of the store into the DTO list.
                    foreach (var lcid in ts.Languages)
                    {
                        currentTermStore.Languages.Add(lcid);
                    }

                    // The tree is built top-down: store, then groups, then term sets, then terms.
                    // Each child DTO is added to its parent only after its own children are
                    // filled.
                    foreach (Microsoft.SharePoint.Taxonomy.Group group in ts.Groups)
                    {
                        currentTaxonomyGroup = new TaxonomyGroup();
                        currentTaxonomyGroup.Id = group.Id;
                        currentTaxonomyGroup.Name = group.Name;
                        currentTaxonomyGroup.CreatedDate = group.CreatedDate;
                        currentTaxonomyGroup.Description = group.Description;

                        foreach (Microsoft.SharePoint.Taxonomy.TermSet termSet in group.TermSets)
                        {
                            currentTermSet = new Termset();
                            currentTermSet.Id = termSet.Id;
                            currentTermSet.Name = termSet.Name;
                            currentTermSet.Description = termSet.Description;
                            currentTermSet.CreatedDate = termSet.CreatedDate;
                            currentTermSet.IsAvailableForTagging = termSet.IsAvailableForTagging;
                            currentTermSet.IsOpenForTermCreation = termSet.IsOpenForTermCreation;
                            currentTermSet.LastModifiedDate = termSet.LastModifiedDate;
                            // TraverseTermSet gets the whole termSet.Terms collection, not the
                            // loop variable t. So Terms is assigned only when the set has at least
                            // one top-level term, and an empty set keeps whatever Terms the DTO
                            // already had.
                            foreach (Microsoft.SharePoint.Taxonomy.Term t in termSet.Terms)
                            {
                                currentTermSet.Terms = TraverseTermSet(termSet.Terms);
                            }

                            currentTaxonomyGroup.Termsets.Add(currentTermSet);
                        }

                        currentTermStore.TaxonomyGroups.Add(currentTaxonomyGroup);
                    }

                    termStores.Add(currentTermStore);
                }
            }

            return termStores;
        }

        /// <summary>
        /// Traverse the term set.
        /// </summary>
        /// <param name="tc">
        /// The tc.
        /// </param>
        /// <returns>
        /// The 'System.Collections.ObjectModel.Collection`1[Privolix.SharePoint.Taxomatic.DTO.Term]'.
        /// </returns>
        private static System.Collections.ObjectModel.Collection<Privolix.SharePoint.Taxomatic.DTO.Term> TraverseTermSet(Microsoft.SharePoint.Taxonomy.TermCollection tc)
        {
            // Returns a new collection on every call, so each level of the tree gets its own list.
            // An empty input gives an empty list.
            System.Collections.ObjectModel.Collection<Privolix.SharePoint.Taxomatic.DTO.Term> termCollection = new System.Collections.ObjectModel.Collection<Privolix.SharePoint.Taxomatic.DTO.Term>();
            Privolix.SharePoint.Taxomatic.DTO.Label currentLabel = null;
            Privolix.SharePoint.Taxomatic.DTO.Term currentTerm = null;
            // Each source term becomes one DTO term with its flags and every label copied across.
            foreach (Microsoft.SharePoint.Taxonomy.Term term in tc)
            {
                currentTerm = new Privolix.SharePoint.Taxomatic.DTO.Term();
                currentTerm.Id = term.Id;
                currentTerm.Name = term.Name;
                currentTerm.IsAvailableForTagging = term.IsAvailableForTagging;
                currentTerm.IsDeprecated = term.IsDeprecated;
                currentTerm.IsKeyword = term.IsKeyword;
                currentTerm.IsReused = term.IsReused;

                currentTerm.IsRoot = term.IsRoot;
                currentTerm.IsSourceTerm = term.IsSourceTerm;
                // Every label is kept, in every language, together with the flag that marks the
                // default label for that language.
                foreach (Microsoft.SharePoint.Taxonomy.Label label in term.Labels)
                {
                    currentLabel = new Privolix.SharePoint.Taxomatic.DTO.Label();
                    currentLabel.Language = label.Language;
                    currentLabel.Value = label.Value;
                    currentLabel.IsDefaultForLanguage = label.IsDefaultForLanguage;
                    currentTerm.Labels.Add(currentLabel);
                }

                // The term is added before its children are filled in. That works because the
                // collection holds a reference to the same DTO that the recursive call below updates.
                termCollection.Add(currentTerm);

                // The recursion is depth-first and ends at terms with no children. For example, a
                // set holding A, where A has a child B, returns [A] with A.Terms = [B], and
                // B.Terms is whatever the call on B's collection returns.
                if (null != term.Terms)
                {
                     currentTerm.Terms = TraverseTermSet(term.Terms);
                }
            }

            return termCollection;
        }
        #endregion    
        #endregion    
    }
}
