/*
 * Serializes a list of BankExportData as repeated Entry elements under a BGMax root, all without
 * namespace.
 */
namespace QUAMEREN.Models
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "BGMax", Namespace = "")]
    public class BGMax 
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public BGMax ()
        {
            // An empty list lets callers add entries without a null check.
            Lines = new List<BankExportData> ();
        }

        /// <summary>
        /// Gets or sets the entries.
        /// </summary>
        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }
}
