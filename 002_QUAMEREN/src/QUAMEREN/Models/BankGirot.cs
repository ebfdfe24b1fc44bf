namespace QUAMEREN.Models
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Class representing the XML file exported for QUAMEREN Bankgirot.
    /// </summary>
    [XmlRoot(ElementName = "BANKGIROT", Namespace = "")]
    public class BankGirot
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public BankGirot ()
        {
            // The list starts empty, so a root with no entries serializes without a null check.
            Lines = new List<BankExportData> ();
        }

        /// <summary>
        /// Gets or sets the entries.
        /// </summary>
        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
        
    }
}
