namespace camt05200104 {
    using System.Xml.Serialization;
    using System;
    using System.Xml.Schema;
    using System.CodeDom.Compiler;
    
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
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
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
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
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
    public enum InterestType1Code {
        
        /// <remarks/>
        INDY,
        
        /// <remarks/>
        OVRN,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04", IncludeInSchema=false)]
    public enum ItemChoiceType {
        
        /// <remarks/>
        Cd,
        
        /// <remarks/>
        Prtry,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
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
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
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
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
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
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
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
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
    public enum CreditDebitCode {
        
        /// <remarks/>
        CRDT,
        
        /// <remarks/>
        DBIT,
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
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
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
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
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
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
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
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
    [XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:camt.052.001.04")]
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
}
