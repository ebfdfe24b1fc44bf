/*
 * Root wrappers for XmlSerializer, one per export format, each writing a differently named root
 * element in no namespace that holds a list of BankExportData. Because the list carries XmlElement
 * rather than XmlArray, each item is written as an Entry element directly under the root, with no
 * container element. Each constructor creates an empty list, so a new wrapper serializes to an
 * empty root and accepts Add calls without a null check. DistinctModel and its comparer form a
 * debit grouping key usable with Distinct, GroupBy or a HashSet.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;


namespace QUAMEREN.Models
{
    [XmlRoot(ElementName = "BNKG", Namespace = "")]
    public class BNKG
    {
        public BNKG()
        {
            Lines = new List<BankExportData>();
        }

        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }

    [XmlRoot(ElementName = "CAMT54", Namespace = "")]
    public class CAMTFiftyFour
    {
        public CAMTFiftyFour()
        {
            Lines = new List<BankExportData>();
        }

        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }

    [XmlRoot(ElementName = "CAMT53", Namespace = "")]
    public class CAMTFiftyThree
    {
        public CAMTFiftyThree()
        {
            Lines = new List<BankExportData>();
        }

        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }

    [XmlRoot(ElementName = "CAMT52", Namespace = "")]
    public class CAMTFiftyTwo
    {
        public CAMTFiftyTwo()
        {
            Lines = new List<BankExportData>();
        }

        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }

    [XmlRoot(ElementName = "DBTS", Namespace = "")]
    public class DBTS
    {
        public DBTS()
        {
            Lines = new List<BankExportData>();
        }

        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }

    [XmlRoot(ElementName = "KID", Namespace = "")]
    public class KID
    {
        public KID()
        {
            Lines = new List<BankExportData>();
        }

        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }

    [XmlRoot(ElementName = "MT940", Namespace = "")]
    public class MTNineForty
    {
        public MTNineForty()
        {
            Lines = new List<BankExportData>();
        }

        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }

    /// <summary>
    /// This is a key of five strings. DueDate is kept as text, so equality compares the exact
    /// string form of the date.
    /// </summary>
    public class DistinctModel
    {
        public DistinctModel()
        {
        }

        public string DueDate { get; set; }

        public string DebitAccount { get; set; }

        public string DebitIBAN { get; set; }

        public string DebitRegNo { get; set; }

        public string Currency { get; set; }

    }
    public class DistinctModelEqualityComparer : IEqualityComparer<DistinctModel>
    {
        /// <summary>
        /// Null equals only null. Otherwise all five fields must match under string ==, which is
        /// ordinal and case-sensitive, so "nok" and "NOK" differ.
        /// </summary>
        public bool Equals(DistinctModel one, DistinctModel two)
        {
            if (one == null && two == null)
                return true;
            else if (one == null || two == null)
                return false;
            else if (one.DebitAccount == two.DebitAccount && one.DebitIBAN == two.DebitIBAN && one.DueDate == two.DueDate && one.Currency == two.Currency && one.DebitRegNo == two.DebitRegNo)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Hashes the concatenation of four fields and leaves out DebitRegNo. Keys that differ only
        /// in DebitRegNo share a hash and are told apart by Equals, which keeps equal keys on equal
        /// hashes. Null fields concatenate as empty, and a null argument throws.
        /// </summary>
        public int GetHashCode(DistinctModel distinct)
        {
            return (distinct.DebitAccount + distinct.DebitIBAN + distinct.DueDate + distinct.Currency).GetHashCode();
        }
    }

    [XmlRoot(ElementName = "PAIN002", Namespace = "")]
    public class PainZeroZeroTwo
    {
        public PainZeroZeroTwo()
        {
            Lines = new List<BankExportData>();
        }

        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }

    [XmlRoot(ElementName = "SEKTOR", Namespace = "")]
    public class Sektor
    {
        public Sektor()
        {
            Lines = new List<BankExportData>();
        }

        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }

    [XmlRoot(ElementName = "TotalIn", Namespace = "")]
    public class TotalIn
    {
        public TotalIn()
        {
            Lines = new List<BankExportData>();
        }

        [XmlElement(ElementName = "Entry", Namespace = "")]
        public List<BankExportData> Lines { get; set; }
    }
}
