using System.Xml.Serialization;

namespace camt05200101
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class AccountReport9
    {
        private string idField;
        private decimal elctrncSeqNbField;
        private bool elctrncSeqNbFieldSpecified;
        private decimal lglSeqNbField;
        private bool lglSeqNbFieldSpecified;
        private System.DateTime creDtTmField;
        private DateTimePeriodDetails frToDtField;
        private CopyDuplicate1Code cpyDplctIndField;
        private bool cpyDplctIndFieldSpecified;
        private CashAccount13 acctField;
        private CashAccount7 rltdAcctField;
        private AccountInterest1[] intrstField;
        private CashBalance1[] balField;
        private TotalTransactions1 txsSummryField;
        private ReportEntry1[] ntryField;
        private string addtlRptInfField;

        public string Id
        {
            get { return idField; }
            set { idField = value; }
        }

        public decimal ElctrncSeqNb
        {
            get { return elctrncSeqNbField; }
            set { elctrncSeqNbField = value; }
        }

        [XmlIgnore]
        public bool ElctrncSeqNbSpecified
        {
            get { return elctrncSeqNbFieldSpecified; }
            set { elctrncSeqNbFieldSpecified = value; }
        }

        public decimal LglSeqNb
        {
            get { return lglSeqNbField; }
            set { lglSeqNbField = value; }
        }

        [XmlIgnore]
        public bool LglSeqNbSpecified
        {
            get { return lglSeqNbFieldSpecified; }
            set { lglSeqNbFieldSpecified = value; }
        }

        public System.DateTime CreDtTm
        {
            get { return creDtTmField; }
            set { creDtTmField = value; }
        }

        public DateTimePeriodDetails FrToDt
        {
            get { return frToDtField; }
            set { frToDtField = value; }
        }

        public CopyDuplicate1Code CpyDplctInd
        {
            get { return cpyDplctIndField; }
            set { cpyDplctIndField = value; }
        }

        [XmlIgnore]
        public bool CpyDplctIndSpecified
        {
            get { return cpyDplctIndFieldSpecified; }
            set { cpyDplctIndFieldSpecified = value; }
        }

        public CashAccount13 Acct
        {
            get { return acctField; }
            set { acctField = value; }
        }

        public CashAccount7 RltdAcct
        {
            get { return rltdAcctField; }
            set { rltdAcctField = value; }
        }

        [XmlElement("Intrst")]
        public AccountInterest1[] Intrst
        {
            get { return intrstField; }
            set { intrstField = value; }
        }

        [XmlElement("Bal")]
        public CashBalance1[] Bal
        {
            get { return balField; }
            set { balField = value; }
        }

        public TotalTransactions1 TxsSummry
        {
            get { return txsSummryField; }
            set { txsSummryField = value; }
        }

        [XmlElement("Ntry")]
        public ReportEntry1[] Ntry
        {
            get { return ntryField; }
            set { ntryField = value; }
        }

        public string AddtlRptInf
        {
            get { return addtlRptInfField; }
            set { addtlRptInfField = value; }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class Pagination
    {
        private string pgNbField;
        private bool lastPgIndField;

        public string PgNb
        {
            get { return pgNbField; }
            set { pgNbField = value; }
        }

        public bool LastPgInd
        {
            get { return lastPgIndField; }
            set { lastPgIndField = value; }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class GenericIdentification4
    {
        private string idField;
        private string idTpField;

        public string Id
        {
            get { return idField; }
            set { idField = value; }
        }

        public string IdTp
        {
            get { return idTpField; }
            set { idTpField = value; }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class DateAndPlaceOfBirth
    {
        private System.DateTime birthDtField;
        private string prvcOfBirthField;
        private string cityOfBirthField;
        private string ctryOfBirthField;

        [XmlElement(DataType = "date")]
        public System.DateTime BirthDt
        {
            get { return birthDtField; }
            set { birthDtField = value; }
        }

        public string PrvcOfBirth
        {
            get { return prvcOfBirthField; }
            set { prvcOfBirthField = value; }
        }

        public string CityOfBirth
        {
            get { return cityOfBirthField; }
            set { cityOfBirthField = value; }
        }

        public string CtryOfBirth
        {
            get { return ctryOfBirthField; }
            set { ctryOfBirthField = value; }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class PersonIdentification3
    {
        private object itemField;
        private ItemChoiceType itemElementNameField;
        private string issrField;

        [XmlElement("AlnRegnNb", typeof(string))]
        [XmlElement("CstmrNb", typeof(string))]
        [XmlElement("DrvrsLicNb", typeof(string))]
        [XmlElement("DtAndPlcOfBirth", typeof(DateAndPlaceOfBirth))]
        [XmlElement("IdntyCardNb", typeof(string))]
        [XmlElement("MplyrIdNb", typeof(string))]
        [XmlElement("OthrId", typeof(GenericIdentification4))]
        [XmlElement("PsptNb", typeof(string))]
        [XmlElement("SclSctyNb", typeof(string))]
        [XmlElement("TaxIdNb", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item
        {
            get { return itemField; }
            set { itemField = value; }
        }

        [XmlIgnore]
        public ItemChoiceType ItemElementName
        {
            get { return itemElementNameField; }
            set { itemElementNameField = value; }
        }

        public string Issr
        {
            get { return issrField; }
            set { issrField = value; }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class OrganisationIdentification2
    {
        private string bICField;
        private string iBEIField;
        private string bEIField;
        private string eANGLNField;
        private string uSCHUField;
        private string dUNSField;
        private string bkPtyIdField;
        private string taxIdNbField;
        private GenericIdentification3 prtryIdField;

        public string BIC
        {
            get { return bICField; }
            set { bICField = value; }
        }

        public string IBEI
        {
            get { return iBEIField; }
            set { iBEIField = value; }
        }

        public string BEI
        {
            get { return bEIField; }
            set { bEIField = value; }
        }

        public string EANGLN
        {
            get { return eANGLNField; }
            set { eANGLNField = value; }
        }

        public string USCHU
        {
            get { return uSCHUField; }
            set { uSCHUField = value; }
        }

        public string DUNS
        {
            get { return dUNSField; }
            set { dUNSField = value; }
        }

        public string BkPtyId
        {
            get { return bkPtyIdField; }
            set { bkPtyIdField = value; }
        }

        public string TaxIdNb
        {
            get { return taxIdNbField; }
            set { taxIdNbField = value; }
        }

        public GenericIdentification3 PrtryId
        {
            get { return prtryIdField; }
            set { prtryIdField = value; }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class Party2Choice
    {
        private object[] itemsField;

        [XmlElement("OrgId", typeof(OrganisationIdentification2))]
        [XmlElement("PrvtId", typeof(PersonIdentification3))]
        public object[] Items
        {
            get { return itemsField; }
            set { itemsField = value; }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class DateTimePeriodDetails
    {
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class CashAccount13
    {
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class CashAccount7
    {
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class AccountInterest1
    {
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class CashBalance1
    {
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class TotalTransactions1
    {
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class ReportEntry1
    {
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public class GenericIdentification3
    {
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01")]
    public enum CopyDuplicate1Code
    {
        CODU,
        COPY,
        DUPL,
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        AlnRegnNb,
        CstmrNb,
        DrvrsLicNb,
        DtAndPlcOfBirth,
        IdntyCardNb,
        MplyrIdNb,
        OthrId,
        PsptNb,
        SclSctyNb,
        TaxIdNb,
    }
}
