/*
 * One payment record with two sets of wire names. Data-contract serialization writes the
 * lower-case names in Order 1 to 6, while XmlSerializer uses the XmlElement names.
 * EmitDefaultValue = false omits members still at their default from data-contract output only, so
 * a zero Amount is dropped there but still written by XmlSerializer.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace QUAMEREN.Models
{
    [DataContract]
    public class BizquitPayment
    {
        [DataMember(Name = "amount", Order = 1, EmitDefaultValue = false)]
        [XmlElement(ElementName = "Amount")]
        public decimal Amount { get; set; }

        [DataMember(Name = "name", Order = 2, EmitDefaultValue = false)]
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "iban", Order = 3, EmitDefaultValue = false)]
        [XmlElement(ElementName = "IBAN")]
        public string IBAN { get; set; }

        [DataMember(Name = "end_to_end_id", Order = 4, EmitDefaultValue = false)]
        [XmlElement(ElementName = "End_To_End_Id")]
        public string EndToEndId { get; set; }

        [DataMember(Name = "description", Order = 5, EmitDefaultValue = false)]
        [XmlElement(ElementName = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "document_id", Order = 6, EmitDefaultValue = false)]
        [XmlElement("Document_Id")]
        public string DocumentId { get; set; }
    }
}
