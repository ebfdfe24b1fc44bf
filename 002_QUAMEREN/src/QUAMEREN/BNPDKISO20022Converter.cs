/*
 * Converts between bank-side ISO 20022 XML and a flat XML layout with its own element names, in
 * both directions. Account statements in camt.053.001.02 become one Kontoudtog per Stmt, each
 * holding one Postering per Ntry. A payment file of Betaling records becomes a pain.001.001.03
 * credit transfer document. The class is exported through MEF as an IXmlConverter tagged with
 * channel ISO-BNPDK, and both conversions fill or replace a caller-supplied XmlDocument passed by
 * ref. Success returns true and every failure is raised as an exception. In the payment path each
 * section of a payment is built in its own try block, and the transaction-log values are collected
 * in one string that is executed only after every payment has converted.
 */
using System;
using System.Xml;
using System.ComponentModel.Composition;

namespace QUAMEREN
{
    /// <summary>
    /// The MEF Export lets a composition container find this class as an IXmlConverter. The Channel
    /// metadata value ISO-BNPDK is what tells it apart from other exports of the same interface,
    /// while the Description and Bank metadata are left empty.
    /// </summary>
    [Export(typeof(IXmlConverter)), ExportMetadata("Channel", "ISO-BNPDK"), ExportMetadata("Description", ""), ExportMetadata("Bank", "")]
    public class BNPDKISO20022Converter : IXmlConverter
    {
        /// <summary>
        /// Converts received Account Statement files to a result XML-file.
        /// The result XML-file is used as input in Dalrodexs BNPDK Module.
        /// </summary>
        /// <param name="accXml">Account statement file received from the bank</param>
        /// <param name="resultXml">Result XML-file containing BNPDK converted statements</param>
        public Boolean ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {
            // Only the exact camt.053.001.02 namespace on the root element is accepted. Other camt
            // versions, or a root without a namespace, throw before resultXml is touched, so its
            // earlier content survives a rejected file.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
            {
                throw new Exception(string.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));
            }

            // XPath 1.0 cannot match elements in a default namespace by bare names, so every query
            // below uses the x prefix bound here to the camt namespace. A path written without x:
            // finds nothing and silently leaves the target element empty.
            XmlNamespaceManager manager = new XmlNamespaceManager(accXml.NameTable);
            manager.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");


            // LoadXml discards whatever resultXml held before, so calling this twice with the same
            // result document does not accumulate statements.
            resultXml.LoadXml("<result></result>");

            // The empty namespace URI puts every generated element in no namespace, unlike the
            // source elements, which are in the camt namespace.
            string xmlns = "";
            XmlNode parentNode;
            XmlNode newNode;

            // The .// path searches from the document root at any depth and keeps only the first
            // MsgId, normally the group header's. That one value is copied into every Kontoudtog
            // and stays empty when the file has no MsgId.
            XmlNode msgIdStatement = accXml.SelectSingleNode(".//x:MsgId", manager);
            string msgId = string.Empty;
            if (msgIdStatement != null)
            {
                msgId = msgIdStatement.InnerText;
            }

            // GetElementsByTagName matches the qualified name, so it finds unprefixed Stmt
            // elements at any depth. A file that writes the camt namespace with a prefix, such as
            // ns:Stmt, yields no statements and an empty result root. Each Stmt node is the
            // context for the relative x: paths that follow.
            foreach (XmlNode node in accXml.GetElementsByTagName("Stmt"))
            {
                // parentNode is reset to the result root for each statement and then moved to the
                // new Kontoudtog. Because the Kontoudtog is attached before its children are
                // built, a statement that throws halfway stays partly built inside resultXml.
                parentNode = resultXml.DocumentElement;
                newNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", xmlns);
                parentNode.AppendChild(newNode);

                parentNode = newNode;
                newNode = resultXml.CreateNode(XmlNodeType.Element, "ID", xmlns);
                // Stmt/Id is optional. When it is missing, the ID element is still appended, just
                // empty, so its position among the siblings does not shift.
                if (node.SelectSingleNode("x:Id", manager) != null)
                {
                    newNode.InnerText = node.SelectSingleNode("x:Id", manager).InnerText;
                }
                parentNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", xmlns);
                // CreDtTm is read without a null check, so a statement without it throws. Its text
                // passes through CommonTools.FormatAccDate, the same helper applied to the entry
                // dates further down.
                newNode.InnerText = CommonTools.FormatAccDate(node.SelectSingleNode("x:CreDtTm", manager).InnerText);
                parentNode.AppendChild(newNode);

                // Regnummer is always written empty. The account is identified only through
                // Kontonummer and HeaderIBAN.
                newNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", xmlns);
                parentNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", xmlns);
                // Kontonummer takes the IBAN only. An account identified by Othr/Id leaves
                // Kontonummer empty, although HeaderIBAN below still picks up that Othr value.
                if (node.SelectSingleNode("x:Acct/x:Id/x:IBAN", manager) != null)
                {
                    newNode.InnerText = node.SelectSingleNode("x:Acct/x:Id/x:IBAN", manager).InnerText;
                }
                parentNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", xmlns);
                if (node.SelectSingleNode("x:Acct/x:Ccy", manager) != null)
                {
                    newNode.InnerText = node.SelectSingleNode("x:Acct/x:Ccy", manager).InnerText;
                }
                parentNode.AppendChild(newNode);

                // BalanceType is the constant CLBD for every statement, whatever balance types the
                // source actually contains.
                newNode = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", xmlns);
                newNode.InnerText = "CLBD";
                parentNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", xmlns);
                // The existence test looks for the CdOrPrtry element carrying Cd OPBD. The lines
                // inside then select its enclosing Bal and read CdtDbtInd and Amt from it. CRDT
                // gives a plus sign, any other indicator gives minus, and the decimal point
                // becomes a comma. For example, Amt 1500.25 with DBIT gives -1500,25. With several
                // OPBD balances only the first in document order is used; with none, Startsaldo
                // stays empty.
                if (node.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", manager) != null)
                {
                    if (node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", manager).SelectSingleNode("x:CdtDbtInd", manager).InnerText == "CRDT")
                    {
                        newNode.InnerText = "+" + node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", manager).SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        newNode.InnerText = "-" + node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", manager).SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                    }
                }
                parentNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", xmlns);
                // Same sign and comma rule as Startsaldo, applied to the CLBD balance. For
                // example, Amt 980.00 with CRDT gives +980,00.
                if (node.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", manager) != null)
                {
                    if (node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", manager).SelectSingleNode("x:CdtDbtInd", manager).InnerText == "CRDT")
                    {
                        newNode.InnerText = "+" + node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", manager).SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        newNode.InnerText = "-" + node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", manager).SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                    }
                }
                parentNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", xmlns);
                // Unlike the Slutsaldo lookup, this one is unconditional, so every Stmt must carry
                // a CLBD balance or the call throws. The raw indicator code (CRDT or DBIT) is
                // copied, not a sign.
                newNode.InnerText = node.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", manager).SelectSingleNode("x:CdtDbtInd", manager).InnerText;
                parentNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "MessageId", xmlns);
                // msgId was read once before the statement loop, so every Kontoudtog from one file
                // carries the same value.
                newNode.InnerText = msgId;
                parentNode.AppendChild(newNode);

                newNode = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", xmlns);
                // Acct must exist, since the result of its lookup is dereferenced. Othr/Id wins
                // over the IBAN. For an account that has only an IBAN, HeaderIBAN and Kontonummer
                // therefore hold the same value.
                XmlNode xmlNodeTemp = node.SelectSingleNode("x:Acct", manager);
                xmlNodeTemp = xmlNodeTemp.SelectSingleNode("x:Id/x:Othr/x:Id", manager);
                if (xmlNodeTemp != null)
                {
                    newNode.InnerText = xmlNodeTemp.InnerText;
                }
                else
                {
                    xmlNodeTemp = node.SelectSingleNode("x:Acct", manager);
                    xmlNodeTemp = xmlNodeTemp.SelectSingleNode("x:Id/x:IBAN", manager);
                    if (xmlNodeTemp != null)
                    {
                        newNode.InnerText = xmlNodeTemp.InnerText;
                    }
                }
                parentNode.AppendChild(newNode);

                XmlNode xmlNode;
                // One Postering is created per Ntry and appended after the header elements of the
                // current Kontoudtog. The inner paths are relative to the Ntry. Where an entry
                // holds several TxDtls, single-value fields such as Egenreference, IBAN and
                // Debitorident take the first match in document order.
                foreach (XmlNode xmlNode1 in node.SelectNodes("x:Ntry", manager))
                {
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", xmlns);
                    parentNode.AppendChild(newNode);
                    // xmlNode tracks the current Postering and is later re-pointed to Advisering
                    // near the end of the body. That is why it is set again here at the top of
                    // each entry.
                    xmlNode = newNode;

                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", xmlns);
                    xmlNode.AppendChild(newNode);
                    // Posteringstype joins the domain code, family code and sub-family code
                    // without separators, skipping any that are missing. For example, PMNT, RCDT
                    // and ESCT give PMNTRCDTESCT, and an entry without Domn gives an empty string.
                    string posteringstype = "";
                    if (xmlNode1.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", manager) != null)
                    {
                        posteringstype += xmlNode1.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", manager).InnerText;
                    }
                    if (xmlNode1.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", manager) != null)
                    {
                        posteringstype += xmlNode1.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", manager).InnerText;
                    }
                    if (xmlNode1.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", manager) != null)
                    {
                        posteringstype += xmlNode1.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", manager).InnerText;
                    }
                    // This element was appended to the Postering right after creation, so setting
                    // its text now still reaches the output. The other fields set their text
                    // before being appended, which gives the same result.
                    newNode.InnerText = posteringstype;


                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", xmlns);
                    // BookgDt/Dt is mandatory because there is no null check, and only the
                    // date-only Dt form is read, so a booking date given as DtTm throws. ValDt is
                    // optional; when it is missing, Rentedato is left empty.
                    newNode.InnerText = CommonTools.FormatAccDate(xmlNode1.SelectSingleNode("x:BookgDt/x:Dt", manager).InnerText);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", xmlns);
                    if (xmlNode1.SelectSingleNode("x:ValDt/x:Dt", manager) != null)
                    {
                        newNode.InnerText = CommonTools.FormatAccDate(xmlNode1.SelectSingleNode("x:ValDt/x:Dt", manager).InnerText);
                    }
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", xmlns);
                    // The currency comes from the Ccy attribute of the entry's Amt, not from the
                    // account. If the attribute is missing, GetNamedItem returns null and the call
                    // throws.
                    newNode.InnerText = xmlNode1.SelectSingleNode("x:Amt", manager).Attributes.GetNamedItem("Ccy").InnerText;
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", xmlns);
                    // The signed amount is built like the balances: CRDT gives a plus sign,
                    // anything else gives minus, and the point becomes a comma. For example, 12.5
                    // with DBIT gives -12,5. Both CdtDbtInd and Amt are mandatory on every entry.
                    if (xmlNode1.SelectSingleNode("x:CdtDbtInd", manager).InnerText == "CRDT")
                    {
                        newNode.InnerText = "+" + xmlNode1.SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        newNode.InnerText = "-" + xmlNode1.SelectSingleNode("x:Amt", manager).InnerText.Replace('.', ',');
                    }
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", xmlns);
                    // Posteringstekst holds the proprietary bank transaction code, not free text.
                    // Free text from the entry goes to the Tekst children of Advisering instead.
                    if (xmlNode1.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", manager) != null)
                    {
                        newNode.InnerText = xmlNode1.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", manager).InnerText;
                    }
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", xmlns);
                    // Egenreference takes the EndToEndId of the first TxDtls that carries one, and
                    // stays empty otherwise.
                    if (xmlNode1.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", manager) != null)
                    {
                        newNode.InnerText = xmlNode1.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", manager).InnerText;
                    }
                    xmlNode.AppendChild(newNode);
                    // Afsenderreference, Saldo, Kontonavn, Tilbageforsel, Indbetaler1 to 5,
                    // Refprimdok, Meddelelsesnr, Arkivopl and the six Refkode/Reftekst pairs are
                    // always emitted empty. This keeps the same child set, in the same order, in
                    // every Postering, whatever the source entry contains.
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", xmlns);
                    // Bankreference takes AddtlInfInd/MsgNmId of the entry when present, and is
                    // left empty otherwise.
                    if (xmlNode1.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", manager) != null)
                    {
                        newNode.InnerText = xmlNode1.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", manager).InnerText;
                    }
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "IBAN", xmlns);
                    // Only the creditor account's IBAN under RltdPties is read; debtor account
                    // data of the entry is not used for this element.
                    if (xmlNode1.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", manager) != null)
                    {
                        newNode.InnerText = xmlNode1.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", manager).InnerText;
                    }
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", xmlns);
                    // Debitorident takes the structured creditor reference. Unstructured
                    // remittance lines are not used here; they are copied separately into the
                    // Tekst elements.
                    if (xmlNode1.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", manager) != null)
                        newNode.InnerText = xmlNode1.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", manager).InnerText;
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", xmlns);
                    xmlNode.AppendChild(newNode);
                    newNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", xmlns);
                    xmlNode.AppendChild(newNode);
                    // Advisering is the last child of each Postering. xmlNode now points to it so
                    // that the Tekst elements below nest inside Advisering rather than beside it.
                    xmlNode = newNode;
                    // Every Ustrd under every TxDtls of the entry becomes its own Tekst element,
                    // in document order. An entry with no Ustrd leaves Advisering empty.
                    foreach (XmlNode xmlNode2 in xmlNode1.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", manager))
                    {
                        newNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", xmlns);
                        newNode.InnerText = xmlNode2.InnerText;
                        xmlNode.AppendChild(newNode);
                    }
                }
            }

            // true is the only return value. Failures surface only as exceptions, and in that case
            // a partly built resultXml is left as it is.
            return true;
        }

        /// <summary>
        /// Converts payment files in XML format received from Dalrodex into an ISO 20022 credit transfer message.
        /// A SEPA XML message is built with all parameters set correctly.
        /// </summary>
        /// <param name="paymentXml">Payment in XML format (received from Dalrodex)</param>
        /// <param name="sepaXmlDoc">Payment in SEPA format</param>
        /// <param name="batch">Booking batch or not</param>
        public Boolean ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, Boolean batch = false)
        {
            XmlNodeList paymentMethod;
            XmlNode node;

            // xmlNode is the input root. Its string indexer returns the first direct child element
            // with the given name, or null, so GrpHdr and at least one Betaling must be direct
            // children or the header reads throw.
            XmlNode xmlNode = paymentXml.DocumentElement;

            //If there's no payment lines, then don't do anything
            paymentMethod = paymentXml.GetElementsByTagName("Betaling");
            // GetElementsByTagName finds Betaling elements at any depth. With none, nothing is
            // built and no log is written. sepaXmlDoc keeps whatever the caller passed in, and the
            // method still returns true.
            if (paymentMethod.Count > 0)
            {
                // query accumulates the result of every GenerateColumnValuesForTransactionLog
                // call: one for the header, then one per payment. starttime and endtime bracket
                // each logged section with millisecond timestamps.
                string query = "";
                string starttime = "";
                string endtime = "";
                // msgId feeds only the transaction log, and its fallback is fixed text. The MsgId
                // written into the SEPA header is chosen separately below, and uses a generated id
                // instead of this text when the input has none.
                string msgId = xmlNode["GrpHdr"]["MsgId"] != null && xmlNode["GrpHdr"]["MsgId"].InnerText != "" ? xmlNode["GrpHdr"]["MsgId"].InnerText : "No message id available";
                try
                {
                    // A new XmlDocument replaces the caller's instance through the ref parameter.
                    // The empty standalone argument leaves standalone out of the XML declaration.
                    sepaXmlDoc = new XmlDocument();
                    XmlDeclaration dec = sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "");
                    sepaXmlDoc.AppendChild(dec);
                    // PreserveWhitespace applies to this output document. It also governs how the
                    // final LoadXml parses the built text back.
                    sepaXmlDoc.PreserveWhitespace = true;

                    XmlElement rootNode = sepaXmlDoc.CreateElement("Document");
                    rootNode.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    // The namespace is set as a plain attribute while child elements are created
                    // without a namespace, so in memory they do not belong to the pain namespace
                    // until the finished document is read back below.
                    rootNode.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                    sepaXmlDoc.AppendChild(rootNode);

                    // CstmrCdtTrfInitn is created once. The group header and every PmtInf are
                    // appended to it, and it is attached to the Document root inside the payment
                    // loop.
                    XmlElement customerCreditTransfer = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

                    //GroupHeader
                    try
                    {
                        starttime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        XmlElement groupHeader = sepaXmlDoc.CreateElement("GrpHdr");
                        // The input MsgId is reused unchanged. When it is missing or empty,
                        // CommonTools.GetMsgid supplies one, so the pain header always carries a
                        // MsgId even when the log uses the fixed fallback text.
                        if (xmlNode["GrpHdr"]["MsgId"] != null && xmlNode["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", xmlNode["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        // Authstn is taken from the first direct Betaling child only, so a
                        // Statusniveau on any later payment has no effect on the header.
                        if (xmlNode["Betaling"]["Statusniveau"] != null && xmlNode["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement authorisation = sepaXmlDoc.CreateElement("Authstn");
                            authorisation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", xmlNode["Betaling"]["Statusniveau"].InnerText));
                            groupHeader.AppendChild(authorisation);
                        }
                        // NbOfTxs is the number of Betaling elements. This equals the number of
                        // CdtTrfTxInf written, because each payment gets exactly one; for example,
                        // three Betaling elements give 3. No CtrlSum is written.
                        groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", paymentMethod.Count.ToString()));

                        XmlElement initiatingParty = sepaXmlDoc.CreateElement("InitgPty");
                        // InitgPty gets a name when InitgPtyNm is filled. When BankIdentifikation
                        // is filled, it also gets an organisation Othr/Id with scheme code CUST.
                        // With neither field filled, an empty InitgPty is still appended.
                        if (xmlNode["GrpHdr"]["InitgPtyNm"] != null && xmlNode["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            initiatingParty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xmlNode["GrpHdr"]["InitgPtyNm"].InnerText));
                        }
                        if (xmlNode["GrpHdr"]["BankIdentifikation"] != null && xmlNode["GrpHdr"]["BankIdentifikation"].InnerText != "")
                        {
                            XmlElement id = sepaXmlDoc.CreateElement("Id");
                            initiatingParty.AppendChild(id);
                            XmlElement orgId = sepaXmlDoc.CreateElement("OrgId");
                            id.AppendChild(orgId);
                            XmlElement othr = sepaXmlDoc.CreateElement("Othr");
                            othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlNode["GrpHdr"]["BankIdentifikation"].InnerText));
                            orgId.AppendChild(othr);
                            XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                            othr.AppendChild(schmeNm);
                        }
                        groupHeader.AppendChild(initiatingParty);

                        customerCreditTransfer.AppendChild(groupHeader);
                        endtime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        string paymentType = xmlNode["Betaling"]["Betalingsmetode"].InnerText != "" && xmlNode["Betaling"]["Betalingsmetode"] != null ? xmlNode["Betaling"]["Betalingsmetode"].InnerText : "";
                        // The header entry is added to the log string only after the header has
                        // been built without error. The string itself is executed only at the end
                        // of the method.
                        query = DBConnection.GenerateColumnValuesForTransactionLog(query, msgId, EnumTransactionType.Main(TransactionType.Header), usedChannel, starttime, endtime, xmlNode);
                    }
                    catch (Exception ex)
                    {
                        // The handler receives the input root, since the header belongs to no
                        // single Betaling. The exception is rethrown after the handler runs, so
                        // the caller still sees the failure.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, xmlNode);
                        throw ex;
                    }

                    //PaymentInformation
                    foreach (XmlNode myNode in paymentMethod)
                    {
                        // paymentKind steers the type information, creditor agent, creditor
                        // address, creditor account and remittance branches below. The values
                        // tested are SEPA, TRFI, TRFD and CHK; any other text takes the default
                        // paths. Betalingsmetode must exist on every Betaling.
                        string paymentKind = myNode.SelectSingleNode("Betalingsmetode").InnerText;
                        node = myNode;
                        starttime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        XmlElement paymentInformation = sepaXmlDoc.CreateElement("PmtInf");
                        Boolean isASD = false;
                        Boolean isGiro = false;
                        XmlElement creditTransferTransactionInformation;
                        try
                        {
                            // PmtInfId is the plain concatenation of UnikRegnskabsKode and
                            // TekniskReference; for example, ABC and 000123 give ABC000123. The
                            // same value is reused as EndToEndId in the transaction section.
                            paymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", node["UnikRegnskabsKode"].InnerText + node["TekniskReference"].InnerText));

                            // Only CHK produces payment method CHK; every other kind, including
                            // unknown ones, is written as TRF.
                            if (paymentKind != "CHK")
                            {
                                paymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                paymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }

                            // BtchBookg is the literal false for every payment, and no NbOfTxs or
                            // CtrlSum is written at PmtInf level.
                            paymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "false"));

                            // isASD marks the numeric Kanal codes listed here. Later it selects
                            // InstrPrty NORM with local instrument DO for TRFD, and skips BIC and
                            // clearing data in the creditor agent. It also routes the creditor
                            // account to Othr with scheme OCR and prefixes the structured
                            // reference with Kanal.
                            if (node["Kanal"].InnerText == "01" || node["Kanal"].InnerText == "04" || node["Kanal"].InnerText == "15" || node["Kanal"].InnerText == "41" || node["Kanal"].InnerText == "71" || node["Kanal"].InnerText == "73" || node["Kanal"].InnerText == "75")
                            {
                                isASD = true;
                            }

                            // isGiro marks POCR, BOCR and BANK. Together with isASD and PLUS, it
                            // routes the creditor account to the Kreditornummer form.
                            if (node["Kanal"].InnerText == "POCR" || node["Kanal"].InnerText == "BOCR" || node["Kanal"].InnerText == "BANK")
                            {
                                isGiro = true;
                            }

                            // PmtTpInf is appended even when none of the kind branches fills it,
                            // so CHK and unknown kinds produce an empty PmtTpInf. Children are
                            // added in the order InstrPrty, SvcLvl, LclInstrm, CtgyPurp. LclInstrm
                            // and CtgyPurp are omitted when left empty.
                            XmlElement paymentTypeInformation = sepaXmlDoc.CreateElement("PmtTpInf");
                            // For SEPA, the service level is SEPA. When Kanal is URGP, it is URGP
                            // instead, together with local instrument IN.
                            if (paymentKind == "SEPA")
                            {
                                XmlElement serviceLevel = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement localInstrument = sepaXmlDoc.CreateElement("LclInstrm");
                                if (node["Kanal"].InnerText != "URGP")
                                {
                                    serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                }
                                else
                                {
                                    serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                    localInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                }

                                paymentTypeInformation.AppendChild(serviceLevel);
                                if (localInstrument.HasChildNodes)
                                {
                                    paymentTypeInformation.AppendChild(localInstrument);
                                }
                            }

                            if (paymentKind == "TRFI")
                            {
                                XmlElement serviceLevel = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement localInstrument = sepaXmlDoc.CreateElement("LclInstrm");
                                XmlElement categoryPurpose = sepaXmlDoc.CreateElement("CtgyPurp");
                                // For TRFI: Kanal URGP with Kanal2 GB gives SDVA only, while URGP
                                // otherwise gives URGP plus IN. ITC gives SDVA, IN and category
                                // purpose INTC. Any other Kanal, including an empty one, gives
                                // NURG plus IN.
                                switch (node["Kanal"].InnerText)
                                {
                                    case "URGP":
                                        if (node["Kanal2"].InnerText == "GB")
                                        {
                                            serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        }
                                        else
                                        {
                                            serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                            localInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                        }
                                        break;
                                    case "ITC":
                                        serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        localInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                        categoryPurpose.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                                        break;
                                    default:
                                        serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                        localInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                        break;
                                }

                                paymentTypeInformation.AppendChild(serviceLevel);
                                if (localInstrument.HasChildNodes)
                                {
                                    paymentTypeInformation.AppendChild(localInstrument);
                                }
                                if (categoryPurpose.HasChildNodes)
                                {
                                    paymentTypeInformation.AppendChild(categoryPurpose);
                                }
                            }

                            if (paymentKind == "TRFD")
                            {
                                XmlElement serviceLevel = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement localInstrument = sepaXmlDoc.CreateElement("LclInstrm");
                                XmlElement categoryPurpose = sepaXmlDoc.CreateElement("CtgyPurp");
                                // For TRFD, Kanal alone selects the codes. CHAPS and URGP give
                                // SDVA, and the listed giro and reference channels give NURG. SAL
                                // gives NURG with category purpose SALA, and ITC gives SDVA with
                                // INTC. Unlisted Kanal values, including the isASD codes and an
                                // empty Kanal, fall to the default branch.
                                switch (node["Kanal"].InnerText)
                                {
                                    case "CHAPS":
                                        serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        break;
                                    case "POCR":
                                    case "BOCR":
                                    case "PLUS":
                                    case "BANK":
                                    case "SHORT":
                                    case "OCR":
                                    case "REF":
                                    case "KID":
                                        serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                        break;
                                    case "SAL":
                                        serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                        categoryPurpose.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SALA"));
                                        break;
                                    case "ITC":
                                        serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        categoryPurpose.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                                        break;
                                    case "URGP":
                                        serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        break;
                                    default:
                                        // For an isASD Kanal, InstrPrty NORM goes straight into
                                        // PmtTpInf here. SvcLvl is only appended after the switch,
                                        // so InstrPrty stays first. The local instrument is the
                                        // proprietary code DO rather than a Cd.
                                        if (isASD)
                                        {
                                            paymentTypeInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                                            serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                            localInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "DO"));
                                        }
                                        else
                                        {
                                            serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                            // In the non-ASD default branch, a LclInstrm code is
                                            // added only when Kanal is non-empty and Kanal2 is not
                                            // GB. For example, Kanal XYZ with Kanal2 DK gives NURG
                                            // plus ONCL, while an empty Kanal gives NURG alone.
                                            if (node["Kanal"].InnerText != null && node["Kanal"].InnerText != "" && !isASD && node["Kanal2"].InnerText != "GB")
                                            {

                                                if (node["Kanal"].InnerText == "URGP")
                                                {
                                                    localInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                                }
                                                else
                                                {
                                                    localInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                                }
                                            }
                                        }
                                        break;
                                }

                                paymentTypeInformation.AppendChild(serviceLevel);
                                if (localInstrument.HasChildNodes)
                                {
                                    paymentTypeInformation.AppendChild(localInstrument);
                                }
                                if (categoryPurpose.HasChildNodes)
                                {
                                    paymentTypeInformation.AppendChild(categoryPurpose);
                                }
                            }

                            paymentInformation.AppendChild(paymentTypeInformation);
                            // ReqdExctnDt comes from Betalingsdato through CommonTools.FormatDate
                            // and follows PmtTpInf, as the pain.001 sequence requires.
                            paymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(node["Betalingsdato"].InnerText)));
                        }
                        catch (Exception ex)
                        {
                            // Each section's handler receives the Betaling being converted, so a
                            // report can point at the failing payment. The rethrow then ends the
                            // whole conversion.
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, myNode);
                            throw ex;
                        }

                        //Debitor information
                        try
                        {
                            // Dbtr always carries Nm and PstlAdr/Ctry, so Firmanavn and
                            // Afsenderlandekode must exist even if empty. A filled
                            // Bankaftalenummer becomes OrgId/Othr/Id with scheme CUST, the same
                            // shape as the initiating party identification.
                            XmlElement debitor = sepaXmlDoc.CreateElement("Dbtr");
                            debitor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Firmanavn"].InnerText));
                            XmlElement postalAddress = sepaXmlDoc.CreateElement("PstlAdr");
                            postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Afsenderlandekode"].InnerText));
                            debitor.AppendChild(postalAddress);
                            if (node["Bankaftalenummer"].InnerText != "")
                            {
                                XmlElement id = sepaXmlDoc.CreateElement("Id");
                                XmlElement organizationId = sepaXmlDoc.CreateElement("OrgId");
                                XmlElement other = sepaXmlDoc.CreateElement("Othr");
                                id.AppendChild(organizationId);
                                other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Bankaftalenummer"].InnerText));
                                XmlElement schmeName = sepaXmlDoc.CreateElement("SchmeNm");
                                schmeName.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                                other.AppendChild(schmeName);
                                organizationId.AppendChild(other);
                                debitor.AppendChild(id);
                            }
                            paymentInformation.AppendChild(debitor);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, myNode);
                            throw ex;
                        }

                        //Debitor account information
                        try
                        {
                            XmlElement debitorAcc = sepaXmlDoc.CreateElement("DbtrAcct");
                            XmlElement prefix = sepaXmlDoc.CreateElement("Id");
                            // An empty Afsenderbankiban switches to a BBAN built from
                            // Afsenderbankregnr and Afsenderbankkontonr joined without separator;
                            // for example, 1234 and 0001234567 give 12340001234567. The
                            // Afsenderbankiban element itself must still exist.
                            if (node["Afsenderbankiban"].InnerText == "")
                            {
                                XmlElement other = sepaXmlDoc.CreateElement("Othr");
                                other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Afsenderbankregnr"].InnerText + node["Afsenderbankkontonr"].InnerText));
                                XmlElement schmeName = sepaXmlDoc.CreateElement("SchmeNm");
                                schmeName.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                other.AppendChild(schmeName);
                                prefix.AppendChild(other);
                            }
                            else
                            {
                                prefix.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["Afsenderbankiban"].InnerText));
                            }

                            debitorAcc.AppendChild(prefix);
                            // The account currency follows Id, as pain.001 orders it.
                            // Afsenderbankvaluta is written even when empty.
                            debitorAcc.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", node["Afsenderbankvaluta"].InnerText));
                            paymentInformation.AppendChild(debitorAcc);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, myNode);
                            throw ex;
                        }

                        //Debitor agent information
                        try
                        {
                            // DbtrAgt always gets a BIC and a country, both written even when the
                            // source fields are empty.
                            XmlElement financialInstitution = sepaXmlDoc.CreateElement("DbtrAgt");
                            XmlElement debitorId = sepaXmlDoc.CreateElement("FinInstnId");
                            debitorId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Afsenderbankswift"].InnerText));
                            XmlElement postalAddress = sepaXmlDoc.CreateElement("PstlAdr");
                            postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Afsenderbanklandekode"].InnerText));
                            debitorId.AppendChild(postalAddress);
                            financialInstitution.AppendChild(debitorId);
                            paymentInformation.AppendChild(financialInstitution);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, myNode);
                            throw ex;
                        }

                        //Credit transfer transaction information
                        creditTransferTransactionInformation = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        try
                        {
                            // ChrgBr belongs to PmtInf, not to the transaction. It is appended
                            // after DbtrAgt only when Omkostningskode1 is filled, and it serves as
                            // the insertion point for UltmtDbtr further down.
                            if (node["Omkostningskode1"].InnerText != "")
                            {
                                paymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", node["Omkostningskode1"].InnerText));
                            }
                            XmlElement id = sepaXmlDoc.CreateElement("PmtId");
                            // InstrId is optional and comes from Afsenderreference. EndToEndId is
                            // always written.
                            if (node["Afsenderreference"].InnerText != "")
                            {
                                id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", node["Afsenderreference"].InnerText));
                            }
                            id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", node["UnikRegnskabsKode"].InnerText + node["TekniskReference"].InnerText));
                            creditTransferTransactionInformation.AppendChild(id);

                            XmlElement amount = sepaXmlDoc.CreateElement("Amt");
                            XmlElement instdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                            // The InstdAmt text comes from CommonTools.GetAmount applied to Belob,
                            // and Valutakode becomes the Ccy attribute. Both Belob and Valutakode
                            // must exist.
                            instdAmt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
                            instdAmt.SetAttribute("Ccy", node["Valutakode"].InnerText);
                            amount.AppendChild(instdAmt);
                            creditTransferTransactionInformation.AppendChild(amount);
                            // CHK adds a cheque instruction of type BCHQ. For Kanal CASH nothing
                            // more is added. Any other Kanal becomes the delivery method code, a
                            // filled Kanal2 becomes FrmsCd, and PUDB with a DK sender bank adds
                            // PrtLctn from Afsenderbankregnr.
                            if (paymentKind == "CHK")
                            {
                                XmlElement chequeInstruction = sepaXmlDoc.CreateElement("ChqInstr");
                                chequeInstruction.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                                if (node["Kanal"].InnerText != "CASH")
                                {
                                    XmlElement deliveryMethod = sepaXmlDoc.CreateElement("DlvryMtd");
                                    deliveryMethod.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Kanal"].InnerText));
                                    chequeInstruction.AppendChild(deliveryMethod);
                                    if (node["Kanal2"].InnerText != "")
                                    {
                                        chequeInstruction.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", node["Kanal2"].InnerText));
                                    }
                                    if ((node["Kanal"].InnerText == "PUDB" && node["Afsenderbanklandekode"].InnerText == "DK"))
                                    {
                                        chequeInstruction.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", node["Afsenderbankregnr"].InnerText));
                                    }
                                }
                                creditTransferTransactionInformation.AppendChild(chequeInstruction);
                            }

                            // UltmtDbtr is written for PLUS, or for TRFD with no Kanal and Kanal2
                            // NO, and only when Afsender1 is filled. It is put into PmtInf ahead
                            // of ChrgBr; PmtInf receives CdtTrfTxInf only at the end.
                            if (node["Kanal"].InnerText == "PLUS" || ((node["Kanal"].InnerText == "") && node["Kanal2"].InnerText == "NO" && paymentKind == "TRFD"))
                            {
                                if (node["Afsender1"].InnerText != "")
                                {
                                    XmlElement ultimateDebitor = sepaXmlDoc.CreateElement("UltmtDbtr");
                                    ultimateDebitor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Afsender1"].InnerText));
                                    XmlElement postalAddress = sepaXmlDoc.CreateElement("PstlAdr");
                                    // StrtNm and BldgNb start empty and are filled by
                                    // CommonTools.SplitAddress from Afsender3 through the ref
                                    // parameters. Without Afsender3 both are omitted, while PstCd,
                                    // TwnNm and Ctry are still written, possibly empty.
                                    if (node["Afsender3"].InnerText != "")
                                    {
                                        XmlElement strt = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                        XmlElement bldng = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");

                                        CommonTools.SplitAddress(node["Afsender3"].InnerText, ref strt, ref bldng);

                                        postalAddress.AppendChild(strt);
                                        postalAddress.AppendChild(bldng);
                                    }
                                    postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", node["Afsenderpostnr"].InnerText));
                                    postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", node["Afsenderby"].InnerText));
                                    postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Afsenderlandekode"].InnerText));
                                    ultimateDebitor.AppendChild(postalAddress);
                                    // InsertBefore with a null reference node appends at the end.
                                    // So without ChrgBr, UltmtDbtr lands right after DbtrAgt; with
                                    // ChrgBr, it lands just before it. Either way it precedes
                                    // ChrgBr.
                                    paymentInformation.InsertBefore(ultimateDebitor, paymentInformation["ChrgBr"]);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, myNode);
                            throw ex;
                        }

                        //Creditor agent information
                        try
                        {
                            XmlElement financialInstitution = sepaXmlDoc.CreateElement("CdtrAgt");
                            XmlElement financialInstitutionIdentity = sepaXmlDoc.CreateElement("FinInstnId");
                            // BACS and CHAPS always identify the creditor bank by clearing system
                            // code and member id, whatever the payment kind.
                            if (node["Kanal"].InnerText == "BACS" || node["Kanal"].InnerText == "CHAPS")
                            {
                                XmlElement clearingSystemMemberIdentification = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                XmlElement clearingSystemIdentification = sepaXmlDoc.CreateElement("ClrSysId");
                                clearingSystemIdentification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Modtagerbankkode"].InnerText));
                                clearingSystemMemberIdentification.AppendChild(clearingSystemIdentification);
                                clearingSystemMemberIdentification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", node["Modtagerbanknummer"].InnerText));
                                financialInstitutionIdentity.AppendChild(clearingSystemMemberIdentification);
                            }
                            else if (paymentKind != "CHK"
                                && node["Kanal"].InnerText != "BOCR"
                                && node["Kanal"].InnerText != "POCR"
                                && (node["Modtagerbankswift"].InnerText != "" || node["Modtagerbanknummer"].InnerText != ""))
                            {
                                // Other channels get agent data only outside CHK, BOCR and POCR,
                                // and only when a BIC or bank number is present. ASD payments skip
                                // the BIC and clearing data. Otherwise a BIC wins over a clearing
                                // member id.
                                if (!isASD)
                                {
                                    if (node["Modtagerbankswift"].InnerText != "")
                                    {
                                        financialInstitutionIdentity.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Modtagerbankswift"].InnerText));
                                    }
                                    else if (node["Modtagerbanknummer"].InnerText != "")
                                    {
                                        XmlElement clearingSystemMemberIdentification = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                        XmlElement clearingSystemIdentification = sepaXmlDoc.CreateElement("ClrSysId");
                                        clearingSystemIdentification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Modtagerbankkode"].InnerText));
                                        clearingSystemMemberIdentification.AppendChild(clearingSystemIdentification);
                                        clearingSystemMemberIdentification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", node["Modtagerbanknummer"].InnerText));
                                        financialInstitutionIdentity.AppendChild(clearingSystemMemberIdentification);
                                    }
                                }
                                // The bank country is added for every kind except TRFD. For TRFD
                                // it is added only with ASD or Kanal2 GB; for example, a non-ASD
                                // TRFD with Kanal2 DK gets no PstlAdr here.
                                if ((paymentKind != "TRFD") || isASD || node["Kanal2"].InnerText == "GB")
                                {
                                    XmlElement postalAddress = sepaXmlDoc.CreateElement("PstlAdr");
                                    if (node["Modtagerbanklandekode"].InnerText != "" && node["Modtagerbanklandekode"].InnerText != null)
                                    {
                                        postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerbanklandekode"].InnerText));
                                    }

                                    if (postalAddress.HasChildNodes)
                                    {
                                        financialInstitutionIdentity.AppendChild(postalAddress);
                                    }
                                }
                            }

                            // An empty FinInstnId and an empty CdtrAgt are dropped. BOCR payments,
                            // and payments without any bank data, therefore carry no CdtrAgt at
                            // all.
                            if (financialInstitutionIdentity.HasChildNodes)
                            {
                                financialInstitution.AppendChild(financialInstitutionIdentity);
                            }
                            if (financialInstitution.HasChildNodes)
                            {
                                creditTransferTransactionInformation.AppendChild(financialInstitution);
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, myNode);
                            throw ex;
                        }

                        //Creditor information
                        try
                        {
                            // Cdtr always gets Nm from Modtagernavn. The postal address layout
                            // depends on the payment kind, and the address is appended only if it
                            // received at least one child.
                            XmlElement creditorInformation = sepaXmlDoc.CreateElement("Cdtr");
                            creditorInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Modtagernavn"].InnerText));
                            XmlElement postalAddress = sepaXmlDoc.CreateElement("PstlAdr");
                            if (paymentKind == "TRFD")
                            {
                                // TRFD uses the structured form: SplitAddress fills StrtNm and
                                // BldgNb from Modtageradresse. PstCd and TwnNm are written only
                                // inside this branch, so postcode and town are dropped when there
                                // is no address. Ctry is added independently of the address.
                                if (node["Modtageradresse"] != null && !String.IsNullOrEmpty(node["Modtageradresse"].InnerText))
                                {
                                    XmlElement strt = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                    XmlElement bldng = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");

                                    CommonTools.SplitAddress(node["Modtageradresse"].InnerText, ref strt, ref bldng);

                                    postalAddress.AppendChild(strt);
                                    postalAddress.AppendChild(bldng);

                                    if (node["Modtagerpostnr"] != null && !String.IsNullOrEmpty(node["Modtagerpostnr"].InnerText))
                                    {
                                        postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", node["Modtagerpostnr"].InnerText));
                                    }
                                    if (node["Modtagerby"] != null && !String.IsNullOrEmpty(node["Modtagerby"].InnerText))
                                    {
                                        postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", node["Modtagerby"].InnerText));
                                    }
                                }

                                if (node["Modtagerlandekode"] != null && node["Modtagerlandekode"].InnerText != "")
                                {
                                    postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
                                }
                            }
                            else if (paymentKind == "TRFI")
                            {
                                if (node["Modtagerlandekode"] != null && node["Modtagerlandekode"].InnerText != "")
                                {
                                    postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
                                }
                                // TRFI packs both address fields into one AdrLine, each padded to
                                // 35 characters; for example, Main Street 1 and Floor 2 give a
                                // 70-character line. A second AdrLine joins postcode, a space and
                                // town. A postcode without a town therefore keeps a trailing
                                // space.
                                string Adressebopr = "";

                                if (node["Modtageradresse"] != null && node["Modtageradresse"].InnerText != "")
                                {
                                    Adressebopr = node["Modtageradresse"].InnerText.PadRight(35, ' ');
                                }
                                if (node["Modtageradresse2"] != null && node["Modtageradresse2"].InnerText != "")
                                {
                                    Adressebopr += node["Modtageradresse2"].InnerText.PadRight(35, ' ');
                                }
                                if (Adressebopr != "")
                                {
                                    postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", Adressebopr));
                                }
                                Adressebopr = "";
                                if (node["Modtagerpostnr"] != null && node["Modtagerpostnr"].InnerText != "")
                                {
                                    Adressebopr = node["Modtagerpostnr"].InnerText + " ";
                                }
                                if (node["Modtagerby"] != null && node["Modtagerby"].InnerText != "")
                                {
                                    Adressebopr += node["Modtagerby"].InnerText;
                                }

                                if (Adressebopr != "")
                                {
                                    postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", Adressebopr));
                                }
                            }
                            else
                            {
                                // SEPA, CHK and other kinds write Ctry and then up to three
                                // separate AdrLine elements, for address, postcode and town, each
                                // only when filled.
                                if (node["Modtagerlandekode"] != null && !String.IsNullOrEmpty(node["Modtagerlandekode"].InnerText))
                                {
                                    postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
                                }
                                if (node["Modtageradresse"] != null && node["Modtageradresse"].InnerText != "")
                                {
                                    postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtageradresse"].InnerText));
                                }
                                if (node["Modtagerpostnr"] != null && node["Modtagerpostnr"].InnerText != "")
                                {
                                    postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtagerpostnr"].InnerText));
                                }
                                if (node["Modtagerby"] != null && node["Modtagerby"].InnerText != "")
                                {
                                    postalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtagerby"].InnerText));
                                }
                            }
                            if (postalAddress.HasChildNodes)
                            {
                                creditorInformation.AppendChild(postalAddress);
                            }
                            creditTransferTransactionInformation.AppendChild(creditorInformation);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, myNode);
                            throw ex;
                        }

                        //Creditor account information
                        try
                        {
                            // Cheques get no creditor account. Every other kind gets exactly one
                            // CdtrAcct, in one of the two forms below.
                            if (paymentKind != "CHK")
                            {
                                // ASD, giro and PLUS payments identify the creditor by
                                // Kreditornummer under Othr. The scheme is BBAN for PLUS and POCR,
                                // proprietary BGNR for BOCR and BANK, and proprietary OCR for the
                                // remaining cases, which are the isASD codes.
                                if (isASD | isGiro | node["Kanal"].InnerText == "PLUS")
                                {
                                    XmlElement creditorAccount = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement accountId = sepaXmlDoc.CreateElement("Id");
                                    XmlElement other = sepaXmlDoc.CreateElement("Othr");
                                    other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Kreditornummer"].InnerText));
                                    accountId.AppendChild(other);
                                    XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    switch (node["Kanal"].InnerText)
                                    {
                                        case "PLUS":
                                        case "POCR":
                                            schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                            break;
                                        case "BOCR":
                                        case "BANK":
                                            schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                                            break;
                                        default:
                                            schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                            break;
                                    }

                                    // schmeNm is added to other after other is already inside
                                    // accountId. The DOM holds node references, so it still ends
                                    // up in the output.
                                    other.AppendChild(schmeNm);
                                    creditorAccount.AppendChild(accountId);
                                    creditTransferTransactionInformation.AppendChild(creditorAccount);
                                }
                                else
                                {
                                    XmlElement creditorAccount = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement accountId = sepaXmlDoc.CreateElement("Id");
                                    // Other channels use the creditor IBAN when filled. Otherwise
                                    // they use a BBAN of Modtagerbankregnr and Modtagerbankkontonr
                                    // joined without separator.
                                    if ((node["ModtagerbankIBAN"].InnerText != ""))
                                    {
                                        accountId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["ModtagerbankIBAN"].InnerText));
                                    }
                                    else
                                    {
                                        XmlElement other = sepaXmlDoc.CreateElement("Othr");
                                        other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagerbankregnr"].InnerText + node["Modtagerbankkontonr"].InnerText));
                                        accountId.AppendChild(other);
                                        XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                        schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                        other.AppendChild(schmeNm);
                                    }
                                    creditorAccount.AppendChild(accountId);
                                    creditTransferTransactionInformation.AppendChild(creditorAccount);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, myNode);
                            throw ex;
                        }

                        //Purpose and regulatory reporting
                        try
                        {
                            // Purp carries Modtagerreference as a proprietary code, but only when
                            // Kanal2 is empty.
                            if (node["Kanal2"].InnerText == "" && node["Modtagerreference"].InnerText != "")
                            {
                                XmlElement purpose = sepaXmlDoc.CreateElement("Purp");
                                purpose.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", node["Modtagerreference"].InnerText));
                                creditTransferTransactionInformation.AppendChild(purpose);
                            }
                            // RgltryRptg is written only when Kategorikode is filled. Inside Dtls,
                            // the bank country comes before Cd and the optional Inf, matching the
                            // order the structure expects.
                            if (node["Kategorikode"] != null && node["Kategorikode"].InnerText != "")
                            {
                                XmlElement regulatoryReporting = sepaXmlDoc.CreateElement("RgltryRptg");
                                XmlElement details = sepaXmlDoc.CreateElement("Dtls");
                                if (node["Modtagerbanklandekode"].InnerText != "" && node["Modtagerbanklandekode"] != null)
                                {
                                    details.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerbanklandekode"].InnerText));
                                }
                                details.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Kategorikode"].InnerText));
                                if (node["Kategoribeskrivelse"] != null && node["Kategoribeskrivelse"].InnerText != "")
                                {
                                    details.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", node["Kategoribeskrivelse"].InnerText));
                                }
                                regulatoryReporting.AppendChild(details);
                                creditTransferTransactionInformation.AppendChild(regulatoryReporting);
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerPurposeCode(usedChannel, ex, myNode);
                            throw ex;
                        }

                        //Remittance information
                        try
                        {
                            XmlElement remittanceInformation = sepaXmlDoc.CreateElement("RmtInf");
                            // Advisering must exist on every payment, and its Tekst children are
                            // the advice lines. With no Tekst, no Ustrd is written, although the
                            // structured parts below can still fill RmtInf.
                            XmlNodeList adviceInformation = node["Advisering"].SelectNodes("Tekst");
                            if (adviceInformation.Count > 0)
                            {
                                int setFirstElement = 1;
                                // The two numbers passed to CommonTools.BuildAdviceLines, and the
                                // element name Ustrd or Strd, vary with kind and channel. The
                                // lines themselves are laid out inside that helper.
                                switch (paymentKind)
                                {
                                    case "TRFI":
                                    case "SEPA":
                                        // TRFI with Kanal2 FI passes 1 and 105. Other TRFI
                                        // payments and all SEPA payments pass 1 and 140.
                                        if (paymentKind == "TRFI" && node["Kanal2"].InnerText == "FI")
                                        {
                                            CommonTools.BuildAdviceLines(1, 105, "Ustrd", adviceInformation, ref remittanceInformation, ref sepaXmlDoc);
                                        }
                                        else
                                        {
                                            CommonTools.BuildAdviceLines(1, 140, "Ustrd", adviceInformation, ref remittanceInformation, ref sepaXmlDoc);
                                        }
                                        break;
                                    case "TRFD":
                                        // TRFD without Kanal2 and not ASD passes 10 and 140. The
                                        // remaining TRFD cases branch on Kanal and Kanal2 below.
                                        if (node["Kanal2"].InnerText == "" && !isASD)
                                        {
                                            CommonTools.BuildAdviceLines(10, 140, "Ustrd", adviceInformation, ref remittanceInformation, ref sepaXmlDoc);
                                        }
                                        else
                                        {
                                            // BANK, PLUS, or an empty Kanal with Kanal2 NO, pass 5
                                            // and 70.
                                            if (node["Kanal"].InnerText == "BANK" || node["Kanal"].InnerText == "PLUS" || (node["Kanal"].InnerText == "" && node["Kanal2"].InnerText == "NO"))
                                            {
                                                CommonTools.BuildAdviceLines(5, 70, "Ustrd", adviceInformation, ref remittanceInformation, ref sepaXmlDoc);
                                            }
                                            else if (node["Kanal"].InnerText == "CHAPS" || node["Kanal"].InnerText == "ITC" || (node["Kanal"].InnerText == "" && node["Kanal2"].InnerText == "FI"))
                                            {
                                                CommonTools.BuildAdviceLines(1, 140, "Ustrd", adviceInformation, ref remittanceInformation, ref sepaXmlDoc);
                                            }
                                            else if (node["Kanal"].InnerText == "OCR")
                                            {
                                                // OCR and KID pass the element name Strd, with 20
                                                // and 25 respectively. BACS passes Ustrd with 1 and
                                                // 18.
                                                CommonTools.BuildAdviceLines(1, 20, "Strd", adviceInformation, ref remittanceInformation, ref sepaXmlDoc);
                                            }
                                            else if (node["Kanal"].InnerText == "KID")
                                            {
                                                CommonTools.BuildAdviceLines(1, 25, "Strd", adviceInformation, ref remittanceInformation, ref sepaXmlDoc);
                                            }
                                            else if (node["Kanal"].InnerText == "BACS")
                                            {
                                                CommonTools.BuildAdviceLines(1, 18, "Ustrd", adviceInformation, ref remittanceInformation, ref sepaXmlDoc);
                                            }
                                            else
                                            {
                                                // The remaining TRFD channels write each line as its
                                                // own Ustrd. An empty line becomes a single dot,
                                                // except the last line, which is skipped when empty;
                                                // setFirstElement counts lines from 1 for that test.
                                                // For example, lines A, empty, empty give Ustrd A,
                                                // then Ustrd ., and nothing for the third.
                                                foreach (XmlNode adviceLine in adviceInformation)
                                                {
                                                    if (!String.IsNullOrEmpty(adviceLine.InnerText))
                                                    {
                                                        remittanceInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", adviceLine.InnerText));
                                                    }
                                                    else if (String.IsNullOrEmpty(adviceLine.InnerText) && setFirstElement < adviceInformation.Count)
                                                    {
                                                        remittanceInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));
                                                    }

                                                    setFirstElement++;
                                                }
                                            }
                                        }
                                        break;
                                    default:
                                        {
                                            // Other kinds, such as CHK, join all lines without
                                            // separator into one Ustrd; for example, Inv 1 and Inv
                                            // 2 give Inv 1Inv 2. This Ustrd is written even when
                                            // every line is empty.
                                            string concatenatedAdvice = "";
                                            foreach (XmlNode line in adviceInformation)
                                            {
                                                concatenatedAdvice += line.InnerText;
                                            }

                                            remittanceInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", concatenatedAdvice));
                                            break;
                                        }
                                }
                            }

                            // A creditor reference block of type SCOR is added for ASD, OCR, BOCR,
                            // POCR and KID channels. It comes after any Ustrd lines built above.
                            if (isASD || node["Kanal"].InnerText == "OCR" || node["Kanal"].InnerText == "BOCR" || node["Kanal"].InnerText == "POCR" || node["Kanal"].InnerText == "KID")
                            {
                                XmlElement structureInformation = sepaXmlDoc.CreateElement("Strd");
                                XmlElement creditorReferenceInformation = sepaXmlDoc.CreateElement("CdtrRefInf");
                                XmlElement textKind = sepaXmlDoc.CreateElement("Tp");
                                XmlElement cdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                                cdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                                textKind.AppendChild(cdOrPrtry);
                                // Issr ISO is added only for references longer than two characters
                                // that start with RF; for example, RF18000123 qualifies but a bare
                                // RF does not. Debitoridentifikation must exist for these
                                // channels.
                                if (node["Debitoridentifikation"].InnerText.Length > 2 && node["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                                {
                                    textKind.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                                }
                                creditorReferenceInformation.AppendChild(textKind);
                                // ASD references are prefixed with the channel code and a slash;
                                // for example, Kanal 71 with 123456 gives 71/123456. The other
                                // channels use the identification alone.
                                if (isASD)
                                {
                                    creditorReferenceInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", node["Kanal"].InnerText + "/" + node["Debitoridentifikation"].InnerText));
                                }
                                else
                                {
                                    creditorReferenceInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", node["Debitoridentifikation"].InnerText));
                                }
                                structureInformation.AppendChild(creditorReferenceInformation);
                                remittanceInformation.AppendChild(structureInformation);
                            }
                            // Kanal REF with Kanal2 FI adds a referred document of type CINV.
                            // Dokumentreference becomes the number, and Dokumentdato, through
                            // FormatDate, becomes the related date; both fields must exist in that
                            // case.
                            if (node["Kanal"].InnerText == "REF" && node["Kanal2"].InnerText == "FI")
                            {
                                XmlElement structureInformation = sepaXmlDoc.CreateElement("Strd");
                                XmlElement referredDocument = sepaXmlDoc.CreateElement("RfrdDocInf");
                                XmlElement textKind = sepaXmlDoc.CreateElement("Tp");
                                XmlElement cdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                                cdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CINV"));
                                textKind.AppendChild(cdOrPrtry);
                                referredDocument.AppendChild(textKind);
                                referredDocument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", node["Dokumentreference"].InnerText));
                                referredDocument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RltdDt", CommonTools.FormatDate(node["Dokumentdato"].InnerText)));
                                structureInformation.AppendChild(referredDocument);
                                remittanceInformation.AppendChild(structureInformation);
                            }
                            // An empty RmtInf is omitted rather than written without children.
                            if (remittanceInformation.HasChildNodes)
                            {
                                creditTransferTransactionInformation.AppendChild(remittanceInformation);
                            }
                            // Only now is CdtTrfTxInf attached, after ChrgBr and UltmtDbtr, which
                            // makes it the last child of PmtInf.
                            paymentInformation.AppendChild(creditTransferTransactionInformation);
                            customerCreditTransfer.AppendChild(paymentInformation);
                            // Appending a node that is already the root's child moves it rather
                            // than copying it. After the first payment, this still leaves a single
                            // CstmrCdtTrfInitn under Document.
                            rootNode.AppendChild(customerCreditTransfer);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, myNode);
                            throw ex;
                        }
                        var paymentType = myNode.SelectSingleNode("Betalingsmetode").InnerText != "" && myNode.SelectSingleNode("Betalingsmetode") != null ? myNode.SelectSingleNode("Betalingsmetode").InnerText : "";
                        endtime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // A Payment log entry is added only after the whole PmtInf has been built.
                        // Start and end times are then cleared for the next payment.
                        query = DBConnection.GenerateColumnValuesForTransactionLog(query, msgId, EnumTransactionType.Main(TransactionType.Payment), usedChannel, starttime, endtime, myNode);
                        endtime = "";
                        starttime = "";
                    }

                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // The accumulated log for the header and all payments is executed in one call,
                    // after the reload. A failure anywhere before this point means no log entry is
                    // written at all.
                    DBConnection.ExecuteTransactionFromString(query);
                }
                catch (Exception)
                {
                    // throw without an operand rethrows the same exception with its stack trace
                    // intact. For section failures, the section handlers have already run by this
                    // point.
                    throw;
                }
            }

            // true is also returned when there were no Betaling elements and nothing was built.
            return true;
        }

        /// <summary>
        /// Gets the current version from the converter.
        /// </summary>
        /// <param name="resultXml">Result XML used by Dalrodex to manage channel versions.</param>
        public Boolean Version(ref XmlDocument resultXml)
        {
            // Replaces any content of resultXml with a fixed result element holding one version
            // element with the converter's version text. resultXml must already exist, and the
            // method always returns true.
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");

            return true;
        }
    }
}
