/*
 * Provides shared helpers for WCF web-service endpoints: one lazily created shared instance,
 * response headers for short-lived JSON output, and JSON and XML conversion through
 * DataContractJsonSerializer and XmlSerializer. Incoming request strings become WebServiceRequest
 * objects through the JSON deserializer. Failures are recorded on a WebServiceResponse, which is
 * marked unsuccessful and serialized back to JSON. AddResponseHeader reads
 * WebOperationContext.Current, so it must run inside an active web operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.ServiceModel.Web;
using System.IO;
using Privolix.SharePoint.Taxomatic.DTO;
using System.Runtime.Serialization.Json;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Privolix.SharePoint.Common
{
    public class ServiceBase
    {
        #region Singleton Access

        private static ServiceBase _instance = null;
        static object _lockObj = new object();
        public static ServiceBase Instance
        {
            get
            {
                // The lock is taken on every read, so only one instance is created even when
                // several threads reach the getter first at the same time.
                lock (_lockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new ServiceBase();
                    }
                    return _instance;
                }
            }
        }
        #endregion
        protected void AddResponseHeader()
        {
            //Cache Control
            OutgoingWebResponseContext webResponse = WebOperationContext.Current.OutgoingResponse;
            HttpResponseHeader cacheControl = HttpResponseHeader.CacheControl;
            // With max-age of 1 and must-revalidate, a cache may reuse the response for at most
            // one second before it has to check with the server.
            string headerValue = string.Format("max-age={0}, must-revalidate", 1);
            webResponse.Headers.Add(cacheControl, headerValue);

            WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
        }

        #region "JSON & Error Helpers"
        internal string HandleResponseError(WebServiceResponse response, Exception ex)
        {
            //Respond with Errors
            response.IsSuccess = false;
            // The full exception text and stack trace go to the caller alongside the fixed
            // friendly message.
            response.ErrorMessage = ex.ToString();
            response.Payload = "No data";
            response.FriendlyErrorMessage = "An error occured in the business logic service.";
            response.ErrorStackTrace = ex.StackTrace;

            string responseJSON = string.Empty;
            try
            {
                // If serialization throws, responseJSON is never assigned, so the caller receives
                // an empty string.
                responseJSON = JSONSerializeObject(response);
            }
            catch
            {
                //Ignore Serialization Errors, Just return whatever is successfully serialized 
            }

            return responseJSON;
        }

        public T GetAssemblyAttribute<T>(Assembly assembly) where T : Attribute
        {
            if (assembly == null) return default(T);

            // Inherited attributes are included, and only the first match is returned; null comes
            // back when the assembly is null or no attribute of type T exists.
            var attributes = assembly.GetCustomAttributes(typeof(T), true);
            if (attributes == null) return default(T);

            if (attributes.Length == 0) return default(T);

            return attributes[0] as T;
        }

        protected WebServiceRequest GetRequestObject(string request)
        {
            WebServiceRequest requestObject = null;

            // A null or empty request yields null rather than an exception, so callers must check
            // for null.
            if (!string.IsNullOrEmpty(request))
            {
                requestObject = JSONDeserializeObject<WebServiceRequest>(request);
            }

            return requestObject;
        }

        internal string JSONSerializeObject(object response, IEnumerable<Type> knownTypes = null)
        {
            string json = string.Empty;

            //Serialize to JSON
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(response.GetType(), knownTypes);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                serializer.WriteObject(memoryStream, response);
                // The serializer writes UTF-8 bytes, so the same encoding decodes them.
                json = Encoding.UTF8.GetString(memoryStream.ToArray());
            }

            return json;
        }

        internal T JSONDeserializeObject<T>(string request)
        {
            T requestObject = default(T);
            if (!string.IsNullOrEmpty(request))
            {
                // The string is encoded as UTF-16 little-endian bytes, which the JSON reader
                // accepts as well as UTF-8.
                using (MemoryStream memoryStream = new MemoryStream(Encoding.Unicode.GetBytes(request)))
                {
                    DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(T));
                    requestObject = (T)deserializer.ReadObject(memoryStream);
                };
            }

            return requestObject;
        }
        #endregion

        #region "XML Helpers"
        public string XMLSerialize(object value)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // UTF8Encoding(false) leaves out the byte-order mark, so the returned string does
                // not start with one. Indent adds line breaks.
                using (XmlWriter writer = XmlWriter.Create(memoryStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                {
                    new XmlSerializer(value.GetType()).Serialize(writer, value);
                }

                // The writer is disposed before this line, so all of its buffered output is
                // already in the stream.
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }

        public T XMLDeSerialize<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                // Throws if the root element does not match T.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
        #endregion
    }
}
