/*
 * Converts between ISO 20022 bank XML and an internal XML layout in both directions.
 * ConvertAccountStatement reads a camt.053.001.02 statement and writes flat Kontoudtog/Postering
 * records. ConvertPayment reads an internal Betaling order and builds a pain.001.001.03 credit
 * transfer initiation. The payment path runs ConvertPayment → CreatePayment (once per payment, or
 * once per group in batch mode) → CreateCdtTrfTxInf (once per transaction); the output document,
 * its Document root and the shared CstmrCdtTrfInitn element are passed down by ref, and the
 * innermost call attaches them. Each section reports failures through CustomExceptionHandler and
 * rethrows, and each payment writes its timings to a transaction log through DBConnection.
 */
namespace QUAMEREN
{
    using System;
    using System.Xml;
    using System.Xml.XPath;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Schema;
    using System.Linq;
    using System.Xml.Serialization;
    using System.ComponentModel.Composition;
    using QUAMEREN.Models;
    using Microsoft.VisualBasic;

    /// <summary>
    /// MEF exports this class under the IXmlConverter contract, and the Channel metadata value lets
    /// an importer that reads export metadata tell this converter apart from others.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "NDEA-EGATE")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public class NDEAEGATEISO20022Converter : IXmlConverter
    {
        /// <summary>
        /// Maps each camt.053 Stmt into a Kontoudtog element under a new result root and each Ntry
        /// into a Postering under it. Amounts are signed and use a decimal comma. Fields the target
        /// layout needs but the statement does not supply are written as empty elements. It returns
        /// true on success; invalid or incomplete input surfaces as an exception, never as false.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {

            // Only the camt.053.001.02 namespace on the root element is accepted, so other camt
            // versions, or a document with no namespace, fail here before any output is written.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
            {
                throw new Exception(String.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));
            }


            // Every XPath below uses the prefix x, bound to the source root's namespace; without
            // it, unprefixed paths would match nothing in a namespaced document.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(accXml.NameTable);
            nsmgr.AddNamespace("x", accXml.DocumentElement.NamespaceURI);

            // Overwrites whatever resultXml held, so the caller must pass an existing XmlDocument
            // instance; the ref parameter is never reassigned here.
            resultXml.LoadXml("<result></result>");
            // Every output element is created with this empty namespace, so the result document
            // carries no xmlns.
            var namespaceURI = "";

            XmlNode NewRoot;

            XmlNode NewNode;
            // The .// search starts at the document node and takes the first MsgId anywhere in the
            // file (normally the group header's). The same value is copied into every statement,
            // and it stays empty when no MsgId exists.
            XmlNode MsgIdNode = accXml.SelectSingleNode(".//x:MsgId", nsmgr);
            string strMsgID = string.Empty;
            if (MsgIdNode != null)
            {
                strMsgID = MsgIdNode.InnerText;
            }

            // GetElementsByTagName compares qualified names, so it finds Stmt only when the
            // element has no prefix. A file that writes a prefix on Stmt yields no statements, and
            // the call returns true with an empty result.
            foreach (XmlNode stmt in accXml.GetElementsByTagName("Stmt"))
            {
                // Resetting to the result root on each pass makes every Kontoudtog a sibling
                // instead of nesting it inside the previous statement.
                NewRoot = resultXml.DocumentElement;

                NewNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", namespaceURI);
                NewRoot.AppendChild(NewNode);
                NewRoot = NewNode;

                NewNode = resultXml.CreateNode(XmlNodeType.Element, "ID", namespaceURI);
                if (stmt.SelectSingleNode("x:Id", nsmgr) != null)
                    NewNode.InnerText = stmt.SelectSingleNode("x:Id", nsmgr).InnerText;
                NewRoot.AppendChild(NewNode);


                NewNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", namespaceURI);
                // CreDtTm is required: if it is missing, SelectSingleNode returns null and reading
                // InnerText throws. The text is reformatted by CommonTools.FormatAccDate.
                NewNode.InnerText = CommonTools.FormatAccDate(stmt.SelectSingleNode("x:CreDtTm", nsmgr).InnerText);
                NewRoot.AppendChild(NewNode);

                // Regnummer is always empty, like several elements below. These empty elements
                // keep the output's element set and order the same for every statement.
                NewNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", namespaceURI);
                NewRoot.AppendChild(NewNode);

                NewNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", namespaceURI);
                // Kontonummer takes only the IBAN form of the account id. An account given only as
                // Othr/Id leaves this element empty, although HeaderIBAN below still picks it up.
                if (stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr) != null)
                    NewNode.InnerText = stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr).InnerText;
                NewRoot.AppendChild(NewNode);

                NewNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", namespaceURI);
                if (stmt.SelectSingleNode("x:Acct/x:Ccy", nsmgr) != null)
                    NewNode.InnerText = stmt.SelectSingleNode("x:Acct/x:Ccy", nsmgr).InnerText;
                NewRoot.AppendChild(NewNode);

                // BalanceType is the constant CLBD for every statement, whatever balances the
                // statement actually contains.
                NewNode = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", namespaceURI);
                NewNode.InnerText = "CLBD";
                NewRoot.AppendChild(NewNode);

                NewNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", namespaceURI);
                // Startsaldo comes from the Bal whose type code is OPBD. CRDT gives a plus sign
                // and anything else a minus, and the decimal point becomes a comma: Amt 1234.50
                // with CRDT gives "+1234,50". With no OPBD balance the element stays empty.
                if (stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", nsmgr) != null)
                {
                    if (stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                        NewNode.InnerText = "+" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    else
                        NewNode.InnerText = "-" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                }
                NewRoot.AppendChild(NewNode);

                NewNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", namespaceURI);
                // Slutsaldo follows the same rule with the CLBD balance: a DBIT balance of 80.00
                // gives "-80,00".
                if (stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", nsmgr) != null)
                {
                    if (stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                        NewNode.InnerText = "+" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    else
                        NewNode.InnerText = "-" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                }
                NewRoot.AppendChild(NewNode);

                NewNode = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", namespaceURI);
                // This reads the CLBD balance without a null check, so a statement must carry a
                // closing balance; otherwise this line throws even though Slutsaldo above
                // tolerated its absence. The raw indicator text (CRDT or DBIT) is copied
                // unchanged.
                NewNode.InnerText = stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText;
                NewRoot.AppendChild(NewNode);

                NewNode = resultXml.CreateNode(XmlNodeType.Element, "MessageId", namespaceURI);
                // Every Kontoudtog from one file repeats the same group-level message id read
                // before the loop.
                NewNode.InnerText = strMsgID;
                NewRoot.AppendChild(NewNode);

                NewNode = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", namespaceURI);
                // Acct itself is required, since its result is dereferenced without a check. The
                // proprietary Othr/Id takes priority, and the IBAN is used only when no Othr/Id
                // exists; if neither is present the element stays empty.
                XmlNode HeaderIBAN = stmt.SelectSingleNode("x:Acct", nsmgr);
                HeaderIBAN = HeaderIBAN.SelectSingleNode("x:Id/x:Othr/x:Id", nsmgr);
                if (HeaderIBAN != null)
                {
                    NewNode.InnerText = HeaderIBAN.InnerText;
                }
                else
                {
                    HeaderIBAN = stmt.SelectSingleNode("x:Acct", nsmgr);
                    HeaderIBAN = HeaderIBAN.SelectSingleNode("x:Id/x:IBAN", nsmgr);
                    if (HeaderIBAN != null)
                    {
                        NewNode.InnerText = HeaderIBAN.InnerText;
                    }
                }
                NewRoot.AppendChild(NewNode);


                // Entries are read only as direct Ntry children of this Stmt. A statement with no
                // entries produces a Kontoudtog holding only its header fields.
                foreach (XmlNode entry in stmt.SelectNodes("x:Ntry", nsmgr))
                {
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", namespaceURI);
                    NewRoot.AppendChild(NewNode);
                    var EntryNode = NewNode;

                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    // Posteringstype joins the domain, family and sub-family codes with no
                    // separator: Domn Cd PMNT, Fmly Cd RCDT and SubFmlyCd ESCT give
                    // "PMNTRCDTESCT". A missing part is simply skipped.
                    var PostingsType = "";
                    if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr) != null)
                        PostingsType += entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr).InnerText;
                    if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr) != null)
                        PostingsType += entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr).InnerText;
                    if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr) != null)
                        PostingsType += entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr).InnerText;
                    NewNode.InnerText = PostingsType;

                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", namespaceURI);
                    // BookgDt/Dt is required and throws when absent, while the value date below is
                    // optional and leaves Rentedato empty.
                    NewNode.InnerText = CommonTools.FormatAccDate(entry.SelectSingleNode("x:BookgDt/x:Dt", nsmgr).InnerText);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", namespaceURI);
                    if (entry.SelectSingleNode("x:ValDt/x:Dt", nsmgr) != null)
                    {
                        NewNode.InnerText = CommonTools.FormatAccDate(entry.SelectSingleNode("x:ValDt/x:Dt", nsmgr).InnerText);
                    }
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", namespaceURI);
                    // The entry currency comes from the Ccy attribute of Amt. A missing Amt or
                    // attribute throws, because neither lookup result is checked.
                    NewNode.InnerText = entry.SelectSingleNode("x:Amt", nsmgr).Attributes.GetNamedItem("Ccy").InnerText;
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", namespaceURI);
                    // Belob uses the same sign and comma rule as the balances: Amt 250.00 with
                    // DBIT gives "-250,00".
                    if (entry.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                        NewNode.InnerText = "+" + entry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    else
                        NewNode.InnerText = "-" + entry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", namespaceURI);

                    // Posteringstekst is filled only from the proprietary bank transaction code,
                    // not from any free text.
                    if (entry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr) != null)
                    {
                        NewNode.InnerText = entry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr).InnerText;
                    }
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", namespaceURI);
                    // Egenreference takes the EndToEndId of the first TxDtls only; later
                    // transaction details in a batched entry are ignored for this field.
                    if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr) != null)
                        NewNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr).InnerText;
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", namespaceURI);
                    // Bankreference comes from AddtlInfInd/MsgNmId and stays empty when the entry
                    // has no additional information indicator.
                    if (entry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr) != null)
                        NewNode.InnerText = entry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr).InnerText;
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "IBAN", namespaceURI);
                    // The IBAN is read from the creditor account of the related parties, again
                    // only from the first TxDtls.
                    if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr) != null)
                        NewNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr).InnerText;
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", namespaceURI);
                    // Debitorident takes the structured creditor reference, so an entry paid with
                    // a structured reference keeps it in this field.
                    if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr) != null)
                        NewNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr).InnerText;
                    EntryNode.AppendChild(NewNode);
                    // The remaining reference, code and text fields up to Advisering are always
                    // empty. They hold places in the fixed layout.
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    NewNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", namespaceURI);
                    EntryNode.AppendChild(NewNode);
                    // EntryNode is re-pointed at Advisering so the Tekst elements below become its
                    // children, not the Postering's.
                    EntryNode = NewNode;

                    // Unlike the single-value fields, this collects Ustrd lines from every TxDtls
                    // of the entry, in document order, each as its own Tekst.
                    foreach (XmlNode nodeRmtInf in entry.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", nsmgr))
                    {
                        NewNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", namespaceURI);
                        NewNode.InnerText = nodeRmtInf.InnerText;
                        EntryNode.AppendChild(NewNode);
                    }
                }
            }
            // Success is reported only as true; every failure above leaves by an exception, with
            // resultXml partly filled.
            return true;
        }

        /// <summary>
        /// Builds a pain.001.001.03 document from the internal Betaling elements. usedChannel is
        /// forwarded to the transaction log and the exception handlers. When batch is true,
        /// payments sharing a due date and debit account are merged into one PmtInf; otherwise each
        /// payment gets its own. sepaXmlDoc is replaced through the ref, not filled in place.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNode _objCurrNode;
            XmlNodeList objNodes;
            XmlNode objRootNode = paymentXml.DocumentElement;
            // All Betaling descendants are counted, wherever they sit. With none, nothing is
            // built, sepaXmlDoc keeps the caller's document, and the method still returns true.
            objNodes = paymentXml.GetElementsByTagName("Betaling");
            if (objNodes.Count > 0)
            {
                sepaXmlDoc = new XmlDocument();
                XmlDeclaration xDec = sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
                sepaXmlDoc.AppendChild(xDec);
                // PreserveWhitespace keeps text exactly as created, including the padded address
                // text built for TRFI payments.
                sepaXmlDoc.PreserveWhitespace = true;
                XmlElement CreateDocument = sepaXmlDoc.CreateElement("Document");
                CreateDocument.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                CreateDocument.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(CreateDocument);
                //Variabler til ændirngslog 
                string insertString = "";
                // GrpHdr must exist under the input root, or this indexer chain throws before any
                // try block. The fallback text is used only for logging; the generated MsgId
                // further down is used in the output.
                string message_id = objRootNode["GrpHdr"]["MsgId"] != null && objRootNode["GrpHdr"]["MsgId"].InnerText != "" ? objRootNode["GrpHdr"]["MsgId"].InnerText : "No message id available";
                // CstmrCdtTrfInitn is filled here with the group header, but CreateCdtTrfTxInf is
                // what attaches it to Document, so the header appears only after at least one
                // transaction is built.
                XmlElement CstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                string StartTime, EndTime;
                try
                {
                    try
                    {
                        #region GrpHdr
                        XmlElement GrpHdr;
                        StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        GrpHdr = sepaXmlDoc.CreateElement("GrpHdr");
                        // An input MsgId is copied as is, and a missing or empty one is replaced
                        // by CommonTools.GetMsgid().
                        if (objRootNode["GrpHdr"]["MsgId"] != null && objRootNode["GrpHdr"]["MsgId"].InnerText != "")
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", objRootNode["GrpHdr"]["MsgId"].InnerText));
                        else
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        // objRootNode["Betaling"] is the first direct child named Betaling. Only
                        // that payment's Statusniveau sets Authstn, and a root whose Betaling
                        // elements are nested deeper makes this indexer throw.
                        if (objRootNode["Betaling"]["Statusniveau"] != null && objRootNode["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement Authstn = sepaXmlDoc.CreateElement("Authstn");
                            Authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objRootNode["Betaling"]["Statusniveau"].InnerText));
                            GrpHdr.AppendChild(Authstn);
                        }
                        // NbOfTxs counts every Betaling, regardless of grouping: five payments
                        // grouped into two PmtInf blocks still give NbOfTxs 5.
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", objNodes.Count.ToString()));
                        XmlElement InitgPty = sepaXmlDoc.CreateElement("InitgPty");
                        if (objRootNode["GrpHdr"]["InitgPtyNm"] != null && objRootNode["GrpHdr"]["InitgPtyNm"].InnerText != "")
                            InitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objRootNode["GrpHdr"]["InitgPtyNm"].InnerText));
                        // BankIdentifikation becomes the initiating party's organisation id, under
                        // the scheme code CUST.
                        if (objRootNode["GrpHdr"]["BankIdentifikation"] != null && objRootNode["GrpHdr"]["BankIdentifikation"].InnerText != "")
                        {
                            XmlElement CreateInitgPty = sepaXmlDoc.CreateElement("Id");
                            InitgPty.AppendChild(CreateInitgPty);
                            XmlElement CreateOrgId = sepaXmlDoc.CreateElement("OrgId");
                            CreateInitgPty.AppendChild(CreateOrgId);
                            XmlElement CreateOthr = sepaXmlDoc.CreateElement("Othr");
                            CreateOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objRootNode["GrpHdr"]["BankIdentifikation"].InnerText));
                            CreateOrgId.AppendChild(CreateOthr);
                            XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                            CreateOthr.AppendChild(schmeNm);
                        }
                        GrpHdr.AppendChild(InitgPty);
                        CstmrCdtTrfInitn.AppendChild(GrpHdr);
                        EndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // This line also requires the first Betaling to have a Betalingsmetode
                        // element, because its InnerText is read before the null test.
                        string paymentMethodHeader = objRootNode["Betaling"]["Betalingsmetode"].InnerText != "" && objRootNode["Betaling"]["Betalingsmetode"] != null ? objRootNode["Betaling"]["Betalingsmetode"].InnerText : null;
                        // The header's log values are built from StartTime and EndTime. The string
                        // is passed by value to each CreatePayment call, so every payment starts
                        // again from these header values.
                        insertString = DBConnection.GenerateColumnValuesForTransactionLog(insertString, message_id, EnumTransactionType.Main(TransactionType.Header), usedChannel, StartTime, EndTime, objRootNode);

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // A header failure is reported here and rethrown, so the outer catch
                        // reports it a second time as an undefined error.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, paymentXml);
                        throw ex;
                    }
                    #region Payment information

                    if (batch)
                    {
                        // Each payment is projected onto its due date and debit account
                        // (registration number, account number, IBAN). Distinct then applies
                        // DistinctModelEqualityComparer, and LINQ keeps the groups in order of
                        // first appearance. A payment missing any of the four elements throws
                        // here.
                        var collection = objNodes.Cast<XmlNode>().Select(x => new DistinctModel()
                        {
                            DueDate = x.SelectSingleNode("Betalingsdato").InnerText,
                            DebitRegNo = x.SelectSingleNode("Afsenderbankregnr").InnerText,
                            DebitAccount = x.SelectSingleNode("Afsenderbankkontonr").InnerText,
                            DebitIBAN = x.SelectSingleNode("Afsenderbankiban").InnerText
                        }).Distinct(new DistinctModelEqualityComparer()).ToList();
                        foreach (DistinctModel distinct in collection)
                        {
                            // Members of each group are picked by exact string comparison of the
                            // same four values, which gives the group its payments in input order.
                            List<XmlNode> filteredCollection = objNodes.Cast<XmlNode>().Where(x => x.SelectSingleNode("Betalingsdato").InnerText == distinct.DueDate && x.SelectSingleNode("Afsenderbankiban").InnerText == distinct.DebitIBAN
                    && x.SelectSingleNode("Afsenderbankregnr").InnerText == distinct.DebitRegNo && x.SelectSingleNode("Afsenderbankkontonr").InnerText == distinct.DebitAccount).ToList();
                            // The group's first payment is the template for the PmtInf header: its
                            // method, dates, debtor data and PmtInfId apply to the whole group.
                            XmlNode firstNode = filteredCollection.First();

                            // In batch mode the whole group is passed on, and CreatePayment adds
                            // one CdtTrfTxInf per member.
                            CreatePayment(ref firstNode, ref sepaXmlDoc,
                             usedChannel, message_id, insertString, ref CreateDocument, ref CstmrCdtTrfInitn, batch, filteredCollection);

                        }
                    }
                    else
                    {
                        // Without batching, each payment becomes its own PmtInf holding exactly
                        // one transaction, in input order.
                        foreach (XmlNode singleNode in objNodes)
                        {
                            _objCurrNode = singleNode;
                            CreatePayment(ref _objCurrNode, ref sepaXmlDoc, usedChannel, message_id, insertString, ref CreateDocument, ref CstmrCdtTrfInitn, batch, null);
                        }
                    }
                    #endregion
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);
                }
                catch (Exception exc)
                {
                    // Any failure is reported under CstmrCdtTrfInitn and rethrown. Because
                    // sepaXmlDoc was already reassigned, the caller holds the partly built
                    // document.
                    CustomExceptionHandler.ExceptionInsertUndefinedError("CstmrCdtTrfInitn", exc, usedChannel);
                    throw;
                }
            }
            // As in the statement converter, true is the only return value and failures arrive as
            // exceptions.
            return true;
        }

        /// <summary>
        /// Builds one PmtInf from the template payment _objCurrNode and passes its transactions to
        /// CreateCdtTrfTxInf. In batch mode those are the nodes list; otherwise it is the template
        /// itself. It ends by writing the payment's timing row to the transaction log. insertString
        /// arrives holding the header's log values.
        /// </summary>
        private void CreatePayment(ref XmlNode _objCurrNode, ref XmlDocument sepaXmlDoc, string channel, string message_id, string insertString, 
            ref XmlElement root, ref XmlElement CstmrCdtTrfInitn, bool batch, List<XmlNode> nodes)
        {
            // The template's Betalingsmetode decides PmtMtd and PmtTpInf here, and is passed
            // unchanged to every transaction, including the other members of a batch group.
            string strBetalingsmetode = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
            XmlNode objCurrNode = _objCurrNode;
            // Kanal and Kanal2 are optional. Missing elements become empty strings, which several
            // branches below treat as a case of their own.
            string Channel = objCurrNode["Kanal"] != null ? objCurrNode["Kanal"].InnerText : string.Empty;
            string Channel2 = objCurrNode["Kanal2"] != null ? objCurrNode["Kanal2"].InnerText : string.Empty;
            string StartTime, EndTime;
            StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            //Header
            XmlElement PmtInf = sepaXmlDoc.CreateElement("PmtInf");

            // idinc marks Kanal codes 01, 04, 15, 41, 71, 73 and 75; yearidinc marks POCR, BOCR
            // and BANK. They reach CreateCdtTrfTxInf as danishInpaymentForm and OCRreference,
            // where they choose the creditor account scheme and reference format.
            bool idinc = false;
            bool yearidinc = false;
            try
            {
                // PmtInfId joins UnikRegnskabsKode and TekniskReference with no separator: "ABC"
                // and "0001" give "ABC0001". CreateCdtTrfTxInf builds the EndToEndId the same way.
                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", objCurrNode["UnikRegnskabsKode"].InnerText + objCurrNode["TekniskReference"].InnerText));

                // Tilføj pengestrøm type. TRF = Almindelig pengeoverførsel , CHK = Check
                if (strBetalingsmetode != "CHK") PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                else PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));

                // skal være i kanal id-inc eller id-yearinc
                if (Channel.Equals("01", StringComparison.OrdinalIgnoreCase) ||
                    Channel.Equals("04", StringComparison.OrdinalIgnoreCase) ||
                    Channel.Equals("15", StringComparison.OrdinalIgnoreCase) ||
                    Channel.Equals("41", StringComparison.OrdinalIgnoreCase) ||
                    Channel.Equals("71", StringComparison.OrdinalIgnoreCase) ||
                    Channel.Equals("73", StringComparison.OrdinalIgnoreCase) ||
                    Channel.Equals("75", StringComparison.OrdinalIgnoreCase))
                {
                    idinc = true;
                }

                if (Channel.Equals("POCR", StringComparison.OrdinalIgnoreCase) ||
                    Channel.Equals("BOCR", StringComparison.OrdinalIgnoreCase) ||
                    Channel.Equals("BANK", StringComparison.OrdinalIgnoreCase))
                {
                    yearidinc = true;
                }

                // BtchBookg is always "false", even when batch mode groups several transactions
                // under this PmtInf.
                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "false"));
                XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                //Tag hensyn til groupheadere som kan komme fra SEPA kanalen.
                if (strBetalingsmetode == "SEPA")
                {
                    // A SEPA payment with no Kanal gets InstrPrty NORM, service level NURG and
                    // category purpose SUPP.
                    if (string.IsNullOrEmpty(Channel))
                    {
                        XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                        XmlElement ctgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                        PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                        SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                        ctgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                        // AppendChild on a node already under PmtTpInf moves it to the end, so
                        // SvcLvl and CtgyPurp each appear once, after InstrPrty.
                        PmtTpInf.AppendChild(SvcLvl);
                        if (SvcLvl.HasChildNodes) { PmtTpInf.AppendChild(SvcLvl); };
                        PmtTpInf.AppendChild(ctgyPurp);
                        if (ctgyPurp.HasChildNodes) { PmtTpInf.AppendChild(ctgyPurp); };
                    }
                    else if (Channel.Equals("SEPA", StringComparison.OrdinalIgnoreCase))

                    {
                        // A SEPA payment with Kanal SEPA gets only service level SEPA. Any other
                        // Kanal on a SEPA payment leaves PmtTpInf empty.
                        XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                        SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                        PmtTpInf.AppendChild(SvcLvl);
                        if (SvcLvl.HasChildNodes) { PmtTpInf.AppendChild(SvcLvl); };
                    }

                }

                if (strBetalingsmetode == "TRFI")
                {
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                    XmlElement ctgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                    // The switch compares Kanal exactly, so a lower-case urgp or itc falls to the
                    // default case.
                    switch (Channel)
                    {
                        case "URGP":
                            //Nok en definitiv betalingsform EDIFACT DEVA eller uspecificeret NURG
                            if (Channel2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                            {
                                // URGP with Kanal2 GB gets service level SDVA and no local
                                // instrument. Any other URGP gets URGP plus local instrument IN.
                                SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                            }
                            else
                            {
                                SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                            }
                            break;
                        case "ITC":
                            //Nok en definitiv betalingsform EDIFACT DEVA eller uspecificeret NURG IN /null
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                            LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                            //er det en intra concern
                            ctgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                            break;
                        default:
                            // Any other TRFI Kanal, including an empty one, gets NURG with local
                            // instrument IN.
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                            break;
                    }
                    // SvcLvl is always appended because every branch fills it. LclInstrm and
                    // CtgyPurp are added only when a branch gave them a code.
                    PmtTpInf.AppendChild(SvcLvl);
                    if (LclInstrm.HasChildNodes) { PmtTpInf.AppendChild(LclInstrm); };
                    if (ctgyPurp.HasChildNodes) { PmtTpInf.AppendChild(ctgyPurp); };
                    
                }


                if (strBetalingsmetode == "TRFD")
                {
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                    XmlElement ctgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                    // TRFD payments choose their codes by Kanal, compared exactly as in the TRFI
                    // switch.
                    switch (Channel)
                    {
                        case "CHAPS":
                            // Det er en SWIFT transaktion og der må laves GBDI
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                            break;
                        // The Kanal codes POCR, BOCR, PLUS, BANK, SHORT, OCR, REF and KID share
                        // NURG with category purpose SUPP. InstrPrty NORM is added first only when
                        // Kanal2 is NO.
                        case "POCR":
                        case "BOCR":
                        case "PLUS":
                        case "BANK":
                        case "SHORT":
                        case "OCR":
                        case "REF":
                        case "KID":
                            // Det er en SWIFT transaktion og der må laves GIBA
                            if (Channel2.Equals("NO", StringComparison.OrdinalIgnoreCase))
                            {
                                // InstrPrty goes straight into PmtTpInf before SvcLvl is appended
                                // at the end, which keeps the InstrPrty, SvcLvl, LclInstrm,
                                // CtgyPurp order of pain.001.001.03.
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                            }
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            ctgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                            break;
                        // SAL becomes NURG with SALA, ITC becomes SDVA with INTC, and SUPP becomes
                        // NURG with no category purpose.
                        case "SAL":
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            ctgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SALA"));
                            break;
                        case "ITC":
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                            ctgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                            break;
                        case "SUPP":
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            break;
                        default:
                            // Det er en SWIFT transaktion og der må laves GIBA
                            if (Channel2.Equals("NO", StringComparison.OrdinalIgnoreCase))
                            {
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                            }
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

                            if (!string.IsNullOrEmpty(Channel))
                            {
                                // An unlisted non-empty Kanal gets a local instrument only when it
                                // is not an idinc code and Kanal2 is not GB. For example, Kanal
                                // XYZ with Kanal2 DK gets ONCL, Kanal 04 gets none, and a
                                // lower-case urgp that missed the exact switch case gets SDCL
                                // here.
                                if (!string.IsNullOrEmpty(Channel) && !idinc && !Channel2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (Channel.Equals("URGP", StringComparison.OrdinalIgnoreCase))
                                    {
                                        LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                    }
                                    else
                                    {
                                        LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                    }
                                }
                            }
                            break;
                    }
                    PmtTpInf.AppendChild(SvcLvl);
                    if (LclInstrm.HasChildNodes) { PmtTpInf.AppendChild(LclInstrm); };
                    if (ctgyPurp.HasChildNodes) { PmtTpInf.AppendChild(ctgyPurp); };
                }
                // PmtTpInf is appended even when empty, which happens for CHK payments and for
                // methods other than SEPA, TRFI and TRFD.
                PmtInf.AppendChild(PmtTpInf);
                // Betalingsdato is required and reformatted by CommonTools.FormatDate. In batch
                // mode all members share it because it is one of the grouping keys.
                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(objCurrNode["Betalingsdato"].InnerText)));
            }
            catch (Exception e)
            {
                // Errors in this section are reported with the template payment node and rethrown
                // unchanged.
                CustomExceptionHandler.ExceptionHandlerPaymentMethod(channel, e, _objCurrNode);
                throw e;
            }
            #region Information om debitor

            try
            {
                XmlElement Dbtr = sepaXmlDoc.CreateElement("Dbtr");

                // Firmanavn and Afsenderlandekode are required: a missing element makes the
                // indexer return null and InnerText throw.
                XmlElement firmanavn = CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Firmanavn"].InnerText);
                Dbtr.AppendChild(firmanavn);

                XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

                XmlElement Ctry = CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Afsenderlandekode"].InnerText);
                PstlAdr.AppendChild(Ctry);
                Dbtr.AppendChild(PstlAdr);

                // A non-empty Bankaftalenummer adds a debtor organisation id under the scheme code
                // BANK; without it, Dbtr has only a name and country.
                if (objCurrNode["Bankaftalenummer"] != null && objCurrNode["Bankaftalenummer"].InnerText != "")
                {
                    var Id = sepaXmlDoc.CreateElement("Id");
                    var OrgId = sepaXmlDoc.CreateElement("OrgId");
                    var Othr = sepaXmlDoc.CreateElement("Othr");
                    Id.AppendChild(OrgId);
                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Bankaftalenummer"].InnerText));
                    var schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                    Othr.AppendChild(schmeNm);
                    OrgId.AppendChild(Othr);
                    Dbtr.AppendChild(Id);
                }

                PmtInf.AppendChild(Dbtr);
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorInformation(channel, e, _objCurrNode);
                throw e;
            }

            #endregion
            #region Information om debitors eget bankkonto
            try
            {
                XmlElement DbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
                XmlElement DbtrId = sepaXmlDoc.CreateElement("Id");
                // An empty Afsenderbankiban switches to a BBAN built by joining registration and
                // account number: "1234" and "0001234567" give "12340001234567". Otherwise the
                // IBAN is used as given.
                if (objCurrNode["Afsenderbankiban"].InnerText == "")
                {
                    XmlElement dbtrOth = sepaXmlDoc.CreateElement("Othr");

                    dbtrOth.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Afsenderbankregnr"].InnerText +
                        objCurrNode["Afsenderbankkontonr"].InnerText));
                    XmlElement DbtrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    DbtrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                    dbtrOth.AppendChild(DbtrSchmeNm);
                    DbtrId.AppendChild(dbtrOth);
                }
                else
                    DbtrId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", objCurrNode["Afsenderbankiban"].InnerText));
                DbtrAcct.AppendChild(DbtrId);
                // The debtor account currency comes from Afsenderbankvaluta, which may differ from
                // each transaction's Valutakode.
                DbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", objCurrNode["Afsenderbankvaluta"].InnerText));
                PmtInf.AppendChild(DbtrAcct);
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(channel, e, _objCurrNode);
                throw e;
            }

            #endregion
            #region Information om debitors eget bank

            try
            {
                XmlElement DbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
                XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                // The debtor agent's BIC and country are copied without checks, so both elements
                // must exist on the template payment.
                FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", objCurrNode["Afsenderbankswift"].InnerText));
                XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Afsenderbanklandekode"].InnerText));
                FinInstnId.AppendChild(PstlAdr);

                DbtrAgt.AppendChild(FinInstnId);
                PmtInf.AppendChild(DbtrAgt);
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAgent(channel, e, _objCurrNode);
                throw e;
            }

            #endregion
            #region Transaktions informationer



            try
            {
                // Omkostningskode1 must exist; an empty value just omits ChrgBr. ChrgBr is placed
                // before the transactions, as the schema requires.
                if (objCurrNode["Omkostningskode1"].InnerText != "")
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", objCurrNode["Omkostningskode1"].InnerText));
                if (batch)
                {
                    foreach (XmlNode distinctNode in nodes)
                    {
                        // Each group member becomes the current node, and idinc and yearidinc are
                        // recomputed from its own Kanal. Kanal2 is read again inside
                        // CreateCdtTrfTxInf, but the payment method stays the template's.
                        objCurrNode = distinctNode;
                        Channel = objCurrNode["Kanal"] != null ? objCurrNode["Kanal"].InnerText : string.Empty;
                        idinc = false;
                        yearidinc = false;
                        if (Channel.Equals("01", StringComparison.OrdinalIgnoreCase) ||
                            Channel.Equals("04", StringComparison.OrdinalIgnoreCase) ||
                            Channel.Equals("15", StringComparison.OrdinalIgnoreCase) ||
                            Channel.Equals("41", StringComparison.OrdinalIgnoreCase) ||
                            Channel.Equals("71", StringComparison.OrdinalIgnoreCase) ||
                            Channel.Equals("73", StringComparison.OrdinalIgnoreCase) ||
                            Channel.Equals("75", StringComparison.OrdinalIgnoreCase))
                        {
                            idinc = true;
                        }

                        if (Channel.Equals("POCR", StringComparison.OrdinalIgnoreCase) ||
                            Channel.Equals("BOCR", StringComparison.OrdinalIgnoreCase) ||
                            Channel.Equals("BANK", StringComparison.OrdinalIgnoreCase))
                        {
                            yearidinc = true;
                        }
                        XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        // Each call adds one CdtTrfTxInf and attaches the shared PmtInf,
                        // CstmrCdtTrfInitn and root again; moving an attached node keeps a single
                        // copy of each.
                        CreateCdtTrfTxInf(ref objCurrNode, ref sepaXmlDoc, ref CdtTrfTxInf, strBetalingsmetode, idinc, channel, ref _objCurrNode, ref nodes, yearidinc,
                            ref root, ref PmtInf, ref CstmrCdtTrfInitn);
                    }
                }
                else
                {
                    // Without batching, the template is also the only transaction, and the flags
                    // computed earlier from its Kanal are reused.
                    XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                    CreateCdtTrfTxInf(ref objCurrNode, ref sepaXmlDoc, ref CdtTrfTxInf, strBetalingsmetode, idinc, channel, ref _objCurrNode, ref nodes, yearidinc,
                ref root, ref PmtInf, ref CstmrCdtTrfInitn);
                }
            }
            catch (Exception e)
            {
                // Transaction errors are reported with the current node, which in batch mode is
                // the member that failed, not the template.
                CustomExceptionHandler.ExceptionHandlerTransactionInformation(channel, e, objCurrNode);
                throw;
            }

            #endregion
            EndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // The log row covers the whole PmtInf, from StartTime to EndTime. It starts from the
            // header string received by value and is executed at once, so a payment that threw
            // earlier writes no row.
            insertString = DBConnection.GenerateColumnValuesForTransactionLog(insertString, message_id, EnumTransactionType.Main(TransactionType.Payment), channel, StartTime, EndTime, _objCurrNode);
            DBConnection.ExecuteTransactionFromString(insertString);
        }
        /// <summary>
        /// Appends one credit transfer transaction for objCurrNode, and on success attaches
        /// CdtTrfTxInf to PmtInf, PmtInf to CstmrCdtTrfInitn and CstmrCdtTrfInitn to root.
        /// _objCurrNode is the template, used only for error reports. danishInpaymentForm and
        /// OCRreference are the idinc and yearidinc flags, and strBetalingsmetode applies to the
        /// whole PmtInf.
        /// </summary>
        private void CreateCdtTrfTxInf(ref XmlNode objCurrNode, ref XmlDocument sepaXmlDoc, ref XmlElement CdtTrfTxInf, string strBetalingsmetode,
            bool danishInpaymentForm, string channel, ref XmlNode _objCurrNode, ref List<XmlNode> nodes, bool OCRreference,
            ref XmlElement root, ref XmlElement PmtInf, ref XmlElement CstmrCdtTrfInitn)
        {
            //hvis i batch skal kanal og kanal spminute hentes fra objCurrNode objCurr bruges hvis ikke batch fra _objCurrNode
            var channelTmp = string.Empty;
            var channel2Tmp = string.Empty;
            try
            {
                // Kanal and Kanal2 are read from the transaction itself, so batch members with
                // different codes get different agent, account and remittance handling.
                channelTmp = objCurrNode["Kanal"] != null ? objCurrNode["Kanal"].InnerText : string.Empty;
                channel2Tmp = objCurrNode["Kanal2"] != null ? objCurrNode["Kanal2"].InnerText : string.Empty;

                #region End to End ID
                XmlElement PmtId = sepaXmlDoc.CreateElement("PmtId");
                // Hvis afsenderreference findes tilføj det til InstrId
                if (objCurrNode["Afsenderreference"].InnerText != "" && !channelTmp.Equals("KID", StringComparison.OrdinalIgnoreCase))
                    PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", objCurrNode["Afsenderreference"].InnerText));
                // Afsenderreference must exist even when empty. A KID Kanal suppresses InstrId,
                // and EndToEndId always joins the accounting code and technical reference.
                PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", objCurrNode["UnikRegnskabsKode"].InnerText + objCurrNode["TekniskReference"].InnerText));
                CdtTrfTxInf.AppendChild(PmtId);

                #endregion

                #region Information om beløb og valuta
                XmlElement Amt = sepaXmlDoc.CreateElement("Amt");
                // Hvis der ikke er opgivet deviseret valuta og beløb
                if (objCurrNode["Modvaerdivalutakode"].InnerText == "")
                {
                    // Belob is normalised by CommonTools.GetAmount. InstdAmt carries it in
                    // Valutakode when no counter-value currency is given.
                    XmlElement InstdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                    InstdAmt.InnerText = CommonTools.GetAmount(objCurrNode["Belob"].InnerText);
                    InstdAmt.SetAttribute("Ccy", objCurrNode["Valutakode"].InnerText);
                    Amt.AppendChild(InstdAmt);
                    CdtTrfTxInf.AppendChild(Amt);
                }
                else
                {
                    // Otherwise
                    XmlElement EqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                    // With a counter-value currency, Belob in Valutakode becomes the equivalent
                    // amount and Modvaerdivalutakode becomes CcyOfTrf.
                    XmlElement eqvAmt = sepaXmlDoc.CreateElement("Amt");
                    eqvAmt.InnerText = CommonTools.GetAmount(objCurrNode["Belob"].InnerText);
                    eqvAmt.SetAttribute("Ccy", objCurrNode["Valutakode"].InnerText);
                    EqvtAmt.AppendChild(eqvAmt);
                    EqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", objCurrNode["Modvaerdivalutakode"].InnerText));
                    Amt.AppendChild(EqvtAmt);
                    CdtTrfTxInf.AppendChild(Amt);
                }

                #endregion

                #region CHQ Information
                // Information om checks
                if (strBetalingsmetode == "CHK")
                {
                    // Cheques always get cheque type BCHQ. A Kanal of CASH stops there, and any
                    // other Kanal is copied as the delivery method code.
                    var ChqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                    ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                    if (!channelTmp.Equals("CASH", StringComparison.OrdinalIgnoreCase))
                    {
                        var DlvryMthd = sepaXmlDoc.CreateElement("DlvryMtd");
                        DlvryMthd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", channelTmp));
                        ChqInstr.AppendChild(DlvryMthd);
                        // A non-empty Kanal2 is used as the forms code.
                        if (!string.IsNullOrEmpty(channel2Tmp))
                        {
                            ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", channel2Tmp));
                        }
                        // The print location (the sender's registration number) is added only for
                        // PUDB cheques from a DK sender bank.
                        if (channelTmp.Equals("PUDB", StringComparison.OrdinalIgnoreCase) && objCurrNode["Afsenderbanklandekode"].InnerText == "DK")
                        {
                            ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", objCurrNode["Afsenderbankregnr"].InnerText));

                        }
                    }
                    CdtTrfTxInf.AppendChild(ChqInstr);
                }
                #endregion

                #region Ultimate Debitor
                // Hvis det ikke er en kort almindelig sepa transaktion og det er en transaktion der går til udlandet.
                if (channelTmp.Equals("PLUS", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(channelTmp))
                {
                    // An ultimate debtor is written only for a TRFD payment with Kanal PLUS or
                    // empty, Kanal2 NO and a non-empty Afsender1.
                    if (channel2Tmp.Equals("NO", StringComparison.OrdinalIgnoreCase) && strBetalingsmetode == "TRFD" && objCurrNode["Afsender1"].InnerText != "")
                    {
                        XmlElement UltmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
                        UltmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Afsender1"].InnerText));
                        XmlElement UltmtDbtrAddr = sepaXmlDoc.CreateElement("PstlAdr");

                        // When Afsender3 holds an address, CommonTools.SplitAddress fills the two
                        // blank StrtNm and BldgNb elements created just before it.
                        if (objCurrNode["Afsender3"].InnerText != "")
                        {
                            XmlElement strtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                            XmlElement bldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                            CommonTools.SplitAddress(objCurrNode["Afsender3"].InnerText, ref strtNm, ref bldgNb);
                            UltmtDbtrAddr.AppendChild(strtNm);
                            UltmtDbtrAddr.AppendChild(bldgNb);
                        }
                        // Postcode, town and country are appended even when their text is empty,
                        // so these three sender elements must exist in the input.
                        UltmtDbtrAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Afsenderpostnr"].InnerText));
                        UltmtDbtrAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Afsenderby"].InnerText));
                        UltmtDbtrAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Afsenderlandekode"].InnerText));
                        UltmtDbtr.AppendChild(UltmtDbtrAddr);
                        CdtTrfTxInf.AppendChild(UltmtDbtr);
                    }
                }
                #endregion
            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerTransactionInformation(channel, exc, _objCurrNode);
                throw exc;
            }

            #region Kreditor Agent


            try
            {
                //Kreditor Agent
                XmlElement CdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                XmlElement CdtrFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                // For BACS and CHAPS the creditor agent is identified only through the clearing
                // system: Modtagerbankkode becomes the system code and Modtagerbanknummer the
                // member id.
                if (channelTmp.Equals("BACS", StringComparison.OrdinalIgnoreCase)
                    || channelTmp.Equals("CHAPS", StringComparison.OrdinalIgnoreCase))
                {
                    XmlElement CdtrClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                    XmlElement CdtrClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                    CdtrClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Modtagerbankkode"].InnerText));
                    CdtrClrSysMmbId.AppendChild(CdtrClrSysId);
                    CdtrClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", objCurrNode["Modtagerbanknummer"].InnerText));
                    CdtrFinInstnId.AppendChild(CdtrClrSysMmbId);
                }
                else
                {
                    // Cheques and the BOCR and POCR channels get no creditor agent details. With
                    // FinInstnId left empty, CdtrAgt is omitted below.
                    if (strBetalingsmetode != "CHK")
                    {
                        if (!channelTmp.Equals("BOCR", StringComparison.OrdinalIgnoreCase)
                            && !channelTmp.Equals("POCR", StringComparison.OrdinalIgnoreCase))
                        {
                            // Payments on an idinc Kanal skip the BIC and clearing id. A given BIC
                            // is upper-cased, and a clearing id is added only when
                            // Modtagerbanknummer is present and non-empty.
                            if (!danishInpaymentForm)
                            {
                                if (objCurrNode["Modtagerbankswift"].InnerText != "")
                                    CdtrFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", objCurrNode["Modtagerbankswift"].InnerText.ToUpper()));
                                if (objCurrNode["Modtagerbanknummer"] != null && objCurrNode["Modtagerbanknummer"].InnerText != "")
                                {
                                    var CdtrClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                    var CdtrClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                    CdtrClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Modtagerbankkode"].InnerText));
                                    CdtrClrSysMmbId.AppendChild(CdtrClrSysId);
                                    CdtrClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", objCurrNode["Modtagerbanknummer"].InnerText));
                                    CdtrFinInstnId.AppendChild(CdtrClrSysMmbId);
                                }
                            }
                            // The single | binds tighter than ||, so this reads ((method is not
                            // TRFD) or danishInpaymentForm) or Kanal2 is GB. A plain domestic TRFD
                            // on another Kanal2 therefore gets no agent country.
                            if (strBetalingsmetode != "TRFD" | danishInpaymentForm || channel2Tmp.Equals("GB", StringComparison.OrdinalIgnoreCase))
                            {
                                var CdtrAddr = sepaXmlDoc.CreateElement("PstlAdr");
                                if (objCurrNode["Modtagerbanklandekode"].InnerText != "" && objCurrNode["Modtagerbanklandekode"] != null)
                                    CdtrAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerbanklandekode"].InnerText));
                                if (CdtrAddr.HasChildNodes) { CdtrFinInstnId.AppendChild(CdtrAddr); }
                            }
                        }
                    }
                }

                // Empty containers are dropped level by level, so a CdtrAgt with no details is
                // left out rather than written empty.
                if (CdtrFinInstnId.HasChildNodes)
                {
                    CdtrAgt.AppendChild(CdtrFinInstnId);
                }
                if (CdtrAgt.HasChildNodes)
                {
                    CdtTrfTxInf.AppendChild(CdtrAgt);
                }
            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorAgnet(channel, exc, _objCurrNode);
                throw exc;
            }

            #endregion

            #region kreditor information
            try
            {
                #region navn og addresse
                XmlElement Cdtr = sepaXmlDoc.CreateElement("Cdtr");
                // Modtagernavn is required for every transaction.
                Cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Modtagernavn"].InnerText));
                XmlElement CdtrId = sepaXmlDoc.CreateElement("Id");
                XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                if (strBetalingsmetode == "TRFD")
                {
                    // && binds tighter than ||, so this branch covers SUPP with NKC, and NKV on
                    // any Kanal. These TRFD payments always get a split street address, plus
                    // postcode, town and country when present.
                    if ((channelTmp.Equals("SUPP", StringComparison.OrdinalIgnoreCase)
                         && channel2Tmp.Equals("NKC", StringComparison.OrdinalIgnoreCase)
                        || channel2Tmp.Equals("NKV", StringComparison.OrdinalIgnoreCase)))
                    {
                        XmlElement CdtrPrvtId = sepaXmlDoc.CreateElement("PrvtId");
                        XmlElement CdtrOrgId = sepaXmlDoc.CreateElement("OrgId");
                        XmlElement CdtrOthr = sepaXmlDoc.CreateElement("Othr");
                        XmlElement CdtrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                        var StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                        var bldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                        CommonTools.SplitAddress(objCurrNode["Modtageradresse"].InnerText, ref StrtNm, ref bldgNb);
                        PstlAdr.AppendChild(StrtNm);
                        PstlAdr.AppendChild(bldgNb);
                        if (objCurrNode["Modtagerpostnr"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerpostnr"].InnerText))
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                        }
                        if (objCurrNode["Modtagerby"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerby"].InnerText))
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Modtagerby"].InnerText));
                        }
                        if (objCurrNode["Modtagerlandekode"] != null && objCurrNode["Modtagerlandekode"].InnerText != "")
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                        }
                        // NKC identifies the creditor as a private person with CPRnr under the
                        // scheme code SOSE. NKV identifies an organisation with Modtagernummer
                        // under TXID.
                        if (channel2Tmp.Equals("NKC", StringComparison.OrdinalIgnoreCase))
                        {
                            CdtrId.AppendChild(CdtrPrvtId);
                            CdtrPrvtId.AppendChild(CdtrOthr);
                            CdtrOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["CPRnr"].InnerText));
                            CdtrOthr.AppendChild(CdtrSchmeNm);
                            CdtrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SOSE"));
                        }
                        else if (channel2Tmp.Equals("NKV", StringComparison.OrdinalIgnoreCase))
                        {
                            CdtrId.AppendChild(CdtrOrgId);
                            CdtrOrgId.AppendChild(CdtrOthr);
                            CdtrOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Modtagernummer"].InnerText));
                            CdtrOthr.AppendChild(CdtrSchmeNm);
                            CdtrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "TXID"));
                        }
                    }
                    else
                    {
                        // Other TRFD payments get street, number, postcode and town only when
                        // Modtageradresse is non-empty, but the country is added even without an
                        // address.
                        if (objCurrNode["Modtageradresse"] != null && !string.IsNullOrEmpty(objCurrNode["Modtageradresse"].InnerText))
                        {
                            var StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                            var bldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                            CommonTools.SplitAddress(objCurrNode["Modtageradresse"].InnerText, ref StrtNm, ref bldgNb);
                            PstlAdr.AppendChild(StrtNm);
                            PstlAdr.AppendChild(bldgNb);
                            if (objCurrNode["Modtagerpostnr"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerpostnr"].InnerText))
                            {
                                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                            }
                            if (objCurrNode["Modtagerby"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerby"].InnerText))
                            {
                                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Modtagerby"].InnerText));
                            }
                        }
                        if (objCurrNode["Modtagerlandekode"] != null && objCurrNode["Modtagerlandekode"].InnerText != "")
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                        }
                    }
                }
                else if (strBetalingsmetode == "TRFI")
                {
                    string addr = "";
                    // TRFI joins the two address lines into one StrtNm, each padded to 35
                    // characters: "Main St 1" and "Floor 2" give 70 characters, with "Floor 2"
                    // starting at position 36. A lone second line is still padded.
                    if (objCurrNode["Modtageradresse"] != null && objCurrNode["Modtageradresse"].InnerText != "")
                        addr = objCurrNode["Modtageradresse"].InnerText.PadRight(35, ' ');
                    if (objCurrNode["Modtageradresse2"] != null && objCurrNode["Modtageradresse2"].InnerText != "")
                        addr += objCurrNode["Modtageradresse2"].InnerText.PadRight(35, ' ');
                    if (addr != "")
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "StrtNm", addr));
                    if (objCurrNode["Modtagerpostnr"] != null && objCurrNode["Modtagerpostnr"].InnerText != "")
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                    if (objCurrNode["Modtagerby"] != null && objCurrNode["Modtagerby"].InnerText != "")
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Modtagerby"].InnerText));
                    if (objCurrNode["Modtagerlandekode"] != null && objCurrNode["Modtagerlandekode"].InnerText != "")
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                }
                else
                {
                    // Lav adresseline
                    if (objCurrNode["Modtagerlandekode"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerlandekode"].InnerText))
                    {
                        // Other methods (SEPA, CHK and the rest) get the country first, then up to
                        // three unstructured AdrLine elements for address, postcode and town.
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                    }
                    if (objCurrNode["Modtageradresse"] != null && objCurrNode["Modtageradresse"].InnerText != "")
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtageradresse"].InnerText));
                    if (objCurrNode["Modtagerpostnr"] != null && objCurrNode["Modtagerpostnr"].InnerText != "")
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtagerpostnr"].InnerText));
                    if (objCurrNode["Modtagerby"] != null && objCurrNode["Modtagerby"].InnerText != "")
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtagerby"].InnerText));
                }

                // PstlAdr is added only when some branch filled it, so a creditor without address
                // data has only Nm.
                if (PstlAdr.HasChildNodes)
                {
                    Cdtr.AppendChild(PstlAdr);
                }
                #endregion
                // The creditor Id is attached under the same Kanal and Kanal2 test as above, but
                // without checking for TRFD. CdtrId is filled only in the TRFD branch.
                if (channelTmp.Equals("SUPP", StringComparison.OrdinalIgnoreCase)
                    && channel2Tmp.Equals("NKC", StringComparison.OrdinalIgnoreCase)
                    || channel2Tmp.Equals("NKV", StringComparison.OrdinalIgnoreCase))
                {
                    Cdtr.AppendChild(CdtrId);
                }
                CdtTrfTxInf.AppendChild(Cdtr);
            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorInformation(channel, exc, _objCurrNode);
                throw exc;
            }

            #endregion

            #region Kreditor Account information


            try
            {
                // Cheques carry no creditor account at all.
                if (strBetalingsmetode != "CHK")
                {
                    // Payments on an idinc or yearidinc Kanal, or on PLUS, identify the creditor
                    // account by Kreditornummer with hyphens removed.
                    if (danishInpaymentForm | OCRreference | channelTmp.Equals("PLUS", StringComparison.OrdinalIgnoreCase))
                    {
                        var CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                        var Id = sepaXmlDoc.CreateElement("Id");
                        var Othr = sepaXmlDoc.CreateElement("Othr");
                        Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.RemoveHyphenFromString(objCurrNode["Kreditornummer"].InnerText)));
                        Id.AppendChild(Othr);
                        var SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                        // The switch compares exactly. PLUS and POCR use code BBAN, BOCR and BANK
                        // use the proprietary code BGNR, and anything else (such as Kanal 71) uses
                        // the proprietary code OCR.
                        switch (channelTmp)
                        {
                            case "PLUS":
                            case "POCR":
                                SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                break;
                            case "BOCR":
                            case "BANK":
                                SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                                break;
                            default:
                                SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                break;
                        }
                        Othr.AppendChild(SchmeNm);
                        CdtrAcct.AppendChild(Id);
                        CdtTrfTxInf.AppendChild(CdtrAcct);
                    }
                    else
                    {
                        // SUPP with NKC or NKV gives an account id of NOTPROVIDED, since these
                        // creditors are identified through Cdtr/Id instead.
                        if (channelTmp.Equals("SUPP", StringComparison.OrdinalIgnoreCase)
                            && (channel2Tmp.Equals("NKC", StringComparison.OrdinalIgnoreCase)
                           || channel2Tmp.Equals("NKV", StringComparison.OrdinalIgnoreCase)))
                        {
                            var CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                            var Id = sepaXmlDoc.CreateElement("Id");
                            var Othr = sepaXmlDoc.CreateElement("Othr");
                            var schmeNm = sepaXmlDoc.CreateElement("Id");
                            if (channelTmp.Equals("SUPP", StringComparison.OrdinalIgnoreCase))
                            {
                                Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", "NOTPROVIDED"));
                            }
                            else
                            {
                                schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                            }
                            CdtrAcct.AppendChild(Id);
                            Id.AppendChild(Othr);
                            CdtTrfTxInf.AppendChild(CdtrAcct);
                        }
                        else
                        {
                            var CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                            var Id = sepaXmlDoc.CreateElement("Id");

                            // ModtagerbankIBAN must exist. An empty IBAN falls back to a BBAN
                            // built by joining Modtagerbankregnr and Modtagerbankkontonr, as for
                            // the debtor account.
                            if (objCurrNode["ModtagerbankIBAN"].InnerText != "")
                                Id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", objCurrNode["ModtagerbankIBAN"].InnerText));
                            else
                            {
                                XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Modtagerbankregnr"].InnerText
                                                                                   + objCurrNode["Modtagerbankkontonr"].InnerText));
                                Id.AppendChild(Othr);
                                XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                Othr.AppendChild(schmeNm);
                            }
                            CdtrAcct.AppendChild(Id);
                            CdtTrfTxInf.AppendChild(CdtrAcct);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorAccount(channel, e, _objCurrNode);
                throw e;
            }

            #endregion

            #region only for st information
            try
            {

                // Modtagerreference becomes a proprietary purpose only when Kanal2 is empty; the
                // element must exist even when that condition does not apply.
                if (string.IsNullOrEmpty(channel2Tmp) && objCurrNode["Modtagerreference"].InnerText != "")
                {
                    XmlElement Purp = sepaXmlDoc.CreateElement("Purp");
                    Purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", objCurrNode["Modtagerreference"].InnerText));
                    CdtTrfTxInf.AppendChild(Purp);
                }
                #region CEB region
                // Hvis transaktion skal rapporteres til centralbanken og informationer er mere end tomme
                if (objCurrNode["Kategorikode"] != null && objCurrNode["Kategorikode"].InnerText != "")
                {
                    // Regulatory reporting is added when Kategorikode is non-empty. The creditor
                    // bank's country is included when given, then the category code.
                    XmlElement RgltryRptg = sepaXmlDoc.CreateElement("RgltryRptg");
                    XmlElement Dtls = sepaXmlDoc.CreateElement("Dtls");
                    if (objCurrNode["Modtagerbanklandekode"].InnerText != "" && objCurrNode["Modtagerbanklandekode"] != null)
                    {
                        Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerbanklandekode"].InnerText));
                    }

                    Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Kategorikode"].InnerText));
                    if (objCurrNode["Kategoribeskrivelse"] != null && objCurrNode["Kategoribeskrivelse"].InnerText != "")
                    {
                        // The description is cut to 35 characters: a 50-character
                        // Kategoribeskrivelse keeps its first 35, and shorter text is copied
                        // whole.
                        Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", objCurrNode["Kategoribeskrivelse"].InnerText.Length <= 35 ? objCurrNode["Kategoribeskrivelse"].InnerText.Substring(0, objCurrNode["Kategoribeskrivelse"].InnerText.Length) : objCurrNode["Kategoribeskrivelse"].InnerText.Substring(0, 35)));

                    }
                    RgltryRptg.AppendChild(Dtls);
                    CdtTrfTxInf.AppendChild(RgltryRptg);
                }
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerPurposeCode(channel, e, _objCurrNode);
                throw e;
            }
            #endregion
            #endregion

            #region	Adviseringsteksfelt



            try
            {
                XmlElement RmtInf = sepaXmlDoc.CreateElement("RmtInf");
                // Advisering is required on every transaction; its Tekst children are the advice
                // lines, and with none of them only structured data below can fill RmtInf.
                XmlNodeList objAdviceNodeList = objCurrNode["Advisering"].SelectNodes("Tekst");
                if (objAdviceNodeList.Count > 0)
                {
                    // objIndex is the 1-based position of the current line and is used only by the
                    // fallback loop below.
                    int objIndex = 1;
                    switch (strBetalingsmetode)
                    {
                        case "TRFI":
                        case "SEPA":
                            // TRFI with Kanal2 FI calls CommonTools.BuildAdviceLines with (1,
                            // 105); all other TRFI and SEPA payments use (1, 140).
                            if (strBetalingsmetode == "TRFI" && channel2Tmp.Equals("FI", StringComparison.OrdinalIgnoreCase))
                            {
                                CommonTools.BuildAdviceLines(1, 105, "Ustrd", objAdviceNodeList, ref RmtInf, ref sepaXmlDoc);
                            }
                            else
                            {
                                CommonTools.BuildAdviceLines(1, 140, "Ustrd", objAdviceNodeList, ref RmtInf, ref sepaXmlDoc);
                            }
                            break;
                        case "TRFD":
                            // TRFD branches first on Kanal2 being set or the payment being on an
                            // idinc Kanal. && binds tighter than ||, so an empty Kanal counts only
                            // together with Kanal2 NO (first group) or FI (second group).
                            if (!string.IsNullOrEmpty(channel2Tmp) || danishInpaymentForm)
                            {
                                //Tilført til OIO i flg. NDEP supplement
                                if (channelTmp.Equals("BANK", StringComparison.OrdinalIgnoreCase)
                                    || channelTmp.Equals("PLUS", StringComparison.OrdinalIgnoreCase)
                                    || string.IsNullOrEmpty(channelTmp) && channel2Tmp.Equals("NO", StringComparison.OrdinalIgnoreCase))
                                {

                                    //Max antal tegn per ustrd er 70
                                    CommonTools.BuildAdviceLines(5, 70, "Ustrd", objAdviceNodeList, ref RmtInf, ref sepaXmlDoc);
                                }
                                else if (channelTmp.Equals("CHAPS", StringComparison.OrdinalIgnoreCase)
                                    || channelTmp.Equals("ITC", StringComparison.OrdinalIgnoreCase)
                                    || string.IsNullOrEmpty(channelTmp) && channel2Tmp.Equals("FI", StringComparison.OrdinalIgnoreCase))
                                {
                                    CommonTools.BuildAdviceLines(1, 140, "Ustrd", objAdviceNodeList, ref RmtInf, ref sepaXmlDoc);
                                }
                                else if (channelTmp.Equals("OCR", StringComparison.OrdinalIgnoreCase))
                                {
                                    // OCR and KID write structured Strd advice lines, with
                                    // arguments 20 and 25 respectively; BACS writes unstructured
                                    // lines with 18.
                                    CommonTools.BuildAdviceLines(1, 20, "Strd", objAdviceNodeList, ref RmtInf, ref sepaXmlDoc);
                                }
                                else if (channelTmp.Equals("KID", StringComparison.OrdinalIgnoreCase))
                                {
                                    CommonTools.BuildAdviceLines(1, 25, "Strd", objAdviceNodeList, ref RmtInf, ref sepaXmlDoc);
                                }
                                else if (channelTmp.Equals("BACS", StringComparison.OrdinalIgnoreCase))
                                {
                                    CommonTools.BuildAdviceLines(1, 18, "Ustrd", objAdviceNodeList, ref RmtInf, ref sepaXmlDoc);
                                }
                                else
                                {

                                    // Each non-empty line becomes its own Ustrd. An empty line
                                    // becomes "." unless it is the last: lines "Invoice 1", "",
                                    // "Thanks", "" give Ustrd "Invoice 1", ".", "Thanks".
                                    foreach (XmlNode node_lc_14 in objAdviceNodeList)
                                    {
                                        if (!string.IsNullOrEmpty(node_lc_14.InnerText))
                                        {
                                            RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", node_lc_14.InnerText));
                                        }
                                        else if (string.IsNullOrEmpty(node_lc_14.InnerText) && objIndex < objAdviceNodeList.Count)//Linebreak support in payment captions
                                        {
                                            RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));
                                        }

                                        objIndex = objIndex + 1;
                                    }
                                }
                            }
                            else
                            {
                                // TRFD with no Kanal2 that is not on an idinc Kanal uses (10,
                                // 140).
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", objAdviceNodeList, ref RmtInf, ref sepaXmlDoc);
                            }
                            break;
                        default:
                            // Any other method, CHK among them, concatenates all lines into one
                            // Ustrd with no separator: "Line A" and "Line B" give "Line ALine B".
                            string Advisering = "";

                            foreach (XmlNode node_lc_16 in objAdviceNodeList)
                            {
                                Advisering += node_lc_16.InnerText;
                            }
                            RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", Advisering));
                            break;
                    }
                }

                // Ved dankort og OCR og BOCR og POCR operation
                if (danishInpaymentForm || channelTmp.Equals("OCR", StringComparison.OrdinalIgnoreCase)
                    || channelTmp.Equals("BOCR", StringComparison.OrdinalIgnoreCase) || channelTmp.Equals("POCR", StringComparison.OrdinalIgnoreCase) || channelTmp.Equals("KID", StringComparison.OrdinalIgnoreCase))
                {
                    // Payments on an idinc Kanal, or on OCR, BOCR, POCR or KID, also get a
                    // structured creditor reference of type SCOR, after any advice lines in the
                    // same RmtInf.
                    XmlElement Strd = sepaXmlDoc.CreateElement("Strd");
                    XmlElement CdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");
                    XmlElement CdtrRefInf_Type = sepaXmlDoc.CreateElement("Tp");
                    XmlElement CdtrRefInf_Type_CodeOrProperietary = sepaXmlDoc.CreateElement("CdOrPrtry");
                    CdtrRefInf_Type_CodeOrProperietary.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                    CdtrRefInf_Type.AppendChild(CdtrRefInf_Type_CodeOrProperietary);
                    // Debitoridentifikation must exist. Only a value longer than two characters
                    // starting with upper-case RF, such as "RF12345", adds the ISO issuer.
                    if (objCurrNode["Debitoridentifikation"].InnerText.Length > 2 && objCurrNode["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                    {
                        //Team v17.0 0273 - It was reported that a few of the client banks had trouble processing ISO structured creditor reference information. There was an error in the coding, 
                        //so that the information is not inserted correctly in the payment message for banks. With this upgrade the error has been corrected.
                        CdtrRefInf_Type.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                    }
                    CdtrRefInf.AppendChild(CdtrRefInf_Type);
                    //Hvis dankort beregn mod 97 til reference feltet ellers set det i den normale nummerserie
                    if (danishInpaymentForm)
                    {
                        // For idinc channels the Kanal code is prefixed to the reference: Kanal 01
                        // or 73 joins directly ("01" and "123456" give "01123456"), and other
                        // idinc codes insert a slash ("71/123456"). Other channels copy the
                        // identifier unchanged.
                        if (channelTmp.Equals("01", StringComparison.OrdinalIgnoreCase) || channelTmp.Equals("73", StringComparison.OrdinalIgnoreCase))
                        {
                            CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", channelTmp + objCurrNode["Debitoridentifikation"].InnerText));
                        }
                        else
                        {
                            CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", channelTmp + "/" + objCurrNode["Debitoridentifikation"].InnerText));
                        }
                    }
                    else
                    {
                        CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", objCurrNode["Debitoridentifikation"].InnerText));

                    }

                    Strd.AppendChild(CdtrRefInf);

                    RmtInf.AppendChild(Strd);
                }

                // Ved betalings operation og henvisning til en faktura.
                if (channelTmp.Equals("REF", StringComparison.OrdinalIgnoreCase) && channel2Tmp.Equals("FI", StringComparison.OrdinalIgnoreCase))
                {
                    // finland only
                    XmlElement Strd = sepaXmlDoc.CreateElement("Strd");
                    // REF with Kanal2 FI adds a referred invoice (type CINV) with its number and a
                    // date formatted by CommonTools.FormatDate. It can sit beside a creditor
                    // reference Strd.
                    XmlElement RfrdDocInf = sepaXmlDoc.CreateElement("RfrdDocInf");
                    XmlElement DocumentType = sepaXmlDoc.CreateElement("Tp");
                    XmlElement DocType_CodeOrProperietary = sepaXmlDoc.CreateElement("CdOrPrtry");
                    DocType_CodeOrProperietary.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CINV"));
                    DocumentType.AppendChild(DocType_CodeOrProperietary);
                    RfrdDocInf.AppendChild(DocumentType);
                    RfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", objCurrNode["Dokumentreference"].InnerText));
                    RfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RltdDt", CommonTools.FormatDate(objCurrNode["Dokumentdato"].InnerText)));
                    Strd.AppendChild(RfrdDocInf);
                    RmtInf.AppendChild(Strd);
                }
                // RmtInf is written only when an advice line or a structured part was produced.
                if (RmtInf.HasChildNodes)
                {
                    CdtTrfTxInf.AppendChild(RmtInf);
                }

                // This runs for every transaction. Appending a node that is already attached moves
                // it to the end, so repeated calls keep one PmtInf per payment and one
                // CstmrCdtTrfInitn, with PmtInf blocks in processing order.
                PmtInf.AppendChild(CdtTrfTxInf);
                CstmrCdtTrfInitn.AppendChild(PmtInf);
                root.AppendChild(CstmrCdtTrfInitn);
            }
            catch (Exception e)
            {
                // Errors in the remittance section, including the final attachment, are reported
                // with the template node and rethrown.
                CustomExceptionHandler.ExceptionHandlerRemittanceInformation(channel, e, _objCurrNode);
                throw e;
            }

            #endregion
        }

        /// <summary>
        /// Replaces resultXml's content with a fixed result/version element and always returns
        /// true; the caller must pass an existing XmlDocument.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }
    }
}
