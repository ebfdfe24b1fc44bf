/*
 * Converts between ISO 20022 bank XML and the program's own XML in two directions.
 * ConvertAccountStatement reads a camt.053.001.02 statement and writes a flat result document with
 * one Kontoudtog per statement and one Postering per entry. ConvertPayment turns the program's
 * Betaling elements into a pain.001.001.03 credit transfer initiation. It builds the group header,
 * then calls CreatePayment once per payment, or once per group of payments in batch mode.
 * CreatePayment builds one PmtInf block, calls CreateCdtTrfTxInf for each transaction, and writes
 * one transaction-log insert. The output document, its Document root and the shared
 * CstmrCdtTrfInitn element are passed down by ref, and each section reports failures through
 * CustomExceptionHandler before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml;
using QUAMEREN.Models;

namespace QUAMEREN
{
    /// <summary>
    /// Exports the class through MEF as an IXmlConverter with Channel metadata NDEA-CORP, so an
    /// importer that filters exports by metadata can pick this converter for that channel.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "NDEA-CORP")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]

    public class NDEACORPACCESSISO20022Converter : IXmlConverter
    {

        #region AccountStatement

        /// <summary>
        /// Writes into resultXml one Kontoudtog element per Stmt in accXml, with a fixed set of
        /// child fields in a fixed order. It returns true whenever it finishes. Required elements
        /// that are missing make it throw, usually as a NullReferenceException from reading
        /// InnerText on a null node, so it never returns false.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {
            // Only the camt.053.001.02 root namespace is accepted. A file in any other namespace,
            // for example camt.053.001.08, throws here before resultXml is touched.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
            {
                throw new Exception(String.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));
            }

            // Namespace management to handle default namespaces
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(accXml.NameTable);
            // In XPath 1.0 an unprefixed name matches only elements with no namespace, so every
            // query below must use the x prefix to reach the default-namespaced camt elements.
            nsmgr.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");

            // LoadXml discards whatever the caller's document held, so resultXml must already be
            // an instance; the ref parameter is never given a new document here.
            resultXml.LoadXml("<result></result>");
            // With an empty namespace URI every element written to the result is unqualified.
            string namespaceURL = "";
            // compareNode is the current parent in the output and createdNode is the element being
            // filled; each field is created, given text, then appended to compareNode.
            XmlNode compareNode;
            XmlNode createdNode;

            // Message Id
            var messageIdNode = accXml.SelectSingleNode(".//x:MsgId", nsmgr);
            // MsgId is searched anywhere in the document once, and the same value is copied into
            // every statement's MessageId; without a MsgId it stays an empty string.
            String messageId = String.Empty;
            if (messageIdNode != null)
            {
                messageId = messageIdNode.InnerText;
            }

            // Kontoudtog
            foreach (XmlNode node in accXml.GetElementsByTagName("Stmt"))
            {

                // Each statement starts again from the result root, so several Stmt elements
                // produce sibling Kontoudtog elements under result.
                compareNode = resultXml.DocumentElement;
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", namespaceURL);
                compareNode.AppendChild(createdNode);
                // From here on compareNode is the new Kontoudtog, so the following fields become
                // its children.
                compareNode = createdNode;

                // ID
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "ID", namespaceURL);

                // When Stmt has no Id the ID element is still appended with no text, which keeps
                // the same field list in every Kontoudtog.
                if (node.SelectSingleNode("x:Id", nsmgr) != null)
                {
                    createdNode.InnerText = node.SelectSingleNode("x:Id", nsmgr).InnerText;
                }

                compareNode.AppendChild(createdNode);

                // Dannelsestidspunkt
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", namespaceURL);
                // CreDtTm is read with no null check, so a statement without it throws here. The
                // raw text goes through CommonTools.FormatAccDate before it is written.
                createdNode.InnerText = CommonTools.FormatAccDate(node.SelectSingleNode("x:CreDtTm", nsmgr).InnerText);
                compareNode.AppendChild(createdNode);

                // Regnummer
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", namespaceURL);
                // Regnummer is appended with no text; the account is written only through
                // Kontonummer and HeaderIBAN.
                compareNode.AppendChild(createdNode);

                // Kontonummer
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", namespaceURL);
                // Kontonummer is filled only from Acct/Id/IBAN. An account identified by Othr
                // leaves it empty, and that case is covered by HeaderIBAN below.
                if (node.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr) != null)
                {
                    createdNode.InnerText = node.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr).InnerText;
                }
                compareNode.AppendChild(createdNode);

                // Valutakode
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", namespaceURL);
                if (node.SelectSingleNode("x:Acct/x:Ccy", nsmgr) != null)
                {
                    createdNode.InnerText = node.SelectSingleNode("x:Acct/x:Ccy", nsmgr).InnerText;
                }

                compareNode.AppendChild(createdNode);

                // BalanceType
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", namespaceURL);
                // BalanceType is the constant CLBD whichever balances the statement actually
                // carries.
                createdNode.InnerText = "CLBD";
                compareNode.AppendChild(createdNode);

                // Startsaldo
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", namespaceURL);
                // The presence test comes first so that a statement without an OPBD balance leaves
                // Startsaldo empty instead of throwing. The predicate then picks the Bal whose
                // type code is OPBD.
                if (node.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", nsmgr) != null)
                {
                    // A CRDT indicator gives a leading plus. Any other value, DBIT included, gives
                    // a minus. The decimal point is turned into a comma, so Amt 1500.25 with CRDT
                    // becomes +1500,25.
                    if (node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                    {
                        createdNode.InnerText = '+' + node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        createdNode.InnerText = '-' + node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                }
                compareNode.AppendChild(createdNode);

                // Slutsaldo
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", namespaceURL);
                // The closing balance uses the same sign and comma rule as Startsaldo. Here the
                // Bal has type code CLBD, and Slutsaldo stays empty when no such Bal exists.
                if (node.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", nsmgr) != null)
                {
                    if (node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                    {
                        createdNode.InnerText = '+' + node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        createdNode.InnerText = '-' + node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                }
                compareNode.AppendChild(createdNode);

                //CrdDbInd
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", namespaceURL);
                // Unlike Slutsaldo, this reads the CLBD balance's indicator without a presence
                // check, so a statement lacking a CLBD balance throws here.
                createdNode.InnerText = node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText;
                compareNode.AppendChild(createdNode);

                //MessageId
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "MessageId", namespaceURL);
                // Every Kontoudtog repeats the group header's MsgId found before the loop.
                createdNode.InnerText = messageId;
                compareNode.AppendChild(createdNode);

                // HeaderIBAN
                createdNode = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", namespaceURL);
                // Acct must exist, or the next SelectSingleNode call is made on null and throws.
                // An Othr/Id identifier is preferred over the IBAN.
                XmlNode tmp = node.SelectSingleNode("x:Acct", nsmgr);
                tmp = tmp.SelectSingleNode("x:Id/x:Othr/x:Id", nsmgr);
                if (tmp != null)
                {
                    createdNode.InnerText = tmp.InnerText;
                }
                else
                {
                    // When there is no Othr/Id the IBAN is used instead. If neither exists,
                    // HeaderIBAN stays empty.
                    tmp = node.SelectSingleNode("x:Acct", nsmgr);
                    tmp = tmp.SelectSingleNode("x:Id/x:IBAN", nsmgr);
                    if (tmp != null)
                    {
                        createdNode.InnerText = tmp.InnerText;
                    }
                }
                compareNode.AppendChild(createdNode);

                // Postering
                foreach (XmlNode entry in node.SelectNodes("x:Ntry", nsmgr))
                {
                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", namespaceURL);
                    compareNode.AppendChild(createdNode);
                    // subcompareNode holds the Postering so that every field below attaches to it.
                    // It is reassigned to Advisering only after the last plain field.
                    XmlNode subcompareNode = createdNode;

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", namespaceURL);
                    subcompareNode.AppendChild(createdNode);
                    // The type code is the domain code, family code and sub-family code joined
                    // with no separator. For example PMNT, RCDT and ESCT give PMNTRCDTESCT, and
                    // any missing part is simply left out.
                    string trans = "";
                    if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr) != null)
                    {
                        trans += entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr).InnerText;
                    }
                    if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr) != null)
                    {
                        trans += entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr).InnerText;
                    }
                    if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr) != null)
                    {
                        trans += entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr).InnerText;
                    }
                    createdNode.InnerText = trans;


                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", namespaceURL);
                    // BookgDt/Dt has no null check, so an entry without a booking date throws. The
                    // value date below is optional.
                    createdNode.InnerText = CommonTools.FormatAccDate(entry.SelectSingleNode("x:BookgDt/x:Dt", nsmgr).InnerText);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", namespaceURL);
                    if (entry.SelectSingleNode("x:ValDt/x:Dt", nsmgr) != null)
                    {
                        createdNode.InnerText = CommonTools.FormatAccDate(entry.SelectSingleNode("x:ValDt/x:Dt", nsmgr).InnerText);
                    }
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", namespaceURL);
                    // The currency comes from the Ccy attribute of Amt. If the attribute is
                    // absent, GetNamedItem returns null and this line throws.
                    createdNode.InnerText = entry.SelectSingleNode("x:Amt", nsmgr).Attributes.GetNamedItem("Ccy").InnerText;
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", namespaceURL);
                    // The entry amount follows the same rule as the balances. CRDT gives a plus
                    // sign, anything else gives a minus, and the decimal point becomes a comma.
                    // CdtDbtInd is required.
                    if (entry.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                    {
                        createdNode.InnerText = '+' + entry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        createdNode.InnerText = '-' + entry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", namespaceURL);
                    // Posteringstekst is taken from the proprietary bank transaction code, not
                    // from the remittance text; the remittance text goes into Advisering.
                    if (entry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr) != null)
                    {
                        createdNode.InnerText = entry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr).InnerText;
                    }
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", namespaceURL);
                    // SelectSingleNode returns the first match in document order, so when an entry
                    // has several TxDtls only the first EndToEndId is used.
                    if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr) != null)
                    {
                        createdNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr).InnerText;
                    }
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", namespaceURL);
                    // Bankreference comes from AddtlInfInd/MsgNmId and is left empty when the
                    // entry has none.
                    if (entry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr) != null)
                    {
                        createdNode.InnerText = entry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr).InnerText;
                    }
                    subcompareNode.AppendChild(createdNode);

                    // Saldo and Kontonavn are appended with no text.
                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "IBAN", namespaceURL);
                    // IBAN holds the creditor account from the first TxDtls' related parties, not
                    // the statement account.
                    if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr) != null)
                    {
                        createdNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr).InnerText;
                    }
                    subcompareNode.AppendChild(createdNode);

                    // Tilbageforsel and the Indbetaler1 to Indbetaler5 elements are appended empty
                    // to keep the fixed field layout.
                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", namespaceURL);
                    // Debitorident takes the structured creditor reference from the first TxDtls
                    // that has one.
                    if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr) != null)
                    {
                        createdNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr).InnerText;
                    }
                    subcompareNode.AppendChild(createdNode);

                    // The elements from Refprimdok through Reftekst6 are appended empty.
                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", namespaceURL);
                    subcompareNode.AppendChild(createdNode);

                    createdNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", namespaceURL);
                    subcompareNode.AppendChild(createdNode);
                    // Advisering is the last child of Postering, so switching subcompareNode to it
                    // here makes the Tekst lines nest inside it without affecting earlier fields.
                    subcompareNode = createdNode;

                    // Every unstructured remittance line of every TxDtls in the entry becomes one
                    // Tekst, in document order. An entry without Ustrd leaves Advisering empty.
                    foreach (XmlNode addInfo in entry.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", nsmgr))
                    {
                        createdNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", namespaceURL);
                        createdNode.InnerText = addInfo.InnerText;
                        subcompareNode.AppendChild(createdNode);
                    }
                }
            }
            // Reaching this point means every Stmt was converted; a statement with no Ntry still
            // yields a Kontoudtog with its header fields.
            return true;
        }

        #endregion AccountStatement

        #region Payment
        /// <summary>
        /// Builds sepaXmlDoc from every Betaling element in paymentXml. With batch false each
        /// payment gets its own PmtInf. With batch true, payments sharing due date and debit
        /// account share one PmtInf. When paymentXml has no Betaling, the caller's sepaXmlDoc is
        /// left as it was and true is still returned.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList grpHdrnode;
            XmlNode root = paymentXml.DocumentElement;
            // GetElementsByTagName searches the whole tree, while the root["Betaling"] reads below
            // look only at the first direct child named Betaling.
            grpHdrnode = paymentXml.GetElementsByTagName("Betaling");

            if (grpHdrnode.Count > 0)
            {
                // A fresh document replaces the caller's, which is why sepaXmlDoc is a ref
                // parameter.
                sepaXmlDoc = new XmlDocument();

                XmlDeclaration xmldecl = sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                sepaXmlDoc.AppendChild(xmldecl);

                sepaXmlDoc.PreserveWhitespace = true;
                XmlElement Root = sepaXmlDoc.CreateElement("Document");
                // The two namespace declarations are set as ordinary attributes on Document, and
                // CreateElement is called below without any namespace URI.
                Root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                Root.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(Root);

                String insertString = "";
                // message_id is used only for logging and error reports. When MsgId is missing it
                // becomes a fixed text, while the MsgId written into the output comes from
                // CommonTools.GetMsgid(), so the two can differ. A missing GrpHdr element throws
                // here.
                string message_id = root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "" ? root["GrpHdr"]["MsgId"].InnerText : "No message id available";

                // This one CstmrCdtTrfInitn is shared by every CreatePayment call. It is attached
                // to Document only inside CreateCdtTrfTxInf.
                XmlElement CstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

                // Start of transaction header
                try
                {
                    // The local start time, to the millisecond, feeds the header's transaction-log
                    // entry.
                    string txn_1_startdatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    #region Header
                    // Creating transaction header
                    XmlElement GrpHdr = sepaXmlDoc.CreateElement("GrpHdr");

                    if (root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "")
                    {
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", root["GrpHdr"]["MsgId"].InnerText));
                    }
                    else
                    {
                        GrpHdr.AppendChild(
                            CommonTools.CreateNode(
                                sepaXmlDoc,
                                "MsgId",
                                CommonTools.GetMsgid()
                                )
                            );
                    }

                    GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                    // Authstn is taken from the first direct Betaling child only, and it is
                    // written only when Statusniveau has text.
                    if (root["Betaling"]["Statusniveau"] != null && root["Betaling"]["Statusniveau"].InnerText != "")
                    {
                        XmlElement Authstn = sepaXmlDoc.CreateElement("Authstn");
                        Authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", root["Betaling"]["Statusniveau"].InnerText));
                        GrpHdr.AppendChild(Authstn);
                    }

                    // NbOfTxs counts every Betaling found, so batch grouping does not change it.
                    // For example, five payments in two groups still give NbOfTxs 5.
                    GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", grpHdrnode.Count.ToString()));

                    XmlElement InitgPty = sepaXmlDoc.CreateElement("InitgPty");

                    if (root["GrpHdr"]["InitgPtyNm"] != null && root["GrpHdr"]["InitgPtyNm"].InnerText != "")
                    {
                        InitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", root["GrpHdr"]["InitgPtyNm"].InnerText));
                    }

                    // InitgPty gets Nm and an OrgId/Othr identifier with scheme code CUST
                    // independently. When both sources are empty, InitgPty is appended with no
                    // children.
                    if (root["GrpHdr"]["BankIdentifikation"] != null && root["GrpHdr"]["BankIdentifikation"].InnerText != "")
                    {

                        XmlElement Id = sepaXmlDoc.CreateElement("Id");
                        InitgPty.AppendChild(Id);

                        XmlElement OrgId = sepaXmlDoc.CreateElement("OrgId");
                        Id.AppendChild(OrgId);

                        XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                        Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", root["GrpHdr"]["BankIdentifikation"].InnerText));
                        OrgId.AppendChild(Othr);

                        XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                        SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                        Othr.AppendChild(SchmeNm);
                    }

                    // GrpHdr children are appended in the order MsgId, CreDtTm, Authstn, NbOfTxs,
                    // InitgPty, and the builder relies on this append order to produce that
                    // element order.
                    GrpHdr.AppendChild(InitgPty);
                    CstmrCdtTrfInitn.AppendChild(GrpHdr);
                    #endregion
                    // Inserting header transaction in transactionLog and ending transaction
                    string txn_1_endtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    string qry = (root["Betaling"]["Betalingsmetode"].InnerText != "" && root["Betaling"]["Betalingsmetode"] != null) ? root["Betaling"]["Betalingsmetode"].InnerText : null;

                    // The returned string is not executed here. Because insertString is passed by
                    // value, each CreatePayment call starts from this header string and not from
                    // the previous payment's.
                    insertString = DBConnection.GenerateColumnValuesForTransactionLog(
                        insertStatement: insertString,
                        message_id: message_id,
                        transaction_type: EnumTransactionType.Main(TransactionType.Header),
                        channel: usedChannel,
                        startTime: txn_1_startdatetime,
                        endTime: txn_1_endtime,
                        _objCurrNode: root
                    );
                }
                catch (Exception e)
                {
                    // The handler records the header failure with the whole input document, then
                    // the exception is rethrown; sepaXmlDoc may be left partly built.
                    CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, e, paymentXml);
                    throw e;
                }

                try
                {
                    if (batch)
                    {
                        // The batch key is due date, debit registration number, debit account and
                        // debit IBAN. Any Betaling missing one of these four elements throws here.
                        // Duplicate keys are merged by DistinctModelEqualityComparer.
                        var distincts = grpHdrnode.Cast<XmlNode>().Select(a => new DistinctModel
                        {
                            DueDate = a.SelectSingleNode("Betalingsdato").InnerText,
                            DebitRegNo = a.SelectSingleNode("Afsenderbankregnr").InnerText,
                            DebitAccount = a.SelectSingleNode("Afsenderbankkontonr").InnerText,
                            DebitIBAN = a.SelectSingleNode("Afsenderbankiban").InnerText,
                        }).Distinct(new DistinctModelEqualityComparer()).ToList();

                        foreach (var distinct in distincts)
                        {
                            // The group's members are found by plain string equality on the same
                            // four fields. For example, three payments where two share date and
                            // account give two groups, of two and one payments.
                            var payments = grpHdrnode.Cast<XmlNode>().Where(x =>
                            x.SelectSingleNode("Betalingsdato").InnerText == distinct.DueDate &&
                            x.SelectSingleNode("Afsenderbankiban").InnerText == distinct.DebitIBAN &&
                            x.SelectSingleNode("Afsenderbankregnr").InnerText == distinct.DebitRegNo &&
                            x.SelectSingleNode("Afsenderbankkontonr").InnerText == distinct.DebitAccount).ToList();


                            // The first payment of the group supplies all PmtInf-level data for
                            // the whole group: PmtInfId, payment method, execution date, debtor
                            // and debtor account.
                            XmlNode _objCurrNode = payments.First();
                            CreatePayment(ref _objCurrNode, ref sepaXmlDoc, usedChannel, message_id, insertString, ref Root, ref CstmrCdtTrfInitn, batch, payments);
                        }
                    }
                    else
                    {
                        // Without batching, each Betaling becomes its own PmtInf with one
                        // CdtTrfTxInf, and nodes is passed as null.
                        foreach (XmlNode paymentNode in grpHdrnode)
                        {
                            XmlNode _objCurrNode = paymentNode;
                            CreatePayment(ref _objCurrNode, ref sepaXmlDoc, usedChannel, message_id, insertString, ref Root, ref CstmrCdtTrfInitn, batch, null);
                        }
                    }
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);
                }
                catch (Exception e)
                {
                    // A failure inside CreatePayment has already gone through that section's
                    // handler and is rethrown, so it reaches this handler as well before
                    // propagating.
                    CustomExceptionHandler.ExceptionInsertUndefinedError("CstmrCdtTrfInitn", e, usedChannel);
                    throw;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one PmtInf from _objCurrNode. In batch mode it adds one CdtTrfTxInf per node in
        /// nodes, otherwise a single one for _objCurrNode. It then writes one transaction-log
        /// entry. PmtInf is attached to the document by CreateCdtTrfTxInf, so this method relies on
        /// that call happening at least once.
        /// </summary>
        private void CreatePayment(ref XmlNode _objCurrNode, ref XmlDocument sepaXmlDoc, string channel, string message_id, string insertString, ref XmlElement root, ref XmlElement CstmrCdtTrfInitn, bool batch, List<XmlNode> nodes)
        {
            //Variables for transaction checks
            string strBetalingsmetode = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
            var currentNode = _objCurrNode;
            string kanal = currentNode["Kanal"] != null ? currentNode["Kanal"].InnerText : String.Empty;
            string kanal2 = currentNode["Kanal2"] != null ? currentNode["Kanal2"].InnerText : String.Empty;

            // Timing covers the whole PmtInf, including all its transactions, and ends just before
            // the log insert.
            string txn_2_starttime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            XmlElement PmtInf = sepaXmlDoc.CreateElement("PmtInf");

            bool danishInpaymentForm = false;
            bool OCRreference = false;

            try
            {
                #region PaymentInformation

                // PmtInfId joins UnikRegnskabsKode and TekniskReference; for example ABC and 0001
                // give ABC0001. Both elements are required.
                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", currentNode["UnikRegnskabsKode"].InnerText + currentNode["TekniskReference"].InnerText));

                // CHK gives PmtMtd CHK, and every other payment method gives TRF.
                if (strBetalingsmetode != "CHK")
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                }
                else
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                }

                // Kanal values 01, 04, 15, 41, 71, 73 and 75 mark a Danish inpayment form. These
                // flags come from the first payment here and are recomputed for each node in the
                // batch loop.
                if (
                        kanal.Equals("01", StringComparison.OrdinalIgnoreCase) ||
                        kanal.Equals("04", StringComparison.OrdinalIgnoreCase) ||
                        kanal.Equals("15", StringComparison.OrdinalIgnoreCase) ||
                        kanal.Equals("41", StringComparison.OrdinalIgnoreCase) ||
                        kanal.Equals("71", StringComparison.OrdinalIgnoreCase) ||
                        kanal.Equals("73", StringComparison.OrdinalIgnoreCase) ||
                        kanal.Equals("75", StringComparison.OrdinalIgnoreCase)
                   )
                {
                    danishInpaymentForm = true;
                }
                // POCR, BOCR and BANK set OCRreference, which later makes the creditor account an
                // Othr identifier instead of an IBAN or BBAN.
                if (kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("BANK", StringComparison.OrdinalIgnoreCase))
                {
                    OCRreference = true;
                }

                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "false"));

                XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");

                // For SEPA, an empty Kanal yields InstrPrty NORM, service level NURG and category
                // purpose SUPP. A Kanal of exactly SEPA yields service level SEPA.
                if (strBetalingsmetode == "SEPA")
                {
                    if (string.IsNullOrEmpty(kanal))
                    {
                        XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                        XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");

                        PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                        SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                        CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));

                        PmtTpInf.AppendChild(SvcLvl);
                        if (SvcLvl.HasChildNodes)
                        {
                            PmtTpInf.AppendChild(SvcLvl);
                        }

                        PmtTpInf.AppendChild(CtgyPurp);
                        if (CtgyPurp.HasChildNodes)
                        {
                            PmtTpInf.AppendChild(CtgyPurp);
                        }
                    }
                    else if (kanal.Equals("SEPA"))
                    {
                        XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                        SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                        PmtTpInf.AppendChild(SvcLvl);

                        if (SvcLvl.HasChildNodes)
                        {
                            PmtTpInf.AppendChild(SvcLvl);
                        }
                    }
                }
                if (strBetalingsmetode == "TRFI")
                {
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                    XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");

                    // A C# string switch matches exactly, so for example urgp in lower case falls
                    // to the default branch.
                    switch (kanal)
                    {
                        case "URGP":
                            if (kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                            {
                                SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                            }
                            else
                            {
                                SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                            }
                            break;
                        case "ITC":
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                            break;
                        case "":
                            // InstrPrty is appended straight to PmtTpInf inside the switch because
                            // it must come before SvcLvl, which is appended only after the switch.
                            PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                            break;
                        default:
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

                            // In the default branch, Kanal2 SE or NO gets only service level NURG.
                            // Any other Kanal2, including empty, also gets local instrument IN.
                            if (
                                    (!kanal2.Equals("SE", StringComparison.OrdinalIgnoreCase)) &&
                                    (!kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase))
                               )
                            {
                                LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                            }
                            break;
                    }

                    // SvcLvl is always appended for TRFI. LclInstrm and CtgyPurp are appended only
                    // when a branch filled them, so empty elements never reach the output.
                    PmtTpInf.AppendChild(SvcLvl);

                    if (LclInstrm.HasChildNodes)
                    {
                        PmtTpInf.AppendChild(LclInstrm);
                    }

                    if (CtgyPurp.HasChildNodes)
                    {
                        PmtTpInf.AppendChild(CtgyPurp);
                    }
                }
                if (strBetalingsmetode == "TRFD")
                {
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                    XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");

                    switch (kanal)
                    {
                        // For CHAPS and URNS, InstrPrty NORM is added only for Kanal2 NO or GB.
                        // The service level is the Kanal value itself and the category purpose is
                        // SUPP.
                        case "CHAPS":
                            if (
                                (kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase)) ||
                                (kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                                )
                            {
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                            }
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                            break;
                        case "URNS":
                            if (
                                (kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase)) ||
                                (kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                                )
                            {
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                            }
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URNS"));
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                            break;
                        // These reference-based Kanal values share one rule: service level NURG
                        // with category purpose SUPP, plus InstrPrty NORM for Kanal2 NO or GB.
                        case "POCR":
                        case "BOCR":
                        case "PLUS":
                        case "BANK":
                        case "SHORT":
                        case "OCR":
                        case "REF":
                        case "KID":
                        case "BACS":
                            if (
                                (kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase)) ||
                                (kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                                )
                            {
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                            }
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                            break;
                        case "SAL":
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SALA"));
                            break;
                        case "ITC":
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                            break;
                        // SUPP gets only service level NURG, with no category purpose and no local
                        // instrument.
                        case "SUPP":
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            break;
                        default:
                            if (kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase))
                            {
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                            }
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

                            // The local instrument is added unless Kanal is empty, the payment is
                            // a Danish inpayment form, or Kanal2 is GB. For example, Kanal XYZ
                            // with Kanal2 SE gets NURG and ONCL, while Kanal 71 gets only NURG.
                            if (!
                                (
                                    string.IsNullOrEmpty(kanal) ||
                                    danishInpaymentForm ||
                                    kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase)
                                )
                               )
                            {
                                // URGP has no TRFD case of its own, so it reaches this default
                                // branch and gets local instrument SDCL instead of ONCL.
                                if (kanal.Equals("URGP", StringComparison.OrdinalIgnoreCase))
                                {
                                    LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                }
                                else
                                {
                                    LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                }
                            }
                            break;
                    }
                    PmtTpInf.AppendChild(SvcLvl);

                    if (LclInstrm.HasChildNodes)
                    {
                        PmtTpInf.AppendChild(LclInstrm);
                    }

                    if (CtgyPurp.HasChildNodes)
                    {
                        PmtTpInf.AppendChild(CtgyPurp);
                    }
                }
                // PmtTpInf is appended for every method. For CHK, or any method other than SEPA,
                // TRFI and TRFD, it is appended with no children.
                PmtInf.AppendChild(PmtTpInf);
                // The execution date comes from the first payment's Betalingsdato through
                // CommonTools.FormatDate, so a batch group shares one date by construction of its
                // key.
                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(currentNode["Betalingsdato"].InnerText)));
                #endregion PaymentInformation
            }
            catch (Exception e)
            {
                // The handler receives the first payment of the PmtInf, then the exception is
                // rethrown and the remaining sections are not built.
                CustomExceptionHandler.ExceptionHandlerPaymentMethod(channel, e, _objCurrNode);
                throw e;
            }

            try
            {
                #region Debitor
                XmlElement Dbtr = sepaXmlDoc.CreateElement("Dbtr");
                // Firmanavn and Afsenderlandekode have no null checks, so a payment missing either
                // throws into the debtor handler.
                Dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", currentNode["Firmanavn"].InnerText));

                XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", currentNode["Afsenderlandekode"].InnerText));
                Dbtr.AppendChild(PstlAdr);

                // The agreement number becomes an organisation identifier with scheme code BANK.
                // It is appended after PstlAdr so that Dbtr keeps the order Nm, PstlAdr, Id.
                if (currentNode["Bankaftalenummer"] != null && currentNode["Bankaftalenummer"].InnerText != "")
                {
                    XmlElement Id = sepaXmlDoc.CreateElement("Id");
                    XmlElement OrgId = sepaXmlDoc.CreateElement("OrgId");
                    XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                    Id.AppendChild(OrgId);
                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", currentNode["Bankaftalenummer"].InnerText));

                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                    Othr.AppendChild(SchmeNm);
                    OrgId.AppendChild(Othr);
                    Dbtr.AppendChild(Id);
                }

                PmtInf.AppendChild(Dbtr);
                #endregion
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorInformation(channel, e, _objCurrNode);
                throw e;
            }

            try
            {
                #region DebitorAccount
                XmlElement DbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");

                XmlElement Id = sepaXmlDoc.CreateElement("Id");

                // The debtor account identifier is chosen in this order: a non-empty
                // BankPlusGiroNo as BBAN, then registration number plus account number as BBAN,
                // then Afsenderbankiban as IBAN.
                if (currentNode["BankPlusGiroNo"] != null && !string.IsNullOrEmpty(currentNode["BankPlusGiroNo"].InnerText))
                {
                    XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", currentNode["BankPlusGiroNo"].InnerText));

                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                    Othr.AppendChild(SchmeNm);
                    Id.AppendChild(Othr);
                }
                else if (currentNode["Afsenderbankiban"] != null && string.IsNullOrEmpty(currentNode["Afsenderbankiban"].InnerText))
                {
                    XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", (currentNode["Afsenderbankregnr"].InnerText + currentNode["Afsenderbankkontonr"].InnerText)));

                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                    Othr.AppendChild(SchmeNm);
                    Id.AppendChild(Othr);
                }
                else
                {
                    // This is reached when Afsenderbankiban has text, and also when the element is
                    // absent, in which case reading its InnerText throws.
                    Id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", currentNode["Afsenderbankiban"].InnerText));
                }

                DbtrAcct.AppendChild(Id);
                // Afsenderbankvaluta is required and becomes the debtor account currency.
                DbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", currentNode["Afsenderbankvaluta"].InnerText));

                PmtInf.AppendChild(DbtrAcct);
                #endregion
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(channel, e, _objCurrNode);
                throw e;
            }

            try
            {
                #region DebitorAgent
                XmlElement DbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
                XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                // The debtor agent is identified by the sender bank's BIC and country; both source
                // elements are required.
                FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", currentNode["Afsenderbankswift"].InnerText));
                XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", currentNode["Afsenderbanklandekode"].InnerText));
                FinInstnId.AppendChild(PstlAdr);

                DbtrAgt.AppendChild(FinInstnId);
                PmtInf.AppendChild(DbtrAgt);
                #endregion
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAgent(channel, e, _objCurrNode);
                throw e;
            }

            try
            {
                #region TransactionInformation
                // ChrgBr is taken from the first payment and applies to the whole PmtInf. The
                // Omkostningskode1 element must exist even when it is empty.
                if (currentNode["Omkostningskode1"].InnerText != "")
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", currentNode["Omkostningskode1"].InnerText));
                }

                if (batch)
                {
                    // Each group member gets its own CdtTrfTxInf. Kanal and the two flags are
                    // recomputed per node, while the payment method stays the first payment's.
                    foreach (XmlNode node in nodes)
                    {
                        // Reassigning currentNode makes the catch below report the member that
                        // actually failed, not the group's first payment.
                        currentNode = node;
                        kanal = currentNode["Kanal"] != null ? currentNode["Kanal"].InnerText : String.Empty;
                        // The flags are reset before testing, so a Danish or OCR Kanal on one
                        // member does not carry over to the next.
                        danishInpaymentForm = false;
                        OCRreference = false;
                        if (
                                kanal.Equals("01", StringComparison.OrdinalIgnoreCase) ||
                                kanal.Equals("04", StringComparison.OrdinalIgnoreCase) ||
                                kanal.Equals("15", StringComparison.OrdinalIgnoreCase) ||
                                kanal.Equals("41", StringComparison.OrdinalIgnoreCase) ||
                                kanal.Equals("71", StringComparison.OrdinalIgnoreCase) ||
                                kanal.Equals("73", StringComparison.OrdinalIgnoreCase) ||
                                kanal.Equals("75", StringComparison.OrdinalIgnoreCase)
                           )
                        {
                            danishInpaymentForm = true;
                        }
                        if (kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("BANK", StringComparison.OrdinalIgnoreCase))
                        {
                            OCRreference = true;
                        }
                        XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        CreateCdtTrfTxInf(ref currentNode, ref sepaXmlDoc, ref CdtTrfTxInf, strBetalingsmetode, danishInpaymentForm, channel, ref _objCurrNode, ref nodes, OCRreference, ref root, ref PmtInf, ref CstmrCdtTrfInitn);
                    }
                }
                else
                {
                    XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                    CreateCdtTrfTxInf(ref currentNode, ref sepaXmlDoc, ref CdtTrfTxInf, strBetalingsmetode, danishInpaymentForm, channel, ref _objCurrNode, ref nodes, OCRreference, ref root, ref PmtInf, ref CstmrCdtTrfInitn);
                }
                #endregion TransactionInformation
            }
            catch (Exception e)
            {
                // The transaction-information handler receives currentNode, which in batch mode is
                // the member being processed when the failure occurred.
                CustomExceptionHandler.ExceptionHandlerTransactionInformation(channel, e, currentNode);
                throw;
            }

            // End of transaction information and starting of database insert
            string strBetalingsArt = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
            string xmlInsertString = (strBetalingsArt != "" && _objCurrNode.SelectSingleNode("Betalingsmetode") != null) ? _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText : null;
            string txn_2_stoptime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            insertString = DBConnection.GenerateColumnValuesForTransactionLog(
                insertStatement: insertString,
                message_id: message_id,
                transaction_type: EnumTransactionType.Main(TransactionType.Payment),
                channel: channel,
                startTime: txn_2_starttime,
                endTime: txn_2_stoptime,
                _objCurrNode: _objCurrNode
            );
            // There is one log insert per PmtInf, executed only after all its transactions were
            // built; any earlier exception skips it.
            DBConnection.ExecuteTransactionFromString(insertString);
        }

        // Method to create transaction information.
        private void CreateCdtTrfTxInf(ref XmlNode objCurrNode, ref XmlDocument sepaXmlDoc, ref XmlElement CdtTrfTxInf, string strBetalingsmetode, bool danishInpaymentForm, String channel, ref XmlNode _objCurrNode, ref List<XmlNode> nodes, bool OCRreference, ref XmlElement root, ref XmlElement PmtInf, ref XmlElement CstmrCdtTrfInitn)
        {
            string kanal = string.Empty;
            string kanal2 = string.Empty;
            try
            {
                #region PaymentIdentification
                kanal = objCurrNode["Kanal"] != null ? objCurrNode["Kanal"].InnerText : String.Empty;
                kanal2 = objCurrNode["Kanal2"] != null ? objCurrNode["Kanal2"].InnerText : String.Empty;

                XmlElement PmtId = sepaXmlDoc.CreateElement("PmtId");

                // InstrId is written only when Afsenderreference has text and Kanal is not KID.
                if (objCurrNode["Afsenderreference"].InnerText != "" && kanal.Equals("KID", StringComparison.OrdinalIgnoreCase) == false)
                {
                    PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", objCurrNode["Afsenderreference"].InnerText));
                }

                // EndToEndId uses the same formula as PmtInfId, so without batching the two values
                // are equal.
                PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", objCurrNode["UnikRegnskabsKode"].InnerText + objCurrNode["TekniskReference"].InnerText));

                CdtTrfTxInf.AppendChild(PmtId);
                #endregion PaymentIdentification

                {
                #region Amount
                XmlElement Amt = sepaXmlDoc.CreateElement("Amt");

                // Modvaerdivalutakode must exist. When it is empty the amount is an InstdAmt in
                // Valutakode; otherwise an EqvtAmt is written.
                if (objCurrNode["Modvaerdivalutakode"].InnerText == "")
                {
                    XmlElement InstdAmt = sepaXmlDoc.CreateElement("InstdAmt");

                    InstdAmt.InnerText = CommonTools.GetAmount(objCurrNode["Belob"].InnerText);
                    InstdAmt.SetAttribute("Ccy", objCurrNode["Valutakode"].InnerText);

                    Amt.AppendChild(InstdAmt);
                    CdtTrfTxInf.AppendChild(Amt);
                }
                else
                {
                    // EqvtAmt states the amount in Valutakode and the currency to transfer in as
                    // CcyOfTrf. For example, Belob in DKK with Modvaerdivalutakode EUR gives Amt
                    // Ccy DKK and CcyOfTrf EUR.
                    XmlElement EqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                    XmlElement subAmt = sepaXmlDoc.CreateElement("Amt");

                    subAmt.InnerText = CommonTools.GetAmount(objCurrNode["Belob"].InnerText);
                    subAmt.SetAttribute("Ccy", objCurrNode["Valutakode"].InnerText);

                    EqvtAmt.AppendChild(subAmt);
                    EqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", objCurrNode["Modvaerdivalutakode"].InnerText));

                    Amt.AppendChild(EqvtAmt);
                    CdtTrfTxInf.AppendChild(Amt);
                }
                #endregion Amount
                }

                // Cheques always get cheque type BCHQ. Unless Kanal is CASH, the Kanal value
                // becomes the delivery method code and a non-empty Kanal2 becomes the forms code.
                if (strBetalingsmetode == "CHK")
                {
                    XmlElement ChqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                    ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                    if (!kanal.Equals("CASH", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlElement DlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                        DlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", kanal));
                        ChqInstr.AppendChild(DlvryMtd);

                        if (!string.IsNullOrEmpty(kanal2))
                        {
                            ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", kanal2));
                        }

                        // A print location is added only for PUDB delivery when the sender bank
                        // country is DK, and it holds the sender bank registration number.
                        if (kanal.Equals("PUDB", StringComparison.OrdinalIgnoreCase) && objCurrNode["Afsenderbanklandekode"].InnerText == "DK")
                        {
                            ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", objCurrNode["Afsenderbankregnr"].InnerText));
                        }
                    }
                    CdtTrfTxInf.AppendChild(ChqInstr);
                }

                // Applies to PLUS, or to TRFD with empty Kanal and Kanal2 NO. UltmtDbtr is
                // appended to the payment's CdtTrfTxInf.
                if (kanal.Equals("PLUS", StringComparison.OrdinalIgnoreCase) || (String.IsNullOrEmpty(kanal) && kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase) && strBetalingsmetode == "TRFD"))
                {
                    #region Debitor via UltmtDbtr
                    // The ultimate debtor is written only when Afsender1 has text. The Afsender3
                    // element must exist, because its text is read without a null check.
                    if (objCurrNode["Afsender1"].InnerText != "")
                    {
                        XmlElement UltmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
                        UltmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Afsender1"].InnerText));

                        XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                        if (objCurrNode["Afsender3"].InnerText != "")
                        {
                            XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                            XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");

                            // SplitAddress receives both empty elements by ref and fills them from
                            // the one Afsender3 text.
                            CommonTools.SplitAddress(objCurrNode["Afsender3"].InnerText, ref StrtNm, ref BldgNb);

                            PstlAdr.AppendChild(StrtNm);
                            PstlAdr.AppendChild(BldgNb);
                        }

                        // PstCd, TwnNm and Ctry are appended even when their source text is empty,
                        // and all three source elements are required.
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Afsenderpostnr"].InnerText));
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Afsenderby"].InnerText));
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Afsenderlandekode"].InnerText));
                        UltmtDbtr.AppendChild(PstlAdr);

                        CdtTrfTxInf.AppendChild(UltmtDbtr);
                    }
                    #endregion UltmtDbtr
                }
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerTransactionInformation(channel, e, _objCurrNode);
                throw e;
            }

            try
            {
                #region Creditor
                XmlElement CdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                // Cheques and the BOCR and POCR channels get no creditor agent details, so CdtrAgt
                // is left out for them below.
                if (strBetalingsmetode != "CHK" && !kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase) && !kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase))
                {
                    // Danish inpayment forms get no BIC or clearing id. Other payments get the
                    // uppercased BIC, or failing that a clearing system member id built from
                    // Modtagerbankkode and Modtagerbanknummer.
                    if ((danishInpaymentForm == false))
                    {
                        if (objCurrNode["Modtagerbankswift"].InnerText != "")
                        {
                            FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", objCurrNode["Modtagerbankswift"].InnerText.ToUpper()));
                        }
                        else if (objCurrNode["Modtagerbanknummer"] != null && objCurrNode["Modtagerbanknummer"].InnerText != "")
                        {
                            XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                            XmlElement ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                            ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Modtagerbankkode"].InnerText));
                            ClrSysMmbId.AppendChild(ClrSysId);
                            ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", objCurrNode["Modtagerbanknummer"].InnerText));
                            FinInstnId.AppendChild(ClrSysMmbId);

                            //Sweden 
                            if (strBetalingsmetode.Equals("TRFD", StringComparison.OrdinalIgnoreCase) && kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                            {
                                // These elements are added only for TRFD with Kanal2 GB and only
                                // when no BIC was present, so the bank name and country travel
                                // with the clearing id.
                                if (objCurrNode["Modtagerbanknavn"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerbanknavn"].InnerText))
                                {
                                    FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Modtagerbanknavn"].InnerText));
                                }

                                if (objCurrNode["Modtagerbanklandekode"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerbanklandekode"].InnerText))
                                {
                                    XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                    PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerbanklandekode"].InnerText));

                                    if (PstlAdr.HasChildNodes)
                                    {
                                        FinInstnId.AppendChild(PstlAdr);
                                    }
                                }
                            }
                        }
                    }
                    // The condition holds for every method except TRFD, and for TRFD only when the
                    // payment is a Danish inpayment form. For example, TRFI with a BIC gives BIC
                    // plus PstlAdr Ctry, while TRFD with Kanal 71 gives PstlAdr Ctry alone.
                    if (((strBetalingsmetode != "TRFD")) | danishInpaymentForm || (kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase) && !strBetalingsmetode.Equals("TRFD", StringComparison.OrdinalIgnoreCase)))
                    {
                        XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                        if ((objCurrNode["Modtagerbanklandekode"].InnerText != "") && (objCurrNode["Modtagerbanklandekode"].InnerText != null))
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerbanklandekode"].InnerText));
                        }

                        if (PstlAdr.HasChildNodes)
                        {
                            FinInstnId.AppendChild(PstlAdr);
                        }
                    }
                }

                // Empty containers are dropped, so for example a POCR payment produces no CdtrAgt
                // element at all.
                if (FinInstnId.HasChildNodes)
                {
                    CdtrAgt.AppendChild(FinInstnId);
                }
                if (CdtrAgt.HasChildNodes)
                {
                    CdtTrfTxInf.AppendChild(CdtrAgt);
                }
                #endregion Creditor
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorAgnet(channel, e, _objCurrNode);
                throw e;
            }

            #region CreditorInformation
            try
            {
                XmlElement Cdtr = sepaXmlDoc.CreateElement("Cdtr");
                // Modtagernavn is required and is the creditor's name.
                Cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Modtagernavn"].InnerText));

                XmlElement Id = sepaXmlDoc.CreateElement("Id");
                XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

                switch (strBetalingsmetode)
                {
                    case "TRFD":
                        {
                            // A SUPP payment with Kanal2 NKC or NKV gets a full structured address
                            // plus a personal or organisation identifier, and then leaves the
                            // switch.
                            if (kanal.Equals("SUPP", StringComparison.OrdinalIgnoreCase) && (kanal2.Equals("NKC", StringComparison.OrdinalIgnoreCase) || kanal2.Equals("NKV", StringComparison.OrdinalIgnoreCase)))
                            {
                                // PrvtId med CPR er fast udfyldt med "SOSE" i SchmeNm/Cd på NKC
                                //PrvtId med CVR er fast udfyldt med "TXID" i SchmeNm/Cd på NKV
                                XmlElement PrvtId = sepaXmlDoc.CreateElement("PrvtId");
                                XmlElement OrgId = sepaXmlDoc.CreateElement("OrgId");
                                XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");

                                XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");

                                // On this path Modtageradresse has no null check, unlike the
                                // generic TRFD path below that tests it first.
                                CommonTools.SplitAddress(objCurrNode["Modtageradresse"].InnerText, ref StrtNm, ref BldgNb);

                                PstlAdr.AppendChild(StrtNm);
                                PstlAdr.AppendChild(BldgNb);

                                if (objCurrNode["Modtagerpostnr"] != null && !String.IsNullOrEmpty(objCurrNode["Modtagerpostnr"].InnerText))
                                {
                                    PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                                }

                                if (objCurrNode["Modtagerby"] != null && !String.IsNullOrEmpty(objCurrNode["Modtagerby"].InnerText))
                                {
                                    PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Modtagerby"].InnerText));
                                }

                                if (objCurrNode["Modtagerlandekode"] != null && objCurrNode["Modtagerlandekode"].InnerText != "")
                                {
                                    PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                                }

                                // Adding of PrvtId based on whether to supplier has a CPR or CVR number
                                if (kanal2.Equals("NKC", StringComparison.OrdinalIgnoreCase))
                                {
                                    Id.AppendChild(PrvtId);
                                    PrvtId.AppendChild(Othr);
                                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["CPRnr"].InnerText));
                                    Othr.AppendChild(SchmeNm);
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SOSE"));
                                }
                                else if (kanal2.Equals("NKV", StringComparison.OrdinalIgnoreCase))
                                {
                                    Id.AppendChild(OrgId);
                                    OrgId.AppendChild(Othr);
                                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Modtagernummer"].InnerText));
                                    Othr.AppendChild(SchmeNm);
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "TXID"));
                                }
                                break;
                            }
                            // For other TRFD payments, the street, postcode and town are written
                            // only when Modtageradresse has text. Ctry is added on its own
                            // whenever Modtagerlandekode has text.
                            if(objCurrNode["Modtageradresse"] != null && !string.IsNullOrEmpty(objCurrNode["Modtageradresse"].InnerText))
                            {
                                XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");

                                CommonTools.SplitAddress(objCurrNode["Modtageradresse"].InnerText, ref StrtNm, ref BldgNb);

                                PstlAdr.AppendChild(StrtNm);
                                PstlAdr.AppendChild(BldgNb);

                                if (objCurrNode["Modtagerpostnr"] != null && !String.IsNullOrEmpty(objCurrNode["Modtagerpostnr"].InnerText))
                                {
                                    PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                                }
                                if (objCurrNode["Modtagerby"] != null && !String.IsNullOrEmpty(objCurrNode["Modtagerby"].InnerText))
                                {
                                    PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Modtagerby"].InnerText));
                                }
                            }
                            if ((objCurrNode["Modtagerlandekode"] != null) && (objCurrNode["Modtagerlandekode"].InnerText != ""))
                            {
                                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                            }
                            break;
                        }
                    case "TRFI":
                        // Each address line is padded with spaces to 35 characters before joining;
                        // for example two short lines give a 70-character StrtNm. PadRight never
                        // shortens, so a longer line is kept whole.
                        string adresse = "";

                        if ((objCurrNode["Modtageradresse"] != null) && (objCurrNode["Modtageradresse"].InnerText != ""))
                        {
                            adresse = (objCurrNode["Modtageradresse"].InnerText).PadRight(35, ' ');
                        }
                        if ((objCurrNode["Modtageradresse2"] != null) && (objCurrNode["Modtageradresse2"].InnerText != ""))
                        {
                            adresse += (objCurrNode["Modtageradresse2"].InnerText).PadRight(35, ' ');
                        }
                        if (adresse != "")
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "StrtNm", adresse));
                        }

                        if ((objCurrNode["Modtagerpostnr"] != null) && (objCurrNode["Modtagerpostnr"].InnerText != ""))
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                        }
                        if ((objCurrNode["Modtagerby"] != null) && (objCurrNode["Modtagerby"].InnerText != ""))
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Modtagerby"].InnerText));
                        }
                        if ((objCurrNode["Modtagerlandekode"] != null) && (objCurrNode["Modtagerlandekode"].InnerText != ""))
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                        }
                        break;
                    // The remaining methods, such as SEPA and CHK, put Ctry first and then write
                    // address, postcode and town as separate AdrLine elements.
                    default:
                        //custom election of the address (as set on supplier card)
                        if ((objCurrNode["Modtagerlandekode"] != null) && (objCurrNode["Modtagerlandekode"].InnerText != ""))
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                        }

                        if ((objCurrNode["Modtageradresse"] != null) && (objCurrNode["Modtageradresse"].InnerText != ""))
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtageradresse"].InnerText));
                        }
                        if ((objCurrNode["Modtagerpostnr"] != null) && (objCurrNode["Modtagerpostnr"].InnerText != ""))
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtagerpostnr"].InnerText));
                        }
                        if ((objCurrNode["Modtagerby"] != null) && (objCurrNode["Modtagerby"].InnerText != ""))
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtagerby"].InnerText));
                        }
                        break;
                }

                // A creditor with no address data gets no PstlAdr element.
                if (PstlAdr.HasChildNodes)
                {
                    Cdtr.AppendChild(PstlAdr);
                }

                // Id is attached after PstlAdr and only for SUPP with NKC or NKV, matching the
                // test that filled it in the TRFD branch.
                if (kanal.Equals("SUPP", StringComparison.OrdinalIgnoreCase))
                {
                    if (kanal2.Equals("NKC", StringComparison.OrdinalIgnoreCase) || kanal2.Equals("NKV", StringComparison.OrdinalIgnoreCase))
                    {
                        Cdtr.AppendChild(Id);
                    }
                }

                CdtTrfTxInf.AppendChild(Cdtr);
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorInformation(channel, e, _objCurrNode);
                throw e;
            }
            #endregion CreditorInformation

            #region CreditorAccounts
            try
            {
                // Cheques carry no creditor account.
                if (strBetalingsmetode != "CHK")
                {
                    // Danish forms, OCR channels and PLUS identify the creditor account by
                    // Kreditornummer, run through CommonTools.RemoveHyphenFromString, instead of
                    // an IBAN or BBAN.
                    if (danishInpaymentForm || OCRreference || kanal.Equals("PLUS", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlElement CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");

                        XmlElement Id = sepaXmlDoc.CreateElement("Id");
                        XmlElement Othr = sepaXmlDoc.CreateElement("Othr");

                        Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.RemoveHyphenFromString(objCurrNode["Kreditornummer"].InnerText)));

                        Id.AppendChild(Othr);

                        XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");

                        // PLUS and POCR are tagged with Cd BBAN, BOCR and BANK with Prtry BGNR,
                        // and everything else reaching here, such as the Danish form codes, with
                        // Prtry OCR.
                        switch (kanal)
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
                    else if (kanal.Equals("SUPP", StringComparison.OrdinalIgnoreCase) && (kanal2.Equals("NKC", StringComparison.OrdinalIgnoreCase) || kanal2.Equals("NKV", StringComparison.OrdinalIgnoreCase)))
                    {
                        XmlElement CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");

                        XmlElement Id = sepaXmlDoc.CreateElement("Id");
                        XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                        XmlElement SchmeNm = sepaXmlDoc.CreateElement("Id");
                        if (kanal.Equals("SUPP", StringComparison.OrdinalIgnoreCase))
                        {
                            // SUPP with NKC or NKV has no account number, so the fixed text
                            // NOTPROVIDED is written as the account id.
                            Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", "NOTPROVIDED"));
                        }
                        else
                        {
                            SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                        }
                        CdtrAcct.AppendChild(Id);
                        Id.AppendChild(Othr);
                        CdtTrfTxInf.AppendChild(CdtrAcct);
                    }
                    else
                    {
                        XmlElement CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                        XmlElement Id = sepaXmlDoc.CreateElement("Id");
                        // A non-empty ModtagerbankIBAN wins. Otherwise the registration and
                        // account numbers are joined into a BBAN, for example 1234 and 5678901
                        // give 12345678901.
                        if (objCurrNode["ModtagerbankIBAN"].InnerText != "")
                        {
                            Id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", objCurrNode["ModtagerbankIBAN"].InnerText));
                        }
                        else
                        {
                            XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                            Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", (objCurrNode["Modtagerbankregnr"].InnerText + objCurrNode["Modtagerbankkontonr"].InnerText)));

                            Id.AppendChild(Othr);

                            XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                            Othr.AppendChild(SchmeNm);
                        }

                        CdtrAcct.AppendChild(Id);
                        CdtTrfTxInf.AppendChild(CdtrAcct);
                    }
                }
                #endregion CreditorAccounts
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorAccount(channel, e, _objCurrNode);
                throw e;
            }

            try
            {
                // The purpose is written only when Kanal2 is empty, and the Modtagerreference
                // element must exist in every case.
                if (string.IsNullOrEmpty(kanal2) && objCurrNode["Modtagerreference"].InnerText != "")
                {
                    XmlElement Purp = sepaXmlDoc.CreateElement("Purp");
                    Purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", objCurrNode["Modtagerreference"].InnerText));

                    CdtTrfTxInf.AppendChild(Purp);
                }

                // Regulatory reporting is written only with a category code. Ctry comes from the
                // receiving bank's country code.
                if ((objCurrNode["Kategorikode"] != null) && (objCurrNode["Kategorikode"].InnerText != ""))
                {
                    XmlElement RgltryRptg = sepaXmlDoc.CreateElement("RgltryRptg");

                    XmlElement Dtls = sepaXmlDoc.CreateElement("Dtls");

                    if ((objCurrNode["Modtagerbanklandekode"].InnerText != "") && (objCurrNode["Modtagerbanklandekode"] != null))
                    {
                        Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerbanklandekode"].InnerText));
                    }
                    Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Kategorikode"].InnerText));
                    if ((objCurrNode["Kategoribeskrivelse"] != null) && (objCurrNode["Kategoribeskrivelse"].InnerText != ""))
                    {
                        // Inf is cut to at most 35 characters; for example a 50-character
                        // description keeps its first 35, and shorter ones are kept unchanged.
                        Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", (objCurrNode["Kategoribeskrivelse"].InnerText.Length <= 35) ? (objCurrNode["Kategoribeskrivelse"].InnerText.Substring(0, objCurrNode["Kategoribeskrivelse"].InnerText.Length)) : (objCurrNode["Kategoribeskrivelse"].InnerText.Substring(0, 35))));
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
            try
            {
                #region Remittance
                XmlElement RmtInf = sepaXmlDoc.CreateElement("RmtInf");
                // Advisering must exist, or this throws. Only its Tekst children are used as
                // remittance lines.
                XmlNodeList advicesnode = (objCurrNode["Advisering"]).SelectNodes("Tekst");
                if (advicesnode.Count > 0)
                {
                    int i = 1;
                    // The method and Kanal select the arguments for CommonTools.BuildAdviceLines,
                    // which writes the advice lines into RmtInf. Methods other than SEPA, TRFI and
                    // TRFD fall to the default branch.
                    switch (strBetalingsmetode)
                    {
                        case "TRFI":
                        case "SEPA":
                            // TRFI with Kanal2 FI uses a different second argument from other TRFI
                            // and SEPA payments; both use Ustrd lines starting at 1.
                            if (strBetalingsmetode == "TRFI" && kanal2.Equals("FI", StringComparison.OrdinalIgnoreCase))
                            {
                                CommonTools.BuildAdviceLines(1, 105, "Ustrd", advicesnode, ref RmtInf, ref sepaXmlDoc);
                            }
                            else
                            {
                                CommonTools.BuildAdviceLines(1, 140, "Ustrd", advicesnode, ref RmtInf, ref sepaXmlDoc);
                            }
                            break;
                        case "TRFD":
                            // TRFD with empty Kanal2 and no Danish form uses the first argument
                            // 10; the other TRFD cases below pick arguments by Kanal.
                            if (string.IsNullOrEmpty(kanal2) && !danishInpaymentForm)
                            {
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", advicesnode, ref RmtInf, ref sepaXmlDoc);
                            }
                            else
                            {
                                if (kanal.Equals("BANK", StringComparison.OrdinalIgnoreCase) || kanal.Equals("PLUS", StringComparison.OrdinalIgnoreCase) || (string.IsNullOrEmpty(kanal) && kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase)))
                                {
                                    CommonTools.BuildAdviceLines(5, 70, "Ustrd", advicesnode, ref RmtInf, ref sepaXmlDoc);
                                }
                                else if (kanal.Equals("CHAPS", StringComparison.OrdinalIgnoreCase) || kanal.Equals("ITC", StringComparison.OrdinalIgnoreCase) || (string.IsNullOrEmpty(kanal) && kanal2.Equals("FI", StringComparison.OrdinalIgnoreCase)))
                                {
                                    CommonTools.BuildAdviceLines(1, 140, "Ustrd", advicesnode, ref RmtInf, ref sepaXmlDoc);
                                }
                                else if (kanal.Equals("OCR", StringComparison.OrdinalIgnoreCase))
                                {
                                    // OCR and KID pass Strd instead of Ustrd to BuildAdviceLines,
                                    // unlike the other TRFD branches.
                                    CommonTools.BuildAdviceLines(1, 20, "Strd", advicesnode, ref RmtInf, ref sepaXmlDoc);
                                }
                                else if (kanal.Equals("KID", StringComparison.OrdinalIgnoreCase))
                                {
                                    CommonTools.BuildAdviceLines(1, 25, "Strd", advicesnode, ref RmtInf, ref sepaXmlDoc);
                                }
                                else if (kanal.Equals("BACS", StringComparison.OrdinalIgnoreCase))
                                {
                                    CommonTools.BuildAdviceLines(1, 18, "Ustrd", advicesnode, ref RmtInf, ref sepaXmlDoc);
                                }
                                else
                                {
                                    // Non-empty lines become Ustrd as they are. An empty line
                                    // becomes a dot except when it is the last one, with i
                                    // tracking the position. For example A, empty, empty gives A
                                    // followed by one dot.
                                    foreach (XmlNode node in advicesnode)
                                    {
                                        if (!String.IsNullOrEmpty(node.InnerText))
                                        {
                                            RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", node.InnerText));
                                        }
                                        else if (String.IsNullOrEmpty(node.InnerText) && i < advicesnode.Count)
                                        {
                                            RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));
                                        }
                                        i++;
                                    }
                                }
                            }
                            break;
                        default:
                            {
                                // All Tekst lines are joined with no separator into one Ustrd; for
                                // example Inv 1 and Inv 2 give Inv 1Inv 2.
                                string strSamlet = string.Empty;
                                foreach (XmlNode node in advicesnode)
                                {
                                    strSamlet += node.InnerText;
                                }
                                RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", strSamlet));
                                break;
                            }
                    }
                }

                // Danish forms and the OCR, BOCR, POCR and KID channels also get a structured
                // creditor reference of type SCOR. It is appended after any Ustrd lines written
                // above.
                if (danishInpaymentForm || kanal.Equals("OCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("KID", StringComparison.OrdinalIgnoreCase))
                {
                    XmlElement Strd = sepaXmlDoc.CreateElement("Strd");

                    XmlElement CdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");

                    XmlElement Tp = sepaXmlDoc.CreateElement("Tp");
                    XmlElement CdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                    CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                    Tp.AppendChild(CdOrPrtry);

                    // Issr ISO is added when Debitoridentifikation is longer than two characters
                    // and starts with RF in that case.
                    if (objCurrNode["Debitoridentifikation"].InnerText.Length > 2 && objCurrNode["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                    {
                        Tp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                    }

                    CdtrRefInf.AppendChild(Tp);

                    // For a Danish form, Kanal is prefixed to the reference. Kanal 01 and 73 join
                    // it directly, so 01 with 123456789 gives 01123456789, while others add a
                    // slash, giving 71/123456789.
                    if (danishInpaymentForm)
                    {
                        if (kanal.Equals("01", StringComparison.OrdinalIgnoreCase) || kanal.Equals("73", StringComparison.OrdinalIgnoreCase))
                        {
                            CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", (kanal + objCurrNode["Debitoridentifikation"].InnerText)));
                        }
                        else
                        {
                            CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", (kanal + "/" + objCurrNode["Debitoridentifikation"].InnerText)));
                        }
                    }
                    else
                    {
                        CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", objCurrNode["Debitoridentifikation"].InnerText));
                    }

                    Strd.AppendChild(CdtrRefInf);
                    RmtInf.AppendChild(Strd);
                }

                // REF with Kanal2 FI adds a referred commercial invoice, type CINV, with its
                // number and its date formatted by CommonTools.FormatDate.
                if (kanal.Equals("REF", StringComparison.OrdinalIgnoreCase) && kanal2.Equals("FI", StringComparison.OrdinalIgnoreCase))
                {
                    XmlElement Strd = sepaXmlDoc.CreateElement("Strd");

                    XmlElement RfrdDocInf = sepaXmlDoc.CreateElement("RfrdDocInf");

                    XmlElement Tp = sepaXmlDoc.CreateElement("Tp");
                    XmlElement CdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                    CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CINV"));
                    Tp.AppendChild(CdOrPrtry);
                    RfrdDocInf.AppendChild(Tp);
                    RfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", objCurrNode["Dokumentreference"].InnerText));
                    RfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RltdDt", CommonTools.FormatDate(objCurrNode["Dokumentdato"].InnerText)));

                    Strd.AppendChild(RfrdDocInf);
                    RmtInf.AppendChild(Strd);
                }

                if (RmtInf.HasChildNodes)
                {
                    CdtTrfTxInf.AppendChild(RmtInf);
                }

                // AppendChild moves a node that is already in the tree, so in a batch the group's
                // PmtInf is appended repeatedly but ends up once, holding all its CdtTrfTxInf. The
                // same applies to CstmrCdtTrfInitn under Document.
                PmtInf.AppendChild(CdtTrfTxInf);
                CstmrCdtTrfInitn.AppendChild(PmtInf);
                root.AppendChild(CstmrCdtTrfInitn);
                #endregion Remittance
            }
            catch (Exception e)
            {
                CustomExceptionHandler.ExceptionHandlerRemittanceInformation(channel, e, _objCurrNode);
                throw e;
            }

        }

        #endregion Payment

        #region Version
        /// <summary>
        /// Replaces resultXml's content with a fixed version string in a result/version element and
        /// returns true.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }
        #endregion  Version
    }
}
