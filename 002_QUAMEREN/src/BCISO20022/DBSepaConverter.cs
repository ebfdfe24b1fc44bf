/*
 * Converts between ISO 20022 XML and a flat internal XML format in both directions.
 * ConvertAccountStatement reads a camt.053.001.02 document and writes a result tree with one
 * Kontoudtog per statement and one Postering per entry. ConvertPayment takes Betaling nodes and
 * builds a pain.001.001.03 document with one group header and one PmtInf block per payment. While
 * it does this it collects transaction-log rows through DBConnection, and it sends any failure to
 * a section-specific CustomExceptionHandler method before rethrowing. Version writes a fixed
 * version string. The class keeps no fields, so each call works only on its own arguments.
 */
using System;
using System.Xml;
using System.Reflection;
using System.ComponentModel.Composition;
using Microsoft.VisualBasic;
using QUAMEREN;

namespace BCISO20022
{
    /// <summary>
    /// Exported through MEF as an IXmlConverter whose Channel metadata is BCISO20022, so a host
    /// that composes converters can select it by that channel. The Description and Bank metadata
    /// are empty strings.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "BCISO20022")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public class DBSepaConverter : IXmlConverter
    {
        /// <summary>
        /// Maps a camt.053 statement file onto the flat result format. resultXml must already be a
        /// non-null document because its content is replaced through LoadXml. The method returns
        /// true whenever it finishes, and any problem with the input shows up as an exception.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml) {
            // Only the camt.053.001.02 namespace is accepted on the root element. Any other
            // version, or a document with no namespace, stops here with a message that includes
            // the namespace actually found.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
            {
                throw new Exception(String.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));
            }

            // camt elements live in a default namespace, so XPath only matches them through a
            // bound prefix. Every query below uses x: for that reason, and a query without the
            // prefix would find nothing.
            XmlNamespaceManager ns = new XmlNamespaceManager(accXml.NameTable);
            ns.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");

            // Discards whatever resultXml held before and leaves an empty result root that each
            // statement is appended under.
            resultXml.LoadXml("<result></result>");
            // Passed as the namespace URI argument of CreateNode, so every output element is
            // created with no namespace.
            string prefix = "";
            XmlNode rNode, eNode;

            // The descendant search returns the first MsgId in document order. If the file has
            // none, messageId stays empty and every statement gets an empty MessageId element.
            XmlNode tNode = accXml.SelectSingleNode(".//x:MsgId", ns);
            string messageId = string.Empty;

            if (tNode != null)
            {
                messageId = tNode.InnerText;
            }

            // Statements are found by the qualified element name Stmt. Each lookup inside a
            // statement then uses the x prefix bound to the camt namespace.
            foreach (XmlNode stmtNode in accXml.GetElementsByTagName("Stmt"))
            {
                // rNode is reset to the result root on every pass, so each Kontoudtog becomes a
                // sibling under result rather than nesting inside the previous statement.
                rNode = resultXml.DocumentElement;

                eNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", prefix);
                rNode.AppendChild(eNode);
                rNode = eNode;

                eNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", prefix);
                // CreDtTm is required. A statement without it makes SelectSingleNode return null,
                // and reading InnerText then throws, which ends the whole conversion.
                eNode.InnerText = CommonTools.FormatAccDate(stmtNode.SelectSingleNode("x:CreDtTm", ns).InnerText);
                rNode.AppendChild(eNode);

                // Written as an empty element. The output keeps the same child sequence whether or
                // not the input has a registration number.
                eNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", prefix);
                rNode.AppendChild(eNode);

                eNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", prefix);
                // Kontonummer is filled from the IBAN only. An account identified another way
                // leaves this element empty, while HeaderIBAN below can still pick up the other
                // id.
                if (stmtNode.SelectSingleNode("x:Acct/x:Id/x:IBAN", ns) != null) {
                    eNode.InnerText = stmtNode.SelectSingleNode("x:Acct/x:Id/x:IBAN", ns).InnerText;
                }
                rNode.AppendChild(eNode);

                eNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", prefix);
                // The opening balance is the Bal whose type code is OPBD. Its sign comes from
                // CdtDbtInd and its decimal point becomes a comma. For example, Amt 1234.50 with
                // CRDT gives +1234,50, and with DBIT gives -1234,50. Any indicator other than CRDT
                // is written as negative. Without an OPBD balance the element stays empty.
                if (stmtNode.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", ns) != null) {
                    if (stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", ns).SelectSingleNode("x:CdtDbtInd", ns).InnerText == "CRDT") {
                        eNode.InnerText = "+" + stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    } else {
                        eNode.InnerText = "-" + stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                }
                rNode.AppendChild(eNode);

                eNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", prefix);
                // Same rule as the opening balance, applied to the CLBD closing balance. For
                // example, 980.00 with DBIT gives -980,00.
                if (stmtNode.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", ns) != null) {
                    if (stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", ns).SelectSingleNode("x:CdtDbtInd", ns).InnerText == "CRDT") {
                        eNode.InnerText = "+" + stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    } else {
                        eNode.InnerText = "-" + stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                }
                rNode.AppendChild(eNode);

                eNode = resultXml.CreateNode(XmlNodeType.Element, "MessageId", prefix);
                // The single message id read before the loop is repeated in every statement.
                eNode.InnerText = messageId;
                rNode.AppendChild(eNode);

                eNode = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", prefix);
                XmlNode accNode = stmtNode.SelectSingleNode("x:Acct", ns);
                accNode = accNode.SelectSingleNode("x:Id/x:Othr/x:Id", ns);
                if (accNode != null) {
                    eNode.InnerText = accNode.InnerText;
                } else {
                    accNode = stmtNode.SelectSingleNode("x:Acct", ns);
                    accNode = accNode.SelectSingleNode("x:Id/x:IBAN", ns);
                    if (accNode != null) {
                        eNode.InnerText = accNode.InnerText;
                    }
                }
                rNode.AppendChild(eNode);

                XmlNode entryNode;
                // rNode now points at this statement's Kontoudtog, so every Postering is appended
                // inside it. Only Ntry elements that are direct children of the statement are
                // visited.
                foreach (XmlNode detailNode in stmtNode.SelectNodes("x:Ntry", ns))
                {
                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", prefix);
                    rNode.AppendChild(eNode);
                    entryNode = eNode;

                    // The type text joins the domain code, family code and sub-family code with no
                    // separator, skipping any part that is absent. For example, PMNT, RCDT and
                    // ESCT give PMNTRCDTESCT. If all three are missing the element is empty.
                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", prefix);
                    entryNode.AppendChild(eNode);
                    var posteringstype = "";
                    if (detailNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", ns) != null) {
                        posteringstype += detailNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", ns).InnerText;
                    }
                    if (detailNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", ns) != null) {
                        posteringstype += detailNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", ns).InnerText;
                    }
                    if (detailNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", ns) != null) {
                        posteringstype += detailNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", ns).InnerText;
                    }
                    eNode.InnerText = posteringstype;


                    // The booking date prefers a full date-time over a plain date. Both pass
                    // through CommonTools.FormatAccDate, and if neither exists the element is left
                    // empty.
                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", prefix);
                    if (detailNode.SelectSingleNode("x:BookgDt/x:DtTm", ns) != null) {
                        eNode.InnerText = CommonTools.FormatAccDate(detailNode.SelectSingleNode("x:BookgDt/x:DtTm", ns).InnerText);
                    } else if (detailNode.SelectSingleNode("x:BookgDt/x:Dt", ns) != null) {
                        eNode.InnerText = CommonTools.FormatAccDate(detailNode.SelectSingleNode("x:BookgDt/x:Dt", ns).InnerText);
                    }
                    entryNode.AppendChild(eNode);

                    // Value date follows the same rule as the booking date: DtTm first, then Dt,
                    // otherwise empty.
                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", prefix);
                    if (detailNode.SelectSingleNode("x:ValDt/x:DtTm", ns) != null) {
                        eNode.InnerText = CommonTools.FormatAccDate(detailNode.SelectSingleNode("x:ValDt/x:DtTm", ns).InnerText);
                    } else if (detailNode.SelectSingleNode("x:ValDt/x:Dt", ns) != null) {
                        eNode.InnerText = CommonTools.FormatAccDate(detailNode.SelectSingleNode("x:ValDt/x:Dt", ns).InnerText);
                    }
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", prefix);
                    // Every entry must have Amt with a Ccy attribute. A missing element or
                    // attribute leads to a null dereference that aborts the conversion.
                    eNode.InnerText = detailNode.SelectSingleNode("x:Amt", ns).Attributes.GetNamedItem("Ccy").InnerText;
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", prefix);

                    // The entry amount gets the same sign and comma treatment as the balances. For
                    // example, 250.75 with DBIT gives -250,75. CdtDbtInd must be present.
                    if (detailNode.SelectSingleNode("x:CdtDbtInd", ns).InnerText == "CRDT")
                    {
                        eNode.InnerText = "+" + detailNode.SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    } else {
                        eNode.InnerText = "-" + detailNode.SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", prefix);
                    // The posting text comes from the proprietary bank transaction code. The ISO
                    // domain code is already used in Posteringstype.
                    if (detailNode.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", ns) != null) {
                        eNode.InnerText = detailNode.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", ns).InnerText;
                    }
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", prefix);
                    // SelectSingleNode returns the first match, so an entry that carries several
                    // TxDtls gives the EndToEndId of the first one only.
                    if (detailNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", ns) != null) {
                        eNode.InnerText = detailNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", ns).InnerText;
                    }
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", prefix);
                    // Bankreference is taken from the additional-information message name id when
                    // present. Otherwise it is left empty.
                    if (detailNode.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", ns) != null) {
                        eNode.InnerText = detailNode.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", ns).InnerText;
                    }
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "IBAN", prefix);
                    // Like EndToEndId, this reads the creditor IBAN of the first TxDtls only. The
                    // debtor account is not used.
                    if (detailNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", ns) != null) {
                        eNode.InnerText = detailNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", ns).InnerText;
                    }
                    entryNode.AppendChild(eNode);

                    // From here to Reftekst6 the elements are written empty. Every Postering
                    // therefore has the same children in the same order, whatever the entry
                    // contained.
                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", prefix);
                    if (detailNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", ns) != null) {
                        eNode.InnerText = detailNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", ns).InnerText;
                    }
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", prefix);
                    entryNode.AppendChild(eNode);

                    eNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", prefix);
                    entryNode.AppendChild(eNode);
                    // entryNode is switched to the new Advisering element, so the Tekst lines
                    // below land inside it rather than beside it.
                    entryNode = eNode;

                    // Every unstructured remittance line under every TxDtls of the entry becomes
                    // one Tekst, in document order. An entry with none leaves Advisering empty.
                    foreach (XmlNode textNode in detailNode.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", ns))
                    {
                        eNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", prefix);
                        eNode.InnerText = textNode.InnerText;
                        entryNode.AppendChild(eNode);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one pain.001.001.03 file from all Betaling nodes and logs the header and each
        /// payment; with no Betaling nodes sepaXmlDoc is left untouched. It returns true unless a
        /// payment fails, in which case the exception is rethrown.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            // Betaling nodes are matched by name at any depth below the root. Their count becomes
            // NbOfTxs, and one PmtInf is produced for each.
            XmlNodeList paymentNodeList;
            XmlNode root = paymentXml.DocumentElement;

            paymentNodeList = paymentXml.GetElementsByTagName("Betaling");

            if (paymentNodeList.Count > 0)
            {
                //BankConnect SEPA Channel uses the ISO20022 BankConnect channel as the foundation for SEPA Files.

                
                /*
                    Initialize header node and content
                */

                sepaXmlDoc = new XmlDocument();
                // The declaration is added first, so it precedes the Document root when the file
                // is serialized.
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "utf-8", ""));
                sepaXmlDoc.PreserveWhitespace = true;


                XmlElement root_Document = sepaXmlDoc.CreateElement("Document");
                root_Document.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // CreateElement("Document") gets no namespace in the DOM. The xmlns attribute only
                // affects serialization, so every child created below is also namespace-less until
                // the reload near the end.
                root_Document.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");


                    /*
                        One group header per file, one payment information block per payment
                    */
                string channel = usedChannel;
                // transString collects the log rows for the header and each payment. Each
                // GenerateColumnValuesForTransactionLog call returns the string that the next call
                // extends.
                string transString = "";
                string previousDate = "";
                string newDate = "";
                // Requires a GrpHdr child on the source root. Without one, indexing into it throws
                // here, before any section handler runs. An empty or missing MsgId gives the
                // fallback text as the id used in log rows.
                string errorId = (root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "") ? root["GrpHdr"]["MsgId"].InnerText : "No message id available";


                // The root is attached before its content exists. CstmrCdtTrfInitn is added under
                // it once the first payment has been assembled.
                sepaXmlDoc.AppendChild(root_Document);
                XmlElement cstmCredTransferInitiation = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                try{
                    // Recorded before the header is built, so the header log row spans the header
                    // construction time.
                    string transStarttimeString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    try
                    {
                        //Start of original group header
                        /*
                            There is only one group header per file. Some information can therefore be grabbed from this level on the source xml document.
                        */
                        XmlElement groupHeader = sepaXmlDoc.CreateElement("GrpHdr");

                        // A supplied message id is reused as-is. Otherwise CommonTools.GetMsgid
                        // provides one, so MsgId is never omitted.
                        if (root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", root["GrpHdr"]["MsgId"].InnerText));
                        } else
                        {
                            groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }

                        groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                        // The TEST authorisation block is added only when Test holds exactly 1.
                        // Any other value, or no Test element, leaves it out.
                        if (root["GrpHdr"]["Test"] != null && root["GrpHdr"]["Test"].InnerText == "1") {
                            XmlElement authNode = sepaXmlDoc.CreateElement("Authstn");
                            authNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "TEST"));
                            groupHeader.AppendChild(authNode);
                        }

                        // The transaction count is the number of Betaling nodes found. For
                        // example, three payments give NbOfTxs 3.
                        groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", paymentNodeList.Count.ToString()));

                        // Nm is optional, but Id/OrgId/Othr is always written. Othr holds Id only
                        // when InitgPtyId is non-empty, and it always ends with SchmeNm code BANK,
                        // so Id comes before SchmeNm.
                        XmlElement initiatingParty = sepaXmlDoc.CreateElement("InitgPty");
                        if (root["GrpHdr"]["InitgPtyNm"] != null && root["GrpHdr"]["InitgPtyNm"].InnerText != "") {
                            initiatingParty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", root["GrpHdr"]["InitgPtyNm"].InnerText));
                        }
                        XmlElement idNode = sepaXmlDoc.CreateElement("Id");
                        initiatingParty.AppendChild(idNode);

                        XmlElement orgIdNode = sepaXmlDoc.CreateElement("OrgId");
                        idNode.AppendChild(orgIdNode);

                        XmlElement orgIdNodeOthr = sepaXmlDoc.CreateElement("Othr");
                        if (root["GrpHdr"]["InitgPtyId"] != null && root["GrpHdr"]["InitgPtyId"].InnerText != "") {
                            orgIdNodeOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", root["GrpHdr"]["InitgPtyId"].InnerText));
                        }
                        orgIdNode.AppendChild(orgIdNodeOthr);

                        XmlElement orgIdNodeOthrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                        orgIdNodeOthrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                        orgIdNodeOthr.AppendChild(orgIdNodeOthrSchmeNm);

                        groupHeader.AppendChild(initiatingParty);
                        cstmCredTransferInitiation.AppendChild(groupHeader);
                        newDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        var firstPaymentMethod = (root["Betaling"]["Betalingsmetode"].InnerText != "" && root["Betaling"]["Betalingsmetode"] != null) ? root["Betaling"]["Betalingsmetode"].InnerText : null;
                        
                        // The header row is logged with the start time taken before the header was
                        // built, the time just taken, and the whole source root.
                        transString = DBConnection.GenerateColumnValuesForTransactionLog(transString, errorId, EnumTransactionType.Main(TransactionType.Header), channel, transStarttimeString, newDate, root);

                    }
                    catch (Exception ae) 
                    {
                        // The handler receives the whole source document. The bare throw then
                        // rethrows the same exception with its stack, so the caller still sees the
                        // failure and no log rows are executed.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(channel, ae, paymentXml);
                        throw;
                    }

                    
                    //End of handling GroupHeader in Document Original/ Begin checking each payment
                    foreach (XmlNode payment in paymentNodeList)
                    {
                        //Define a paymentmethod, DIR = 01, 04, 15, 71, 73, 75 | NKC = NKC, NKV, NKP, NKR, NKS
                        bool IsDirectPayment = false;
                        bool IsNKCPayment = false;
                        // DBR_SMART_CH_InKI_2 is set only when Kanal2 has exactly four characters
                        // starting with IN. For example, IN71 yields 71. Later it becomes
                        // InstrForDbtrAgt.
                        string DBR_SMART_CH_InKI_2 = "";
                        // Read outside the section handlers. A payment without Betalingsmetode
                        // fails here and reaches the caller only through the outer rethrow.
                        string paymentmethod = payment.SelectSingleNode("Betalingsmetode").InnerText;
                        XmlNode paymentInformation = payment;

                        XmlElement primetNode = sepaXmlDoc.CreateElement("PmtInf");

                        try{
                            // Start making each paymentInformation
                            primetNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", paymentInformation["TekniskReference"].InnerText));
                            primetNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", paymentmethod));
                            // If payment is in KI (KonverterIn) set go to payment type.

                            if (paymentInformation["Kanal"].InnerText == "01" | paymentInformation["Kanal"].InnerText == "04" | paymentInformation["Kanal"].InnerText == "15" | paymentInformation["Kanal"].InnerText == "71" | paymentInformation["Kanal"].InnerText == "73" | paymentInformation["Kanal"].InnerText == "75") {
                                IsDirectPayment = true;
                            }
                            // NKC, NKV, NKP, NKR and NKS mark the NKC group. For these the
                            // creditor account id is built from per-channel fields, and the scheme
                            // name is the channel code itself.
                            if (paymentInformation["Kanal"].InnerText == "NKC" | paymentInformation["Kanal"].InnerText == "NKV" | paymentInformation["Kanal"].InnerText == "NKP" | paymentInformation["Kanal"].InnerText == "NKR" | paymentInformation["Kanal"].InnerText == "NKS") {
                                IsNKCPayment = true;
                            }
                            XmlElement pmtTpInfNode = sepaXmlDoc.CreateElement("PmtTpInf"); 

                            // Every payment gets NORM priority as the first child of PmtTpInf.
                            pmtTpInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));

                            // Only payments in neither group get service level and local
                            // instrument from the input. The service level copies Kanal, for
                            // example TRF with Kanal SEPA gives Cd SEPA. It becomes NURG when the
                            // method is CHK or Kanal is ONCL.
                            if (!IsDirectPayment && !IsNKCPayment) {
                                XmlElement svcLvlNode = sepaXmlDoc.CreateElement("SvcLvl");
                                if (paymentInformation["Betalingsmetode"].InnerText != "CHK" && paymentInformation["Kanal"].InnerText != "ONCL") {
                                    svcLvlNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentInformation["Kanal"].InnerText));
                                } else {
                                    svcLvlNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                }
                                pmtTpInfNode.AppendChild(svcLvlNode);

                                XmlElement lclInstrmNode = sepaXmlDoc.CreateElement("LclInstrm");
                                // A Kanal2 starting with IN is reduced to code IN. The original
                                // text is kept only through the two-character code when it is four
                                // long. For example, IN04 gives Cd IN, IN alone also gives Cd IN
                                // with no code, and ACH is copied unchanged.
                                if (paymentInformation["Kanal2"].InnerText.StartsWith("IN")) {
                                    lclInstrmNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                    if (paymentInformation["Kanal2"].InnerText.Length == 4) {
                                        DBR_SMART_CH_InKI_2 = paymentInformation["Kanal2"].InnerText.Substring(2, 2);
                                    }
                                } else {
                                    lclInstrmNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentInformation["Kanal2"].InnerText));
                                }
                                pmtTpInfNode.AppendChild(lclInstrmNode);
                            }

                            // NKC-group payments get fixed values: service level NURG and local
                            // instrument ONCL. Direct payments reach this point with neither
                            // block, so their PmtTpInf holds only priority and category purpose.
                            if (IsNKCPayment | IsNKCPayment) {
                                XmlElement svcLvlNode = sepaXmlDoc.CreateElement("SvcLvl");
                                svcLvlNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                pmtTpInfNode.AppendChild(svcLvlNode);

                                XmlElement lclInstrmNode = sepaXmlDoc.CreateElement("LclInstrm");
                                lclInstrmNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                pmtTpInfNode.AppendChild(lclInstrmNode);                                
                            }

                            // Currently always inserted as Suppliers payments
                            XmlElement ctgyPurpNode = sepaXmlDoc.CreateElement("CtgyPurp");
                            ctgyPurpNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                            pmtTpInfNode.AppendChild(ctgyPurpNode);

                            // PmtTpInf is appended after PmtMtd and before ReqdExctnDt, which
                            // keeps the element order of the pain.001 PmtInf block.
                            primetNode.AppendChild(pmtTpInfNode);
                            // Betalingsdato goes through CommonTools.FormatDate. A missing element
                            // throws inside this try, so ExceptionHandlerPaymentMethod sees the
                            // payment.
                            primetNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(paymentInformation["Betalingsdato"].InnerText)));
                        }
                        catch (Exception ae)
                        {
                            // Each section passes the single failing payment to its own handler
                            // and rethrows. One bad payment stops the whole file, and transString
                            // is never executed.
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(channel, ae, payment);
                            throw;
                        }

                        //Start of Debitor Information Initiating Party
                        try {
                            XmlElement dbtrNode = sepaXmlDoc.CreateElement("Dbtr");
                            
                            // The debtor name comes from Firmanavn and the country from
                            // Afsenderlandekode. Both elements must exist, even when empty.
                            dbtrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentInformation["Firmanavn"].InnerText));
                            // Nested nodes
                            XmlElement pstlAdrNode = sepaXmlDoc.CreateElement("PstlAdr");
                            pstlAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentInformation["Afsenderlandekode"].InnerText));

                            dbtrNode.AppendChild(pstlAdrNode);
                            // OrgId only if okay
                            if (paymentInformation["Modtagerbanknummer"].InnerText != "") {
                                XmlElement idNode = sepaXmlDoc.CreateElement("Id");

                                XmlElement orgIdNode = sepaXmlDoc.CreateElement("OrgId");
                                idNode.AppendChild(orgIdNode);

                                XmlElement orgIdNodeOthr = sepaXmlDoc.CreateElement("Othr");
                                orgIdNodeOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentInformation["Modtagerbanknummer"].InnerText));
                                orgIdNode.AppendChild(orgIdNodeOthr);

                                dbtrNode.AppendChild(idNode);
                            }

                            primetNode.AppendChild(dbtrNode);
                        }//End of Debitor informatinitating Party
                        catch (Exception ae)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(channel, ae, payment);
                            throw;
                        }

                        //Start of Debitor Account Information
                        try{
                            XmlElement dbtrAcctNode = sepaXmlDoc.CreateElement("DbtrAcct");
                            XmlElement dbtrAcctNodeId = sepaXmlDoc.CreateElement("Id");
                            // With no debtor IBAN, the account becomes a BBAN made by joining
                            // registration and account number with no separator. For example, 1234
                            // and 0001234567 give 12340001234567. A non-empty IBAN is used
                            // directly. Ccy always follows Id.
                            if (paymentInformation["Afsenderbankiban"].InnerText == "")
                            {
                                XmlElement idNodeOthr = sepaXmlDoc.CreateElement("Othr");
                                idNodeOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentInformation["Afsenderbankregnr"].InnerText + paymentInformation["Afsenderbankkontonr"].InnerText));

                                XmlElement idNodeOthrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                idNodeOthrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                idNodeOthr.AppendChild(idNodeOthrSchmeNm);

                                dbtrAcctNodeId.AppendChild(idNodeOthr);
                            } else {
                                dbtrAcctNodeId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentInformation["Afsenderbankiban"].InnerText));
                            }
                            dbtrAcctNode.AppendChild(dbtrAcctNodeId);

                            dbtrAcctNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", paymentInformation["Afsenderbankvaluta"].InnerText));

                            primetNode.AppendChild(dbtrAcctNode);
                        }
                        catch (Exception ae)
                        { 
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(channel, ae, payment);
                            throw;
                        }
                        
                        //Start of debitor agent and wrapping up debtor information in layer 1 node paymentInformation
                        try{
                            // The debtor agent carries the BIC from Afsenderbankswift and a postal
                            // address with the bank's country only. Both elements are written even
                            // when their text is empty.
                            XmlElement dbtrAgtNode = sepaXmlDoc.CreateElement("DbtrAgt");
                            XmlElement dbtrAgtNodeFinInst = sepaXmlDoc.CreateElement("FinInstnId");
                            dbtrAgtNodeFinInst.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentInformation["Afsenderbankswift"].InnerText));

                            XmlElement dbtrAgNodePstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            dbtrAgNodePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentInformation["Afsenderbanklandekode"].InnerText));
                            dbtrAgtNodeFinInst.AppendChild(dbtrAgNodePstlAdr);

                            dbtrAgtNode.AppendChild(dbtrAgtNodeFinInst);
                            primetNode.AppendChild(dbtrAgtNode);
                        }
                        catch (Exception ae)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(channel, ae, payment);
                            throw;
                        }
                        
                        //Start of Credit Transfer Tx.Info
                        //This has most of the nested nodes. CdtTrfTxInf
                        XmlElement cdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        //Start of Payment Identificatoin (straightforward)
                        try{
                            //UltmtDbtr
                            if ((paymentInformation["Kanal"].InnerText == "01" | paymentInformation["Kanal"].InnerText == "41" | paymentInformation["Kanal"].InnerText == "73") & paymentInformation["Afsender1"].InnerText != "") {
                                XmlElement ultmtDbtrNode = sepaXmlDoc.CreateElement("UltmtDbtr");
                                ultmtDbtrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentInformation["Afsender1"].InnerText));
                                XmlElement pstlAdrNode = sepaXmlDoc.CreateElement("PstlAdr");

                                // Only a non-empty Afsender3 is split, through
                                // CommonTools.SplitAddress, which fills the street and building
                                // nodes passed by reference. Postal code, town and country are
                                // added afterwards even when empty.
                                if (paymentInformation["Afsender3"].InnerText != "") {
                                    XmlElement strtNmNode = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                    XmlElement bldgNbNode = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                    CommonTools.SplitAddress(paymentInformation["Afsender3"].InnerText, ref strtNmNode, ref bldgNbNode);
                                    pstlAdrNode.AppendChild(strtNmNode);
                                    pstlAdrNode.AppendChild(bldgNbNode);
                                }
                                pstlAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", paymentInformation["Afsenderpostnr"].InnerText));
                                pstlAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", paymentInformation["Afsenderby"].InnerText));
                                pstlAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentInformation["Afsenderlandekode"].InnerText));
                                ultmtDbtrNode.AppendChild(pstlAdrNode);

                                primetNode.AppendChild(ultmtDbtrNode);
                            }
                            //Start of Payment Id
                            XmlElement pmtIdNode = sepaXmlDoc.CreateElement("PmtId");
                            // InstrId carries the sender's own reference. EndToEndId repeats
                            // TekniskReference, the same value as PmtInfId.
                            pmtIdNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", paymentInformation["Afsenderreference"].InnerText));
                            pmtIdNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", paymentInformation["TekniskReference"].InnerText));
                            cdtTrfTxInf.AppendChild(pmtIdNode);

                            /*Start of Amount Information*/
                            XmlElement amountNode = sepaXmlDoc.CreateElement("Amt");

                            // With no counter-value currency, the amount is an instructed amount
                            // in Valutakode. Otherwise it becomes an equivalent amount in
                            // Valutakode plus CcyOfTrf. For example, Belob in DKK with
                            // Modvaerdivalutakode EUR gives Amt Ccy DKK and CcyOfTrf EUR.
                            // CommonTools.GetAmount formats Belob in both branches.
                            if (paymentInformation["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement instdAmtNode = sepaXmlDoc.CreateElement("InstdAmt");
                                instdAmtNode.InnerText = CommonTools.GetAmount(paymentInformation["Belob"].InnerText);
                                instdAmtNode.SetAttribute("Ccy", paymentInformation["Valutakode"].InnerText);
                                amountNode.AppendChild(instdAmtNode);
                                cdtTrfTxInf.AppendChild(amountNode);
                            } else {
                                /*
                                EqvtAmtNode = Equivalent Amount, eqAmtNode.AmtNode stuff
                                */
                                XmlElement eqAmtNode = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement eqAmtAmtNode = sepaXmlDoc.CreateElement("Amt");
                                eqAmtAmtNode.InnerText = CommonTools.GetAmount(paymentInformation["Belob"].InnerText);
                                eqAmtAmtNode.SetAttribute("Ccy", paymentInformation["Valutakode"].InnerText);
                                eqAmtNode.AppendChild(eqAmtAmtNode);
                                eqAmtNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", paymentInformation["Modvaerdivalutakode"].InnerText));
                                amountNode.AppendChild(eqAmtNode);
                                cdtTrfTxInf.AppendChild(amountNode);
                            }

                            // The charge bearer is added only when Omkostningskode1 has text. It
                            // is copied unchanged.
                            if (paymentInformation["Omkostningskode1"].InnerText != "") {
                                cdtTrfTxInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", paymentInformation["Omkostningskode1"].InnerText));
                            }
                            /*
                            Start of Cheque Instruction
                            */
                            if (paymentmethod == "CHK")
                            {
                                XmlElement chqInstrNode = sepaXmlDoc.CreateElement("ChqInstr");
                                //CHK payment types are always BCHQ
                                chqInstrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                                //DlvryMtd, MLDB, PUDB or MLCD
                                if (paymentInformation["Kanal"].InnerText == "MLDB" | paymentInformation["Kanal"].InnerText == "PUDB" | paymentInformation["Kanal"].InnerText == "MLCD")
                                {
                                    // The delivery method code is Kanal itself, for example MLDB.
                                    // Any other channel on a CHK payment gives a ChqInstr with
                                    // only ChqTp.
                                    XmlElement dlvryMtdNode = sepaXmlDoc.CreateElement("DlvryMtd");
                                    dlvryMtdNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentInformation["Kanal"].InnerText));
                                    chqInstrNode.AppendChild(dlvryMtdNode);

                                    //PrintLocation defined by debitors registration number.
                                    if (paymentInformation["Kanal"].InnerText == "PUDB" & paymentInformation["Afsenderbanklandekode"].InnerText == "DK")
                                    {
                                        // Only a DK debtor bank combined with PUDB delivery adds
                                        // PrtLctn. It comes after DlvryMtd inside ChqInstr.
                                        chqInstrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", paymentInformation["Afsenderbankregnr"].InnerText));
                                    }
                                }
                                cdtTrfTxInf.AppendChild(chqInstrNode);
                            }

                            //ExchangeRate has exhange rate ID and Type.
                            if (paymentInformation["Kurstype"].InnerText != "")
                            {
                                // The exchange-rate block exists only when Kurstype is set. Its
                                // contract id is added only when Kursaftalenummer is also
                                // non-empty.
                                XmlElement xchgRateInfNode = sepaXmlDoc.CreateElement("XchgRateInf");
                                if (paymentInformation["Kurstype"].InnerText != "")
                                {
                                    xchgRateInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", paymentInformation["Kurstype"].InnerText));
                                }
                                if (paymentInformation["Kursaftalenummer"].InnerText != "")
                                {
                                    xchgRateInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", paymentInformation["Kursaftalenummer"].InnerText));
                                }
                                cdtTrfTxInf.AppendChild(xchgRateInfNode);
                            }
                        }
                        catch (Exception ae)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(channel, ae, payment);
                            throw;
                        }
                    
                        //Start of Credit Agent
                        try{
                            // A creditor agent is written only for TRF payments outside both
                            // channel groups. A BIC wins. Failing that, a non-empty
                            // Modtagerbanknummer gives a clearing-system member id whose
                            // ClrSysId/Id is Modtagerbankkode. With neither, FinInstnId holds only
                            // the country.
                            if (paymentmethod == "TRF" && IsDirectPayment == false && IsNKCPayment == false) {
                            XmlElement cdtrAgtNode = sepaXmlDoc.CreateElement("CdtrAgt");
                            XmlElement finInstnNode = sepaXmlDoc.CreateElement("FinInstnId");
                            if (paymentInformation["Modtagerbankswift"].InnerText != "")
                            {
                                finInstnNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentInformation["Modtagerbankswift"].InnerText));
                            } else if (paymentInformation["Modtagerbanknummer"].InnerText != "")
                            {
                                XmlElement clrSysMmbIdNode = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                XmlElement clrSysIdNode = sepaXmlDoc.CreateElement("ClrSysId");
                                clrSysIdNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentInformation["Modtagerbankkode"].InnerText));
                                clrSysMmbIdNode.AppendChild(clrSysIdNode);
                                clrSysMmbIdNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", paymentInformation["Modtagerbanknummer"].InnerText));
                                finInstnNode.AppendChild(clrSysMmbIdNode);
                            }

                            XmlElement crdtAgtPstlAdrNode = sepaXmlDoc.CreateElement("PstlAdr");
                            crdtAgtPstlAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentInformation["Modtagerbanklandekode"].InnerText));
                            finInstnNode.AppendChild(crdtAgtPstlAdrNode);
                            cdtrAgtNode.AppendChild(finInstnNode);
                            cdtTrfTxInf.AppendChild(cdtrAgtNode);
                        }
                        }
                        catch (Exception ae)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(channel, ae, payment);
                            throw;
                        }

                        /*
                            Start of creditor information (Cdtr)
                        */
                        try
                        {

                            // Non-CHK payments get a creditor address with the country only. CHK
                            // payments get a fuller address whose layout depends on
                            // Modtagerlandekode.
                            XmlElement cdtrNode = sepaXmlDoc.CreateElement("Cdtr");
                            cdtrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentInformation["Modtagernavn"].InnerText));
                            XmlElement pstlCdtrAdrNode = sepaXmlDoc.CreateElement("PstlAdr");
                            if (paymentmethod == "CHK")
                            {
                                // For DK, the address is split into street and building, followed
                                // by optional PstCd and TwnNm, and the country comes last.
                                if (paymentInformation["Modtagerlandekode"].InnerText == "DK")
                                {
                                    if (paymentInformation["Modtageradresse"]?.InnerText != "") {
                                        XmlElement strtNmNode = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                        XmlElement bldgNmNode = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                        CommonTools.SplitAddress(paymentInformation["Modtageradresse"].InnerText, ref strtNmNode, ref bldgNmNode);
                                        pstlCdtrAdrNode.AppendChild(strtNmNode);
                                        pstlCdtrAdrNode.AppendChild(bldgNmNode);
                                    }
                                    if (paymentInformation["Modtagerpostnr"].InnerText != "") {
                                        pstlCdtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", paymentInformation["Modtagerpostnr"].InnerText));
                                    }
                                    if (paymentInformation["Modtagerby"].InnerText != "") {
                                        pstlCdtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", paymentInformation["Modtagerby"].InnerText));
                                    }
                                    pstlCdtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentInformation["Modtagerlandekode"].InnerText));
                                }
                                else if (paymentInformation["Modtagerlandekode"].InnerText == "NO")
                                {
                                    if (paymentInformation["Modtagerpostnr"].InnerText != "") {
                                        pstlCdtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", paymentInformation["Modtagerpostnr"].InnerText));
                                    }
                                    if (paymentInformation["Modtagerby"].InnerText != "") {
                                        pstlCdtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", paymentInformation["Modtagerby"].InnerText));
                                    }
                                    pstlCdtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentInformation["Modtagerlandekode"].InnerText));
                                    if (paymentInformation["Modtageradresse"].InnerText != "") {
                                        pstlCdtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentInformation["Modtageradresse"].InnerText));
                                    }
                                }
                                else
                                {
                                    // For any other country, the address is free-text lines: the
                                    // address, then postal code and town joined by a space. For
                                    // example, 10115 and Berlin give 10115 Berlin, while a town
                                    // alone such as Paris gives a leading space.
                                    pstlCdtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentInformation["Modtagerlandekode"].InnerText));
                                    if (paymentInformation["Modtageradresse"].InnerText != "") {
                                        pstlCdtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentInformation["Modtageradresse"].InnerText));
                                    }
                                    if (paymentInformation["Modtagerpostnr"].InnerText != "" | paymentInformation["Modtagerby"].InnerText != "") {
                                        pstlCdtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentInformation["Modtagerpostnr"].InnerText + " " + paymentInformation["Modtagerby"].InnerText));
                                    }
                                }
                            }
                            else
                            {
                                pstlCdtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentInformation["Modtagerlandekode"].InnerText));
                            }
                            cdtrNode.AppendChild(pstlCdtrAdrNode);
                            cdtTrfTxInf.AppendChild(cdtrNode);
                        }
                        catch (Exception ae)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(channel, ae, payment);
                            throw;
                        }


                        /*Start of creditorAccount information (Transfer)*/
                        try{
                            // A creditor account is written only for TRF payments, so CHK payments
                            // carry none.
                            if (paymentmethod == "TRF") {
                                //NKC
                                //CreditorAccountInformation
                                //TRF = InKI, DIR=InKI, NKC=InKI, NKC = InKI
                                if (IsDirectPayment | IsNKCPayment) {
                                    XmlElement cdtrAcctNode = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement cdtrAcctNodeId = sepaXmlDoc.CreateElement("Id");
                                    XmlElement cdtrAcctNodeIdOthr = sepaXmlDoc.CreateElement("Othr");
                                    if (IsNKCPayment) {
                                        // Each NKC-group channel uses its own id. NKC uses CPRnr,
                                        // NKV uses Modtagernummer, and NKS uses SEnr. NKP and NKR
                                        // join Modtagernummer with Pnr or SEnr using a slash, for
                                        // example 12345678 and 1000 give 12345678/1000.
                                        // IsNKCPayment is set only for these five codes, so one
                                        // case always matches.
                                        switch (paymentInformation["Kanal"].InnerText)
                                        {
                                            case "NKC":
                                                cdtrAcctNodeIdOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentInformation["CPRnr"].InnerText));
                                                cdtrAcctNodeId.AppendChild(cdtrAcctNodeIdOthr);
                                                break;
                                            case "NKV":
                                                cdtrAcctNodeIdOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentInformation["Modtagernummer"].InnerText));
                                                cdtrAcctNodeId.AppendChild(cdtrAcctNodeIdOthr);
                                                break;
                                            case "NKP":
                                                cdtrAcctNodeIdOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentInformation["Modtagernummer"].InnerText + "/" + paymentInformation["Pnr"].InnerText));
                                                cdtrAcctNodeId.AppendChild(cdtrAcctNodeIdOthr);
                                                break;
                                            case "NKR":
                                                cdtrAcctNodeIdOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentInformation["Modtagernummer"].InnerText + "/" + paymentInformation["SEnr"].InnerText));
                                                cdtrAcctNodeId.AppendChild(cdtrAcctNodeIdOthr);
                                                break;
                                            case "NKS":
                                                cdtrAcctNodeIdOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentInformation["SEnr"].InnerText));
                                                cdtrAcctNodeId.AppendChild(cdtrAcctNodeIdOthr);
                                                break;
                                        }

                                        // The proprietary scheme name repeats the channel code,
                                        // for example Prtry NKP.
                                        XmlElement cdtrAcctNodeIdOthrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                        cdtrAcctNodeIdOthrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", paymentInformation["Kanal"].InnerText));
                                        cdtrAcctNodeIdOthr.AppendChild(cdtrAcctNodeIdOthrSchmeNm);

                                        cdtrAcctNode.AppendChild(cdtrAcctNodeId);
                                        cdtTrfTxInf.AppendChild(cdtrAcctNode);
                                    } else {
                                        // Direct payments identify the creditor by Kreditornummer,
                                        // with proprietary scheme name OCR.
                                        cdtrAcctNodeIdOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentInformation["Kreditornummer"].InnerText));
                                        cdtrAcctNodeId.AppendChild(cdtrAcctNodeIdOthr);

                                        XmlElement cdtrAcctIdOthrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                        cdtrAcctIdOthrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                        cdtrAcctNodeIdOthr.AppendChild(cdtrAcctIdOthrSchmeNm);

                                        cdtrAcctNode.AppendChild(cdtrAcctNodeId);
                                        cdtTrfTxInf.AppendChild(cdtrAcctNode);
                                    }
                                } else {

                                    XmlElement cdtrAcctNode = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement cdtrAcctId = sepaXmlDoc.CreateElement("Id");
                                    // An ordinary transfer uses the creditor IBAN when it has
                                    // text. Otherwise it uses a BBAN formed like the debtor one,
                                    // from registration and account number.
                                    if (paymentInformation["ModtagerbankIBAN"]?.InnerText != "")
                                    {
                                        cdtrAcctId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentInformation["ModtagerbankIBAN"].InnerText));
                                    } else {
                                        XmlElement cdtrAcctIdOthr = sepaXmlDoc.CreateElement("Othr");
                                        cdtrAcctIdOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentInformation["Modtagerbankregnr"].InnerText + paymentInformation["Modtagerbankkontonr"].InnerText));
                                        cdtrAcctId.AppendChild(cdtrAcctIdOthr);

                                        XmlElement cdtrAcctIdOthrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                        cdtrAcctIdOthrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                        cdtrAcctIdOthr.AppendChild(cdtrAcctIdOthrSchmeNm);
                                    }
                                    cdtrAcctNode.AppendChild(cdtrAcctId);
                                    cdtTrfTxInf.AppendChild(cdtrAcctNode);
                                }
                            }  
                        }
                        catch (Exception ae)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(channel, ae, payment);
                            throw;
                        }

                        //Assembly of information node RmtInf
                        try{
                            // Written only when the earlier IN channel yielded a two-character
                            // code. It is placed after CdtrAcct and before RmtInf.
                            if (DBR_SMART_CH_InKI_2 != "")
                            {
                                    cdtTrfTxInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrForDbtrAgt", DBR_SMART_CH_InKI_2));
                                }

                            XmlElement rmtInfNode = sepaXmlDoc.CreateElement("RmtInf");
                            // Advisering must exist on every payment. Each of its Tekst children
                            // becomes one Ustrd line, in order.
                            XmlNodeList textLines = paymentInformation["Advisering"].SelectNodes("Tekst");
                            if (textLines.Count > 0)
                            {
                                foreach (XmlNode textLine in textLines)
                                {
                                    rmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", textLine.InnerText));
                                }
                            }
                            // Structured creditor references are added for direct payments or a
                            // Kanal2 of SCOR. When both apply, the SCOR form wins.
                            if (IsDirectPayment | paymentInformation["Kanal2"].InnerText == "SCOR") {
                                XmlElement strdNode = sepaXmlDoc.CreateElement("Strd");
                                XmlElement cdtrRefInfNode = sepaXmlDoc.CreateElement("CdtrRefInf");
                                XmlElement tpNode = sepaXmlDoc.CreateElement("Tp");

                                XmlElement tpNodeCdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                                tpNodeCdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                                tpNode.AppendChild(tpNodeCdOrPrtry);

                                // The ISO issuer is added only for a reference longer than two
                                // characters that begins with RF. For example, RF18539007547034
                                // gets Issr ISO.
                                if (paymentInformation["Debitoridentifikation"].InnerText.Length > 2 && paymentInformation["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF")) {
                                    tpNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                                }

                                cdtrRefInfNode.AppendChild(tpNode);
                                cdtrRefInfNode.AppendChild(tpNode);
                                // SCOR keeps the reference as given. A direct payment prefixes it
                                // with the channel, for example channel 71 and reference
                                // 000000123456789 give 71/000000123456789.
                                if (paymentInformation["Kanal2"].InnerText == "SCOR") {
                                    cdtrRefInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", paymentInformation["Debitoridentifikation"].InnerText));
                                } else {
                                    cdtrRefInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", paymentInformation["Kanal"].InnerText + "/" + paymentInformation["Debitoridentifikation"].InnerText));
                                }
                                strdNode.AppendChild(cdtrRefInfNode);

                                rmtInfNode.AppendChild(strdNode);
                            }
                            // An empty RmtInf, with no text lines and no structured part, is
                            // dropped rather than written.
                            if (rmtInfNode.HasChildNodes){
                                cdtTrfTxInf.AppendChild(rmtInfNode);
                            } 

                            // PmtInf receives the transaction last. CstmrCdtTrfInitn is attached
                            // on each pass, and AppendChild moves a node already in the tree, so
                            // the document still has a single one holding every PmtInf.
                            primetNode.AppendChild(cdtTrfTxInf);
                            cstmCredTransferInitiation.AppendChild(primetNode);
                            root_Document.AppendChild(cstmCredTransferInitiation);
                        } 
                        catch (Exception ae)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(channel, ae, payment);
                            throw;
                        }                        
                        


                        /*
                        Payment info
                        */
                        var paymentMethod = (payment.SelectSingleNode("Betalingsmetode").InnerText != "" && payment.SelectSingleNode("Betalingsmetode") != null) ? payment.SelectSingleNode("Betalingsmetode").InnerText : null;
                        // Each payment adds its row to transString with newDate, taken just before
                        // the call, as the end time and previousDate as the start. Both are then
                        // cleared for the next payment.
                        newDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        transString = DBConnection.GenerateColumnValuesForTransactionLog(transString, errorId, EnumTransactionType.Main(TransactionType.Payment), channel, previousDate, newDate, payment);
                        newDate = "";
                        previousDate = "";

                    }

                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // All header and payment rows are executed in one call. This is reached only
                    // after every payment and the reload have succeeded.
                    DBConnection.ExecuteTransactionFromString(transString);
                }
                catch (Exception)
                {
                    // Rethrows unchanged, so the caller sees the original exception.
                    throw;
                }
            }

            // Also reached when no Betaling exists, so true does not mean a file was produced.
            return true;
        }

        /// <summary>
        /// Replaces resultXml's content with a result element holding a fixed version string.
        /// resultXml must already be a non-null document, and the method returns true.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>" + "Dalrodex BankConnect ISO20022 Converter 1.00.00 (BCISO20022)" + "</version></result>");

            return true;
        }

    }
}
