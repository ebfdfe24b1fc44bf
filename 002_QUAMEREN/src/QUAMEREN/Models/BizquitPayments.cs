/*
 * Payment batch with a date, type and lines, shaped for both data contract and XML serialization.
 */
namespace QUAMEREN.Models
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]
    public class BizquitPayments
    {
        [DataMember(Name = "date", Order = 1, EmitDefaultValue = false)]
        [XmlElement(ElementName = "Date")]
        public string Date { get; set; }
        [DataMember(Name = "type", Order = 2, EmitDefaultValue = false)]
        [XmlElement(ElementName = "Type")]
        public string Type { get; set; }
        /// <summary>
        /// Starts empty so lines can be added directly; data contract output drops it only if it is
        /// set to null.
        /// </summary>
        [DataMember(Name = "lines", Order = 3, EmitDefaultValue = false)]
        [XmlElement(ElementName = "Lines")]
        public List<BizquitPayment> Lines { get; set; } = new List<BizquitPayment>();
    }
}
