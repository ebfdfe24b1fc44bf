/*
 * Maps an account statement to XML with the root AccountStatement, writing each BankExportData
 * item as a repeated Entry element directly under that root.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QUAMEREN.Models
{
    [XmlRoot(ElementName = "AccountStatement", Namespace = "")]
    public class AccountStatement
    {
        public AccountStatement()
        {
            Lines = new List<BankExportData>();
        }

        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }
}
