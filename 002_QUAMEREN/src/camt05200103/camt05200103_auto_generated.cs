namespace camt05200103 {
    using System.Xml.Serialization;
    using System;
    using System.Xml.Schema;
    using System.CodeDom.Compiler;
    
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum DocumentType5Code {
        
        /// <remarks/>
        MSIN,
        
        /// <remarks/>
        CNFA,
        
        /// <remarks/>
        DNFA,
        
        /// <remarks/>
        CINV,
        
        /// <remarks/>
        CREN,
        
        /// <remarks/>
        DEBN,
        
        /// <remarks/>
        HIRI,
        
        /// <remarks/>
        SBIN,
        
        /// <remarks/>
        CMCN,
        
        /// <remarks/>
        SOAC,
        
        /// <remarks/>
        DISP,
        
        /// <remarks/>
        BOLD,
        
        /// <remarks/>
        VCHR,
        
        /// <remarks/>
        AROI,
        
        /// <remarks/>
        TSUT,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum EntryStatus2Code {
        
        /// <remarks/>
        BOOK,
        
        /// <remarks/>
        PDNG,
        
        /// <remarks/>
        INFO,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum InterestType1Code {
        
        /// <remarks/>
        INDY,
        
        /// <remarks/>
        OVRN,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType1 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType10 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType11 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType12 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType13 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType14 {
        
        /// <remarks/>
        AmtsdVal,
        
        /// <remarks/>
        FaceAmt,
        
        /// <remarks/>
        Unit,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType15 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType16 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType2 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType3 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType4 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType5 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType6 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType7 {
        
        /// <remarks/>
        EQAmt,
        
        /// <remarks/>
        FrAmt,
        
        /// <remarks/>
        FrToAmt,
        
        /// <remarks/>
        NEQAmt,
        
        /// <remarks/>
        ToAmt,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType8 {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03", IncludeInSchema=false)]
    public enum ItemChoiceType9 {
        
        /// <remarks/>
        Dt,
        
        /// <remarks/>
        DtTm,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum NamePrefix1Code {
        
        /// <remarks/>
        DOCT,
        
        /// <remarks/>
        MIST,
        
        /// <remarks/>
        MISS,
        
        /// <remarks/>
        MADM,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum RemittanceLocationMethod2Code {
        
        /// <remarks/>
        FAXI,
        
        /// <remarks/>
        EDIC,
        
        /// <remarks/>
        URID,
        
        /// <remarks/>
        EMAL,
        
        /// <remarks/>
        POST,
        
        /// <remarks/>
        SMSM,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum TaxRecordPeriod1Code {
        
        /// <remarks/>
        MM01,
        
        /// <remarks/>
        MM02,
        
        /// <remarks/>
        MM03,
        
        /// <remarks/>
        MM04,
        
        /// <remarks/>
        MM05,
        
        /// <remarks/>
        MM06,
        
        /// <remarks/>
        MM07,
        
        /// <remarks/>
        MM08,
        
        /// <remarks/>
        MM09,
        
        /// <remarks/>
        MM10,
        
        /// <remarks/>
        MM11,
        
        /// <remarks/>
        MM12,
        
        /// <remarks/>
        QTR1,
        
        /// <remarks/>
        QTR2,
        
        /// <remarks/>
        QTR3,
        
        /// <remarks/>
        QTR4,
        
        /// <remarks/>
        HLF1,
        
        /// <remarks/>
        HLF2,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum AddressType2Code {
        
        /// <remarks/>
        ADDR,
        
        /// <remarks/>
        PBOX,
        
        /// <remarks/>
        HOME,
        
        /// <remarks/>
        BIZZ,
        
        /// <remarks/>
        MLTO,
        
        /// <remarks/>
        DLVY,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum BalanceType12Code {
        
        /// <remarks/>
        XPCD,
        
        /// <remarks/>
        OPAV,
        
        /// <remarks/>
        ITAV,
        
        /// <remarks/>
        CLAV,
        
        /// <remarks/>
        FWAV,
        
        /// <remarks/>
        CLBD,
        
        /// <remarks/>
        ITBD,
        
        /// <remarks/>
        OPBD,
        
        /// <remarks/>
        PRCD,
        
        /// <remarks/>
        INFO,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum UnitOfMeasure1Code {
        
        /// <remarks/>
        PIEC,
        
        /// <remarks/>
        TONS,
        
        /// <remarks/>
        FOOT,
        
        /// <remarks/>
        GBGA,
        
        /// <remarks/>
        USGA,
        
        /// <remarks/>
        GRAM,
        
        /// <remarks/>
        INCH,
        
        /// <remarks/>
        KILO,
        
        /// <remarks/>
        PUND,
        
        /// <remarks/>
        METR,
        
        /// <remarks/>
        CMET,
        
        /// <remarks/>
        MMET,
        
        /// <remarks/>
        LITR,
        
        /// <remarks/>
        CELI,
        
        /// <remarks/>
        MILI,
        
        /// <remarks/>
        GBOU,
        
        /// <remarks/>
        USOU,
        
        /// <remarks/>
        GBQA,
        
        /// <remarks/>
        USQA,
        
        /// <remarks/>
        GBPI,
        
        /// <remarks/>
        USPI,
        
        /// <remarks/>
        MILE,
        
        /// <remarks/>
        KMET,
        
        /// <remarks/>
        YARD,
        
        /// <remarks/>
        SQKI,
        
        /// <remarks/>
        HECT,
        
        /// <remarks/>
        ARES,
        
        /// <remarks/>
        SMET,
        
        /// <remarks/>
        SCMT,
        
        /// <remarks/>
        SMIL,
        
        /// <remarks/>
        SQMI,
        
        /// <remarks/>
        SQYA,
        
        /// <remarks/>
        SQFO,
        
        /// <remarks/>
        SQIN,
        
        /// <remarks/>
        ACRE,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum CardDataReading1Code {
        
        /// <remarks/>
        TAGC,
        
        /// <remarks/>
        PHYS,
        
        /// <remarks/>
        BRCD,
        
        /// <remarks/>
        MGST,
        
        /// <remarks/>
        CICC,
        
        /// <remarks/>
        DFLE,
        
        /// <remarks/>
        CTLS,
        
        /// <remarks/>
        ECTL,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum CardholderVerificationCapability1Code {
        
        /// <remarks/>
        MNSG,
        
        /// <remarks/>
        NPIN,
        
        /// <remarks/>
        FCPN,
        
        /// <remarks/>
        FEPN,
        
        /// <remarks/>
        FDSG,
        
        /// <remarks/>
        FBIO,
        
        /// <remarks/>
        MNVR,
        
        /// <remarks/>
        FBIG,
        
        /// <remarks/>
        APKI,
        
        /// <remarks/>
        PKIS,
        
        /// <remarks/>
        CHDT,
        
        /// <remarks/>
        SCEC,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum CreditDebitCode {
        
        /// <remarks/>
        CRDT,
        
        /// <remarks/>
        DBIT,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum ChargeBearerType1Code {
        
        /// <remarks/>
        DEBT,
        
        /// <remarks/>
        CRED,
        
        /// <remarks/>
        SHAR,
        
        /// <remarks/>
        SLEV,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum CopyDuplicate1Code {
        
        /// <remarks/>
        CODU,
        
        /// <remarks/>
        COPY,
        
        /// <remarks/>
        DUPL,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum CardPaymentServiceType2Code {
        
        /// <remarks/>
        AGGR,
        
        /// <remarks/>
        DCCV,
        
        /// <remarks/>
        GRTT,
        
        /// <remarks/>
        INSP,
        
        /// <remarks/>
        LOYT,
        
        /// <remarks/>
        NRES,
        
        /// <remarks/>
        PUCO,
        
        /// <remarks/>
        RECP,
        
        /// <remarks/>
        SOAF,
        
        /// <remarks/>
        UNAF,
        
        /// <remarks/>
        VCAU,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum CSCManagement1Code {
        
        /// <remarks/>
        PRST,
        
        /// <remarks/>
        BYPS,
        
        /// <remarks/>
        UNRD,
        
        /// <remarks/>
        NCSC,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum DocumentType3Code {
        
        /// <remarks/>
        RADM,
        
        /// <remarks/>
        RPIN,
        
        /// <remarks/>
        FXDR,
        
        /// <remarks/>
        DISP,
        
        /// <remarks/>
        PUOR,
        
        /// <remarks/>
        SCOR,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum OnLineCapability1Code {
        
        /// <remarks/>
        OFLN,
        
        /// <remarks/>
        ONLN,
        
        /// <remarks/>
        SMON,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum PriceValueType1Code {
        
        /// <remarks/>
        DISC,
        
        /// <remarks/>
        PREM,
        
        /// <remarks/>
        PARV,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum POIComponentType1Code {
        
        /// <remarks/>
        SOFT,
        
        /// <remarks/>
        EMVK,
        
        /// <remarks/>
        EMVO,
        
        /// <remarks/>
        MRIT,
        
        /// <remarks/>
        CHIT,
        
        /// <remarks/>
        SECM,
        
        /// <remarks/>
        PEDV,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum UserInterface2Code {
        
        /// <remarks/>
        MDSP,
        
        /// <remarks/>
        CDSP,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum PartyType3Code {
        
        /// <remarks/>
        OPOI,
        
        /// <remarks/>
        MERC,
        
        /// <remarks/>
        ACCP,
        
        /// <remarks/>
        ITAG,
        
        /// <remarks/>
        ACQR,
        
        /// <remarks/>
        CISS,
        
        /// <remarks/>
        DLIS,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.03")]
    public enum PartyType4Code {
        
        /// <remarks/>
        MERC,
        
        /// <remarks/>
        ACCP,
        
        /// <remarks/>
        ITAG,
        
        /// <remarks/>
        ACQR,
        
        /// <remarks/>
        CISS,
        
        /// <remarks/>
        TAXH,
    }
}
