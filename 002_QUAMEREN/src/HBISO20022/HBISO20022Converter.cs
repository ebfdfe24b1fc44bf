/*
 * Converts ISO 20022 XML in both directions. ConvertAccountStatement reads a camt.053.001.02 bank
 * statement and writes a flat <result> tree of Kontoudtog and Postering elements. ConvertPayment
 * turns a document of Betaling elements into a pain.001.001.03 customer credit transfer
 * initiation. Both methods are explicit IXmlConverter implementations, share no state and write
 * into the ref XmlDocument the caller passes. Formatting and node creation go through CommonTools.
 * ConvertPayment also builds up transaction-log rows through DBConnection and executes them only
 * after every payment has converted.
 */
namespace HBISO20022 {
using System;
using System.Xml;
using System.ComponentModel.Composition;
using System.Xml.XPath;
using QUAMEREN;

    /// <summary>
    /// Exported through MEF under the IXmlConverter contract, with Channel metadata "HBISO20022"
    /// and empty Description and Bank values. The class has no fields, so nothing carries over from
    /// one call to the next. Because the methods are explicit interface implementations, they can
    /// only be called through an IXmlConverter reference.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "HBISO20022")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]

    public class HBISO20022Converter : IXmlConverter{
        /// <summary>
        /// Rebuilds resultXml from scratch as one &lt;result&gt; root holding one Kontoudtog per
        /// Stmt and one Postering per Ntry. Statement values are read with XPath relative to the
        /// Stmt node and entry values relative to the Ntry node, both through the x prefix bound
        /// below. It returns true whenever it finishes. Bad input surfaces as an exception: a wrong
        /// namespace, or a missing CreDtTm, CLBD balance, Acct, Amt with its Ccy attribute, or
        /// entry CdtDbtInd, all of which are read without null checks.
        /// </summary>
        bool IXmlConverter.ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml){
            // Only the camt.053.001.02 namespace on the root element is accepted. Any other
            // version, or a document with no namespace, throws before resultXml is touched, and
            // the exception message includes the namespace that was found.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02"){
                throw new Exception(String.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));
            }
            // XPath 1.0 has no default namespace, so every query below must use the x prefix bound
            // here. An unprefixed path such as "Stmt/Id" would match nothing in a namespaced
            // camt.053 document.
            XmlNamespaceManager manager = new System.Xml.XmlNamespaceManager(accXml.NameTable);
            manager.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");
            // LoadXml discards whatever resultXml held before, so statements are never appended to
            // an earlier result. resultXml itself must already be a non-null document.
            resultXml.LoadXml("<result></result>");
            // An empty namespace URI means every output element is created in no namespace.
            String NSURI = "";
            XmlNode workingNode, targetNode, tmpNode;
            // Find the message ID to be used later
            String MessageId;
            // The .// search starts at the document, so it takes the first MsgId in document
            // order, which is the group header's in a camt.053 message. That same value is copied
            // into the MessageId of every Kontoudtog, and it is written empty when no MsgId
            // exists.
            XmlNode matchingNode = accXml.SelectSingleNode(".//x:MsgId", manager);
            if (matchingNode != null) {
                    MessageId = matchingNode.InnerText;
            } else {
                    MessageId = String.Empty;
            }
            // GetElementsByTagName compares the qualified name, so it finds statements only when
            // they carry no prefix, as in the default-namespace form. A file that writes ns:Stmt
            // yields no statements and an empty <result>.
            XmlNodeList Stmts = accXml.GetElementsByTagName("Stmt");
            foreach (XmlNode stmt in Stmts){
                // Each statement's own account decides the Norwegian-IBAN rule.
                Boolean isNoIban = false;
                // Kontoudtog
                workingNode = resultXml.DocumentElement;
                // Each statement gets its own Kontoudtog under the root. workingNode is then
                // pointed at that Kontoudtog so the statement fields below land inside it.
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", NSURI);
                workingNode.AppendChild(tmpNode);
                workingNode = tmpNode;
                // Kontoudtog/ID
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "ID", NSURI);
                // Optional fields follow one pattern. The element is always created and appended,
                // and it is filled only when the source node exists, so a missing value yields an
                // empty element rather than a missing one.
                if (stmt.SelectSingleNode("x:Id", manager) != null)
                {
                    tmpNode.InnerText = stmt.SelectSingleNode("x:Id", manager).InnerText;
                }
                workingNode.AppendChild(tmpNode);
                // Kontoudtog/Dannelsestidspunkt
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", NSURI);
                // CreDtTm is read without a null check, so a statement lacking it throws here. The
                // raw date-time text is reformatted by CommonTools.FormatAccDate.
                tmpNode.InnerText = CommonTools.FormatAccDate(stmt.SelectSingleNode("x:CreDtTm", manager).InnerText);
                workingNode.AppendChild(tmpNode);
                // Kontoudtog/Regnummer
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", NSURI);
                workingNode.AppendChild(tmpNode);
                // Kontoudtog/Kontonummer
                 tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", NSURI);
                // Othr/Id takes precedence over IBAN. Only an account given as IBAN can set
                // isNoIban: text starting with "NO" in either case marks the statement. That flag
                // later changes where Posteringstekst comes from for all of the statement's
                // entries.
                if (stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", manager) != null){
                    tmpNode.InnerText = stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", manager).InnerText;
                }
                else if (stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", manager) != null) {
                    tmpNode.InnerText = stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", manager).InnerText;
                    if (tmpNode.InnerText.StartsWith("NO", StringComparison.OrdinalIgnoreCase)) {
                        isNoIban = true; 
                    }
                }
                workingNode.AppendChild(tmpNode);
                // Kontoudtog/Kontoidentifikation
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoidentifikation", NSURI);
                // When there is no scheme code, the literal "IBAN" is written. This also happens
                // when the account was given as Othr/Id without SchmeNm/Cd.
                if (stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:SchmeNm/x:Cd", manager) != null){
                    tmpNode.InnerText = stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:SchmeNm/x:Cd", manager).InnerText;
                }
                else {
                    tmpNode.InnerText = "IBAN";
                }
                workingNode.AppendChild(tmpNode);
                // Kontoudtog/Valutakode
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", NSURI);
                // The statement currency comes from Acct/Ccy and stays empty when the account has
                // none.
                if (stmt.SelectSingleNode("x:Acct/x:Ccy", manager) != null){
                    tmpNode.InnerText = stmt.SelectSingleNode("x:Acct/x:Ccy", manager).InnerText;
                }
                workingNode.AppendChild(tmpNode);
                // Kontoudtog/BalanceType
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", NSURI);
                // BalanceType is fixed to CLBD no matter which balances the statement contains.
                tmpNode.InnerText = "CLBD";
                workingNode.AppendChild(tmpNode);
                // Kontoudtog/Startsaldo
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", NSURI);
                // The first query tests that an opening (OPBD) balance exists. The sign then comes
                // from that balance's CdtDbtInd: exactly "CRDT" gives "+" and any other value
                // gives "-". The decimal point becomes a comma, so Amt "1234.56" with DBIT becomes
                // "-1234,56". Without an OPBD balance, Startsaldo stays empty.
                if (stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", manager) != null){
                    if (stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", manager).SelectSingleNode("x:CdtDbtInd", manager).InnerText == "CRDT"){
                        tmpNode.InnerText = "+" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", manager).SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                    }
                    else{
                        tmpNode.InnerText = "-" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", manager).SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                    }
                }
                workingNode.AppendChild(tmpNode);
                // Kontoudtog/Slutsaldo
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", NSURI);
                // The closing (CLBD) balance follows the same rule, so CRDT with Amt "500.00"
                // becomes "+500,00". Without a CLBD balance, Slutsaldo stays empty.
                if (stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", manager) != null){
                    if (stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", manager).SelectSingleNode("x:CdtDbtInd", manager).InnerText == "CRDT"){
                        tmpNode.InnerText = "+" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", manager).SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                    }
                    else {
                        XmlNode bal = stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", manager);
                        tmpNode.InnerText = "-" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", manager).SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                    }
                }
                workingNode.AppendChild(tmpNode);
                // Kontoudtog/CrdDbInd
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", NSURI);
                // CrdDbInd copies the CLBD balance's CdtDbtInd text unchanged, apart from the sign
                // already put on Slutsaldo. This lookup has no existence check, so a statement
                // without a CLBD balance throws here.
                tmpNode.InnerText = stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", manager).SelectSingleNode("x:CdtDbtInd", manager).InnerText;
                workingNode.AppendChild(tmpNode);
                // Kontoudtog/MessageId
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "MessageId", NSURI);
                // The value is the document-wide MsgId found before the statement loop.
                tmpNode.InnerText = MessageId;
                workingNode.AppendChild(tmpNode);
                // Kontoudtog/HeaderIBAN
                tmpNode = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", NSURI);
                // HeaderIBAN repeats the Kontonummer choice (Othr/Id first, then IBAN) but needs
                // Acct itself. With no Acct, the second SelectSingleNode is called on null and
                // throws.
                XmlNode temp = stmt.SelectSingleNode("x:Acct", manager);
                temp = temp.SelectSingleNode("x:Id/x:Othr/x:Id", manager);
                if (temp != null){
          	    tmpNode.InnerText = temp.InnerText;
                } else {
                    temp = stmt.SelectSingleNode("x:Acct", manager);
                    temp = temp.SelectSingleNode("x:Id/x:IBAN", manager);
                    if (temp != null){
                        tmpNode.InnerText = temp.InnerText;
                    }
                }
                workingNode.AppendChild(tmpNode);

                // x:Ntry selects only direct Ntry children of this Stmt, so one statement's
                // entries never appear in another Kontoudtog. Each entry becomes a Postering whose
                // children are appended in a fixed order. Ntry keeps a reference to the Postering
                // so tmpNode can be reused for every child.
                foreach (XmlNode entry in stmt.SelectNodes("x:Ntry", manager)) {
                    // Kontoudtog/Postering
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", NSURI);
                    workingNode.AppendChild(tmpNode);
                    XmlNode Ntry = tmpNode;
                    // Kontoudtog/Postering/Posteringstype
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", NSURI);
                    Ntry.AppendChild(tmpNode);
                    String val = "";
                    // Posteringstype joins the domain, family and sub-family codes with no
                    // separator and skips any that are missing. Codes PMNT, RCDT and ESCT give
                    // "PMNTRCDTESCT"; with only the domain code PMNT the value is "PMNT".
                    if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", manager) != null)
                    {
                        val += entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", manager).InnerText;
                    }
                    if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", manager) != null) {
                        val += entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", manager).InnerText;
                    }
                    if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", manager) != null){
                        val += entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", manager).InnerText;
                    }
                    tmpNode.InnerText = val;

                    // Kontoudtog/Postering/Posteringsdato
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", NSURI);
                    // A plain Dt is preferred over DtTm, and the date stays empty when neither
                    // exists. Rentedato below applies the same rule to the value date.
                    if (entry.SelectSingleNode("x:BookgDt/x:Dt", manager) != null){
                        tmpNode.InnerText = CommonTools.FormatAccDate(entry.SelectSingleNode("x:BookgDt/x:Dt", manager).InnerText);
                    }
                    else if (entry.SelectSingleNode("x:BookgDt/x:DtTm", manager) != null){
                        tmpNode.InnerText = CommonTools.FormatAccDate(entry.SelectSingleNode("x:BookgDt/x:DtTm", manager).InnerText);
                    }
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Rentedato
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", NSURI);
                    if (entry.SelectSingleNode("x:ValDt/x:Dt", manager) != null){
                        tmpNode.InnerText = CommonTools.FormatAccDate(entry.SelectSingleNode("x:ValDt/x:Dt", manager).InnerText);
                    }
                    else if (entry.SelectSingleNode("x:ValDt/x:DtTm", manager) != null){
                        tmpNode.InnerText = CommonTools.FormatAccDate(entry.SelectSingleNode("x:ValDt/x:DtTm", manager).InnerText);
                    }
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Valutakode
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", NSURI);
                    // The currency comes from the Ccy attribute of the entry's Amt, so a missing
                    // Amt or a missing attribute throws.
                    tmpNode.InnerText = entry.SelectSingleNode("x:Amt", manager).Attributes.GetNamedItem("Ccy").InnerText;
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Valutakurs
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", NSURI);
                    // No exchange rate is mapped, so Valutakurs is written empty.
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Belob
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", NSURI);
                    // crdIndicator records whether the entry is a credit; it later chooses which
                    // counterparty name feeds the Posteringstekst fallback. Only the exact text
                    // CRDT counts as a credit, and every other CdtDbtInd is signed as a debit, so
                    // Amt "25.00" with DBIT becomes "-25,00". A missing CdtDbtInd throws.
                    bool crdIndicator = false; 
                    if (entry.SelectSingleNode("x:CdtDbtInd", manager).InnerText == "CRDT") {
                        tmpNode.InnerText = "+" + entry.SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                        crdIndicator = true; 
                    }
                    else{   
                        tmpNode.InnerText = "-" + entry.SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                    }
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Posteringstekst
                    if (!isNoIban) {
                        tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", NSURI);
                        if (entry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", manager) != null){
                            tmpNode.InnerText = entry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", manager).InnerText;
                        }
                        if (tmpNode.InnerText == "" && entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:BkTxCd/x:Prtry/x:Cd", manager) != null){
                            tmpNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:BkTxCd/x:Prtry/x:Cd", manager).InnerText;
                        }
                        if (tmpNode.InnerText == "" && entry.SelectSingleNode("x:AddtlNtryInf", manager) != null) {
                            tmpNode.InnerText = entry.SelectSingleNode("x:AddtlNtryInf", manager).InnerText;
                        }
                        if (String.IsNullOrEmpty(tmpNode.InnerText) && crdIndicator) {
                            XmlNode CdtTxInfo = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", manager);
                            if (CdtTxInfo != null) {
                                tmpNode.InnerText = CdtTxInfo.InnerText;
                            }
                        }
                        if (String.IsNullOrEmpty(tmpNode.InnerText) && !crdIndicator) {
                            XmlNode DbtTxInfo = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", manager);
                            if (DbtTxInfo != null) {
                                tmpNode.InnerText = DbtTxInfo.InnerText;
                            }
                        }
                        Ntry.AppendChild(tmpNode);
                    }
                    // Kontoudtog/Postering/Egenreference
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", NSURI);
                    // Paths through NtryDtls/TxDtls take the first TxDtls of the entry. Any
                    // further transaction details inside a batched entry do not reach these
                    // single-valued fields.
                    if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", manager) != null){
                        tmpNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", manager).InnerText;
                    }
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Afsenderreference
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", NSURI);
                    // Afsenderreference is written empty.
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Bankreference
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", NSURI);
                    // Bankreference takes the entry's AddtlInfInd/MsgNmId when it is present.
                    if (entry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", manager) != null){
                        tmpNode.InnerText = entry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", manager).InnerText;
                    }
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Saldo
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", NSURI);
                    // Saldo and Kontonavn are written empty. Like the other empty elements in this
                    // block, they keep the element set and order of every Postering the same.
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Kontonavn
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/IBAN
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "IBAN", NSURI);
                    // IBAN is always the creditor account's IBAN, whatever the entry's direction.
                    // Kreditornr below takes Othr/Id from that same creditor account.
                    if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", manager) != null){
                        tmpNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", manager).InnerText;
                    }
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Kreditornr
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Kreditornr", NSURI);
                    if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:Othr/x:Id", manager) != null){
                        tmpNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:Othr/x:Id", manager).InnerText;
                    }
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Kortart
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Kortart", NSURI);
                    // Kortart takes the number of the first referred document in the structured
                    // remittance information.
                    if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:RfrdDocInf/x:Nb", manager) != null){
                        tmpNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:RfrdDocInf/x:Nb", manager).InnerText;
                    }
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Modtagernavn
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Modtagernavn", NSURI);
                    // Modtagernavn names the counterparty: the creditor for an entry marked
                    // exactly DBIT, and the debtor for anything else, including CRDT.
                    if (entry.SelectSingleNode("x:CdtDbtInd", manager).InnerText == "DBIT") {
                        if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", manager) != null) {
                            tmpNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", manager).InnerText;
                        }
                    }
                    else {
                        if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", manager) != null){
                            tmpNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", manager).InnerText;
                        }
                    }
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Modtageradresse
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Modtageradresse", NSURI);
                    // adressNode starts as a new, empty Adresse element that is never attached to
                    // anything. If the counterparty side chosen as for Modtagernavn has no postal
                    // address, the loop below sees no children and Modtageradresse stays empty.
                    XmlNode adressNode = resultXml.CreateNode(XmlNodeType.Element, "Adresse", NSURI);
                    if (entry.SelectSingleNode("x:CdtDbtInd", manager).InnerText == "DBIT") {
                        if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:PstlAdr", manager) != null) {
                            adressNode = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:PstlAdr", manager);
                        }
                    }
                    else {   
                        if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:PstlAdr", manager) != null){
                            adressNode = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:PstlAdr", manager);
                        }
                    }
                    // Address parts are joined in source order, each followed by its own
                    // separator, and the trailing separator is kept. StrtNm "Main St", BldgNb "5",
                    // PstCd "1000", TwnNm "Town" and Ctry "DK" give "Main St 5, 1000 Town, DK ".
                    // Name includes any prefix, so only unprefixed source elements match, and
                    // other children are skipped.
                    foreach (XmlNode node in adressNode.ChildNodes){
                        if (node.Name == "StrtNm"){
                            tmpNode.InnerText = tmpNode.InnerText + node.InnerText + " ";
                        }
                        if (node.Name == "BldgNb"){
                            tmpNode.InnerText = tmpNode.InnerText + node.InnerText + ", ";
                        }
                        if (node.Name == "PstCd"){
                            tmpNode.InnerText = tmpNode.InnerText + node.InnerText + " ";
                        }
                        if (node.Name == "TwnNm"){
                            tmpNode.InnerText = tmpNode.InnerText + node.InnerText + ", ";
                        }
                        if (node.Name == "Ctry"){
                            tmpNode.InnerText = tmpNode.InnerText + node.InnerText + " ";
                        }
                        if (node.Name == "AdrLine"){
                            tmpNode.InnerText = tmpNode.InnerText + node.InnerText + " ";
                        }
                    }
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Tilbageforsel
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Indbetaler1
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Indbetaler2
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Indbetaler3
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Indbetaler4
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Indbetaler5
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Debitorident
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", NSURI);
                    // Debitorident takes the first structured creditor reference. All such
                    // references are also copied into Advisering below.
                    if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", manager) != null) {
                        tmpNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", manager).InnerText;
                    }
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Refprimdok
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Meddelelsesnr
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Arkivopl
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Refkode1
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Reftekst1
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Refkode2
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Reftekst2
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Refkode3
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Reftekst3
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Refkode4
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Reftekst4
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Refkode5
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Reftekst5
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Refkode6
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", NSURI);
                    Ntry.AppendChild(tmpNode);
                    // Kontoudtog/Postering/Reftekst6
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", NSURI);
                    Ntry.AppendChild(tmpNode);

                    // Kontoudtog/Postering/Advisering
                    tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", NSURI);
                    Ntry.AppendChild(tmpNode);

                    // AdvisoringNode holds on to Advisering because tmpNode is reused for each
                    // Tekst.
                    XmlNode AdvisoringNode = tmpNode;

                    foreach (XmlNode entryDtl in entry.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", manager)) {
                        // Kontoudtog/Postering/Advisering/Tekst
                        tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", NSURI);
                        tmpNode.InnerText = entryDtl.InnerText;
                        AdvisoringNode.AppendChild(tmpNode);
                    }
                    XmlNodeList addtlTxInf = entry.SelectNodes("x:NtryDtls/x:TxDtls/x:AddtlTxInf", manager);
                    // An index loop is used so the first AddtlTxInf can be recognised.
                    for (int i = 0; i < addtlTxInf.Count; i++) {
                        XmlNode entryDtl = addtlTxInf[i]; 
                        // Kontoudtog/Postering/Advisering/Tekst
                        tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", NSURI);
                        tmpNode.InnerText = entryDtl.InnerText;
                        AdvisoringNode.AppendChild(tmpNode);
                        // For a statement marked by isNoIban, the first AddtlTxInf also becomes
                        // Posteringstekst. That element is appended after Advisering, not in the
                        // slot after Belob used for other accounts.
                        if (isNoIban && i == 0) {
                            // Kontoudtog/Postering/Posteringstekst
                            tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", NSURI);
                            tmpNode.InnerText = entryDtl.InnerText;
                            Ntry.AppendChild(tmpNode);
                        }
                    }

                    // A marked entry with no AddtlTxInf still gets an empty Posteringstekst. As a
                    // result, every Postering carries exactly one Posteringstekst whichever branch
                    // applies.
                    if (addtlTxInf != null && addtlTxInf.Count == 0 && isNoIban) {
                        // Kontoudtog/Postering/Posteringstekst
                        tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", NSURI);
                        tmpNode.InnerText = String.Empty;
                        Ntry.AppendChild(tmpNode);
                    }
                    // For entries not marked DBIT, these debtor address lines also reach
                    // Modtageradresse through the AdrLine case above, so the same text can appear
                    // in both places.
                    foreach (XmlNode entryDtl in entry.SelectNodes("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:PstlAdr/x:AdrLine", manager)) {
                        // Kontoudtog/Postering/Advisering/Tekst
                        tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", NSURI);
                        tmpNode.InnerText = entryDtl.InnerText;
                        AdvisoringNode.AppendChild(tmpNode);
                    }
                    foreach (XmlNode entryDtl in entry.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", manager)){
                        // Kontoudtog/Postering/Advisering/Tekst
                        tmpNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", NSURI);
                        tmpNode.InnerText = entryDtl.InnerText;
                        AdvisoringNode.AppendChild(tmpNode);
                    }
                }
            }
            // This is reached only if no lookup threw, and the converted statements are in
            // resultXml.
            return true;
        }

        /// <summary>
        /// Builds a new pain.001.001.03 document in sepaXmlDoc, with one PmtInf holding a single
        /// CdtTrfTxInf per Betaling, and gathers log rows in commandString. Sections append
        /// children in the sequence order of the pain.001 schema, so moving a section changes the
        /// output order. Each section passes failures to its own CustomExceptionHandler method with
        /// usedChannel and the failing node, then rethrows. Fields read as
        /// payment1["..."].InnerText must exist, or that section throws.
        /// </summary>
        bool IXmlConverter.ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, String usedChannel, Boolean batch = false){
            XmlNodeList paymentNodeList;
            XmlNode payment1, kredit;
            XmlNode root = paymentXml.DocumentElement;
            // GetElementsByTagName finds Betaling at any depth, and the count becomes NbOfTxs.
            // When there are none, sepaXmlDoc is left as passed in and the method still returns
            // true.
            paymentNodeList = paymentXml.GetElementsByTagName("Betaling");

            if (paymentNodeList.Count > 0) {
                //initialize pain 001
                sepaXmlDoc = new XmlDocument();
                // The empty standalone argument gives a declaration with only version and
                // encoding.
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "utf-8", ""));
                sepaXmlDoc.PreserveWhitespace = true;

                XmlElement document = sepaXmlDoc.CreateElement("Document");
                document.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // xmlns is set as an ordinary attribute, so elements made with CreateElement stay
                // in no namespace inside this DOM. Only the serialized text carries the default
                // namespace, which is what the reload after the loop depends on.
                document.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(document);

                String commandString = String.Empty;
                String logDateTime = String.Empty;

                // header is the group MsgId used as the log key, or the fixed text "No message id
                // available" when that MsgId is empty or missing. root["GrpHdr"] must exist,
                // because it is indexed without a check on a line outside every handler.
                String header = (root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "") ? root["GrpHdr"]["MsgId"].InnerText : "No message id available";
               

                // credit (CstmrCdtTrfInitn) receives the GrpHdr first and then one PmtInf per
                // payment.
                XmlElement credit = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                try {
                    String headerDateTime, paymentDateTime;
                    DateTime dt;

                    #region Batch Transaction Information
                    try {
                        dt = DateTime.Now;
                        // These local-clock strings in yyyy-MM-dd HH:mm:ss.fff form only feed the
                        // transaction log. The CreDtTm written into the XML comes from
                        // CommonTools.GetDateTime instead.
                        headerDateTime = dt.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        XmlElement group = sepaXmlDoc.CreateElement("GrpHdr");
                        // A non-empty input MsgId is reused; otherwise CommonTools.GetMsgid
                        // supplies one. The log key above does not use that generated id but its
                        // own fallback text.
                        if (root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            group.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", root["GrpHdr"]["MsgId"].InnerText));
                        }
                        else {
                            group.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        group.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                        // Only the exact text "1" in GrpHdr/Test marks a test message, which adds
                        // Authstn/Cd TEST.
                        if (root["GrpHdr"]["Test"] != null && root["GrpHdr"]["Test"].InnerText == "1")
                        {
                            XmlElement testMessage = sepaXmlDoc.CreateElement("Authstn");
                            testMessage.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "TEST"));
                            group.AppendChild(testMessage);
                        }

                        group.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", paymentNodeList.Count.ToString()));

                        // InitgPty always gets Id/OrgId/Othr with SchmeNm/Cd BANK, while Nm and
                        // Othr/Id are added only when given. Othr/Id is appended before SchmeNm,
                        // so the two stay in schema order.
                        XmlElement initParty = sepaXmlDoc.CreateElement("InitgPty");
                        if (root["GrpHdr"]["InitgPtyNm"] != null && root["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            initParty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", root["GrpHdr"]["InitgPtyNm"].InnerText));
                        }
                        XmlElement id = sepaXmlDoc.CreateElement("Id");
                        initParty.AppendChild(id);
                        XmlElement orgid = sepaXmlDoc.CreateElement("OrgId");
                        id.AppendChild(orgid);
                        XmlElement other = sepaXmlDoc.CreateElement("Othr");
                        if (root["GrpHdr"]["InitgPtyId"] != null && root["GrpHdr"]["InitgPtyId"].InnerText != "")
                        {
                            other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", root["GrpHdr"]["InitgPtyId"].InnerText));
                        }
                        orgid.AppendChild(other);
                        XmlElement schmNm = sepaXmlDoc.CreateElement("SchmeNm");
                        schmNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                        other.AppendChild(schmNm);
                        group.AppendChild(initParty);
                        credit.AppendChild(group);

                        dt = DateTime.Now;
                        paymentDateTime = dt.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        String method;

                        // This reads the first direct Betaling child of the root. If there is
                        // none, or it has no Betalingsmetode, the group-header handler is called
                        // and the conversion stops.
                        if (root["Betaling"]["Betalingsmetode"].InnerText != "" && root["Betaling"]["Betalingsmetode"] != null) {
                            method = root["Betaling"]["Betalingsmetode"].InnerText;
                        }

                        // The header row is the first entry in commandString; payment rows follow
                        // it in order.
                        commandString = DBConnection.GenerateColumnValuesForTransactionLog(commandString, header, EnumTransactionType.Main(TransactionType.Header), usedChannel, headerDateTime, paymentDateTime, root);
                    }
                    catch (Exception e) {
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, e, paymentXml);
                        throw e; //? NOTE: The payment will not be included in the transaction log, if thrown
                    }
                    #endregion

                    // Each payment is handled the same way: classify Kanal, then emit the PmtInf
                    // sections in order. Betalingsmetode is copied as PmtMtd, and the values TRF
                    // and CHK select branches below.
                    foreach (XmlNode node in paymentNodeList) {
                        //find Type
                        String type = node.SelectSingleNode("Betalingsmetode").InnerText;
                        payment1 = node;
                        //first find communicationform, so we know which type of payment we hava
                        String channel = payment1["Kanal"] != null ? payment1["Kanal"].InnerText : String.Empty;
                        String channel2 = payment1["Kanal2"] != null ? payment1["Kanal2"].InnerText : String.Empty;
                        dt = DateTime.Now;
                        paymentDateTime = dt.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        XmlElement paymentSet = sepaXmlDoc.CreateElement("PmtInf");

                        // The flags are derived once from Kanal and reused by the debtor account,
                        // agent, creditor account and remittance sections. BGNRR sets both the
                        // BGNR and BGNRR flags, and PGNRR likewise. The R variants therefore
                        // follow the BGNR and PGNR paths and also receive a structured reference.
                        Boolean isCommunicationChannelAccountNo = false;
                        Boolean isCommunicationChannelBGNR = false;
                        Boolean isCommunicationChannelPGNR = false;
                        Boolean isCommunicationChannelLocalPayment = false;
                        Boolean isCommunicationChannelBGNRR = false;
                        Boolean isCommunicationChannelPGNRR = false;

                        try {
                            paymentSet.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", payment1["TekniskReference"].InnerText));
                            paymentSet.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", type));

                            // Kanal codes 01, 04, 15, 71, 73 and 75 count as local payments. For
                            // these, the creditor account is Kreditornummer under scheme OCR, no
                            // CdtrAgt is written, and the structured reference carries the code as
                            // a prefix.
                            if (channel.Equals("01", StringComparison.OrdinalIgnoreCase) || channel.Equals("04", StringComparison.OrdinalIgnoreCase) ||
                                channel.Equals("15", StringComparison.OrdinalIgnoreCase) || channel.Equals("71", StringComparison.OrdinalIgnoreCase) ||
                                channel.Equals("73", StringComparison.OrdinalIgnoreCase) || channel.Equals("75", StringComparison.OrdinalIgnoreCase)) {
                                    isCommunicationChannelLocalPayment = true;
                            }
                            if (channel.Equals("BGNR", StringComparison.OrdinalIgnoreCase) || channel.Equals("BGNRR", StringComparison.OrdinalIgnoreCase)) {
                                    isCommunicationChannelBGNR = true;
                            }
                            if (channel.Equals("PGNR", StringComparison.OrdinalIgnoreCase) || channel.Equals("PGNRR", StringComparison.OrdinalIgnoreCase)) {
                                    isCommunicationChannelPGNR = true;
                            }
                            if (channel.Equals("ACCT", StringComparison.OrdinalIgnoreCase)) {
                                    isCommunicationChannelAccountNo = true;
                            }
                            if (channel.Equals("BGNRR", StringComparison.OrdinalIgnoreCase)) {
                                isCommunicationChannelBGNRR = true;
                            }
                            if (channel.Equals("PGNRR", StringComparison.OrdinalIgnoreCase)) {
                                isCommunicationChannelPGNRR = true;
                            }

                            XmlElement paymentType = sepaXmlDoc.CreateElement("PmtTpInf");
                            // SEPA gets only SvcLvl SEPA. Any method other than CHK, or Kanal
                            // CASH, gets SvcLvl URGP (for URGP or SDCL) or NURG, plus CtgyPurp
                            // from Kanal2 even when Kanal2 is empty. A CHK payment on any other
                            // channel gets no PmtTpInf.
                            if (channel.Equals("SEPA", StringComparison.OrdinalIgnoreCase)) {
                                XmlElement serviceLevel = sepaXmlDoc.CreateElement("SvcLvl");
                                serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                paymentType.AppendChild(serviceLevel);
                                paymentSet.AppendChild(paymentType);
                            }
                            else if (type != "CHK" || channel.Equals("CASH", StringComparison.OrdinalIgnoreCase)) {
                                XmlElement serviceLevel = sepaXmlDoc.CreateElement("SvcLvl");
                                if (channel.Equals("URGP", StringComparison.OrdinalIgnoreCase) || channel.Equals("SDCL", StringComparison.OrdinalIgnoreCase)) {
                                    serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                else {
                                    serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                }

                                XmlElement categoryPurpose = sepaXmlDoc.CreateElement("CtgyPurp");
                                categoryPurpose.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", channel2));

                                paymentType.AppendChild(serviceLevel);
                                paymentType.AppendChild(categoryPurpose);

                                paymentSet.AppendChild(paymentType);
                            }

                            // PostingDate
                            paymentSet.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(payment1["Betalingsdato"].InnerText)));
                        }
                        catch (Exception e) {
                            // This handler covers PmtInfId, PmtMtd, PmtTpInf and ReqdExctnDt, so
                            // TekniskReference and Betalingsdato must be present.
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, e, node);
                            throw e; //? NOTE: The payment will not be included in the transaction log, if thrown
                        }

                        #region Debtor Information
                        try {
                            XmlElement debtor = sepaXmlDoc.CreateElement("Dbtr");
                            // Dbtr carries only Nm and PstlAdr/Ctry, taken from Firmanavn and
                            // Afsenderlandekode, and both are required.
                            debtor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", payment1["Firmanavn"].InnerText));

                            XmlElement debtorAdresse = sepaXmlDoc.CreateElement("PstlAdr");
                            debtorAdresse.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", payment1["Afsenderlandekode"].InnerText));
                            debtor.AppendChild(debtorAdresse);

                            paymentSet.AppendChild(debtor);
                        }
                        catch (Exception e) {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, e, node);
                            throw e; //? NOTE: The payment will not be included in the transaction log, if thrown
                        }
                        #endregion

                        #region Debtor Account Information
                        try {
                            XmlElement debtorAccount = sepaXmlDoc.CreateElement("DbtrAcct");
                            XmlElement id = sepaXmlDoc.CreateElement("Id");

                            // For BGNR, PGNR and ACCT channels, the debtor account is the bare
                            // Afsenderbankkontonr under scheme BBAN. On other channels, an empty
                            // Afsenderbankiban produces a BBAN from register number and account
                            // number joined directly ("1234" and "5678901" give "12345678901"). A
                            // non-empty Afsenderbankiban is sent as IBAN.
                            if (isCommunicationChannelBGNR || isCommunicationChannelPGNR || isCommunicationChannelAccountNo) {
                                XmlElement Other = sepaXmlDoc.CreateElement("Othr");
                                Other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", payment1["Afsenderbankkontonr"].InnerText));
                                XmlElement SchemeName = sepaXmlDoc.CreateElement("SchmeNm");
                                SchemeName.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                Other.AppendChild(SchemeName);
                                id.AppendChild(Other);
                            }
                            else {
                                if (payment1["Afsenderbankiban"].InnerText == "") {
                                    XmlElement Other = sepaXmlDoc.CreateElement("Othr");
                                    Other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", payment1["Afsenderbankregnr"].InnerText + payment1["Afsenderbankkontonr"].InnerText));
                                    XmlElement SchemeName = sepaXmlDoc.CreateElement("SchmeNm");
                                    SchemeName.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                    Other.AppendChild(SchemeName);
                                    id.AppendChild(Other);
                                }
                                else {
                                    id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", payment1["Afsenderbankiban"].InnerText));
                                }
                            }
                            debtorAccount.AppendChild(id);
                            debtorAccount.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", payment1["Afsenderbankvaluta"].InnerText));

                            paymentSet.AppendChild(debtorAccount);
                        }
                        catch (Exception e) {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, e, node);
                            throw e; //? NOTE: The payment will not be included in the transaction log, if thrown
                        }
                        #endregion

                        #region Debtor Agent
                        try {
                            // The debtor agent uses the same channel split. BGNR, PGNR and ACCT
                            // get a clearing-system member id with the fixed code SESBA and
                            // Afsenderbankregnr; all other channels get a BIC from
                            // Afsenderbankswift plus the bank's country.
                            if (isCommunicationChannelBGNR || isCommunicationChannelPGNR || isCommunicationChannelAccountNo) {
                                XmlElement debtorAgent = sepaXmlDoc.CreateElement("DbtrAgt");
                                XmlElement institutionId = sepaXmlDoc.CreateElement("FinInstnId");
                                XmlElement clearingSystem = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                XmlElement ClearingSystemIdentification = sepaXmlDoc.CreateElement("ClrSysId");
                                ClearingSystemIdentification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SESBA"));

                                clearingSystem.AppendChild(ClearingSystemIdentification);
                                clearingSystem.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", payment1["Afsenderbankregnr"].InnerText));

                                institutionId.AppendChild(clearingSystem);
                                debtorAgent.AppendChild(institutionId);
                                paymentSet.AppendChild(debtorAgent);
                            }
                            else {
                                XmlElement debtorAgent = sepaXmlDoc.CreateElement("DbtrAgt");
                                XmlElement institutionId = sepaXmlDoc.CreateElement("FinInstnId");
                                institutionId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", payment1["Afsenderbankswift"].InnerText));
                                XmlElement postalAdress = sepaXmlDoc.CreateElement("PstlAdr");
                                postalAdress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", payment1["Afsenderbanklandekode"].InnerText));
                                institutionId.AppendChild(postalAdress);
                                debtorAgent.AppendChild(institutionId);
                                paymentSet.AppendChild(debtorAgent);
                            }
                        }
                        catch (Exception e) {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, e, node);
                            throw e; //? NOTE: The payment will not be included in the transaction log, if thrown
                        }
                        #endregion

                        #region Transaction Information
                        // kredit is the single CdtTrfTxInf of this PmtInf. It is filled over the
                        // next sections and attached only after the remittance section.
                        kredit = sepaXmlDoc.CreateElement("CdtTrfTxInf");

                        try {
                            // UltmtDbtr and ChrgBr belong to PmtInf, not kredit; appending them
                            // here places them after DbtrAgt and before CdtTrfTxInf.
                            // Omkostningskode1 must exist even when empty.
                            if (channel.Equals("ZUS", StringComparison.OrdinalIgnoreCase)) {
                                XmlElement ultimateDebtor = sepaXmlDoc.CreateElement("UltmtDbtr");
                                ultimateDebtor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", payment1["Afsender1"].InnerText));

                                paymentSet.AppendChild(ultimateDebtor);
                            }

                            if (payment1["Omkostningskode1"].InnerText != "") {
                                paymentSet.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", payment1["Omkostningskode1"].InnerText));
                            }

                            // InstrId comes from Afsenderreference. TekniskReference serves as
                            // EndToEndId here as well as PmtInfId above.
                            XmlElement paymendId = sepaXmlDoc.CreateElement("PmtId");
                            paymendId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", payment1["Afsenderreference"].InnerText));
                            paymendId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", payment1["TekniskReference"].InnerText));
                            kredit.AppendChild(paymendId);

                            XmlElement amount = sepaXmlDoc.CreateElement("Amt");
                            XmlElement instAmount = sepaXmlDoc.CreateElement("InstdAmt");
                            // Belob passes through CommonTools.GetAmount, and Valutakode goes on
                            // the Ccy attribute.
                            instAmount.InnerText = CommonTools.GetAmount(payment1["Belob"].InnerText);
                            instAmount.SetAttribute("Ccy", payment1["Valutakode"].InnerText);

                            amount.AppendChild(instAmount);
                            kredit.AppendChild(amount);
                            // When Modvaerdivalutakode is set, InstdAmt is removed and replaced by
                            // EqvtAmt, which holds the same amount and currency plus CcyOfTrf.
                            // Appending amount again leaves it where it already is, as kredit's
                            // last child.
                            if (payment1["Modvaerdivalutakode"].InnerText != "") {
                                XmlElement AmoundEquivalence = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement AmountAttr = sepaXmlDoc.CreateElement("Amt");
                                AmountAttr.InnerText = CommonTools.GetAmount(payment1["Belob"].InnerText);
                                AmountAttr.SetAttribute("Ccy", payment1["Valutakode"].InnerText);
                                AmoundEquivalence.AppendChild(AmountAttr);
                                AmoundEquivalence.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", payment1["Modvaerdivalutakode"].InnerText));
                                amount.RemoveChild(instAmount);
                                amount.AppendChild(AmoundEquivalence);
                                kredit.AppendChild(amount);
                            }
                            // Kurstype only decides whether XchgRateInf is written. The rate
                            // itself comes from Kurs through GetAmount, and CtrctId is added when
                            // Kursaftalenummer is set.
                            if (payment1["Kurstype"].InnerText != "") {
                                XmlElement ExchangeRate = sepaXmlDoc.CreateElement("XchgRateInf");
                                if (payment1["Kurstype"].InnerText != "") {
                                    ExchangeRate.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "XchgRate", CommonTools.GetAmount(payment1["Kurs"].InnerText)));
                                }
                                if (payment1["Kursaftalenummer"].InnerText != "")
                                {
                                    ExchangeRate.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", payment1["Kursaftalenummer"].InnerText));
                                }
                                kredit.AppendChild(ExchangeRate);
                            }

                            // Cheque payments get ChqInstr with ChqTp BCHQ.
                            if (type == "CHK") {
                                XmlElement channelReq = sepaXmlDoc.CreateElement("ChqInstr");
                                channelReq.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                                kredit.AppendChild(channelReq);
                            }
                        }
                        catch (Exception e) {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, e, node);
                            throw e; //? NOTE: The payment will not be included in the transaction log, if thrown
                        }
                        #endregion

                        #region Creditor Agent
                        try {
                            // A bank-detail CdtrAgt is written only for TRF payments outside the
                            // local, BGNR/PGNR and ACCT channels. A BIC wins over a
                            // clearing-system id built from Modtagerbankkode and
                            // Modtagerbanknummer. With neither, FinInstnId holds at most the
                            // optional country, or nothing.
                            if (type == "TRF" && !isCommunicationChannelLocalPayment && !isCommunicationChannelBGNR && !isCommunicationChannelPGNR && !isCommunicationChannelAccountNo) {
                                XmlElement creditorAgent = sepaXmlDoc.CreateElement("CdtrAgt");
                                XmlElement institutionId = sepaXmlDoc.CreateElement("FinInstnId");
                                if (payment1["Modtagerbankswift"].InnerText != "") {
                                    institutionId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", payment1["Modtagerbankswift"].InnerText));
                                }
                                else if (payment1["Modtagerbanknummer"].InnerText != "") {
                                    XmlElement clearingSystemMemberId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                    XmlElement clearingSystemId = sepaXmlDoc.CreateElement("ClrSysId");
                                    clearingSystemId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", payment1["Modtagerbankkode"].InnerText));
                                    clearingSystemMemberId.AppendChild(clearingSystemId);
                                    clearingSystemMemberId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", payment1["Modtagerbanknummer"].InnerText));
                                    institutionId.AppendChild(clearingSystemMemberId);
                                }
                                // Modtagerbanklandekode is the only field in this section that may
                                // be missing entirely.
                                if (payment1["Modtagerbanklandekode"] != null && payment1["Modtagerbanklandekode"].InnerText != "") {
                                    XmlElement postalAdress = sepaXmlDoc.CreateElement("PstlAdr");
                                    postalAdress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", payment1["Modtagerbanklandekode"].InnerText));
                                    institutionId.AppendChild(postalAdress);
                                }
                                creditorAgent.AppendChild(institutionId);
                                kredit.AppendChild(creditorAgent);
                            }
                            // BGNR, PGNR and ACCT channels get a SESBA clearing member id whatever
                            // the payment method. The member id is the fixed value 9900 for BGNR,
                            // 9500 for PGNR, or Modtagerbankregnr for ACCT. Kanal holds one value,
                            // so exactly one MmbId is written.
                            if (isCommunicationChannelBGNR || isCommunicationChannelPGNR || isCommunicationChannelAccountNo) {
                                XmlElement creditAgent = sepaXmlDoc.CreateElement("CdtrAgt");
                                XmlElement institutionId = sepaXmlDoc.CreateElement("FinInstnId");
                                XmlElement clearingSystemMemberId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                XmlElement SystemId = sepaXmlDoc.CreateElement("ClrSysId");
                                SystemId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SESBA"));
                                clearingSystemMemberId.AppendChild(SystemId);
                                if (isCommunicationChannelBGNR) {
                                    clearingSystemMemberId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", "9900"));
                                }
                                if (isCommunicationChannelPGNR) {
                                    clearingSystemMemberId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", "9500"));
                                }
                                if (isCommunicationChannelAccountNo) {
                                    clearingSystemMemberId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", payment1["Modtagerbankregnr"].InnerText));
                                }
                                institutionId.AppendChild(clearingSystemMemberId);
                                creditAgent.AppendChild(institutionId);
                                kredit.AppendChild(creditAgent);
                            }
                        }
                        catch (Exception e) {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, e, node);
                            throw e; //? NOTE: The payment will not be included in the transaction log, if thrown
                        }
                        #endregion

                        #region Creditor Information
                        try {
                            // Cdtr gets Nm only when Modtagernavn is non-empty. PstlAdr is
                            // attached even when none of its four parts is set, and
                            // Modtageradresse goes whole into StrtNm. All four source fields must
                            // exist.
                            XmlElement creditor = sepaXmlDoc.CreateElement("Cdtr");
                            if (payment1["Modtagernavn"].InnerText != "") {
                                creditor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", payment1["Modtagernavn"].InnerText));
                            }

                            XmlElement creditorAddress = sepaXmlDoc.CreateElement("PstlAdr");
                            if (payment1["Modtageradresse"].InnerText != "") {
                                creditorAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "StrtNm", payment1["Modtageradresse"].InnerText));
                            }
                            if (payment1["Modtagerpostnr"].InnerText != "") {
                                creditorAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", payment1["Modtagerpostnr"].InnerText));
                            }
                            if (payment1["Modtagerby"].InnerText != "") {
                                creditorAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", payment1["Modtagerby"].InnerText));
                            }
                            if (payment1["Modtagerlandekode"].InnerText != "") {
                                creditorAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", payment1["Modtagerlandekode"].InnerText));
                            }
                            
                            creditor.AppendChild(creditorAddress);
                            kredit.AppendChild(creditor);
                        }
                        catch (Exception e) {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, e, node);
                            throw e; //? NOTE: The payment will not be included in the transaction log, if thrown
                        }
                        #endregion

                        #region Creditor Account
                        try {
                            // CdtrAcct is written for TRF only, so other methods such as CHK carry
                            // no creditor account.
                            if (type == "TRF") {
                                if (isCommunicationChannelLocalPayment) {
                                    XmlElement creditorAccount = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement identification = sepaXmlDoc.CreateElement("Id");
                                    XmlElement other = sepaXmlDoc.CreateElement("Othr");
                                    other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", payment1["Kreditornummer"].InnerText));
                                    identification.AppendChild(other);
                                    XmlElement SchemeName = sepaXmlDoc.CreateElement("SchmeNm");
                                    SchemeName.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                    other.AppendChild(SchemeName);
                                    creditorAccount.AppendChild(identification);
                                    kredit.AppendChild(creditorAccount);
                                }
                                else {
                                    XmlElement creditorAccount = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement identification = sepaXmlDoc.CreateElement("Id");
                                    // Outside local payments, an IBAN wins when given. Without
                                    // one, the BG and PG channels and their R variants send
                                    // Kreditornummer under BBAN for PG or proprietary BGNR for BG.
                                    // ACCT sends Modtagerbankkontonr alone, and any other channel
                                    // joins register and account number under BBAN, so "3000" and
                                    // "12345678" give "300012345678".
                                    if (payment1["ModtagerbankIBAN"].InnerText != "") {
                                        identification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", payment1["ModtagerbankIBAN"].InnerText));
                                    }
                                    else {
                                        XmlElement other = sepaXmlDoc.CreateElement("Othr");
                                        if (channel.Equals("BGNR", StringComparison.OrdinalIgnoreCase) || channel.Equals("PGNR", StringComparison.OrdinalIgnoreCase) || channel.Equals("BGNRR", StringComparison.OrdinalIgnoreCase) || channel.Equals("PGNRR", StringComparison.OrdinalIgnoreCase)) {
                                            other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", payment1["Kreditornummer"].InnerText));
                                            identification.AppendChild(other);
                                            XmlElement shemNm = sepaXmlDoc.CreateElement("SchmeNm");
                                            if (channel.Equals("PGNR", StringComparison.OrdinalIgnoreCase) || channel.Equals("PGNRR", StringComparison.OrdinalIgnoreCase)) {
                                                shemNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                            }
                                            if (channel.Equals("BGNR", StringComparison.OrdinalIgnoreCase) || channel.Equals("BGNRR", StringComparison.OrdinalIgnoreCase)) {
                                                shemNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                                            }
                                            other.AppendChild(shemNm);
                                        }
                                        else {
                                            if (isCommunicationChannelAccountNo) {
                                                other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", payment1["Modtagerbankkontonr"].InnerText));
                                            }
                                            else {
                                                other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", payment1["Modtagerbankregnr"].InnerText + payment1["Modtagerbankkontonr"].InnerText));
                                            }
                                            identification.AppendChild(other);
                                            XmlElement shemNm = sepaXmlDoc.CreateElement("SchmeNm");
                                            shemNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                            other.AppendChild(shemNm);
                                        }
                                    }
                                    creditorAccount.AppendChild(identification);
                                    kredit.AppendChild(creditorAccount);
                                }
                            }
                        }
                        catch (Exception e) {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, e, node);
                            throw e; //? NOTE: The payment will not be included in the transaction log, if thrown
                        }
                        #endregion

                        #region Remittance Information
                        try {
                            // Regulatory reporting appears only when Kategorikode is set. Inf
                            // prefers Suppanmeldelse1 over Kategoribeskrivelse, and the latter may
                            // be absent.
                            if (payment1["Kategorikode"].InnerText != "") {
                                XmlElement reporting = sepaXmlDoc.CreateElement("RgltryRptg");
                                XmlElement detail = sepaXmlDoc.CreateElement("Dtls");
                                detail.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", payment1["Kategorikode"].InnerText));
                                if (payment1["Suppanmeldelse1"].InnerText != "") {
                                    detail.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", payment1["Suppanmeldelse1"].InnerText));
                                }
                                else if (payment1["Kategoribeskrivelse"] != null && payment1["Kategoribeskrivelse"].InnerText != "") {
                                    detail.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", payment1["Kategoribeskrivelse"].InnerText));
                                }

                                reporting.AppendChild(detail);
                                kredit.AppendChild(reporting);
                            }

                            XmlElement remoteInformation = sepaXmlDoc.CreateElement("RmtInf");

                            #region Try Remittance Information
                            // BACS sends Modtagerreference as a single Ustrd. Other channels copy
                            // the Advisering/Tekst lines, which requires an Advisering element to
                            // exist.
                            if (channel.Equals("BACS", StringComparison.OrdinalIgnoreCase)) {
                                remoteInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", payment1["Modtagerreference"].InnerText));
                            } else {
                                XmlNodeList advisorys = payment1["Advisering"].SelectNodes("Tekst");
                                if (advisorys.Count > 0) {
                                    // Empty lines inside the list become "." so the line positions
                                    // are kept, while an empty last line is dropped. Tekst values
                                    // "a", "", "b", "" give Ustrd "a", ".", "b", because counter
                                    // starts at 1 and counter < Count fails only on the last line.
                                    int counter = 1;
                                    foreach (XmlNode advisory in advisorys)
                                    {
                                        if (!String.IsNullOrEmpty(advisory.InnerText)) {
                                            remoteInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", advisory.InnerText));
                                        }
                                        else if (String.IsNullOrEmpty(advisory.InnerText) && counter < advisorys.Count) {
                                            remoteInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", ".")); 
                                        }
                                        counter++;
                                    }
                                }
                            }

                            // A structured SCOR reference is added for local payments, Kanal SCOR
                            // and the BGNRR/PGNRR variants, alongside any Ustrd lines. Issr ISO is
                            // added only when Debitoridentifikation is longer than two characters
                            // and starts with upper-case "RF".
                            if ((isCommunicationChannelLocalPayment || channel.Equals("SCOR", StringComparison.OrdinalIgnoreCase)) || (isCommunicationChannelBGNRR || isCommunicationChannelPGNRR)) {
                                XmlElement strdNode = sepaXmlDoc.CreateElement("Strd");
                                XmlElement creditorReferenceInformation = sepaXmlDoc.CreateElement("CdtrRefInf");
                                XmlElement tpNode = sepaXmlDoc.CreateElement("Tp");
                                XmlElement cdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                                cdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                                tpNode.AppendChild(cdOrPrtry);
                                if (payment1["Debitoridentifikation"].InnerText.Length > 2 && payment1["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                                {
                                    tpNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                                }
                                creditorReferenceInformation.AppendChild(tpNode);
                                // Local payments prefix the Kanal code, so Kanal "71" with
                                // Debitoridentifikation "12345" gives Ref "71/12345".
                                if (isCommunicationChannelLocalPayment) {
                                    creditorReferenceInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", channel + "/" + payment1["Debitoridentifikation"].InnerText));
                                }
                                else {
                                    creditorReferenceInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", payment1["Debitoridentifikation"].InnerText));
                                }
                                strdNode.AppendChild(creditorReferenceInformation);
                                remoteInformation.AppendChild(strdNode);
                            }
                            #endregion

                            // RmtInf is attached only when something went into it, so a payment
                            // with no advice text and no structured reference has no RmtInf.
                            if (remoteInformation.HasChildNodes) {
                                kredit.AppendChild(remoteInformation);
                            }
                            #endregion

                            // kredit joins this payment's PmtInf and the PmtInf joins
                            // CstmrCdtTrfInitn. After the first payment, credit is already in
                            // document, and appending it again keeps it as the document element's
                            // only child.
                            paymentSet.AppendChild(kredit);
                            credit.AppendChild(paymentSet);
                            document.AppendChild(credit);
                        }
                        catch (Exception e) {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, e, node);
                            throw e; //? NOTE: The payment will not be included in the transaction log, if thrown
                        }
                                                
                        if (node.SelectSingleNode("Betalingsmetode").InnerText != "" && node.SelectSingleNode("Betalingsmetode") != null) {
                            String method = node.SelectSingleNode("Betalingsmetode").InnerText;
                        }
                        dt = DateTime.Now;
                        logDateTime = dt.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // One row per Betaling is added to commandString, stamped with the time
                        // this payment started and the time its conversion ended.
                        commandString = DBConnection.GenerateColumnValuesForTransactionLog(commandString, header, EnumTransactionType.Main(TransactionType.Payment), usedChannel, paymentDateTime, logDateTime, node);

                        logDateTime = "";
                        paymentDateTime = "";
                    }
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // The collected rows run in one call after the reload. A throw in any payment
                    // therefore leaves the whole batch unlogged, header included.
                    DBConnection.ExecuteTransactionFromString(commandString);
                } catch (Exception) {
                    throw;
                }
            }
            // The method also returns true when no Betaling was found.
            return true;
        }

        bool IXmlConverter.Version(ref XmlDocument resultXml){
            // Replaces resultXml with a fixed <result><version> document that names this converter
            // and its version.
            resultXml.LoadXml("<result><version>Dalrodex Handelsbanken ISO20022 Converter 1.00.01</version></result>");
            return true;
        }
    }
}
