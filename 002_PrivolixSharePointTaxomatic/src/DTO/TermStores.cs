/*
 * Serializable transfer types for taxonomy data, usable with both XmlSerializer and
 * DataContractSerializer. TermStores is a plain collection of TermStore items, written under an
 * XML root "TermStores" with each data-contract item named "TermStore". Label carries one text
 * value plus its language and default flag.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace Privolix.SharePoint.Taxomatic.DTO
{

    // Ref: http://stackoverflow.com/questions/396563/c-sharp-xml-serialization-gets-really-slow-when-using-xmlserializer-constructor
    [System.Serializable]
    [CollectionDataContract(ItemName = "TermStore")]
    [XmlRoot("TermStores")]
    public class TermStores : Collection<TermStore>
    {
        //No need to code anything here!
    }

    /// <summary>
    /// Each field is written as an XML attribute; unset fields keep their initializers (not
    /// default, 1033, empty string).
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class Label
    {
        [DataMember]
        [XmlAttribute("IsDefaultForLanguage")]
        public bool IsDefaultForLanguage = false;

        [DataMember]
        [XmlAttribute("Language")]
        public int Language = 1033;

        [DataMember]
        [XmlAttribute("Value")]
        public string Value = string.Empty;
    }
}
