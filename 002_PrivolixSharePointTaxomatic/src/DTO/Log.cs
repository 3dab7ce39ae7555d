/*
 * Carries the full and error message lists of a taxonomy import back to the client as a
 * serializable data contract.
 */
namespace Privolix.SharePoint.Taxomatic.DTO
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Namespace="Privolix_SharePoint_Taxomatic")]
    public class Log
    {
        public Log()
        {
        }

        [DataMember]
        public List<string> FullLog = new List<string>();
        [DataMember]
        public List<string> ErrorLog = new List<string>();
    }
}
