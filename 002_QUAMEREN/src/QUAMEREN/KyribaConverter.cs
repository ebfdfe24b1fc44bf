/*
 * Converts bank XML in two directions: an ISO 20022 camt.053.001.02 statement becomes a flat
 * <result> document of Kontoudtog and Postering elements, and a document of Betaling payment
 * elements becomes a pain.001.001.03 credit transfer initiation. The converter is exported through
 * MEF as an IXmlConverter, and each entry point writes its output into a document passed by ref.
 * On the payment path, ConvertPayment writes the group header and then calls CreatePayment once
 * per Betaling. CreatePayment builds one PmtInf and hands it to CreateCdtTrfTxInf, which adds the
 * transaction and attaches PmtInf under the shared CstmrCdtTrfInitn and the Document root. Each
 * section reports failures through a CustomExceptionHandler method and rethrows, and each
 * completed payment is logged through DBConnection before the next one starts.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Xml;
using System.Linq;

namespace QUAMEREN
{
    /// <summary>
    /// ExportMetadata attaches Channel, Description and Bank values that MEF consumers can read
    /// without creating the class; Description and Bank are empty strings here. The class has no
    /// fields, so separate calls share no state and all working data travels in parameters.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "KYRIBA")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public class KyribaConverter : IXmlConverter
    {
        public KyribaConverter()
        {
        }

        /// <summary>
        /// Walks every Stmt in a camt.053.001.02 document and, for each one, appends one Kontoudtog
        /// to a fresh &lt;result&gt; root in resultXml, with header fields followed by one
        /// Postering per Ntry. A missing optional source element leaves its target element empty
        /// but present, so every Kontoudtog and every Postering has the same child sequence.
        /// Required inputs are CreDtTm, a CLBD balance, Acct, BookgDt/Dt, Amt with a Ccy attribute
        /// and each entry's CdtDbtInd; when one is absent, reading it throws
        /// NullReferenceException. The method always returns true, so failures surface only as
        /// exceptions.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {

            // The root namespace must match exactly, so a document in any other camt.053 version
            // is rejected here before resultXml is touched.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
            {
                throw new Exception(string.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));
            }
            // The x prefix exists only for XPath: camt elements sit in a default namespace, and
            // XPath 1.0 cannot match default-namespace elements without a bound prefix.
            var accNSmgr = new XmlNamespaceManager(accXml.NameTable);
            accNSmgr.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");

            // LoadXml discards anything already in resultXml, so the output holds only this
            // conversion; resultXml itself must be a non-null document.
            resultXml.LoadXml("<result></result>");

            // Passed as the namespace URI argument of every CreateNode call below, so an empty
            // value puts all output elements in no namespace, e.g. a plain <Kontoudtog>.
            string prefix = "";
            // Takes the first MsgId anywhere in the document, in document order. Its text is
            // copied into the MessageId of every statement and stays empty when there is no MsgId.
            var admnd = accXml.SelectSingleNode(".//x:MsgId", accNSmgr);
            var msgid = string.Empty;
            if (admnd != null)
            {
                msgid = admnd.InnerText;
            }
            // GetElementsByTagName matches the qualified name Stmt at any depth, in document
            // order. This fits camt elements written without a namespace prefix.
            XmlNodeList statements = accXml.GetElementsByTagName("Stmt");
            // These are reused cursors: parent is the current container (the Kontoudtog) and next
            // is the element being built and appended to it.
            XmlNode parent, next;

            foreach (XmlNode statement in statements)
            {
                //Add container
                parent = resultXml.DocumentElement;
                // Each statement gets its own container under <result>. All later fields of this
                // statement are appended to it in a fixed order, which defines the output layout.
                next = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", prefix);
                parent.AppendChild(next);

                parent = next;

                // ID is appended even when the statement has no Id, leaving an empty element so
                // that readers always see the same child list.
                next = resultXml.CreateNode(XmlNodeType.Element, "ID", prefix);
                if (statement.SelectSingleNode("x:Id", accNSmgr) != null)
                {
                    next.InnerText = statement.SelectSingleNode("x:Id", accNSmgr).InnerText;
                }
                parent.AppendChild(next);

                next = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", prefix);
                // CreDtTm is required: without it SelectSingleNode returns null and reading
                // InnerText throws. CommonTools.FormatAccDate decides the output date text.
                next.InnerText = CommonTools.FormatAccDate(statement.SelectSingleNode("x:CreDtTm", accNSmgr).InnerText);
                parent.AppendChild(next);

                // Regnummer is always written empty; only Kontonummer receives the account's IBAN.
                next = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", prefix);
                parent.AppendChild(next);

                // Only an IBAN fills Kontonummer. An account identified by Othr/Id leaves
                // Kontonummer empty, although HeaderIBAN below still picks that identifier up.
                next = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", prefix);
                if (statement.SelectSingleNode("x:Acct/x:Id/x:IBAN", accNSmgr) != null)
                {
                    next.InnerText = statement.SelectSingleNode("x:Acct/x:Id/x:IBAN", accNSmgr).InnerText;
                }
                parent.AppendChild(next);

                next = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", prefix);
                if (statement.SelectSingleNode("x:Acct/x:Ccy", accNSmgr) != null)
                {
                    next.InnerText = statement.SelectSingleNode("x:Acct/x:Ccy", accNSmgr).InnerText;
                }
                parent.AppendChild(next);

                // BalanceType is the constant CLBD, whatever balances the statement actually
                // contains.
                next = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", prefix);
                next.InnerText = "CLBD";
                parent.AppendChild(next);

                next = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", prefix);
                // The test looks for any Bal whose type code is OPBD, and the value is then read
                // from that Bal's CdtDbtInd and Amt. The sign comes from the indicator and the
                // decimal point becomes a comma: Amt 1234.56 with CRDT gives +1234,56 and with
                // DBIT gives -1234,56. Without an OPBD balance, Startsaldo stays empty.
                if (statement.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", accNSmgr) != null)
                {

                    // Only the exact text CRDT gives a plus sign; every other indicator value,
                    // DBIT included, gives a minus sign.
                    if (statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", accNSmgr).SelectSingleNode("x:CdtDbtInd", accNSmgr).InnerText == "CRDT")
                    {
                        next.InnerText = "+" + statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", accNSmgr).SelectSingleNode("x:Amt", accNSmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        next.InnerText = "-" + statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", accNSmgr).SelectSingleNode("x:Amt", accNSmgr).InnerText.Replace('.', ',');
                    }

                }
                parent.AppendChild(next);

                next = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", prefix);
                // Slutsaldo follows the same sign and comma rule as Startsaldo, applied to the
                // CLBD closing balance.
                if (statement.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", accNSmgr) != null)
                {
                    if (statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", accNSmgr).SelectSingleNode("x:CdtDbtInd", accNSmgr).InnerText == "CRDT")
                    {
                        next.InnerText = "+" + statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", accNSmgr).SelectSingleNode("x:Amt", accNSmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        next.InnerText = "-" + statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", accNSmgr).SelectSingleNode("x:Amt", accNSmgr).InnerText.Replace('.', ',');
                    }
                }
                parent.AppendChild(next);

                next = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", prefix);
                // This read has no existence check, so a statement without a CLBD balance throws
                // here and ends the whole conversion. The indicator is copied as is, e.g. CRDT or
                // DBIT.
                next.InnerText = statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", accNSmgr).SelectSingleNode("x:CdtDbtInd", accNSmgr).InnerText;
                parent.AppendChild(next);

                next = resultXml.CreateNode(XmlNodeType.Element, "MessageId", prefix);
                next.InnerText = msgid;
                parent.AppendChild(next);

                next = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", prefix);
                // Acct is required here. The Othr/Id identifier takes precedence over the IBAN, so
                // an account that carries both reports the Othr/Id value; with neither, HeaderIBAN
                // stays empty.
                if (statement.SelectSingleNode("x:Acct", accNSmgr).SelectSingleNode("x:Id/x:Othr/x:Id", accNSmgr) != null)
                {
                    next.InnerText = statement.SelectSingleNode("x:Acct", accNSmgr).SelectSingleNode("x:Id/x:Othr/x:Id", accNSmgr).InnerText;
                }
                else if (statement.SelectSingleNode("x:Acct", accNSmgr).SelectSingleNode("x:Id/x:IBAN", accNSmgr) != null)
                {
                    next.InnerText = statement.SelectSingleNode("x:Acct", accNSmgr).SelectSingleNode("x:Id/x:IBAN", accNSmgr).InnerText;
                }
                parent.AppendChild(next);

                // postering holds the current entry's element, and entry holds its Advisering
                // child, which collects the free-text lines.
                XmlNode postering, entry;
                // Only direct Ntry children of this Stmt become Posteringer. They are appended in
                // source order after the statement's header fields.
                foreach (XmlNode node in statement.SelectNodes("x:Ntry", accNSmgr))
                {

                    next = resultXml.CreateNode(XmlNodeType.Element, "Postering", prefix);
                    parent.AppendChild(next);
                    postering = next;

                    next = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", prefix);
                    // The element is appended before its text is known; setting InnerText on the
                    // same node at the end of this block still updates the tree.
                    postering.AppendChild(next);

                    // The domain code, family code and sub-family code are joined without
                    // separators, and any that are missing are skipped. For example, PMNT, RCDT
                    // and ESCT give PMNTRCDTESCT, and a BkTxCd holding only a Prtry code gives an
                    // empty string.
                    string posteringstypetekst = "";

                    if (node.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", accNSmgr) != null)
                    {
                        posteringstypetekst += node.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", accNSmgr).InnerText;
                    }

                    if (node.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", accNSmgr) != null)
                    {
                        posteringstypetekst += node.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", accNSmgr).InnerText;
                    }
                    if (node.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", accNSmgr) != null)
                    {
                        posteringstypetekst += node.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", accNSmgr).InnerText;
                    }

                    next.InnerText = posteringstypetekst;

                    
                    next = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", prefix);
                    // BookgDt/Dt is required, so an entry without it throws here; Rentedato below
                    // does tolerate a missing ValDt/Dt.
                    next.InnerText = CommonTools.FormatAccDate(node.SelectSingleNode("x:BookgDt/x:Dt", accNSmgr).InnerText);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", prefix);
                    // Rentedato stays empty when the entry has no ValDt/Dt.
                    if (node.SelectSingleNode("x:ValDt/x:Dt", accNSmgr) != null)
                    {
                        next.InnerText = CommonTools.FormatAccDate(node.SelectSingleNode("x:ValDt/x:Dt", accNSmgr).InnerText);
                    }
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", prefix);
                    // The currency comes from the Ccy attribute of the entry amount, not from the
                    // account. If Amt has no Ccy, GetNamedItem returns null and this line throws.
                    next.InnerText = node.SelectSingleNode("x:Amt", accNSmgr).Attributes.GetNamedItem("Ccy").InnerText;
                    postering.AppendChild(next);

                    // Valutakurs, like several elements further down, is always written empty to
                    // keep the fixed layout.
                    next = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Belob", prefix);
                    // Amounts follow the same sign and comma rule as the balances, so Amt 50.00
                    // with DBIT becomes -50,00. CdtDbtInd is required.
                    if (node.SelectSingleNode("x:CdtDbtInd", accNSmgr).InnerText == "CRDT")
                    {
                        next.InnerText = "+" + node.SelectSingleNode("x:Amt", accNSmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        next.InnerText = "-" + node.SelectSingleNode("x:Amt", accNSmgr).InnerText.Replace('.', ',');
                    }
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", prefix);
                    // Posteringstekst takes the proprietary bank transaction code rather than a
                    // narrative text.
                    if (node.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", accNSmgr) != null)
                    {
                        next.InnerText = node.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", accNSmgr).InnerText;
                    }
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", prefix);
                    // SelectSingleNode returns the first match, so an entry with several TxDtls
                    // reports only the first transaction's EndToEndId. The IBAN and Debitorident
                    // reads below behave the same way.
                    if (node.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", accNSmgr) != null)
                    {
                        next.InnerText = node.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", accNSmgr).InnerText;
                    }
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", prefix);
                    // Bankreference is taken from the entry's AddtlInfInd/MsgNmId when that
                    // element is present.
                    if (node.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", accNSmgr) != null)
                    {
                        next.InnerText = node.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", accNSmgr).InnerText;
                    }
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Saldo", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "IBAN", prefix);
                    // The counterpart IBAN always comes from the creditor account of the first
                    // transaction detail, whatever the direction of the entry.
                    if (node.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", accNSmgr) != null)
                    {
                        next.InnerText = node.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", accNSmgr).InnerText;
                    }
                    postering.AppendChild(next);

                    // Tilbageforsel and Indbetaler1 to Indbetaler5 are always written empty.
                    next = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", prefix);
                    // Debitorident takes the structured creditor reference of the first
                    // transaction.
                    if (node.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", accNSmgr) != null)
                    {
                        next.InnerText = node.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", accNSmgr).InnerText;
                    }
                    postering.AppendChild(next);

                    // Refprimdok through Reftekst6 are always written empty.
                    next = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", prefix);
                    postering.AppendChild(next);

                    next = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", prefix);
                    postering.AppendChild(next);

                    // Advisering is written even when the entry has no remittance text, so it can
                    // be an empty element.
                    next = resultXml.CreateNode(XmlNodeType.Element, "Advisering", prefix);
                    postering.AppendChild(next);
                    entry = next;

                    // Unlike the single-node reads above, this collects every Ustrd of every
                    // TxDtls. Each one becomes its own Tekst child, in document order.
                    foreach (XmlNode ustrd in node.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", accNSmgr))
                    {
                        next = resultXml.CreateNode(XmlNodeType.Element, "Tekst", prefix);
                        next.InnerText = ustrd.InnerText;
                        entry.AppendChild(next);
                    }
                }
            }

            // Reaching this line means every statement was converted; the method has no path that
            // returns false.
            return true;
        }

        /// <summary>
        /// Reads a document whose root has a GrpHdr child and Betaling elements, and replaces
        /// sepaXmlDoc with a new pain.001.001.03 document. Both GrpHdr and a direct Betaling child
        /// of the root are read without checks, so they must exist once any Betaling is found. With
        /// no Betaling anywhere, the caller's document is left untouched and the method still
        /// returns true. usedChannel is passed on only to logging and error handling.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            // Whatever value the caller passes, batch is false from here on, so CreatePayment
            // always receives false.
            batch = false;

            XmlNode root = paymentXml.DocumentElement;


            XmlNodeList paymentList;
            // Finds Betaling elements at any depth. Their count becomes NbOfTxs, and each one
            // yields its own PmtInf.
            paymentList = paymentXml.GetElementsByTagName("Betaling");
            if (paymentList.Count > 0)
            {
                // Because the ref parameter is reassigned, the caller's variable points at this
                // new document even if a later step throws and leaves it half built.
                sepaXmlDoc = new XmlDocument();
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                sepaXmlDoc.PreserveWhitespace = true;

                // Elements are created with no namespace URI. The xmlns value set below is only a
                // plain attribute, so it affects the serialized text and not the in-memory nodes
                // until the document is reparsed.
                XmlElement docRoot = sepaXmlDoc.CreateElement("Document");
                docRoot.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                docRoot.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(docRoot);

                string strBetalingsIndbetalingsMetode = "";
                // This value is used only for the transaction log. When GrpHdr/MsgId is missing or
                // empty, the log gets this fixed text while the output MsgId comes from
                // CommonTools.GetMsgid(), so in that case the two differ.
                string message_id = root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "" ? root["GrpHdr"]["MsgId"].InnerText : "No message id available";

                XmlElement CstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

                try
                {
                    string columnValues = String.Empty;

                    try
                    {
                        // These two timestamps bracket the header build and go to the log as its
                        // start and end times, as local-time text with milliseconds.
                        var transactionLogStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        XmlElement GrpHdr = sepaXmlDoc.CreateElement("GrpHdr");

                        if (root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", root["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        

                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                        // root["Betaling"] is the first Betaling child of the root, so only the
                        // first payment's Statusniveau decides whether the header carries
                        // Authstn/Cd.
                        if (root["Betaling"]["Statusniveau"] != null && root["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement authstn = sepaXmlDoc.CreateElement("Authstn");
                            authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", root["Betaling"]["Statusniveau"].InnerText));
                            GrpHdr.AppendChild(authstn);
                        }

                        // NbOfTxs counts Betaling elements. Each one becomes one PmtInf holding
                        // exactly one CdtTrfTxInf, so the count matches the transactions written.
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", paymentList.Count.ToString()));

                        XmlElement InitgPty = sepaXmlDoc.CreateElement("InitgPty");

                        // InitgPty is appended even when neither a name nor an identification is
                        // present, which gives an empty InitgPty.
                        if (root["GrpHdr"]["InitgPtyNm"] != null && root["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            InitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", root["GrpHdr"]["InitgPtyNm"].InnerText));
                        }

                        // The bank identification goes under Id/OrgId/Othr with scheme code CUST.
                        // Othr receives its Id before SchmeNm, which is the child order pain.001
                        // uses.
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

                        GrpHdr.AppendChild(InitgPty);
                        // GrpHdr goes into CstmrCdtTrfInitn before any payment, so it stays the
                        // first child once the PmtInf elements are added.
                        CstmrCdtTrfInitn.AppendChild(GrpHdr);

                        var transactionLogEndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (root["Betaling"]["Betalingsmetode"] != null && root["Betaling"]["Betalingsmetode"].InnerText != "")
                        {
                            strBetalingsIndbetalingsMetode = root["Betaling"]["Betalingsmetode"].InnerText;
                        }

                        // columnValues starts empty and comes back holding the header's log
                        // values. It is then handed to every CreatePayment, which extends it for
                        // that payment.
                        columnValues = DBConnection.GenerateColumnValuesForTransactionLog(columnValues, message_id,
                                                        EnumTransactionType.Main(
                                                            TransactionType.Header),
                                                       usedChannel,
                                                        transactionLogStartTime,
                                                        transactionLogEndTime,
                                                        root
                            );
                    }
                    catch (Exception exc)
                    {
                        // A header failure is reported here and rethrown. The outer catch then
                        // reports it again through ExceptionInsertUndefinedError, and no payment
                        // is processed.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, exc, paymentXml);
                        throw exc;
                    }

                    // Payments are converted in document order. A failure in any one of them stops
                    // the loop, but payments converted before it have already had their log
                    // entries executed by CreatePayment.
                    foreach (XmlNode H5payObject in paymentList)
                    {
                        XmlNode paymentNode = H5payObject;
                        // The node is copied into a local variable because a foreach iteration
                        // variable cannot be passed by ref.
                        CreatePayment(ref paymentNode, ref sepaXmlDoc, usedChannel, message_id, columnValues, ref docRoot, ref CstmrCdtTrfInitn, batch);
                    }
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);
                }
                catch (Exception exc)
                {
                    // Every failure inside the outer try ends up here, including failures the
                    // inner handlers have already reported. A bare throw rethrows the original
                    // exception with its stack trace.
                    CustomExceptionHandler.ExceptionInsertUndefinedError("CstmrCdtTrfInitn", exc, usedChannel);
                    throw;
                }
            }

            // Returns true whenever no exception escapes, including the case where there are no
            // payments.
            return true;
        }

        /// <summary>
        /// Builds one PmtInf for a single Betaling node, in this order: payment-type block, debtor,
        /// debtor account, debtor agent and charge bearer. It then hands off to CreateCdtTrfTxInf,
        /// which adds the transaction and attaches PmtInf to the output. Each block has its own
        /// try/catch that reports through a matching CustomExceptionHandler method and rethrows, so
        /// the first failing block aborts this payment and the whole run. Only after the XML is
        /// complete is the payment's log entry built from insertString and executed. batch is not
        /// read here, and nodes is only passed on.
        /// </summary>
        private void CreatePayment(ref XmlNode _objCurrNode, ref XmlDocument sepaXmlDoc, string channel, string message_id, string insertString, ref XmlElement root, ref XmlElement CstmrCdtTrfInitn, bool batch, List<XmlNode> nodes = null)
        {
            // Betalingsmetode is required. Its value (SEPA, TRFI, TRFD, CHK or another) selects
            // the PmtTpInf rules here and the creditor and remittance rules in CreateCdtTrfTxInf;
            // comparisons against it are case-sensitive.
            string paymentMethod = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
            XmlNode objCurrNode = _objCurrNode;

            // Kanal and Kanal2 are optional and become empty strings when absent. An empty Kanal
            // is a separate case in several switches below.
            var kanal = objCurrNode["Kanal"] != null ? objCurrNode["Kanal"].InnerText : string.Empty;
            var kanal2 = objCurrNode["Kanal2"] != null ? objCurrNode["Kanal2"].InnerText : string.Empty;

            // Taken before any XML is built and passed to the log call in the position where the
            // header passes its start time, so it marks when this payment began.
            var transactionLogEndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            XmlElement paymentInformation = sepaXmlDoc.CreateElement("PmtInf");

            bool danishInpaymentForm = false;
            bool OCRreference = false;

            try
            {
                // UnikRegnskabsKode and TekniskReference are both required and are joined without
                // a separator, e.g. AB12 and 0007 give AB120007. The same value is used again as
                // the EndToEndId.
                paymentInformation.AppendChild(
                    CommonTools.CreateNode(sepaXmlDoc, "PmtInfId",
                        objCurrNode["UnikRegnskabsKode"].InnerText + objCurrNode["TekniskReference"].InnerText));
                // PmtMtd receives the Kanal2 text as it is, and is empty when Kanal2 is absent.
                paymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", kanal2));

                // Any of these seven Kanal codes sets danishInpaymentForm. The flag later drops
                // the BIC and clearing data from the creditor agent, takes the creditor account
                // from Kreditornummer, prefixes the structured reference with the code, and keeps
                // LclInstrm out of the TRFD default case.
                if (kanal.Equals("01", StringComparison.OrdinalIgnoreCase) ||
                    kanal.Equals("04", StringComparison.OrdinalIgnoreCase) ||
                    kanal.Equals("15", StringComparison.OrdinalIgnoreCase) ||
                    kanal.Equals("41", StringComparison.OrdinalIgnoreCase) ||
                    kanal.Equals("71", StringComparison.OrdinalIgnoreCase) ||
                    kanal.Equals("73", StringComparison.OrdinalIgnoreCase) ||
                    kanal.Equals("75", StringComparison.OrdinalIgnoreCase))
                {
                    danishInpaymentForm = true;
                }

                // POCR, BOCR and BANK set OCRreference, compared without regard to case; the flag
                // makes the creditor account come from Kreditornummer.
                if (kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase) ||
                    kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase) ||
                    kanal.Equals("BANK", StringComparison.OrdinalIgnoreCase))
                {
                    OCRreference = true;
                }

                // BtchBookg is always false, and every PmtInf carries exactly one transaction.
                paymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "false"));

                // PmtTpInf is always appended further down. For a Betalingsmetode other than SEPA,
                // TRFI or TRFD it stays empty.
                XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");

                // SEPA with an empty Kanal gets priority NORM, service level NURG and category
                // purpose SUPP. A Kanal of exactly SEPA (case-sensitive here) gets service level
                // SEPA alone, and any other Kanal leaves PmtTpInf empty.
                if (paymentMethod == "SEPA")
                {
                    if (string.IsNullOrEmpty(kanal))
                    {
                        XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                        XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                        
                        PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                        SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                        CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                        

                        // AppendChild on a node that is already in the tree moves it rather than
                        // copying it. The second append inside the if therefore leaves SvcLvl
                        // present once, and the same holds for CtgyPurp.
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

                if (paymentMethod == "TRFI")
                {
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                    XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");

                    // The switch matches Kanal case-sensitively. For TRFI: URGP with Kanal2 GB
                    // gives SDVA and other URGP gives URGP; ITC gives SDVA plus purpose INTC; an
                    // empty Kanal gives NORM, NURG and SUPP. Any other value gives NURG, plus
                    // local instrument IN unless Kanal2 is SE or NO.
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
                            PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                            break;
                        default:
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

                            if (!kanal2.Equals("SE", StringComparison.OrdinalIgnoreCase) &&
                                !kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase))
                            {
                                LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                            }
                            break;
                    }

                    // Every TRFI case fills SvcLvl, so it is appended unconditionally. LclInstrm
                    // and CtgyPurp are added only when a case filled them, which keeps the order
                    // SvcLvl, LclInstrm, CtgyPurp. An InstrPrty, when set, was appended inside the
                    // switch and so comes before them.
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

                if (paymentMethod == "TRFD")
                {
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                    XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");

                    // For TRFD: CHAPS, URNS and the reference-type codes set service level URGP,
                    // URNS or NURG with purpose SUPP, and add priority NORM when Kanal2 is NO or
                    // GB. SAL gives NURG with SALA, ITC gives SDVA with INTC, and SUPP gives NURG
                    // only.
                    switch (kanal)
                    {
                        case "CHAPS":
                            if (kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase) || kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                            {
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                            }

                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                            break;
                        case "URNS":
                            if (kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase) || kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                            {
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                            }

                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URNS"));
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                            break;

                        case "POCR":
                        case "BOCR":
                        case "PLUS":
                        case "BANK":
                        case "SHORT":
                        case "OCR":
                        case "REF":
                        case "KID":
                        case "BACS":
                            if (kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase) || kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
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

                        case "SUPP":
                                SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            break;

                        // Kanal values not listed land here, including an empty Kanal, URGP and
                        // the seven codes that set danishInpaymentForm. Priority NORM is added
                        // only for Kanal2 NO. LclInstrm is set only for a non-empty Kanal without
                        // that flag and with Kanal2 other than GB. For example, URGP with Kanal2
                        // DK gives NURG plus SDCL, 04 gives NURG alone, and XYZ gives NURG plus
                        // ONCL.
                        default:
                            if (kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase))
                            {
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                            }
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            
                            if (!string.IsNullOrEmpty(kanal) && !danishInpaymentForm && !kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                            {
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

                paymentInformation.AppendChild(PmtTpInf);
                // Betalingsdato is required, and FormatDate produces the ReqdExctnDt text. This
                // closes the first block, so the payment-type elements come before the debtor.
                paymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(objCurrNode["Betalingsdato"].InnerText)));
            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerPaymentMethod(channel, exc, _objCurrNode);
                throw exc;
            }

            //Debitor information
            try
            {

                // Firmanavn and Afsenderlandekode are required. The debtor's postal address
                // carries only the country.
                XmlElement Debitor = sepaXmlDoc.CreateElement("Dbtr");
                Debitor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Firmanavn"].InnerText));

                XmlElement strPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Afsenderlandekode"].InnerText));
                Debitor.AppendChild(strPstlAdr);

                // With a non-empty Bankaftalenummer, the debtor is identified under Id/OrgId/Othr
                // with scheme code BANK; otherwise Dbtr holds only the name and the address.
                if (objCurrNode["Bankaftalenummer"] != null && objCurrNode["Bankaftalenummer"].InnerText != "")
                {
                    XmlElement strId = sepaXmlDoc.CreateElement("Id");

                    XmlElement strOrgId = sepaXmlDoc.CreateElement("OrgId");
                    XmlElement strOthr = sepaXmlDoc.CreateElement("Othr");

                    strId.AppendChild(strOrgId);
                    strOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Bankaftalenummer"].InnerText));
                    XmlElement strSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    strSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));

                    strOthr.AppendChild(strSchmeNm);

                    strOrgId.AppendChild(strOthr);

                    Debitor.AppendChild(strId);
                }

                paymentInformation.AppendChild(Debitor);

            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorInformation(channel, exc, _objCurrNode);
                throw exc;
            }

            //Debitor account
            try
            {

                XmlElement DebitorAccount = sepaXmlDoc.CreateElement("DbtrAcct");

                XmlElement strId = sepaXmlDoc.CreateElement("Id");

                // Afsenderbankiban must exist. When it is empty, the account is sent as a BBAN
                // made of registration number and account number joined without a separator, e.g.
                // 1234 and 0012345678 give 12340012345678; otherwise the IBAN is used as it is.
                if (objCurrNode["Afsenderbankiban"].InnerText == "")
                {
                    XmlElement strOthr = sepaXmlDoc.CreateElement("Othr");
                    strOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Afsenderbankregnr"].InnerText + objCurrNode["Afsenderbankkontonr"].InnerText));

                    XmlElement strSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    strSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));

                    strOthr.AppendChild(strSchmeNm);
                    strId.AppendChild(strOthr);
                }
                else
                {
                    strId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", objCurrNode["Afsenderbankiban"].InnerText));
                }

                DebitorAccount.AppendChild(strId);
                // Afsenderbankvaluta is required and becomes the debtor account currency.
                DebitorAccount.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", objCurrNode["Afsenderbankvaluta"].InnerText));

                paymentInformation.AppendChild(DebitorAccount);
            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(channel, exc, _objCurrNode);
                throw exc;
            }

            //Debitor agent
            try
            {

                XmlElement strDbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");

                XmlElement strFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                // The debtor agent's BIC and country are required fields. The BIC is copied
                // without any case change, whereas the creditor's BIC is upper-cased.
                strFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", objCurrNode["Afsenderbankswift"].InnerText));

                XmlElement strPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Afsenderbanklandekode"].InnerText));

                strFinInstnId.AppendChild(strPstlAdr);

                strDbtrAgt.AppendChild(strFinInstnId);
                paymentInformation.AppendChild(strDbtrAgt);
            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAgent(channel, exc, _objCurrNode);
                throw exc;
            }

            try
            {
                // Omkostningskode1 must exist, and ChrgBr is written only when it is non-empty.
                // ChrgBr has to be appended before CreateCdtTrfTxInf runs, because that method
                // inserts UltmtDbtr in front of it.
                if (objCurrNode["Omkostningskode1"].InnerText != "")
                {
                    paymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", objCurrNode["Omkostningskode1"].InnerText));
                }

                // The transaction element is created here but attached to PmtInf inside
                // CreateCdtTrfTxInf. That method also attaches PmtInf to CstmrCdtTrfInitn and
                // CstmrCdtTrfInitn to the Document root.
                XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                CreateCdtTrfTxInf(ref objCurrNode, ref sepaXmlDoc, ref CdtTrfTxInf, paymentMethod, danishInpaymentForm, channel, ref _objCurrNode, ref nodes,OCRreference, ref root, ref paymentInformation, ref CstmrCdtTrfInitn);
            }
            catch (Exception exc)
            {
                // CreateCdtTrfTxInf has already reported a failure through its own handler, so
                // such failures are reported a second time here before the bare throw passes them
                // on unchanged.
                CustomExceptionHandler.ExceptionHandlerTransactionInformation(channel, exc, objCurrNode);
                throw;
            }

            if (_objCurrNode.SelectSingleNode("Betalingsmetode").InnerText != "" && _objCurrNode.SelectSingleNode("Betalingsmetode") != null)
            {
                paymentMethod = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
            }

            var transactionLogEnTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            // insertString arrives holding the header's log values. Strings are passed by value,
            // so each payment starts from that same header string, not from the previous payment's
            // result.
            insertString = DBConnection.GenerateColumnValuesForTransactionLog(insertString, message_id,
                                                    EnumTransactionType.Main(
                                                        TransactionType.Payment),
                                                   channel,
                                                    transactionLogEndTime,
                                                    transactionLogEnTime,
                                                    _objCurrNode
                );



            // This runs once per payment, after its XML is complete. A payment that fails earlier
            // never reaches this call, while the calls for earlier payments have already run.
            DBConnection.ExecuteTransactionFromString(insertString);

        }

        /// <summary>
        /// Fills one CdtTrfTxInf from the Betaling node, in this order: payment id, amount, cheque
        /// instruction, creditor agent, creditor, creditor account, purpose and regulatory data,
        /// and remittance information. An optional ultimate debtor goes into PmtInf rather than the
        /// transaction. At the end it attaches CdtTrfTxInf to PmtInf, PmtInf to CstmrCdtTrfInitn
        /// and CstmrCdtTrfInitn to root. objCurrNode and _objCurrNode refer to the same node; the
        /// second is the one given to the error handlers. nodes is not read.
        /// </summary>
        private void CreateCdtTrfTxInf(ref XmlNode objCurrNode, ref XmlDocument sepaXmlDoc, ref XmlElement CdtTrfTxInf, string strBetalingsmetode, bool danishInpaymentForm, string channel, ref XmlNode _objCurrNode, ref List<XmlNode> nodes, bool OCRreference,  ref XmlElement root, ref XmlElement PmtInf, ref XmlElement CstmrCdtTrfInitn)
        {
            string kanal = string.Empty;
            string kanal2 = string.Empty;
            try
            {
                // Kanal and Kanal2 are read again from the node, with the same empty-string
                // default as in CreatePayment. They are declared outside the try so the later
                // blocks can use them.
                kanal = objCurrNode["Kanal"] != null ? objCurrNode["Kanal"].InnerText : string.Empty;
                kanal2 = objCurrNode["Kanal2"] != null ? objCurrNode["Kanal2"].InnerText : string.Empty;

                XmlElement pmtId = sepaXmlDoc.CreateElement("PmtId");

                // Afsenderreference must exist. It becomes InstrId unless it is empty or Kanal is
                // KID.
                if (objCurrNode["Afsenderreference"].InnerText != "" && !kanal.Equals("KID", StringComparison.OrdinalIgnoreCase))
                {
                    pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", objCurrNode["Afsenderreference"].InnerText));
                }

                pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", objCurrNode["UnikRegnskabsKode"].InnerText + objCurrNode["TekniskReference"].InnerText));
                CdtTrfTxInf.AppendChild(pmtId);

                //Amount
                XmlElement Amt = sepaXmlDoc.CreateElement("Amt");
                // Modvaerdivalutakode decides the amount form. When it is empty, InstdAmt carries
                // Belob in Valutakode. Otherwise EqvtAmt carries Belob in Valutakode plus CcyOfTrf
                // set to the counter-value currency, e.g. 100 DKK to be transferred in EUR. In
                // both cases Belob passes through CommonTools.GetAmount.
                if (objCurrNode["Modvaerdivalutakode"].InnerText == "")
                {
                    XmlElement strInstdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                    strInstdAmt.InnerText = CommonTools.GetAmount(objCurrNode["Belob"].InnerText);
                    strInstdAmt.SetAttribute("Ccy", objCurrNode["Valutakode"].InnerText);

                    Amt.AppendChild(strInstdAmt);

                    CdtTrfTxInf.AppendChild(Amt);
                }
                else
                {
                    XmlElement EqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");

                    XmlElement strAmt = sepaXmlDoc.CreateElement("Amt");
                    strAmt.InnerText = CommonTools.GetAmount(objCurrNode["Belob"].InnerText);
                    strAmt.SetAttribute("Ccy", objCurrNode["Valutakode"].InnerText);

                    EqvtAmt.AppendChild(strAmt);
                    EqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", objCurrNode["Modvaerdivalutakode"].InnerText));
                    Amt.AppendChild(EqvtAmt);

                    CdtTrfTxInf.AppendChild(Amt);
                }

                //Cheque instruction
                if (strBetalingsmetode == "CHK")
                {
                    // Cheques always get type BCHQ. Kanal CASH leaves out the delivery block. Any
                    // other Kanal, even an empty one, becomes the DlvryMtd code, with Kanal2 as
                    // FrmsCd when set. Kanal PUDB for a DK sending bank also adds the sender
                    // registration number as PrtLctn.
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

                        if (kanal.Equals("PUDB", StringComparison.OrdinalIgnoreCase) && objCurrNode["Afsenderbanklandekode"].InnerText == "DK")
                        {
                            ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", objCurrNode["Afsenderbankregnr"].InnerText));
                        }
                    }
                    CdtTrfTxInf.AppendChild(ChqInstr);
                }

                // && binds tighter than ||, so this reads: Kanal PLUS, or (Kanal empty and Kanal2
                // NO and method TRFD). PLUS qualifies under any method, whereas an empty Kanal
                // with NO under TRFI does not.
                if (kanal.Equals("PLUS", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(kanal) && kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase) && strBetalingsmetode == "TRFD")
                {
                    // An ultimate debtor is added only when Afsender1 is non-empty. Postcode, town
                    // and country are always written inside it, so those elements must exist.
                    // Street and building appear only when Afsender3 is set;
                    // CommonTools.SplitAddress receives the text and the two pre-created elements.
                    if (objCurrNode["Afsender1"].InnerText != "")
                    {
                        XmlElement UltmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
                        UltmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Afsender1"].InnerText));


                        XmlElement PstlAdr_UltmtDbtr = sepaXmlDoc.CreateElement("PstlAdr");

                        if (objCurrNode["Afsender3"].InnerText != "")
                        {
                            XmlElement strtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                            XmlElement bldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                            CommonTools.SplitAddress(objCurrNode["Afsender3"].InnerText, ref strtNm, ref bldgNb);
                            PstlAdr_UltmtDbtr.AppendChild(strtNm);
                            PstlAdr_UltmtDbtr.AppendChild(bldgNb);
                        }

                        PstlAdr_UltmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Afsenderpostnr"].InnerText));
                        PstlAdr_UltmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Afsenderby"].InnerText));
                        PstlAdr_UltmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Afsenderlandekode"].InnerText));
                        UltmtDbtr.AppendChild(PstlAdr_UltmtDbtr);

                        // UltmtDbtr belongs to PmtInf and must come before ChrgBr. When no ChrgBr
                        // was written, the reference node is null and InsertBefore appends at the
                        // end, which is still ahead of CdtTrfTxInf because that is attached later.
                        PmtInf.InsertBefore(UltmtDbtr, PmtInf["ChrgBr"]);

                    }
                }
            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerTransactionInformation(channel, exc, _objCurrNode);
                throw exc;
            }

            //Creditor agent
            try
            {

                XmlElement strCdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                XmlElement strFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                // Cheques and Kanal BOCR or POCR get no creditor agent data. For the seven codes
                // that set danishInpaymentForm, only the country can appear.
                if ( strBetalingsmetode != "CHK" && !kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase) &&  !kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase))
                {
                    if (!danishInpaymentForm)
                    {
                        // A receiver BIC takes precedence and is upper-cased, e.g. abcddkkk
                        // becomes ABCDDKKK. Otherwise a non-empty Modtagerbanknummer gives a
                        // clearing-system member id whose system code comes from Modtagerbankkode,
                        // which must then exist.
                        if (objCurrNode["Modtagerbankswift"].InnerText != "")
                        {
                            strFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", objCurrNode["Modtagerbankswift"].InnerText.ToUpper()));
                        }
                        else if (objCurrNode["Modtagerbanknummer"] != null && objCurrNode["Modtagerbanknummer"].InnerText != "")
                        {
                            XmlElement strClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");

                            XmlElement strClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                            strClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Modtagerbankkode"].InnerText));
                            strClrSysMmbId.AppendChild(strClrSysId);

                            strClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", objCurrNode["Modtagerbanknummer"].InnerText));

                            strFinInstnId.AppendChild(strClrSysMmbId);

                            //Without a receiver SWIFT address, GB payments need the bank name and country
                            if (strBetalingsmetode.Equals("TRFD", StringComparison.OrdinalIgnoreCase) && kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                            {
                                if (objCurrNode["Modtagerbanknavn"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerbanknavn"].InnerText))
                                {
                                    strFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Modtagerbanknavn"].InnerText));
                                }

                                if (objCurrNode["Modtagerbanklandekode"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerbanklandekode"].InnerText))
                                {
                                    XmlElement strPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                    strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerbanklandekode"].InnerText));
                                    if (strPstlAdr.HasChildNodes)
                                    {
                                        strFinInstnId.AppendChild(strPstlAdr);
                                    }
                                }
                            }
                        }
                    }

                    // The third part implies the first, so the condition is true when
                    // Betalingsmetode is not TRFD or danishInpaymentForm is set, and it then adds
                    // the bank country. TRFD payments without the flag get a country only through
                    // the GB branch above.
                    if (strBetalingsmetode != "TRFD" | danishInpaymentForm || (kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase) && !strBetalingsmetode.Equals("TRFD", StringComparison.OrdinalIgnoreCase)))
                    {

                        XmlElement strPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                        // Modtagerbanklandekode must exist here. An empty value leaves PstlAdr
                        // without children, so it is dropped.
                        if (objCurrNode["Modtagerbanklandekode"].InnerText != "" && objCurrNode["Modtagerbanklandekode"].InnerText != null)
                        {
                            strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerbanklandekode"].InnerText));
                        }
                        //If no children do not write the tag
                        if (strPstlAdr.HasChildNodes)
                        {
                            strFinInstnId.AppendChild(strPstlAdr);
                        }

                    }

                }


                // Empty containers are skipped, so CdtrAgt is left out entirely when nothing was
                // found, for example for every cheque.
                if (strFinInstnId.HasChildNodes)
                {
                    strCdtrAgt.AppendChild(strFinInstnId);
                }

                if (strCdtrAgt.HasChildNodes)
                {
                    CdtTrfTxInf.AppendChild(strCdtrAgt);
                }
            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorAgnet(channel, exc, _objCurrNode);
                throw exc;
            }

            //Creditor
            try
            {
                XmlElement strCdtr = sepaXmlDoc.CreateElement("Cdtr");
                // Modtagernavn is required. The name is written before the address and the
                // identification.
                strCdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Modtagernavn"].InnerText));

                XmlElement strId = sepaXmlDoc.CreateElement("Id");


                XmlElement strPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

                // The address shape depends on Betalingsmetode: TRFD uses a split street and
                // building number, TRFI one padded street name, and every other method AdrLine
                // entries.
                switch (strBetalingsmetode)
                {
                    case "TRFD":
                        // Kanal SUPP with Kanal2 NKC or NKV always splits Modtageradresse, which
                        // must exist, so PstlAdr here always has StrtNm and BldgNb. NKC then
                        // identifies the creditor privately by CPRnr with scheme SOSE, and NKV
                        // identifies it as an organisation by Modtagernummer with scheme TXID.
                        // This identification is attached after the address, further down.
                        if (kanal.Equals("SUPP", StringComparison.OrdinalIgnoreCase))
                        {
                            if (kanal2.Equals("NKC", StringComparison.OrdinalIgnoreCase) || kanal2.Equals("NKV", StringComparison.OrdinalIgnoreCase))
                            {
                                XmlElement strPrvtId = sepaXmlDoc.CreateElement("PrvtId");
                                XmlElement strOrgId = sepaXmlDoc.CreateElement("OrgId");
                                XmlElement strOthr = sepaXmlDoc.CreateElement("Othr");
                                XmlElement strSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");

                                XmlElement strtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                XmlElement bldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                CommonTools.SplitAddress(objCurrNode["Modtageradresse"].InnerText, ref strtNm, ref bldgNb);
                                strPstlAdr.AppendChild(strtNm);
                                strPstlAdr.AppendChild(bldgNb);
                                

                                if (objCurrNode["Modtagerpostnr"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerpostnr"].InnerText))
                                {
                                    strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                                }

                                if (objCurrNode["Modtagerby"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerby"].InnerText))
                                {
                                    strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", (objCurrNode["Modtagerby"]).InnerText));
                                }

                                if (objCurrNode["Modtagerlandekode"] != null && objCurrNode["Modtagerlandekode"].InnerText != "")
                                {
                                    strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                                }

                                if (kanal2.Equals("NKC", StringComparison.OrdinalIgnoreCase))
                                {
                                    strId.AppendChild(strPrvtId);

                                    strPrvtId.AppendChild(strOthr);
                                    strOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["CPRnr"].InnerText));

                                    strOthr.AppendChild(strSchmeNm);
                                    strSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SOSE"));
                                }
                                else if (kanal2.Equals("NKV", StringComparison.OrdinalIgnoreCase)) //when channel 2 = NKV (13100068)
                                {
                                    strId.AppendChild(strOrgId);

                                    strOrgId.AppendChild(strOthr);
                                    strOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Modtagernummer"].InnerText));

                                    strOthr.AppendChild(strSchmeNm);
                                    strSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "TXID"));

                                }
                            }
                            else //when channel 2 = kontonr (13100066)
                            {
                                // For other Kanal2 values under SUPP, and in the non-SUPP branch
                                // below, street, postcode and town are added only when
                                // Modtageradresse is non-empty. The country is handled
                                // independently of the address.
                                if (objCurrNode["Modtageradresse"] != null && !string.IsNullOrEmpty(objCurrNode["Modtageradresse"].InnerText))
                                {
                                    XmlElement strtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                    XmlElement bldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                    CommonTools.SplitAddress(objCurrNode["Modtageradresse"].InnerText, ref strtNm, ref bldgNb);
                                    strPstlAdr.AppendChild(strtNm);
                                    strPstlAdr.AppendChild(bldgNb);

                                    if (objCurrNode["Modtagerpostnr"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerpostnr"].InnerText))
                                    {
                                        strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                                    }

                                    if (objCurrNode["Modtagerby"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerby"].InnerText))
                                    {
                                        strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Modtagerby"].InnerText));
                                    }
                                }

                                if (objCurrNode["Modtagerlandekode"] != null && objCurrNode["Modtagerlandekode"].InnerText != "")
                                {
                                    strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                                }
                            }
                        }
                        else
                        {
                            if (objCurrNode["Modtageradresse"] != null && !string.IsNullOrEmpty(objCurrNode["Modtageradresse"].InnerText))
                            {
                                XmlElement strtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                XmlElement bldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                CommonTools.SplitAddress(objCurrNode["Modtageradresse"].InnerText, ref strtNm, ref bldgNb);
                                strPstlAdr.AppendChild(strtNm);
                                strPstlAdr.AppendChild(bldgNb);

                                if (objCurrNode["Modtagerpostnr"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerpostnr"].InnerText))
                                {
                                    strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                                }

                                if (objCurrNode["Modtagerby"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerby"].InnerText))
                                {
                                    strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Modtagerby"].InnerText));
                                }
                            }

                            if (objCurrNode["Modtagerlandekode"] != null && objCurrNode["Modtagerlandekode"].InnerText != "")
                            {
                                strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                            }
                        }

                        break;
                    case "TRFI":

                        //Address lines are padded to 35 characters each and joined into one street name
                        string strtNm1 = "";
                        string strtNm2 = "";

                        if (objCurrNode["Modtageradresse"] != null && objCurrNode["Modtageradresse"].InnerText != "")
                        {
                            strtNm1 = objCurrNode["Modtageradresse"].InnerText.PadRight(35, ' ');
                        }

                        if (objCurrNode["Modtageradresse2"] != null && objCurrNode["Modtageradresse2"].InnerText != "")
                        {
                            strtNm2 = objCurrNode["Modtageradresse2"].InnerText.PadRight(35, ' ');
                        }

                        // For example, Main Street 1 and Floor 2 give a 70-character StrtNm whose
                        // second line starts at character 36. With only the second line set, the
                        // result is that line padded to 35. PadRight never shortens, so a line
                        // longer than 35 is kept whole.
                        var streetName = strtNm1 + strtNm2;

                        if (streetName != "")
                        {
                            strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "StrtNm", streetName));
                        }

                        if (objCurrNode["Modtagerpostnr"] != null && objCurrNode["Modtagerpostnr"].InnerText != "")
                        {
                            strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                        }

                        if (objCurrNode["Modtagerby"] != null && objCurrNode["Modtagerby"].InnerText != "")
                        {
                            strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Modtagerby"].InnerText));
                        }

                        if (objCurrNode["Modtagerlandekode"] != null && objCurrNode["Modtagerlandekode"].InnerText != "")
                        {
                            strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                        }

                        break;
                    default:

                        // Order here is the country first, then address, postcode and town, each
                        // as its own AdrLine when non-empty.
                        if (objCurrNode["Modtagerlandekode"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerlandekode"].InnerText))
                        {
                            strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                        }

                        if (objCurrNode["Modtageradresse"] != null && objCurrNode["Modtageradresse"].InnerText != "")
                        {
                            strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtageradresse"].InnerText));
                        }

                        if (objCurrNode["Modtagerpostnr"] != null && objCurrNode["Modtagerpostnr"].InnerText != "")
                        {
                            strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtagerpostnr"].InnerText));
                        }

                        if (objCurrNode["Modtagerby"] != null && objCurrNode["Modtagerby"].InnerText != "")
                        {
                            strPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtagerby"].InnerText));
                        }

                        break;
                }

                // PstlAdr appears only when at least one field was filled.
                if (strPstlAdr.HasChildNodes)
                {
                    strCdtr.AppendChild(strPstlAdr);
                }

                // The identification built in the TRFD SUPP branch is attached after PstlAdr,
                // which gives the child order Nm, PstlAdr, Id.
                if (kanal.Equals("SUPP", StringComparison.OrdinalIgnoreCase))
                {
                    if (kanal2.Equals("NKC", StringComparison.OrdinalIgnoreCase) || kanal2.Equals("NKV", StringComparison.OrdinalIgnoreCase))
                    {
                        strCdtr.AppendChild(strId);
                    }
                }

                CdtTrfTxInf.AppendChild(strCdtr);

            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorInformation(channel, exc, _objCurrNode);
                throw exc;
            }


            //Creditor account
            try
            {
                // Cheques get no creditor account.
                if (strBetalingsmetode != "CHK")
                {
                    // For the codes that set danishInpaymentForm, the OCRreference codes and PLUS,
                    // the account is Kreditornummer with hyphens removed. The scheme is the BBAN
                    // code for PLUS and POCR, proprietary BGNR for BOCR and BANK, and proprietary
                    // OCR otherwise, which covers the seven codes that set danishInpaymentForm.
                    // This switch compares Kanal exactly.
                    if (danishInpaymentForm || OCRreference ||  kanal.Equals("PLUS", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlElement strCdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");

                        XmlElement strId = sepaXmlDoc.CreateElement("Id");
                        XmlElement strOthr = sepaXmlDoc.CreateElement("Othr");
                        strOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.RemoveHyphenFromString(objCurrNode["Kreditornummer"].InnerText)));
                        strId.AppendChild(strOthr);

                        XmlElement strSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");

                        switch (kanal)
                        {
                            case "PLUS":
                            case "POCR":
                                strSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                break;
                            case "BOCR":
                            case "BANK":
                                strSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                                break;
                            default:
                                strSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                break;
                        }

                        strOthr.AppendChild(strSchmeNm);
                        strCdtrAcct.AppendChild(strId);
                        CdtTrfTxInf.AppendChild(strCdtrAcct);
                    }
                    else if (kanal.Equals("SUPP", StringComparison.OrdinalIgnoreCase) && (kanal2.Equals("NKC", StringComparison.OrdinalIgnoreCase) || kanal2.Equals("NKV", StringComparison.OrdinalIgnoreCase)))
                    {
                        // SUPP with NKC or NKV sends the fixed account id NOTPROVIDED with no
                        // scheme, while the creditor's own identification goes under Cdtr/Id.
                        XmlElement strCdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");

                        XmlElement strId = sepaXmlDoc.CreateElement("Id");
                        XmlElement strOthr = sepaXmlDoc.CreateElement("Othr");
                        XmlElement strId_advice = sepaXmlDoc.CreateElement("Id");


                        if (kanal.Equals("SUPP", StringComparison.OrdinalIgnoreCase))
                        {
                            strOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", "NOTPROVIDED"));
                        }
                        else
                        {
                            strId_advice.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                        }

                        strId.AppendChild(strOthr);
                        strCdtrAcct.AppendChild(strId);
                        CdtTrfTxInf.AppendChild(strCdtrAcct);
                    }
                    else
                    {
                        XmlElement strCdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");

                        // ModtagerbankIBAN must exist. When it is empty, the account is
                        // registration number plus account number sent as a BBAN, e.g. 9570 and
                        // 1234567 give 95701234567.
                        XmlElement strId = sepaXmlDoc.CreateElement("Id");

                        //Iban is not mandotary 
                        if (objCurrNode["ModtagerbankIBAN"].InnerText != "")
                        {
                            strId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", objCurrNode["ModtagerbankIBAN"].InnerText));
                        }
                        else //Instead reg number and account number can use 
                        {
                            XmlElement strOthr = sepaXmlDoc.CreateElement("Othr");
                            strOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Modtagerbankregnr"].InnerText + objCurrNode["Modtagerbankkontonr"].InnerText));

                            strId.AppendChild(strOthr);

                            XmlElement strSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            strSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));


                            strOthr.AppendChild(strSchmeNm);
                        }

                        strCdtrAcct.AppendChild(strId);
                        CdtTrfTxInf.AppendChild(strCdtrAcct);
                    }
                }
            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorAccount(channel, exc, _objCurrNode);
                throw exc;
            }


            //Purpose code
            try
            {
                // Purp is written only when Kanal2 is empty and Modtagerreference is non-empty;
                // the reference becomes the proprietary purpose.
                if (string.IsNullOrEmpty(kanal2) && objCurrNode["Modtagerreference"].InnerText != "")
                {
                    XmlElement Purp = sepaXmlDoc.CreateElement("Purp");
                    Purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", objCurrNode["Modtagerreference"].InnerText));
                    CdtTrfTxInf.AppendChild(Purp);
                }

                // Regulatory reporting holds the country from Modtagerbanklandekode if set, the
                // category code, and Kategoribeskrivelse cut to its first 35 characters. For
                // example, a 40-character text keeps characters 1 to 35, and a 20-character text
                // is unchanged.
                if (objCurrNode["Kategorikode"] != null && objCurrNode["Kategorikode"].InnerText != "")
                {
                    XmlElement RgltryRptg = sepaXmlDoc.CreateElement("RgltryRptg");
                    XmlElement Dtls = sepaXmlDoc.CreateElement("Dtls");

                    if (objCurrNode["Modtagerbanklandekode"] != null && objCurrNode["Modtagerbanklandekode"].InnerText != "")
                    {
                        Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerbanklandekode"].InnerText));
                    }

                    Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Kategorikode"].InnerText));

                    if (objCurrNode["Kategoribeskrivelse"] != null && objCurrNode["Kategoribeskrivelse"].InnerText != "")
                    {
                        Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", objCurrNode["Kategoribeskrivelse"].InnerText.Length <= 35 ? objCurrNode["Kategoribeskrivelse"].InnerText.Substring(0, objCurrNode["Kategoribeskrivelse"].InnerText.Length) : objCurrNode["Kategoribeskrivelse"].InnerText.Substring(0, 35)));
                    }

                    RgltryRptg.AppendChild(Dtls);
                    CdtTrfTxInf.AppendChild(RgltryRptg);
                }
            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerPurposeCode(channel, exc, _objCurrNode);
                throw exc;
            }

            //Remittance information
            try
            {
                XmlElement strRmtInf = sepaXmlDoc.CreateElement("RmtInf");

                // Advisering must exist, and its Tekst children are the advice lines. With none,
                // no unstructured text is written.
                var arrAdvisering = objCurrNode["Advisering"].SelectNodes("Tekst");

                //Unstructured
                if (arrAdvisering.Count > 0)
                {
                    int linecount = 1;
                    // Branches by method and channel. Each BuildAdviceLines call receives two
                    // numbers and an element name (Ustrd or Strd) and appends its results to
                    // RmtInf.
                    switch (strBetalingsmetode)
                    {
                        case "TRFI":
                        case "SEPA":
                            {
                                // TRFI with Kanal2 FI passes 105; all other TRFI and SEPA payments
                                // pass 140.
                                if (strBetalingsmetode == "TRFI" && kanal2.Equals("FI", StringComparison.OrdinalIgnoreCase))
                                {
                                    CommonTools.BuildAdviceLines(1, 105, "Ustrd", arrAdvisering, ref strRmtInf, ref sepaXmlDoc);
                                }
                                else
                                {
                                    CommonTools.BuildAdviceLines(1, 140, "Ustrd", arrAdvisering, ref strRmtInf, ref sepaXmlDoc);
                                }
                            }
                            break;
                        case "TRFD":
                            // When Kanal2 is set or danishInpaymentForm is true, the choice goes
                            // by Kanal. BANK, PLUS, or an empty Kanal with NO pass 5 and 70;
                            // CHAPS, ITC, or an empty Kanal with FI pass 1 and 140; OCR and KID
                            // pass Strd with 20 and 25; BACS passes 18; anything else uses the
                            // loop below. TRFD with neither condition passes 10 and 140.
                            if (!string.IsNullOrEmpty(kanal2) || danishInpaymentForm)
                            {
                                if (kanal.Equals("BANK", StringComparison.OrdinalIgnoreCase) || kanal.Equals("PLUS", StringComparison.OrdinalIgnoreCase) || (string.IsNullOrEmpty(kanal) && kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase)))
                                {
                                    CommonTools.BuildAdviceLines(5, 70, "Ustrd", arrAdvisering, ref strRmtInf, ref sepaXmlDoc);
                                }
                                else if (kanal.Equals("CHAPS", StringComparison.OrdinalIgnoreCase) || kanal.Equals("ITC", StringComparison.OrdinalIgnoreCase) || (string.IsNullOrEmpty(kanal) && kanal2.Equals("FI", StringComparison.OrdinalIgnoreCase)))
                                {
                                    CommonTools.BuildAdviceLines(1, 140, "Ustrd", arrAdvisering, ref strRmtInf, ref sepaXmlDoc);
                                }
                                else if (kanal.Equals("OCR", StringComparison.OrdinalIgnoreCase))
                                {
                                    CommonTools.BuildAdviceLines(1, 20, "Strd", arrAdvisering, ref strRmtInf, ref sepaXmlDoc);
                                }
                                else if (kanal.Equals("KID", StringComparison.OrdinalIgnoreCase))
                                {
                                    CommonTools.BuildAdviceLines(1, 25, "Strd", arrAdvisering, ref strRmtInf, ref sepaXmlDoc);
                                }
                                else if (kanal.Equals("BACS", StringComparison.OrdinalIgnoreCase))
                                {
                                    CommonTools.BuildAdviceLines(1, 18, "Ustrd", arrAdvisering, ref strRmtInf, ref sepaXmlDoc);
                                }
                                else
                                {
                                    // Non-empty lines go out as Ustrd, and an empty line becomes a
                                    // single dot unless it is the last one. linecount is 1-based:
                                    // lines A, empty, B, empty give Ustrd A, dot, B, because the
                                    // second line has linecount 2, which is below 4, and the
                                    // fourth has 4.
                                    foreach (XmlNode advisering in arrAdvisering)
                                    {
                                        if (!string.IsNullOrEmpty(advisering.InnerText))
                                        {
                                            strRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", advisering.InnerText));
                                        }
                                        else if (string.IsNullOrEmpty(advisering.InnerText) && linecount < arrAdvisering.Count)
                                        {
                                            strRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));
                                        }
                                        linecount++;
                                    }
                                }
                            }
                            else
                            {
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", arrAdvisering, ref strRmtInf, ref sepaXmlDoc);
                            }
                            break;
                        default:
                            // Other methods, such as CHK, join all lines with no separator into
                            // one Ustrd, e.g. Inv 1 and Ref 2 give Inv 1Ref 2.
                            string ustrd = "";
                            foreach (XmlNode node in arrAdvisering)
                            {
                                ustrd += node.InnerText;
                            }
                            strRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", ustrd));
                            break;
                    }
                }


                //Structured
                if (danishInpaymentForm || kanal.Equals("OCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("KID", StringComparison.OrdinalIgnoreCase))
                {
                    // A structured creditor reference of type SCOR is written for the codes that
                    // set danishInpaymentForm and for OCR, BOCR, POCR and KID, after any
                    // unstructured lines.
                    XmlElement Strd = sepaXmlDoc.CreateElement("Strd");
                    XmlElement CdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");
                    XmlElement Tp = sepaXmlDoc.CreateElement("Tp");
                    XmlElement CdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                    CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));

                    Tp.AppendChild(CdOrPrtry);
                    // Debitoridentifikation must exist. A value longer than 2 characters that
                    // starts with uppercase RF adds issuer ISO: RF18539007547034 does, RF alone
                    // does not.
                    if (objCurrNode["Debitoridentifikation"].InnerText.Length > 2 && objCurrNode["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                    {
                        Tp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                    }
                    CdtrRefInf.AppendChild(Tp);

                    // Codes 01 and 73 are prefixed directly and the other five with a slash: 01
                    // and 12345 give 0112345, while 71 and 12345 give 71/12345. Payments without
                    // danishInpaymentForm send the identification unchanged.
                    if (danishInpaymentForm)
                    {
                        if (kanal.Equals("01", StringComparison.OrdinalIgnoreCase) || kanal.Equals("73", StringComparison.OrdinalIgnoreCase))
                        {
                            CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", kanal + objCurrNode["Debitoridentifikation"].InnerText));
                        }
                        else
                        {
                        CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", kanal + "/" + objCurrNode["Debitoridentifikation"].InnerText));
                       }
                    }
                    else
                    {
                        CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", objCurrNode["Debitoridentifikation"].InnerText));
                    }

                    Strd.AppendChild(CdtrRefInf);
                    strRmtInf.AppendChild(Strd);
                }

                // Kanal REF with Kanal2 FI adds a separate Strd for a referred invoice (CINV),
                // built from Dokumentreference and Dokumentdato, which must both exist.
                if (kanal.Equals("REF", StringComparison.OrdinalIgnoreCase) && kanal2.Equals("FI", StringComparison.OrdinalIgnoreCase))
                {
                    XmlElement Strd = sepaXmlDoc.CreateElement("Strd");

                    XmlElement strRfrdDocInf = sepaXmlDoc.CreateElement("RfrdDocInf");

                    XmlElement strTp = sepaXmlDoc.CreateElement("Tp");
                    XmlElement strCdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                    strCdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CINV"));

                    strTp.AppendChild(strCdOrPrtry);

                    strRfrdDocInf.AppendChild(strTp);


                    strRfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", objCurrNode["Dokumentreference"].InnerText));
                    strRfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RltdDt", CommonTools.FormatDate(objCurrNode["Dokumentdato"].InnerText)));

                    Strd.AppendChild(strRfrdDocInf);
                    strRmtInf.AppendChild(Strd);
                }

                // RmtInf is left out when no line or reference was added.
                if (strRmtInf.HasChildNodes)
                {
                    CdtTrfTxInf.AppendChild(strRmtInf);
                }

                // Attachment happens last, only after every block has succeeded. CstmrCdtTrfInitn
                // is the same node for all payments, so re-appending it to root moves it rather
                // than duplicating it. The Document keeps one CstmrCdtTrfInitn, holding GrpHdr
                // followed by each PmtInf in input order.
                PmtInf.AppendChild(CdtTrfTxInf);
                CstmrCdtTrfInitn.AppendChild(PmtInf);
                root.AppendChild(CstmrCdtTrfInitn);
            }
            catch (Exception exc)
            {
                CustomExceptionHandler.ExceptionHandlerRemittanceInformation(channel, exc, _objCurrNode);
                throw exc;
            }

        }

        /// <summary>
        /// Loads a fixed result document containing a single version element into resultXml,
        /// replacing its previous content, and always returns true.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }
    }
}
