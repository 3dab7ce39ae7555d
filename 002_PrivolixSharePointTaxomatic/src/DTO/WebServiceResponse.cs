/*
 * Request and response envelopes for the web service. A new response defaults to a failed state
 * with a placeholder payload and a UTC timestamp, so a caller must set IsSuccess and Payload
 * itself to report success.
 */
using System;
using System.Runtime.Serialization;

namespace Privolix.SharePoint.Taxomatic.DTO
{
    [DataContract]
    public class WebServiceRequest 
    {
        [DataMember]
        public string Args;
    }
    [DataContract]
    public class WebServiceResponse 
    {
        [DataMember]
        public bool IsSuccess;

        /// <summary>
        /// Typed as Object, so any value can be carried, and a serializer sees only the runtime
        /// type.
        /// </summary>
        [DataMember]
        public Object Payload;

        [DataMember]
        public string FriendlyErrorMessage;

        [DataMember]
        public string ErrorMessage;

        [DataMember]
        public string ErrorStackTrace;

        [DataMember]
        public string UTC_DateOfResponse;

        public WebServiceResponse()
        {
            this.IsSuccess = false;
            this.Payload = "Object not assigned";
            this.FriendlyErrorMessage = string.Empty;
            this.ErrorMessage = string.Empty;
            this.ErrorStackTrace = string.Empty;
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();
            // Uses "hh" with "tt", a 12-hour clock plus designator, so 13:05:07 UTC becomes
            // "01:05:07 PM". The month name and designator follow the current culture.
            this.UTC_DateOfResponse = now.ToString("dd MMM yyyy hh:mm:ss tt");  
          
        }
    }
}
