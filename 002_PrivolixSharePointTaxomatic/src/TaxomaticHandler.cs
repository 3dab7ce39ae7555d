/*
 * Serves taxonomy tools over HTTP. Each request reads its mode and terms from the query string,
 * turns off response caching, and dispatches on the mode to export, import, convert or a short
 * HTML about text. Import and convert take the first uploaded file and require an .xml extension.
 * They save it under a GUID name in the temp folder, hand that path to TaxonomyHelper and delete
 * their temp files afterwards. Import answers with JSON describing success and its logs, convert
 * streams back a CSV, and export streams the helper's exported XML. Per-request values live in
 * instance fields, and instances are not reused.
 */
namespace Privolix.SharePoint.Taxomatic
{
    using Microsoft.SharePoint.WebControls;
    using Privolix.SharePoint.Common;
    using Privolix.SharePoint.Common.HttpHandler;
    using Privolix.SharePoint.Taxomatic.DTO;
    using Privolix.SharePoint.Taxomatic.Service;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Web;

    public class TaxomaticHandler : HttpHandlerBase, IHttpHandler
    {
        #region Members

        /// <summary>
        /// Raw value of the terms query parameter, or empty when it is absent or empty.
        /// </summary>
        private string _SelectedTerms = string.Empty;
        /// <summary>
        /// Raw value of the mode query parameter; ProcessRequest compares it lowercased, and an
        /// empty value selects the about text.
        /// </summary>
        private string _Mode = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"/> instance.
        /// </summary>
        /// 
        /// <returns>
        /// true if the <see cref="T:System.Web.IHttpHandler"/> instance is reusable; otherwise, false.
        /// </returns>
        /// 
        public bool IsReusable
        {
            // Returning false gives each request its own instance, so the query-string fields are
            // not shared between concurrent requests.
            get { return false; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Extracts the query string.
        /// </summary>
        /// <param name="context">The context.</param>
        private void ExtractQueryString(HttpContext context)
        {
            // Both fields are reset first, so an absent or empty parameter leaves the field empty
            // instead of keeping an earlier value.
            _SelectedTerms = string.Empty;
            _Mode = string.Empty;

            if (!string.IsNullOrEmpty(context.Request.QueryString["terms"]))
            {
                _SelectedTerms = context.Request.QueryString["terms"];
            }

            if (!string.IsNullOrEmpty(context.Request.QueryString["mode"]))
            {
                _Mode = context.Request.QueryString["mode"];
            }
        }

        #endregion

        #region IHttpHandler Members

        /// <summary>
        /// Enables processing of HTTP Web requests by a custom HttpHandler that implements the <see cref="T:System.Web.IHttpHandler"/> interface.
        /// </summary>
        /// <param name="context">An <see cref="T:System.Web.HttpContext"/> object that provides references to the intrinsic server objects (for example, Request, Response, Session, and Server) used to service HTTP requests.</param>
        public void ProcessRequest(HttpContext context)
        {
            // extract query string
            this.ExtractQueryString(context);

            // don't cache
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.Cache.SetNoStore();
            // An expiry of DateTime.MinValue lies in the past, so together with no-cache and
            // no-store no copy of the response should be kept.
            context.Response.Cache.SetExpires(DateTime.MinValue);

            // Matching is case-insensitive through ToLower, so mode=Import selects the import
            // branch; a missing or unrecognized mode falls through to About.
            switch (_Mode.ToLower())
            {
                case "export":
                    this.Export(context);
                    break;

                case "import":
                    this.Import(context);
                    break;

                case "convert":
                    this.Convert(context);
                    break;

                default:
                    this.About(context);
                    break;
            }
        }

        private void Convert(HttpContext context)
        {
            // response stays null until the try block creates it, and result holds the JSON
            // written at the end unless the CSV branch returns early.
            WebServiceResponse response = null;
            var tempFile = string.Empty;
            var convertedFilePath = string.Empty;
            var result = string.Empty;

            try
            {
                context.Response.ContentType = "application/json; charset=utf-8";
                response = new WebServiceResponse();

                // check we have files
                if (context.Request.Files.Count == 0)
                {
                    response.IsSuccess = false;
                    response.ErrorMessage = "No upload files were specified.";
                }
                else
                {
                    // input file
                    var extension = Path.GetExtension(context.Request.Files[0].FileName).ToLower();
                    // Only the first uploaded file is checked; because the extension was
                    // lowercased, a name like Terms.XML passes, while .csv or a name without an
                    // extension gets the error response.
                    if (extension != ".xml")
                    {
                        response.IsSuccess = false;
                        response.ErrorMessage = "File extension is not XML";
                    }
                    else
                    {
                        // GUID names keep concurrent requests from overwriting each other's temp
                        // files.
                        tempFile = Path.GetTempPath() + Guid.NewGuid().ToString() + extension;
                        convertedFilePath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".csv";

                        // save the file so we can load it with the service
                        this.SaveFileToDisk(context.Request, tempFile);

                        var taxHelper = new TaxonomyHelper();
                        // ConvertTaxonomy reads the saved XML and writes the CSV to
                        // convertedFilePath, which is read back below.
                        taxHelper.ConvertTaxonomy(tempFile, convertedFilePath);
                        response.IsSuccess = true;

                        // return the converted CSV
                        context.Response.ContentType = "text/csv";
                        context.Response.Headers.Add("Content-Disposition", "attachment;filename=Taxomatic.csv");
                        this.Cache = context;
                        // The whole CSV is read into memory here, before the finally block deletes
                        // the file.
                        this.WriteCompressedStream(File.ReadAllText(convertedFilePath), "application/csv");

                        // the finally block below deletes both files
                        return;
                    }
                }

                // Reached only for the two validation failures, with IsSuccess false and
                // ErrorMessage set.
                result = ServiceBase.Instance.JSONSerializeObject(
                    response,
                    new List<Type> { typeof(DTO.Log) });
            }
            catch (Exception ex)
            {
                // convert log and return something that won't break the client
                result = ServiceBase.Instance.HandleResponseError(response, ex);
            }
            finally
            {
                // cleanup
                try
                {
                    // File.Exists returns false for an empty path, so when the request failed
                    // before a temp name was assigned, nothing is deleted; cleanup errors are
                    // swallowed so they cannot replace the prepared result.
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }

                    if (File.Exists(convertedFilePath))
                    {
                        File.Delete(convertedFilePath);
                    }
                }
                catch
                {
                }
            }

            // write result back to the client
            context.Response.StatusCode = 200;
            // Validation failures also return status 200, so the client tells them apart by
            // IsSuccess and ErrorMessage in the JSON.
            context.Response.Write(result);
        }

        private void SaveFileToDisk(HttpRequest request, string filePath)
        {
            // FileMode.Create overwrites any existing file at the path.
            using (FileStream outStream = File.Open(filePath, FileMode.Create, FileAccess.Write))
            {
                using (request.InputStream)
                {
                    int bufferSize = 1024;
                    byte[] buffer = new byte[bufferSize];
                    int bytesRead = 0;
                    // Copies the first uploaded file in 1024-byte chunks until Read returns 0; a
                    // 2,500-byte upload is read as 1024, 1024 and 452 bytes.
                    while ((bytesRead = request.Files[0].InputStream.Read(buffer, 0, bufferSize)) > 0)
                    {
                        outStream.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }

        private void Import(HttpContext context)
        {
            WebServiceResponse response = null;
            var tempFile = string.Empty;
            var result = string.Empty;

            try
            {
                context.Response.ContentType = "application/json; charset=utf-8";
                response = new WebServiceResponse();

                // check we have files
                if (context.Request.Files.Count == 0)
                {
                    response.IsSuccess = false;
                    response.ErrorMessage = "No upload files were specified.";
                }
                else
                {
                    // input file
                    var extension = Path.GetExtension(context.Request.Files[0].FileName).ToLower();
                    if (extension != ".xml")
                    {
                        response.IsSuccess = false;
                        response.ErrorMessage = "File extension is not XML";
                    }
                    else
                    {
                        tempFile = Path.GetTempPath() + Guid.NewGuid().ToString() + extension;

                        // save the file so we can load it with the service
                        this.SaveFileToDisk(context.Request, tempFile);

                        var taxHelper = new TaxonomyHelper();
                        var fullLog = new List<string>();
                        var errorLog = new List<string>();
                        // ImportTaxonomy fills both lists through ref and returns whether the
                        // import succeeded, which becomes IsSuccess.
                        var import = taxHelper.ImportTaxonomy(tempFile, ref fullLog, ref errorLog);

                        // return the logs via payload to the client
                        response.Payload = new Log
                        {
                            FullLog = fullLog,
                            ErrorLog = errorLog
                        };

                        response.IsSuccess = import;
                    }
                }

                // Log is passed as a known type so the serializer can write the Log placed in
                // Payload.
                result = ServiceBase.Instance.JSONSerializeObject(
                    response,
                    new List<Type> { typeof(DTO.Log) });
            }
            catch (Exception ex)
            {
                // convert log and return something that won't break the client
                result = ServiceBase.Instance.HandleResponseError(response, ex);
            }
            finally
            {
                // cleanup
                try
                {
                    // Only one temp file exists on this path; an empty path skips deletion, as in
                    // Convert.
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                }
                catch
                {
                }
            }

            // write result back to the client
            context.Response.StatusCode = 200;
            context.Response.Write(result);
        }

        private void Export(HttpContext context)
        {
            try
            {
                // The attachment header asks the browser to save the response as
                // Taxomatic.Export.xml rather than display it.
                context.Response.Headers.Add("Content-Disposition", "attachment;filename=Taxomatic.Export.xml");
                context.Response.ContentType = "application/json; charset=utf-8";
                this.Cache = context;
                // Export goes through TaxonomyHelper.Instance, whereas import and convert each
                // create a new TaxonomyHelper.
                this.WriteCompressedStream(TaxonomyHelper.Instance.ExportTaxonomy(), "application/xml");
            }
            catch
            {
                // Any failure during export becomes a bare 500 response with no error text, and
                // Response.End stops further output.
                context.Response.StatusCode = 500;
                context.Response.End();
            }
        }

        private void About(HttpContext context)
        {
            context.Response.ContentType = "text/html";
            // Fallback page for a missing or unrecognized mode; the format call inserts a line
            // break between the title and the description.
            context.Response.Write(string.Format("<b>Taxomatic</b>{0}<p>This utility allows you to browse, export and import SharePoint taxonomy</p>", "<br/>"));
        }

        private int HarvestCurrentLCID(HttpContext context)
        {
            // Reads the language of the SharePoint web tied to this request and casts it to int,
            // giving its locale identifier, such as 1033.
            int currentLCID = (int)SPControl.GetContextWeb(context).Language;
            return currentLCID;
        }

        #endregion
    }
}
