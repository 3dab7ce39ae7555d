/*
 * Contract for the taxomatic service: a POST operation that returns the term data and a GET
 * operation for a quick check. Both return a string.
 */
using Privolix.SharePoint.Taxomatic.DTO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Services;

namespace Privolix.SharePoint.Taxomatic.Service
{
    [ServiceContract(Namespace = "Privolix_SharePoint_Taxomatic")]
    public interface ITaxomaticService
    {
        /// <summary>
        /// The string returned is already JSON, so the JSON response format wraps it as a JSON
        /// string value.
        /// </summary>
        [OperationContract]
        [WebMethod]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetTerms();

        [OperationContract]
        [WebMethod]
        [WebGet(ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string Test();
    }
}
