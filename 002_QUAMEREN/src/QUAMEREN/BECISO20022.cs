/*
 * Converts between bank XML and two ISO 20022 shapes. ConvertAccountStatement reads a
 * camt.053.001.02 statement and writes a flat result document with one Kontoudtog per Stmt and one
 * Postering per Ntry. ConvertPayment reads a root holding a GrpHdr and Betaling elements and
 * builds a pain.001.001.03 credit-transfer initiation with one PmtInf per Betaling. Each method
 * fills a caller-supplied ref document and returns true, signalling failure only by throwing.
 * ConvertPayment reports each failing section through a matching CustomExceptionHandler method
 * before rethrowing, and it threads one transaction-log string through DBConnection calls that is
 * executed only after the whole document is built.
 */
namespace QUAMEREN {
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// Exported through MEF as an IXmlConverter carrying a Channel metadata value, with Description
    /// and Bank exported as empty strings.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "BEC20022")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public class BECISO20022 : IXmlConverter { 
        #region IXmlConverter Members
        /// <summary>
        /// Walks every Stmt and its Ntry entries, copying selected camt.053 fields into elements
        /// with fixed names under a result root. Amounts get a '+' or '-' from their CRDT/DBIT
        /// indicator and a comma as decimal separator, and most optional source fields become empty
        /// elements rather than being left out. Some elements are read without a null check:
        /// CreDtTm, Acct, the CLBD balance, and each entry's Amt with its Ccy attribute and
        /// CdtDbtInd. These must exist, or the call ends with an exception.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml) {
            // Only camt.053.001.02 is accepted. The root element's namespace URI must match
            // exactly, so other camt versions, or a root without that namespace, are rejected
            // before anything is written to resultXml.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02") {
                throw new Exception(string.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));
            }

            // XPath 1.0 cannot match elements in a default namespace by bare name. Every query
            // below therefore uses the 'x' prefix bound to the camt namespace; a query written
            // without it would find nothing.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(accXml.NameTable);
            nsmgr.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");

            // resultXml must already be a document instance. LoadXml replaces any content it had
            // with an empty result root, so repeated calls do not accumulate output.
            resultXml.LoadXml("<result></result>");

            // Output elements are created with this empty namespace, so the result document
            // carries no namespace at all.
            string strNamespace = "";
            XmlNode xmlNode;
            XmlNode newNode;

            #region Extract & Save MessageId  XPath = Document.BkToCstmrStmt.GrpHdr.MsgId
            // The leading .// searches the whole input, so the first MsgId in document order is
            // taken. It is read once here and copied into every Kontoudtog; if none exists, each
            // MessageId element stays empty.
            XmlNode xmlMsgId = accXml.SelectSingleNode(".//x:MsgId", nsmgr);
            string msgId = string.Empty;
            if (xmlMsgId != null) {
                msgId = xmlMsgId.InnerText;
            }
            #endregion

            // GetElementsByTagName compares qualified names, so it finds the unprefixed Stmt
            // elements a default-namespace camt file uses. Each one yields its own Kontoudtog,
            // appended to the result root in source order.
            foreach (XmlNode StmtNode in accXml.GetElementsByTagName("Stmt")) {
                xmlNode = resultXml.DocumentElement;
                newNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", strNamespace);
                xmlNode.AppendChild(newNode);

                // From here on, xmlNode is the current Kontoudtog. Every header field and every
                // Postering of this statement is appended to it, in the fixed order the code
                // creates them.
                xmlNode = newNode;
                newNode = resultXml.CreateNode(XmlNodeType.Element, "ID", strNamespace);
                // A missing statement Id leaves ID empty rather than failing.
                if (StmtNode.SelectSingleNode("x:Id", nsmgr) != null) {
                    newNode.InnerText = StmtNode.SelectSingleNode("x:Id", nsmgr).InnerText;
                }
                xmlNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", strNamespace);
                // CreDtTm is read without a null check, so every Stmt must carry it; its text is
                // passed through CommonTools.FormatAccDate.
                newNode.InnerText = CommonTools.FormatAccDate(StmtNode.SelectSingleNode("x:CreDtTm", nsmgr).InnerText);
                xmlNode.AppendChild(newNode);

                // Regnummer is always emitted with no text.
                newNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", strNamespace);
                xmlNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", strNamespace);
                // The account number prefers Acct/Id/Othr/Id and falls back to the IBAN; if
                // neither is present, Kontonummer stays empty.
                if (StmtNode.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", nsmgr) != null) {
                    newNode.InnerText = StmtNode.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", nsmgr).InnerText;
                } else {
                    if (StmtNode.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr) != null) {
                        newNode.InnerText = StmtNode.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr).InnerText;
                    }
                }
                xmlNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoidentifikation", strNamespace);
                // When no scheme code is given, the identification is labelled IBAN whether or not
                // an IBAN was actually found above.
                if (StmtNode.SelectSingleNode("x:Acct/x:Id/x:Othr/x:SchmeNm/x:Cd", nsmgr) != null) {
                    newNode.InnerText = StmtNode.SelectSingleNode("x:Acct/x:Id/x:Othr/x:SchmeNm/x:Cd", nsmgr).InnerText;
                }
                else {
                    newNode.InnerText = "IBAN";
                }
                xmlNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", strNamespace);
                // Valutakode takes the account currency from Acct/Ccy and stays empty when the
                // statement omits it.
                if (StmtNode.SelectSingleNode("x:Acct/x:Ccy", nsmgr) != null) {
                    newNode.InnerText = StmtNode.SelectSingleNode("x:Acct/x:Ccy", nsmgr).InnerText;
                }
                xmlNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", strNamespace);
                newNode.InnerText = "CLBD"; // CLBD = Closing balance type
                xmlNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", strNamespace);
                // The existence test and the value lookups use equivalent predicates on Bal, so
                // the first Bal whose type code is OPBD supplies both indicator and amount. CRDT
                // gives '+', any other indicator gives '-', and the decimal point becomes a comma:
                // an Amt of 1500.25 marked DBIT is written as -1500,25. With no OPBD balance,
                // Startsaldo stays empty.
                if (StmtNode.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", nsmgr) != null) {
                    if (StmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT") {
                        newNode.InnerText = "+" + StmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else {
                        newNode.InnerText = "-" + StmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                }
                xmlNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", strNamespace);
                // Slutsaldo follows the same rule using the CLBD balance; for example, CRDT with
                // 980.00 becomes +980,00.
                if (StmtNode.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", nsmgr) != null) {
                    if (StmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT") {
                        newNode.InnerText = "+" + StmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else {
                        newNode.InnerText = "-" + StmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                }
                xmlNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", strNamespace);
                // Unlike the saldo fields, this lookup has no existence check, so a Stmt without a
                // CLBD balance ends the conversion with an exception. The raw CRDT or DBIT code is
                // copied unchanged.
                newNode.InnerText = StmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText;
                xmlNode.AppendChild(newNode);

                #region Save MessageId in HEADER node
                // The message id read before the loop is repeated in each Kontoudtog, so all
                // statements from the same file share it.
                newNode = resultXml.CreateNode(XmlNodeType.Element, "MessageId", strNamespace);
                newNode.InnerText = msgId;
                xmlNode.AppendChild(newNode);
                #endregion
                
                #region Save IBAN in HEADER node
                newNode = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", strNamespace);
                // Acct is dereferenced directly, so it must exist. The Othr/Id-then-IBAN
                // precedence matches Kontonummer, so HeaderIBAN ends up holding the same value.
                XmlNode accNode = StmtNode.SelectSingleNode("x:Acct", nsmgr);

                XmlNode accIDNode = accNode.SelectSingleNode("x:Id/x:Othr/x:Id", nsmgr);
                if (accIDNode != null) {
                    newNode.InnerText = accIDNode.InnerText;
                }
                else {
                    accIDNode = accNode.SelectSingleNode("x:Id/x:IBAN", nsmgr);
                    if (accIDNode != null) {
                        newNode.InnerText = accIDNode.InnerText;
                    }
                }
                xmlNode.AppendChild(newNode);
                #endregion

                #region Ntry 057
                XmlNode entryNode;
                // Each Ntry of this statement becomes one Postering, appended to the Kontoudtog
                // after the header fields. entryNode is the current Postering and receives every
                // entry field in a fixed order.
                foreach (XmlNode nNodeItem in StmtNode.SelectNodes("x:Ntry", nsmgr)) {
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", strNamespace);
                    xmlNode.AppendChild(newNode);
                    entryNode = newNode;

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", strNamespace);
                    entryNode.AppendChild(newNode);
                    // Domain, family and sub-family codes are concatenated with no separator, and
                    // any that are absent are skipped. PMNT, RCDT and ESCT give PMNTRCDTESCT; an
                    // entry without BkTxCd gets an empty Posteringstype.
                    string domainCode = "";
                    if (nNodeItem.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr) != null) {
                        domainCode += nNodeItem.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr).InnerText;
                    }
                    if (nNodeItem.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr) != null) {
                        domainCode += nNodeItem.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr).InnerText;
                    }
                    if (nNodeItem.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr) != null) {
                        domainCode += nNodeItem.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr).InnerText;
                    }
                    newNode.InnerText = domainCode;

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", strNamespace);
                    // A booking date-time takes precedence over a plain date. Both go through
                    // FormatAccDate, and with neither present the element stays empty.
                    if (nNodeItem.SelectSingleNode("x:BookgDt/x:DtTm", nsmgr) != null) {
                        newNode.InnerText = CommonTools.FormatAccDate(nNodeItem.SelectSingleNode("x:BookgDt/x:DtTm", nsmgr).InnerText);
                    }
                    else {
                        if (nNodeItem.SelectSingleNode("x:BookgDt/x:Dt", nsmgr) != null) {
                            newNode.InnerText = CommonTools.FormatAccDate(nNodeItem.SelectSingleNode("x:BookgDt/x:Dt", nsmgr).InnerText);
                        }
                    }
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", strNamespace);
                    // Rentedato applies the same DtTm-then-Dt precedence to the value date.
                    if (nNodeItem.SelectSingleNode("x:ValDt/x:DtTm", nsmgr) != null) {
                        newNode.InnerText = CommonTools.FormatAccDate(nNodeItem.SelectSingleNode("x:ValDt/x:DtTm", nsmgr).InnerText);
                    }
                    else {
                        if (nNodeItem.SelectSingleNode("x:ValDt/x:Dt", nsmgr) != null) {
                            newNode.InnerText = CommonTools.FormatAccDate(nNodeItem.SelectSingleNode("x:ValDt/x:Dt", nsmgr).InnerText);
                        }
                    }
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", strNamespace);
                    // The entry currency comes from the Ccy attribute of Amt. Both Amt and that
                    // attribute must exist; otherwise GetNamedItem returns null and the call
                    // throws.
                    newNode.InnerText = nNodeItem.SelectSingleNode("x:Amt", nsmgr).Attributes.GetNamedItem("Ccy").InnerText;
                    entryNode.AppendChild(newNode);

                    // Valutakurs is always emitted with no text.
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", strNamespace);
                    // Belob uses the entry's own CdtDbtInd, which must exist. CRDT gives '+', DBIT
                    // or any other value gives '-', and '.' is replaced by ','. An Amt of 42.50
                    // marked DBIT becomes -42,50.
                    if (nNodeItem.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT") {
                        newNode.InnerText = "+" + nNodeItem.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else {
                        newNode.InnerText = "-" + nNodeItem.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", strNamespace);
                    // The entry-level proprietary code is tried first. If it is absent or has
                    // empty text, the first TxDtls proprietary code is used instead, so the
                    // fallback also covers a present but empty code.
                    if (nNodeItem.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr) != null) {
                        newNode.InnerText = nNodeItem.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr).InnerText;
                    }
                    if (newNode.InnerText == "") {
                        if (nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:BkTxCd/x:Prtry/x:Cd", nsmgr) != null) {
                            newNode.InnerText = nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:BkTxCd/x:Prtry/x:Cd", nsmgr).InnerText;
                        }
                    }
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", strNamespace);
                    // SelectSingleNode returns the first match, so when an entry has several
                    // TxDtls only the first EndToEndId is kept.
                    if (nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr) != null) {
                        newNode.InnerText = nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr).InnerText;
                    }
                    entryNode.AppendChild(newNode);

                    // Afsenderreference, Saldo and Kontonavn are emitted empty, so every Postering
                    // has the same child sequence.
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", strNamespace);
                    // Bankreference takes AddtlInfInd/MsgNmId from the entry and is empty when
                    // that is absent.
                    if (nNodeItem.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr) != null) {
                        newNode.InnerText = nNodeItem.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr).InnerText;
                    }
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "IBAN", strNamespace);
                    // IBAN and Kreditornr both read the creditor account of the first TxDtls,
                    // whatever the entry's direction: IBAN takes its IBAN and Kreditornr its
                    // Othr/Id.
                    if (nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr) != null) {
                        newNode.InnerText = nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr).InnerText;
                    }
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Kreditornr", strNamespace);
                    if (nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:Othr/x:Id", nsmgr) != null) {
                        newNode.InnerText = nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:Othr/x:Id", nsmgr).InnerText;
                    }
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Kortart", strNamespace);
                    // Kortart is filled from the referred document number in the structured
                    // remittance info of the first TxDtls.
                    if (nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:RfrdDocInf/x:Nb", nsmgr) != null) {
                        newNode.InnerText = nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:RfrdDocInf/x:Nb", nsmgr).InnerText;
                    }
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Modtagernavn", strNamespace);
                    // The counterparty depends on direction. For DBIT the creditor's name is used;
                    // for CRDT or any other indicator, the debtor's name.
                    if (nNodeItem.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "DBIT") {
                        if (nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", nsmgr) != null) {
                            newNode.InnerText = nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", nsmgr).InnerText;
                        }
                    }
                    else {
                        if (nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", nsmgr) != null) {
                            newNode.InnerText = nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", nsmgr).InnerText;
                        }
                    }
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Modtageradresse", strNamespace);
                    // xmlBlock starts as a detached, empty Adresse element, so when no postal
                    // address is found the loop below sees no children and Modtageradresse stays
                    // empty. When an address is found, xmlBlock points at the source PstlAdr node,
                    // which is only read.
                    XmlNode xmlBlock = resultXml.CreateNode(XmlNodeType.Element, "Adresse", strNamespace);
                    // The address side follows the same choice as Modtagernavn: creditor for DBIT,
                    // debtor otherwise.
                    if (nNodeItem.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "DBIT") {
                        if (nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:PstlAdr", nsmgr) != null) {
                            xmlBlock = nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:PstlAdr", nsmgr);
                        }
                    }
                    else {
                        if (nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:PstlAdr", nsmgr) != null) {
                            xmlBlock = nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:PstlAdr", nsmgr);
                        }
                    }
                    // Known address parts are appended in source order, each followed by its own
                    // separator; other children are skipped. StrtNm 'Main St', BldgNb '5', PstCd
                    // '1000', TwnNm 'Town' and Ctry 'DK' give 'Main St 5, 1000 Town, DK ' with a
                    // trailing space. Name is the qualified name, so only unprefixed children
                    // match.
                    foreach (XmlNode xmlBlockRow in xmlBlock.ChildNodes) {
                        if (xmlBlockRow.Name == "StrtNm") {
                            newNode.InnerText = newNode.InnerText + xmlBlockRow.InnerText + " ";
                        }
                        if (xmlBlockRow.Name == "BldgNb") {
                            newNode.InnerText = newNode.InnerText + xmlBlockRow.InnerText + ", ";
                        }
                        if (xmlBlockRow.Name == "PstCd") {
                            newNode.InnerText = newNode.InnerText + xmlBlockRow.InnerText + " ";
                        }
                        if (xmlBlockRow.Name == "TwnNm") {
                            newNode.InnerText = newNode.InnerText + xmlBlockRow.InnerText + ", ";
                        }
                        if (xmlBlockRow.Name == "Ctry") {
                            newNode.InnerText = newNode.InnerText + xmlBlockRow.InnerText + " ";
                        }
                        if (xmlBlockRow.Name == "AdrLine") {
                            newNode.InnerText = newNode.InnerText + xmlBlockRow.InnerText + " ";
                        }
                    }
                    entryNode.AppendChild(newNode);

                    // Tilbageforsel and Indbetaler1 to Indbetaler5 are always emitted empty,
                    // keeping the fixed layout of each Postering.
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", strNamespace);
                    // Debitorident takes the creditor reference from the structured remittance
                    // info of the first TxDtls, and is empty when none exists.
                    if (nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr) != null) {
                        newNode.InnerText = nNodeItem.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr).InnerText;
                    }
                    entryNode.AppendChild(newNode);

                    // Refprimdok, Meddelelsesnr, Arkivopl and the six Refkode/Reftekst pairs are
                    // always emitted empty.
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", strNamespace);
                    entryNode.AppendChild(newNode);

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", strNamespace);
                    entryNode.AppendChild(newNode);

                    // Advisering is the last child of each Postering and the only one that gets
                    // children of its own.
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", strNamespace);
                    entryNode.AppendChild(newNode);

                    // entryNode is repointed to Advisering so the Tekst elements nest inside it.
                    // This does not affect later entries, because the next Ntry iteration
                    // reassigns entryNode to its new Postering first.
                    entryNode = newNode;
                    // SelectNodes gathers the Ustrd lines of every TxDtls of the entry in document
                    // order, each becoming one Tekst; an entry without any leaves Advisering
                    // empty.
                    foreach (XmlNode ustrdNode in nNodeItem.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", nsmgr)) {
                        newNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", strNamespace);
                        newNode.InnerText = ustrdNode.InnerText;
                        entryNode.AppendChild(newNode);
                    }
                }
                #endregion
            }
            // Always true; every failure above surfaces as an exception instead.
            return true; 
        }

        /// <summary>
        /// Builds a pain.001.001.03 document from a root holding a GrpHdr and one or more Betaling
        /// elements, creating one PmtInf with one CdtTrfTxInf per Betaling. usedChannel is passed
        /// to the transaction log and to every exception handler. Many Betaling child elements are
        /// read without a null check and must exist on every payment. With no Betaling element,
        /// sepaXmlDoc is left as the caller passed it.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false) {
            #region Get nodes from XML, BEC 2.0 standards
            XmlNode globalInformation = paymentXml.DocumentElement;
            // GetElementsByTagName finds Betaling elements at any depth, while the header lookups
            // below use globalInformation.SelectSingleNode("Betaling"), which only sees direct
            // children of the root.
            XmlNodeList itemInformation = paymentXml.GetElementsByTagName("Betaling");
            XmlNode xmlTemp;
            #endregion

            // With no Betaling element, nothing is built, sepaXmlDoc is not reassigned, and no log
            // entry is produced.
            if (itemInformation.Count > 0) {
                #region Create sepa file
                // A new document replaces whatever the caller passed in, so the ref argument may
                // be null on entry.
                sepaXmlDoc = new XmlDocument();

                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "utf-8", ""));
                // With PreserveWhitespace set, the read-back through LoadXml after the loop keeps
                // any whitespace text as it is.
                sepaXmlDoc.PreserveWhitespace = true;
            
                // The root is created without a namespace and carries xmlns only as an attribute.
                // Elements created with CreateElement(name) also have no namespace in the DOM
                // until the document is read back after the loop.
                XmlElement xmlDocumentRoot = sepaXmlDoc.CreateElement("Document");
                xmlDocumentRoot.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                xmlDocumentRoot.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");

                sepaXmlDoc.AppendChild(xmlDocumentRoot);
                #endregion

                // strSeperator accumulates the transaction-log values across the header and every
                // payment. Each GenerateColumnValuesForTransactionLog call receives the previous
                // string and returns the extended one, and the total is executed once at the end.
                string strSeperator = "";
                // Time and strEndTime hold per-payment start and end timestamps for the log and
                // are cleared after each payment.
                string Time = "";
                string strEndTime = "";
                // batchID is the input MsgId, or a fixed text when that is missing or empty. In
                // that case the output GrpHdr MsgId comes from CommonTools.GetMsgid, so the logged
                // id and the output id differ. GrpHdr itself must exist as a direct child of the
                // root.
                string batchID = globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("MsgId") != null &&
                                 globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("MsgId").InnerText != ""
                    ? globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("MsgId").InnerText : "No message id available";

                #region Create CstmrCdtTrfInitn node
                // CstmrCdtTrfInitn collects the group header followed by every PmtInf, and is
                // attached to the root inside the payment loop.
                XmlElement xmlElemMain = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                // The outer try only rethrows unchanged; failures are already reported by the
                // inner handlers before they reach it.
                try {
                try {
                    #region Create GrpHdr
                    // StartTime and EndTime bracket the header build and are logged with the
                    // Header transaction type.
                    string StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    XmlElement xmlGrpHdrElem = sepaXmlDoc.CreateElement("GrpHdr");
                    // A supplied non-empty MsgId is copied; otherwise CommonTools.GetMsgid
                    // supplies one.
                    if (globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("MsgId") != null &&
                        globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("MsgId").InnerText != "") {
                        xmlGrpHdrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("MsgId").InnerText));
                    } else {
                        xmlGrpHdrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                    }
                    // CreDtTm is the conversion time from CommonTools.GetDateTime, not a date from
                    // the input.
                    xmlGrpHdrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                    
                    // Authstn comes from the Statusniveau of the first Betaling directly under the
                    // root, so only that payment decides the header's value.
                    if (globalInformation.SelectSingleNode("Betaling").SelectSingleNode("Statusniveau") != null && globalInformation.SelectSingleNode("Betaling").SelectSingleNode("Statusniveau").InnerText != "") {
                        XmlElement xmlAuthstnElem = sepaXmlDoc.CreateElement("Authstn");
                        xmlAuthstnElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", globalInformation.SelectSingleNode("Betaling").SelectSingleNode("Statusniveau").InnerText));
                        xmlGrpHdrElem.AppendChild(xmlAuthstnElem);
                    }
                        
                    // NbOfTxs is the count of Betaling elements. This matches the number of
                    // CdtTrfTxInf entries, because each payment yields exactly one; three payments
                    // give 3.
                    xmlGrpHdrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", itemInformation.Count.ToString()));
                    
                    // InitgPty always gets Id/OrgId/Othr with SchmeNm Cd BANK. Only Nm and Othr/Id
                    // depend on InitgPtyNm and InitgPtyId being present and non-empty, so with
                    // neither of them Othr holds just the scheme.
                    XmlElement xmlTempElem = sepaXmlDoc.CreateElement("InitgPty");
                    if (globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("InitgPtyNm") != null && globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("InitgPtyNm").InnerText != "") {
                        xmlTempElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("InitgPtyNm").InnerText));
                    }

                    XmlElement xmlTempElem2 = sepaXmlDoc.CreateElement("Id");
                    xmlTempElem.AppendChild(xmlTempElem2);   

                    XmlElement xmlTempElem3 = sepaXmlDoc.CreateElement("OrgId");
                    xmlTempElem2.AppendChild(xmlTempElem3);

                    XmlElement xmlTempElem4 = sepaXmlDoc.CreateElement("Othr");
                    if (globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("InitgPtyId") != null && globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("InitgPtyId").InnerText != "") {
                        xmlTempElem4.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", globalInformation.SelectSingleNode("GrpHdr").SelectSingleNode("InitgPtyId").InnerText));
                    }
                    xmlTempElem3.AppendChild(xmlTempElem4); 

                    XmlElement xmlTempElem5 = sepaXmlDoc.CreateElement("SchmeNm");
                    xmlTempElem5.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                    xmlTempElem4.AppendChild(xmlTempElem5);

                    xmlGrpHdrElem.AppendChild(xmlTempElem);
                    // The group header is attached before any PmtInf, so it stays first inside
                    // CstmrCdtTrfInitn, as pain.001 requires.
                    xmlElemMain.AppendChild(xmlGrpHdrElem);
                    string EndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    
                    if (globalInformation.SelectSingleNode("Betaling").SelectSingleNode("Betalingsmetode").InnerText != "" &&
                        globalInformation.SelectSingleNode("Betaling").SelectSingleNode("Betalingsmetode") != null) {
                        string auxiliaryInfo = globalInformation.SelectSingleNode("Betaling").SelectSingleNode("Betalingsmetode").InnerText;
                    }
                    // The header is the first log entry; batchID links it to the payment entries
                    // added in the loop.
                    strSeperator = DBConnection.GenerateColumnValuesForTransactionLog(strSeperator, batchID, EnumTransactionType.Main(TransactionType.Header), usedChannel, StartTime, EndTime, globalInformation);
                    #endregion
                } catch (Exception ex) {
                    CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, paymentXml);
                    throw ex;
                }

                #region Create PmlInfo, Dbtr information etc.
                // Each Betaling yields one PmtInf containing one CdtTrfTxInf. Each section below
                // has its own try block, whose handler receives the failing Betaling and then
                // rethrows, so the first bad payment stops the whole conversion.
                foreach (XmlNode nextNode in itemInformation) {
                    // Betalingsmetode must exist on each payment. Its text is used both as PmtMtd
                    // and to choose the TRF- and CHK-specific branches below.
                    string paymentMethod = nextNode.SelectSingleNode("Betalingsmetode").InnerText;
                    xmlTemp = nextNode;

                    // Kanal and Kanal2 are optional. An absent element becomes an empty string,
                    // which matches none of the channel codes tested later.
                    var channell = xmlTemp["Kanal"] != null ? xmlTemp["Kanal"].InnerText : string.Empty;
                    var channell2 = xmlTemp["Kanal2"] != null ? xmlTemp["Kanal2"].InnerText : string.Empty;

                    Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    XmlElement xmlPmtInfElem = sepaXmlDoc.CreateElement("PmtInf");
                    // The three flags are set from the channel codes before any account data is
                    // built. Later they decide whether CdtrAgt is written, how CdtrAcct is
                    // identified and whether structured remittance info is added.
                    bool isValkVKC = false;
                    bool isInvoiceIN = false;
                    bool channellBGNR = false;

                    try {
                        #region Create PmtInf

                        // TekniskReference is used here as PmtInfId and again as EndToEndId, so
                        // both carry the same value.
                        xmlPmtInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", xmlTemp["TekniskReference"].InnerText));
                        xmlPmtInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", paymentMethod));

                        // isValkVKC is set when Kanal is one of the seven listed codes, compared
                        // case-insensitively.
                        if (channell.Equals("01", StringComparison.OrdinalIgnoreCase) || channell.Equals("04", StringComparison.OrdinalIgnoreCase) || channell.Equals("15", StringComparison.OrdinalIgnoreCase) || channell.Equals("41", StringComparison.OrdinalIgnoreCase) || channell.Equals("71", StringComparison.OrdinalIgnoreCase) || channell.Equals("73", StringComparison.OrdinalIgnoreCase) || channell.Equals("75", StringComparison.OrdinalIgnoreCase)) {
                            isValkVKC = true;
                        }
                        // isInvoiceIN is set for the five listed Kanal2 codes. These payments
                        // later get LclInstrm ONCL, a CdtrAcct built from type-specific numbers,
                        // and no CdtrAgt.
                        if (channell2.Equals("NKC", StringComparison.OrdinalIgnoreCase) || 
                            channell2.Equals("NKV", StringComparison.OrdinalIgnoreCase) || 
                            channell2.Equals("NKP", StringComparison.OrdinalIgnoreCase) || 
                            channell2.Equals("NKR", StringComparison.OrdinalIgnoreCase) || 
                            channell2.Equals("NKS", StringComparison.OrdinalIgnoreCase)) {
                            isInvoiceIN = true;                            
                        }
                        if (channell.Equals("BGNR", StringComparison.OrdinalIgnoreCase)) {
                            channellBGNR = true;
                        }
                        #region "PaymentTypeInformation"
                        // PmtTpInf children are appended in the order InstrPrty, SvcLvl,
                        // LclInstrm, CtgyPurp, the sequence the pain.001 schema expects. PmtTpInf
                        // is attached even if it ends up empty, for example a CHK payment with a
                        // Kanal other than HIGH, SEPA or CASH and no Kanal2.
                        XmlElement xmlPmtTpInfElem = sepaXmlDoc.CreateElement("PmtTpInf");
                        
                        if (channell.Equals("HIGH", StringComparison.OrdinalIgnoreCase)) {
                            xmlPmtTpInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "HIGH"));
                        }

                        // SEPA gets service level SEPA. Otherwise a service level is written for
                        // every non-CHK payment, and for CHK only when Kanal is CASH: URGP or
                        // SDURGP map to URGP, anything else to NURG. A TRF with Kanal 04 gets
                        // NURG; one with Kanal HIGH gets both InstrPrty HIGH and NURG.
                        if (channell.Equals("SEPA", StringComparison.OrdinalIgnoreCase)) {
                            XmlElement xmlSvcLvlElem = sepaXmlDoc.CreateElement("SvcLvl");
                            xmlSvcLvlElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                            xmlPmtTpInfElem.AppendChild(xmlSvcLvlElem);
                        }
                        else if (paymentMethod != "CHK" || channell.Equals("CASH", StringComparison.OrdinalIgnoreCase)) {
                            XmlElement xmlSvcLvlElem = sepaXmlDoc.CreateElement("SvcLvl");
                            if (channell.Equals("URGP", StringComparison.OrdinalIgnoreCase) || channell.Equals("SDURGP", StringComparison.OrdinalIgnoreCase)) {
                                xmlSvcLvlElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                            }
                            else {
                                xmlSvcLvlElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            }
                            xmlPmtTpInfElem.AppendChild(xmlSvcLvlElem);
                        }

                        // A non-empty Kanal2 becomes the local instrument code as it is, except
                        // for the five invoice codes, which are all sent as ONCL.
                        if (!string.IsNullOrEmpty(channell2)) {
                            if (!isInvoiceIN) {
                                XmlElement xmlLclInstrmElem = sepaXmlDoc.CreateElement("LclInstrm");
                                xmlLclInstrmElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", channell2));
                                xmlPmtTpInfElem.AppendChild(xmlLclInstrmElem);
                            } else {
                                XmlElement xmlLclInstrmElem = sepaXmlDoc.CreateElement("LclInstrm");
                                xmlLclInstrmElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                xmlPmtTpInfElem.AppendChild(xmlLclInstrmElem);
                            }
                        }

                        // Kanal2 IN also gets category purpose SUPP, in addition to the LclInstrm
                        // Cd IN written just above.
                        if (channell2.Equals("IN", StringComparison.OrdinalIgnoreCase)) {
                            XmlElement xmlCtgyPurpElem2 = sepaXmlDoc.CreateElement("CtgyPurp");
                            xmlCtgyPurpElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                            xmlPmtTpInfElem.AppendChild(xmlCtgyPurpElem2);
                        }

                        xmlPmtInfElem.AppendChild(xmlPmtTpInfElem);

                        #endregion

                        // Betalingsdato is required and passes through CommonTools.FormatDate.
                        xmlPmtInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(xmlTemp["Betalingsdato"].InnerText)));
                        #endregion
                    } catch (Exception ex) {
                        CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, nextNode);
                        throw ex;
                    }

                    #region CreateDebtor Information

                    try {

                        #region Create Dbtr
                        XmlElement xmlDbtrElem = sepaXmlDoc.CreateElement("Dbtr");
                        // Firmanavn is required and becomes the debtor name.
                        xmlDbtrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xmlTemp["Firmanavn"].InnerText));

                        XmlElement xmlPstlAdrElem = sepaXmlDoc.CreateElement("PstlAdr");
                        // Only the combination of Kanal 53, Kanal2 IN and method TRF gets a
                        // structured debtor address; every other payment's debtor PstlAdr holds
                        // just Ctry.
                        if (channell.Equals("53", StringComparison.OrdinalIgnoreCase) && channell2.Equals("IN", StringComparison.OrdinalIgnoreCase) && paymentMethod.Equals("TRF", StringComparison.OrdinalIgnoreCase)) {                            
                            // These queries start with //, so they search the whole input document
                            // rather than only this GrpHdr, and the first match wins.
                            XmlNode groupHeader = globalInformation.SelectSingleNode("//GrpHdr");
                            if (groupHeader != null) {
                                string firmAdresseSamlet = string.Empty;
                                string firmaStrtNm = string.Empty;
                                string firmaBldgNb = string.Empty;
                                // FirmaAdresse is preferred, with FirmaAdresse2 as the fallback.
                                // The chosen text is split by CommonTools.SplitAddress into street
                                // and building number, and each part is written only if non-empty.
                                XmlNode xmlNode = groupHeader.SelectSingleNode("//FirmaAdresse");
                                if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText)) {
                                    firmAdresseSamlet = xmlNode.InnerText;
                                } else {
                                    xmlNode = groupHeader.SelectSingleNode("//FirmaAdresse2");
                                    if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText)) {
                                        firmAdresseSamlet = xmlNode.InnerText;
                                    }
                                }                                

                                if (!string.IsNullOrEmpty(firmAdresseSamlet)) {
                                    CommonTools.SplitAddress(firmAdresseSamlet, ref firmaStrtNm, ref firmaBldgNb);
                                }
                                if (!string.IsNullOrEmpty(firmaStrtNm)) {
                                    xmlPstlAdrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "StrtNm", firmaStrtNm));
                                }
                                if (!string.IsNullOrEmpty(firmaBldgNb)) {
                                    xmlPstlAdrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BldgNb", firmaBldgNb));
                                }

                                // Postal code and town are added only when present and non-empty.
                                xmlNode = groupHeader.SelectSingleNode("//FirmaPostnr");
                                if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText)) {
                                    xmlPstlAdrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", xmlNode.InnerText));
                                }
                                xmlNode = groupHeader.SelectSingleNode("//FirmaBy");
                                if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText)) {
                                    xmlPstlAdrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", xmlNode.InnerText));
                                }
                            }
                        }

                        // Ctry is always written, from Afsenderlandekode, which must exist. It
                        // follows any street, building, postcode and town already added.
                        xmlPstlAdrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xmlTemp["Afsenderlandekode"].InnerText));

                        xmlDbtrElem.AppendChild(xmlPstlAdrElem);
                        xmlPmtInfElem.AppendChild(xmlDbtrElem);
                        #endregion
                    } catch (Exception ex) {
                        CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, nextNode);
                        throw ex;
                    }

                    try {
                        #region Create Debtor Account Information
                        XmlElement xmlDbtrAcctElem = sepaXmlDoc.CreateElement("DbtrAcct");

                        XmlElement xmlTempElem2 = sepaXmlDoc.CreateElement("Id");

                        // An empty Afsenderbankiban switches to a BBAN made by concatenating
                        // Afsenderbankregnr and Afsenderbankkontonr with no separator; 1234 and
                        // 567890 give 1234567890. Otherwise the IBAN is used on its own.
                        if (xmlTemp["Afsenderbankiban"].InnerText == "") {
                            XmlElement xmlTempElem3 = sepaXmlDoc.CreateElement("Othr");
                            xmlTempElem3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlTemp["Afsenderbankregnr"].InnerText + xmlTemp["Afsenderbankkontonr"].InnerText));

                            XmlElement xmlTempElem4 = sepaXmlDoc.CreateElement("SchmeNm");
                            xmlTempElem4.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                            xmlTempElem3.AppendChild(xmlTempElem4);

                            xmlTempElem2.AppendChild(xmlTempElem3);
                        }
                        else {
                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", xmlTemp["Afsenderbankiban"].InnerText));
                        }
                        xmlDbtrAcctElem.AppendChild(xmlTempElem2);   
                        
                        // Afsenderbankvaluta must exist and is written as the debtor account
                        // currency.
                        xmlDbtrAcctElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", xmlTemp["Afsenderbankvaluta"].InnerText));

                        xmlPmtInfElem.AppendChild(xmlDbtrAcctElem);

                        #endregion
                    } catch (Exception ex) {
                        CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, nextNode);
                        throw ex;
                    }

                    try {
                        #region Create Debtor Agent Information
                        XmlElement xmlDbtrAgtElem = sepaXmlDoc.CreateElement("DbtrAgt");

                        XmlElement xmlTempElem2 = sepaXmlDoc.CreateElement("FinInstnId");
                        // FinInstnId is always written, but BIC is added only for a non-empty
                        // Afsenderbankswift, so DbtrAgt can hold an empty FinInstnId.
                        if (!string.IsNullOrEmpty(xmlTemp["Afsenderbankswift"].InnerText)) {
                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", xmlTemp["Afsenderbankswift"].InnerText));
                        }
                        xmlDbtrAgtElem.AppendChild(xmlTempElem2);

                        xmlPmtInfElem.AppendChild(xmlDbtrAgtElem);
                        #endregion
                    } catch (Exception ex) {
                        CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, nextNode);
                        throw ex;
                    }
                    #endregion

                    #region CreateTransaction Information
                    //Start CdtTrfTxInf
                    XmlElement xmlCdtTrfTxInfElem = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                    // CdtTrfTxInf is created before this block and filled across the following
                    // sections. It is attached to PmtInf only in the remittance section.
                    try {
                        // The single & evaluates both operands, so Afsender1 is read for every
                        // payment and must exist even when Kanal is not 01, 41 or 73. UltmtDbtr is
                        // attached to PmtInf, not to CdtTrfTxInf, and only for those three
                        // channels with a non-empty Afsender1.
                        if ((channell.Equals("01", StringComparison.OrdinalIgnoreCase) || channell.Equals("41", StringComparison.OrdinalIgnoreCase) || channell.Equals("73", StringComparison.OrdinalIgnoreCase)) & xmlTemp["Afsender1"].InnerText != "") {
                            XmlElement xmlTemp2 = sepaXmlDoc.CreateElement("UltmtDbtr");
                            xmlTemp2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xmlTemp["Afsender1"].InnerText));

                            XmlElement xmlTemp3 = sepaXmlDoc.CreateElement("PstlAdr");
                            // Afsender3 is split into whatever StrtNm and BldgNb elements
                            // SplitAddress leaves in the two ref variables. Postcode, town and
                            // country are then appended unconditionally, even when empty.
                            if (xmlTemp["Afsender3"].InnerText != "") {
                                XmlElement xmlStrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                XmlElement xmlBldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                CommonTools.SplitAddress(xmlTemp["Afsender3"].InnerText, ref xmlStrtNm, ref xmlBldgNb);

                                xmlTemp3.AppendChild(xmlStrtNm);
                                xmlTemp3.AppendChild(xmlBldgNb);
                            }
                            
                            xmlTemp3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", xmlTemp["Afsenderpostnr"].InnerText));
                            xmlTemp3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", xmlTemp["Afsenderby"].InnerText));
                            xmlTemp3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xmlTemp["Afsenderlandekode"].InnerText));
                            
                            xmlTemp2.AppendChild(xmlTemp3);
                            xmlPmtInfElem.AppendChild(xmlTemp2);
                        }
                        // ChrgBr is written at PmtInf level, after any UltmtDbtr, and only when
                        // Omkostningskode1 is non-empty; the element must still exist.
                        if (xmlTemp["Omkostningskode1"].InnerText != "") {
                            xmlPmtInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", xmlTemp["Omkostningskode1"].InnerText));
                        }
                        
                        XmlElement xmlTempElem2 = sepaXmlDoc.CreateElement("PmtId");
                        // InstrId is Afsenderreference, and EndToEndId repeats TekniskReference.
                        xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", xmlTemp["Afsenderreference"].InnerText));
                        xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", xmlTemp["TekniskReference"].InnerText));

                        xmlCdtTrfTxInfElem.AppendChild(xmlTempElem2);

                        XmlElement xmlTempElem3 = sepaXmlDoc.CreateElement("Amt");
                        // An empty Modvaerdivalutakode gives InstdAmt in Valutakode. Otherwise the
                        // amount goes into EqvtAmt/Amt in Valutakode, with CcyOfTrf set to
                        // Modvaerdivalutakode. In both cases Belob is converted by
                        // CommonTools.GetAmount.
                        if (xmlTemp["Modvaerdivalutakode"].InnerText == "") {
                            XmlElement xmlInstdAmtElem = sepaXmlDoc.CreateElement("InstdAmt");
                            xmlInstdAmtElem.InnerText = CommonTools.GetAmount(xmlTemp["Belob"].InnerText);
                            xmlInstdAmtElem.SetAttribute("Ccy", xmlTemp["Valutakode"].InnerText);

                            xmlTempElem3.AppendChild(xmlInstdAmtElem);
                            xmlCdtTrfTxInfElem.AppendChild(xmlTempElem3);
                        }
                        else {
                            XmlElement xmlTempElem4 = sepaXmlDoc.CreateElement("EqvtAmt");

                            XmlElement xmlTempElem5 = sepaXmlDoc.CreateElement("Amt");
                            xmlTempElem5.InnerText = CommonTools.GetAmount(xmlTemp["Belob"].InnerText);
                            xmlTempElem5.SetAttribute("Ccy", xmlTemp["Valutakode"].InnerText);
                            xmlTempElem4.AppendChild(xmlTempElem5);

                            xmlTempElem4.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", xmlTemp["Modvaerdivalutakode"].InnerText));
                            xmlTempElem3.AppendChild(xmlTempElem4);
                            xmlCdtTrfTxInfElem.AppendChild(xmlTempElem3);
                        }

                        // Exchange-rate info is added only when Kurstype is non-empty. CtrctId is
                        // added when Kursaftalenummer is also non-empty; Kursaftalenummer is read
                        // only inside this branch.
                        if (xmlTemp["Kurstype"].InnerText != "") {
                            XmlElement xmlXchgRateInfElem = sepaXmlDoc.CreateElement("XchgRateInf");
                            if (xmlTemp["Kurstype"].InnerText != "") {
                                xmlXchgRateInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", xmlTemp["Kurstype"].InnerText));
                            }
                            if (xmlTemp["Kursaftalenummer"].InnerText != "") {
                                xmlXchgRateInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", xmlTemp["Kursaftalenummer"].InnerText));
                            }
                            xmlCdtTrfTxInfElem.AppendChild(xmlXchgRateInfElem);
                        }
                        // Cheque payments get ChqTp BCHQ. Unless Kanal is CASH, Kanal becomes the
                        // delivery method code and a non-empty Kanal2 becomes FrmsCd. For Kanal
                        // PUDB with sender bank country DK, Afsenderbankregnr is used as PrtLctn.
                        if (paymentMethod == "CHK") {
                            XmlElement xmlChqInstrElem = sepaXmlDoc.CreateElement("ChqInstr");
                            xmlChqInstrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                            if (!channell.Equals("CASH", StringComparison.OrdinalIgnoreCase)) {
                                XmlElement xmlDlvryMtdElem = sepaXmlDoc.CreateElement("DlvryMtd");
                                xmlDlvryMtdElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", channell));

                                xmlChqInstrElem.AppendChild(xmlDlvryMtdElem);

                                if (!string.IsNullOrEmpty(channell2)) {
                                    xmlChqInstrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", channell2));
                                }

                                if (channell.Equals("PUDB", StringComparison.OrdinalIgnoreCase) && xmlTemp["Afsenderbanklandekode"].InnerText == "DK") {
                                    xmlChqInstrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", xmlTemp["Afsenderbankregnr"].InnerText));
                                }
                            }

                            xmlCdtTrfTxInfElem.AppendChild(xmlChqInstrElem);
                        }
                    } catch (Exception ex) {
                        CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, nextNode);
                        throw ex;
                    }
                    #endregion

                    #region Creditor Agent Information
                    try {
                        // CdtrAgt is considered only for TRF payments outside the seven flagged
                        // channels, the five invoice codes and BGNR. BIC is preferred. Without it,
                        // a non-empty Modtagerbanknummer yields a clearing-system member id whose
                        // system code is Modtagerbankkode. With neither, no CdtrAgt is written.
                        if (paymentMethod == "TRF" && !isValkVKC && !isInvoiceIN && !channellBGNR) {
                            XmlElement xmlCdtrAgtElem = sepaXmlDoc.CreateElement("CdtrAgt");
                            XmlElement xmlTempElem = sepaXmlDoc.CreateElement("FinInstnId");
                            if (xmlTemp["Modtagerbankswift"].InnerText != "") {
                                xmlTempElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", xmlTemp["Modtagerbankswift"].InnerText));
                            }
                            else if (xmlTemp["Modtagerbanknummer"].InnerText != "") {
                                XmlElement xmlTempElem2 = sepaXmlDoc.CreateElement("ClrSysMmbId");

                                XmlElement xmlTempElem3 = sepaXmlDoc.CreateElement("ClrSysId");
                                xmlTempElem3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", xmlTemp["Modtagerbankkode"].InnerText));
                                xmlTempElem2.AppendChild(xmlTempElem3);
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", xmlTemp["Modtagerbanknummer"].InnerText));
                                xmlTempElem.AppendChild(xmlTempElem2);
                            }

                            // The HasChildNodes checks keep an empty FinInstnId or CdtrAgt out of
                            // the output.
                            if (xmlTempElem.HasChildNodes) {
                                xmlCdtrAgtElem.AppendChild(xmlTempElem);
                            }
                            if (xmlCdtrAgtElem.HasChildNodes) {
                                xmlCdtTrfTxInfElem.AppendChild(xmlCdtrAgtElem);
                            }
                        }
                    } catch (Exception ex) {
                        CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, nextNode);
                        throw ex;
                    }


                    #endregion

                    #region Creditor Information
                    try {
                        XmlElement xmlCdtrElem = sepaXmlDoc.CreateElement("Cdtr");

                        // Modtagernavn is required and becomes the creditor name. The postal
                        // address layout then depends on the method, the receiver country and the
                        // channel.
                        xmlCdtrElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xmlTemp["Modtagernavn"].InnerText));
                        XmlElement xmlTempElem2 = sepaXmlDoc.CreateElement("PstlAdr");

                        // Cheques to DK split Modtageradresse into street and building number,
                        // then add postcode, town and country. NO adds postcode, town, country and
                        // the whole address as one AdrLine. Any other country gets Ctry plus two
                        // AdrLine elements: the address, then postcode and town joined by a space,
                        // so 1000 and Town give '1000 Town'.
                        if (paymentMethod == "CHK") {
                            if (xmlTemp["Modtagerlandekode"].InnerText == "DK") {
                                if (xmlTemp["Modtageradresse"]?.InnerText != "") {
                                    XmlElement xmlStrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm",  "");
                                    XmlElement xmlBldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                    CommonTools.SplitAddress(xmlTemp["Modtageradresse"].InnerText, ref xmlStrtNm, ref xmlBldgNb);

                                    xmlTempElem2.AppendChild(xmlStrtNm);
                                    xmlTempElem2.AppendChild(xmlBldgNb);
                                }

                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", xmlTemp["Modtagerpostnr"].InnerText));
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", xmlTemp["Modtagerby"].InnerText));
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xmlTemp["Modtagerlandekode"].InnerText));
                            }
                            else if (xmlTemp["Modtagerlandekode"].InnerText == "NO") {
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", xmlTemp["Modtagerpostnr"].InnerText));
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", xmlTemp["Modtagerby"].InnerText));
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xmlTemp["Modtagerlandekode"].InnerText));
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", xmlTemp["Modtageradresse"].InnerText));

                            } else {
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xmlTemp["Modtagerlandekode"].InnerText));
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", xmlTemp["Modtageradresse"].InnerText));
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", xmlTemp["Modtagerpostnr"].InnerText + " " + xmlTemp["Modtagerby"].InnerText));
                            }
                        }
                        else if (channell.Equals("BGNR", StringComparison.OrdinalIgnoreCase)) {
                            // BGNR transfers get postcode, town, country and the address as a
                            // single AdrLine, each written even when empty.
                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", xmlTemp["Modtagerpostnr"].InnerText));
                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", xmlTemp["Modtagerby"].InnerText));
                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xmlTemp["Modtagerlandekode"].InnerText));
                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", xmlTemp["Modtageradresse"].InnerText));
                        }
                        else {
                            // For the remaining payments, a structured street, building, postcode
                            // and town are built only when Modtageradresse is non-empty and
                            // neither Kanal SEPA nor Kanal2 IN applies. Postcode and town are then
                            // each added only if non-empty.
                            if (xmlTemp["Modtageradresse"] != null && !string.IsNullOrEmpty(xmlTemp["Modtageradresse"].InnerText) && !channell.Equals("SEPA", StringComparison.OrdinalIgnoreCase) && !channell2.Equals("IN", StringComparison.OrdinalIgnoreCase)) {
                                XmlElement xmlStrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                XmlElement xmlBldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                CommonTools.SplitAddress(xmlTemp["Modtageradresse"].InnerText, ref xmlStrtNm, ref xmlBldgNb);
                                xmlTempElem2.AppendChild(xmlStrtNm);
                                xmlTempElem2.AppendChild(xmlBldgNb);

                                if (xmlTemp["Modtagerpostnr"] != null && !string.IsNullOrEmpty(xmlTemp["Modtagerpostnr"].InnerText)) {
                                    xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", xmlTemp["Modtagerpostnr"].InnerText));
                                }
                                if (xmlTemp["Modtagerby"] != null && !string.IsNullOrEmpty(xmlTemp["Modtagerby"].InnerText)) {
                                    xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", xmlTemp["Modtagerby"].InnerText));
                                }
                            }
                            // Ctry follows any structured parts and is added only when
                            // Modtagerlandekode is present and non-empty.
                            if (xmlTemp["Modtagerlandekode"] != null && !string.IsNullOrEmpty(xmlTemp["Modtagerlandekode"].InnerText)) {
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xmlTemp["Modtagerlandekode"].InnerText));
                            }
                            // SEPA and IN payments instead get one AdrLine of address, postcode
                            // and town concatenated without separators, cut to 70 characters, the
                            // pain.001 AdrLine limit. 'Main St 5', '1000' and 'Town' give 'Main St
                            // 51000Town'. If all three are empty, no AdrLine is written.
                            if (channell.Equals("SEPA", StringComparison.OrdinalIgnoreCase) || channell2.Equals("IN", StringComparison.OrdinalIgnoreCase)) {
                                string addrLine = string.Empty;
                                if (xmlTemp["Modtageradresse"] != null && !string.IsNullOrEmpty(xmlTemp["Modtageradresse"].InnerText)) {
                                    addrLine = addrLine + xmlTemp["Modtageradresse"].InnerText;
                                }
                                if (xmlTemp["Modtagerpostnr"] != null && !string.IsNullOrEmpty(xmlTemp["Modtagerpostnr"].InnerText)) {
                                    addrLine = addrLine + xmlTemp["Modtagerpostnr"].InnerText;
                                }
                                if (xmlTemp["Modtagerby"] != null && !string.IsNullOrEmpty(xmlTemp["Modtagerby"].InnerText)) {
                                    addrLine = addrLine + xmlTemp["Modtagerby"].InnerText;
                                }
                                if (!string.IsNullOrEmpty(addrLine)) {
                                    xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", addrLine.Length > 70 ? addrLine.Substring(0, 70) : addrLine));
                                }
                            }
                                
                        }
                        // PstlAdr is attached even if no part was added to it.
                        xmlCdtrElem.AppendChild(xmlTempElem2);

                        xmlCdtTrfTxInfElem.AppendChild(xmlCdtrElem);
                    } catch (Exception ex) {
                        CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, nextNode);
                        throw ex;
                    }
                    #endregion

                    #region Creditor Account Information
                    try {
                        // A creditor account is written only for TRF payments; cheques carry none.
                        if (paymentMethod == "TRF") {
                            // Flagged channels and invoice codes identify the creditor through
                            // Othr rather than through an IBAN or BBAN.
                            if (isValkVKC || isInvoiceIN) {
                                XmlElement xmlCdtrAcctElem = sepaXmlDoc.CreateElement("CdtrAcct");

                                XmlElement xmlTempElem = sepaXmlDoc.CreateElement("Id");

                                XmlElement xmlTempElem2 = sepaXmlDoc.CreateElement("Othr");
                                if (isInvoiceIN) {
                                    // The invoice code picks the Othr/Id number: NKC takes CPRnr
                                    // and NKV Modtagernummer. NKP joins Modtagernummer and Pnr
                                    // with '/', NKR joins Modtagernummer and SEnr with '/', and
                                    // NKS takes SEnr. The elements named in the chosen case must
                                    // exist, and the code itself is then written as the
                                    // proprietary scheme name.
                                    switch (channell2) {
                                        case "NKC":
                                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlTemp["CPRnr"].InnerText));
                                            xmlTempElem.AppendChild(xmlTempElem2);
                                            break;
                                        case "NKV":
                                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlTemp["Modtagernummer"].InnerText));
                                            xmlTempElem.AppendChild(xmlTempElem2);
                                            break;
                                        case "NKP":
                                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlTemp["Modtagernummer"].InnerText + "/" + xmlTemp["Pnr"].InnerText));
                                            xmlTempElem.AppendChild(xmlTempElem2);
                                            break;
                                        case "NKR":
                                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlTemp["Modtagernummer"].InnerText + "/" + xmlTemp["SEnr"].InnerText));
                                            xmlTempElem.AppendChild(xmlTempElem2);
                                            break;
                                        case "NKS":
                                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlTemp["SEnr"].InnerText));
                                            xmlTempElem.AppendChild(xmlTempElem2);
                                            break;

                                    }
                                    XmlElement xmlSchmeNmElem = sepaXmlDoc.CreateElement("SchmeNm");
                                    xmlSchmeNmElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", channell2));
                                    xmlTempElem2.AppendChild(xmlSchmeNmElem);

                                    xmlCdtrAcctElem.AppendChild(xmlTempElem);
                                    xmlCdtTrfTxInfElem.AppendChild(xmlCdtrAcctElem);
                                }
                                else {
                                    // The seven flagged channels use Kreditornummer as Othr/Id,
                                    // with proprietary scheme OCR.
                                    xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlTemp["Kreditornummer"].InnerText));
                                    xmlTempElem.AppendChild(xmlTempElem2);
                                    XmlElement xmlTempElem3 = sepaXmlDoc.CreateElement("SchmeNm");
                                    xmlTempElem3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                    xmlTempElem2.AppendChild(xmlTempElem3);

                                    xmlCdtrAcctElem.AppendChild(xmlTempElem);
                                    xmlCdtTrfTxInfElem.AppendChild(xmlCdtrAcctElem);
                                }
                            }
                            else {
                                XmlElement xmlCdtrAcctElem = sepaXmlDoc.CreateElement("CdtrAcct");

                                XmlElement xmlTempElem = sepaXmlDoc.CreateElement("Id");
                                // Otherwise a non-empty ModtagerbankIBAN is used as the IBAN.
                                // Without it, BGNR and PGNR use Kreditornummer, with proprietary
                                // scheme BGNR or code BBAN respectively.
                                if (xmlTemp["ModtagerbankIBAN"].InnerText != "") {
                                    xmlTempElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", xmlTemp["ModtagerbankIBAN"].InnerText));
                                }
                                else {
                                    XmlElement xmlTempElem2 = sepaXmlDoc.CreateElement("Othr");
                                    if (channell.Equals("BGNR", StringComparison.OrdinalIgnoreCase) || channell.Equals("PGNR", StringComparison.OrdinalIgnoreCase)) {
                                        xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlTemp["Kreditornummer"].InnerText));
                                        xmlTempElem.AppendChild(xmlTempElem2);

                                        XmlElement xmlTempElem3 = sepaXmlDoc.CreateElement("SchmeNm");
                                        if (channell.Equals("PGNR", StringComparison.OrdinalIgnoreCase)) {
                                            xmlTempElem3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                        }
                                        if (channell.Equals("BGNR", StringComparison.OrdinalIgnoreCase)) {
                                            xmlTempElem3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                                        }
                                        xmlTempElem2.AppendChild(xmlTempElem3);
                                    }
                                    else {
                                        // Other channels without an IBAN concatenate
                                        // Modtagerbankregnr and Modtagerbankkontonr into Othr/Id
                                        // with no separator.
                                        xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlTemp["Modtagerbankregnr"].InnerText + xmlTemp["Modtagerbankkontonr"].InnerText));
                                        xmlTempElem.AppendChild(xmlTempElem2);

                                        XmlElement xmlTempElem3 = sepaXmlDoc.CreateElement("SchmeNm");
                                        if (channell == "01" || channell == "04" || channell == "71" || channell == "73" || channell == "75") {
                                            xmlTempElem3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                        }
                                        else {
                                            xmlTempElem3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                        }
                                        xmlTempElem2.AppendChild(xmlTempElem3);
                                    }
                                }
                                xmlCdtrAcctElem.AppendChild(xmlTempElem);
                                xmlCdtTrfTxInfElem.AppendChild(xmlCdtrAcctElem);

                                // Kanal 53 with Kanal2 IN also sends Kanal as InstrForDbtrAgt,
                                // placed after CdtrAcct.
                                if (channell.Equals("53", StringComparison.OrdinalIgnoreCase) && channell2.Equals("IN", StringComparison.OrdinalIgnoreCase)) {                                    
                                    xmlCdtTrfTxInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrForDbtrAgt", channell));                                    
                                }
                            }
                        }
                    } catch (Exception ex) {
                        CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, nextNode);
                        throw ex;
                    }
                    #endregion

                    #region Remittance Information
                    try {
                        // Modtagerreference must exist. A non-empty value becomes the proprietary
                        // purpose, and for Kanal2 IN it is reused below as the referred document
                        // number.
                        if (xmlTemp["Modtagerreference"].InnerText != "") {
                            XmlElement xmlPurpElem = sepaXmlDoc.CreateElement("Purp");
                            xmlPurpElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", xmlTemp["Modtagerreference"].InnerText));
                            xmlCdtTrfTxInfElem.AppendChild(xmlPurpElem);
                        }

                        XmlElement xmlRmtInfElem = sepaXmlDoc.CreateElement("RmtInf");
                        // Advisering
                        XmlNodeList Tekster = xmlTemp["Advisering"].SelectNodes("Tekst");
                        // Each non-empty Tekst becomes an Ustrd line. An empty one becomes '.'
                        // unless it is the last, so a blank line between texts still produces an
                        // Ustrd. Texts 'A', '' and '' give Ustrd 'A' and '.'; the final empty text
                        // is dropped because i then equals the count. Advisering must exist on
                        // each payment.
                        if (Tekster.Count > 0) {
                            int i = 1;
                            foreach (XmlNode T in Tekster) {
                                if (!string.IsNullOrEmpty(T.InnerText)) {
                                    xmlRmtInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", T.InnerText));
                                } else if (string.IsNullOrEmpty(T.InnerText) && i < Tekster.Count) {
                                    xmlRmtInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));
                                }
                                i++;
                            }
                        }

                        // A structured creditor reference of type SCOR is written for the seven
                        // flagged channels and for Kanal2 SCOR, and Debitoridentifikation must
                        // exist in this branch. Issr ISO is added when Debitoridentifikation is
                        // longer than two characters and starts with uppercase RF.
                        if (isValkVKC || channell2.Equals("SCOR", StringComparison.OrdinalIgnoreCase)) {
                            XmlElement xmlStrdElem = sepaXmlDoc.CreateElement("Strd");

                            XmlElement xmlTempElem = sepaXmlDoc.CreateElement("CdtrRefInf");

                            XmlElement xmlTempElem2 = sepaXmlDoc.CreateElement("Tp");
                            XmlElement xmlTempElem3 = sepaXmlDoc.CreateElement("CdOrPrtry");
                            xmlTempElem3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                            xmlTempElem2.AppendChild(xmlTempElem3);
                            if (xmlTemp["Debitoridentifikation"].InnerText.Length > 2 && xmlTemp["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF")) {
                                xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                            }

                            xmlTempElem.AppendChild(xmlTempElem2);
                            xmlTempElem.AppendChild(xmlTempElem2);
                            // For SCOR the reference is Debitoridentifikation as it is. For
                            // flagged channels it is prefixed with Kanal and '/', so Kanal 71 and
                            // 12345 give 71/12345.
                            if (channell2.Equals("SCOR", StringComparison.OrdinalIgnoreCase)) {
                                xmlTempElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", xmlTemp["Debitoridentifikation"].InnerText));
                            }
                            else {
                                xmlTempElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", channell + "/" + xmlTemp["Debitoridentifikation"].InnerText));
                            }

                            xmlStrdElem.AppendChild(xmlTempElem);

                            xmlRmtInfElem.AppendChild(xmlStrdElem);
                        }
                        else if (channell2.Equals("IN", StringComparison.OrdinalIgnoreCase)) {
                            // Kanal2 IN, when the payment is neither SCOR nor a flagged channel,
                            // gets a referred document of proprietary type DEBI. Its number is
                            // Modtagerreference, or '.' when that is empty.
                            XmlElement xmlStrdElem = sepaXmlDoc.CreateElement("Strd");

                            XmlElement xmlRfrdDocInfElem = sepaXmlDoc.CreateElement("RfrdDocInf");

                            XmlElement xmlTempElem = sepaXmlDoc.CreateElement("Tp");
                            XmlElement xmlTempElem2 = sepaXmlDoc.CreateElement("CdOrPrtry");
                            xmlTempElem2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "DEBI"));
                            xmlTempElem.AppendChild(xmlTempElem2);

                            xmlRfrdDocInfElem.AppendChild(xmlTempElem);

                            if (xmlTemp["Modtagerreference"] != null && !string.IsNullOrEmpty(xmlTemp["Modtagerreference"].InnerText)) {
                                xmlRfrdDocInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", xmlTemp["Modtagerreference"].InnerText));
                            }
                            else {
                                xmlRfrdDocInfElem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", "."));
                            }
                            
                            xmlStrdElem.AppendChild(xmlRfrdDocInfElem);

                            xmlRmtInfElem.AppendChild(xmlStrdElem);
                        }
                        // RmtInf is attached only if at least one Ustrd or Strd was added.
                        if (xmlRmtInfElem.HasChildNodes) {
                            xmlCdtTrfTxInfElem.AppendChild(xmlRmtInfElem);
                        }
                        // CdtTrfTxInf is attached last, after DbtrAgt and the optional UltmtDbtr
                        // and ChrgBr, following the PmtInf element order. The completed PmtInf is
                        // then added to CstmrCdtTrfInitn.
                        xmlPmtInfElem.AppendChild(xmlCdtTrfTxInfElem);
                        //End CdtTrfTxInf
                        xmlElemMain.AppendChild(xmlPmtInfElem);
                        // Appending CstmrCdtTrfInitn again for each payment moves the same node to
                        // the end of the root's children, so the root still holds exactly one.
                        xmlDocumentRoot.AppendChild(xmlElemMain);
                    } catch (Exception ex) {
                        CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, nextNode);
                        throw ex;
                    }
                    #endregion

                    #region Write to SQLDatabase
                    if (nextNode.SelectSingleNode("Betalingsmetode").InnerText != "" &&
                        nextNode.SelectSingleNode("Betalingsmetode") != null) {
                        string paymentMethodAux = nextNode.SelectSingleNode("Betalingsmetode").InnerText;
                    }

                    // Each payment is logged with its own start and end time under the Payment
                    // transaction type. Time and strEndTime are then cleared for the next
                    // iteration.
                    strEndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    strSeperator = DBConnection.GenerateColumnValuesForTransactionLog(strSeperator, batchID, EnumTransactionType.Main(TransactionType.Payment), usedChannel, Time, strEndTime, nextNode);
                    strEndTime = "";
                    Time = "";
                    #endregion
                }
                #endregion
                // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                // The accumulated log is executed only after every payment has been converted and
                // the document read back. An exception anywhere earlier skips this call.
                DBConnection.ExecuteTransactionFromString(strSeperator);
                } catch (Exception) {
                    throw;
                }
                #endregion
            }

            // Returns true both when a document was built and when there were no payments to
            // convert.
            return true; 
        }

        /// <summary>
        /// Replaces resultXml's content with a result root holding one version element of fixed
        /// text. resultXml must be a non-null document instance.
        /// </summary>
        public bool Version(ref System.Xml.XmlDocument resultXml) {
            resultXml.LoadXml("<result><version>Dalrodex BEC ISO20022 Converter " + "2.00.05"+ " (" + "BECISO20022" + ")</version></result>");
            return true;
        }
        #endregion
     }
}
