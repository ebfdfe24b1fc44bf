/*
 * Converts between an internal XML format and ISO 20022 messages for one bank channel.
 * ConvertAccountStatement reads a camt.053.001.02 statement and writes a flat result document with
 * one Kontoudtog per statement and one Postering per entry. ConvertPayment turns a document of
 * Betaling elements into a pain.001.001.03 credit-transfer initiation with one PmtInf per payment.
 * Both write into an XmlDocument the caller passes by ref and return true whenever they finish, so
 * any failure reaches the caller as an exception. ConvertPayment also builds transaction-log
 * values for the header and for each payment, and it executes them in one database call only after
 * every payment has converted.
 */
namespace QUAMEREN
{
    using System;
    using System.Xml;
    using System.ComponentModel.Composition;

    using System.Data;

    /// <summary>
    /// The class is exported through MEF as an IXmlConverter, so a host can find it by the Channel
    /// and Bank metadata values below rather than by type name.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "M-BANK")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "M-BANK")]
    /// <summary>
    /// Сlass defining the bank-specific conversion rules for M-BANK
    /// </summary>
    public class MBank : IXmlConverter
    {
        /// <summary>
        /// Reads the statement with XPath under the prefix x. It rebuilds resultXml from an empty
        /// result root, adding one Kontoudtog for each Stmt element. Each Kontoudtog holds fixed
        /// header fields followed by one Postering per Ntry. Missing optional source elements leave
        /// their target elements empty. Required ones (CreDtTm, a CLBD balance, BookgDt, CdtDbtInd,
        /// Amt with a Ccy attribute) cause a NullReferenceException when absent.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {
            // Only camt.053.001.02 is accepted. Any other root namespace, including an older or
            // newer camt version, is rejected before anything is written to resultXml.
            if (!(accXml.DocumentElement.NamespaceURI == "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02"))
            {
                throw new Exception("The file format (" + accXml.DocumentElement.NamespaceURI + ") is incorrect according to the channel");
            }

            // XPath cannot match default-namespace elements without a prefix, so every query below
            // uses the x prefix bound to the camt namespace.
            XmlNamespaceManager ns = new XmlNamespaceManager(accXml.NameTable);
            ns.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");


            //Convert
            resultXml.LoadXml("<result></result>");
            // Passed as the namespace URI to every CreateNode call, so all result elements share
            // the same namespace handling.
            string TxGroup = "";
            XmlNode parentNode, thisNode;

            // The query searches the whole document and takes the first MsgId found. That value is
            // copied into the MessageId element of every statement in the file.
            XmlNode sNigrarorMsgIds = accXml.SelectSingleNode(".//x:MsgId", ns);
            string messageId = string.Empty;
            if (sNigrarorMsgIds != null)
            {
                messageId = sNigrarorMsgIds.InnerText;
            }

            // GetElementsByTagName matches on the qualified name and ignores namespaces. Unlike
            // the XPath queries, it therefore finds Stmt only when the input uses an unprefixed
            // default namespace.
            foreach (XmlNode xNode1 in accXml.GetElementsByTagName("Stmt"))
            {
                //Edm_statement
                parentNode = resultXml.DocumentElement;
                // Kontoudtog becomes the parent of both the header fields and, later, every
                // Postering of this statement.
                thisNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", TxGroup);
                parentNode.AppendChild(thisNode);

                //Edm_statement.Header
                parentNode = thisNode;
                thisNode = resultXml.CreateNode(XmlNodeType.Element, "ID", TxGroup);
                // The statement Id is optional. Without it, an empty ID element is still written
                // so the header keeps its fixed shape.
                if (xNode1.SelectSingleNode("x:Id", ns) != null)
                {
                    thisNode.InnerText = xNode1.SelectSingleNode("x:Id", ns).InnerText;
                }

                parentNode.AppendChild(thisNode);
                thisNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", TxGroup);
                // CreDtTm is required here. Its text is passed to CommonTools.FormatAccDate
                // unchecked, so a statement without it throws.
                thisNode.InnerText = CommonTools.FormatAccDate(xNode1.SelectSingleNode("x:CreDtTm", ns).InnerText);
                parentNode.AppendChild(thisNode);
                // Regnummer is always written empty, because nothing in the statement is mapped to
                // it.
                thisNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", TxGroup);
                parentNode.AppendChild(thisNode);
                thisNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", TxGroup);
                // Kontonummer uses only the IBAN form of the account id. An account identified
                // under Othr leaves this field empty, although HeaderIBAN below still picks it up.
                if (xNode1.SelectSingleNode("x:Acct/x:Id/x:IBAN", ns) != null)
                {
                    thisNode.InnerText = xNode1.SelectSingleNode("x:Acct/x:Id/x:IBAN", ns).InnerText;
                }

                parentNode.AppendChild(thisNode);
                thisNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", TxGroup);

                if (xNode1.SelectSingleNode("x:Acct/x:Ccy", ns) != null)
                {
                    thisNode.InnerText = xNode1.SelectSingleNode("x:Acct/x:Ccy", ns).InnerText;
                }

                parentNode.AppendChild(thisNode);
                thisNode = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", TxGroup);
                // BalanceType is a fixed literal and does not depend on which balances the input
                // contains.
                thisNode.InnerText = "CLBD";
                parentNode.AppendChild(thisNode);
                thisNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", TxGroup);

                // The sign comes from CdtDbtInd and the decimal point becomes a comma. For
                // example, an OPBD balance with Amt 1234.56 and CRDT gives "+1234,56"; any other
                // indicator, such as DBIT, gives "-1234,56". Without an OPBD balance, Startsaldo
                // stays empty.
                if (xNode1.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", ns) != null)
                {
                    // The predicate selects the first Bal whose type code is OPBD, so a statement
                    // with several balances still reads the opening one.
                    if (xNode1.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", ns).SelectSingleNode("x:CdtDbtInd", ns).InnerText == "CRDT")
                    {
                        thisNode.InnerText = "+" +
                            xNode1.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        thisNode.InnerText = "-" +
                            xNode1.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                }

                parentNode.AppendChild(thisNode);
                thisNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", TxGroup);

                // Same sign-and-comma rule as Startsaldo, applied to the CLBD balance.
                if (xNode1.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", ns) != null)
                {
                    if (xNode1.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", ns).SelectSingleNode("x:CdtDbtInd", ns).InnerText == "CRDT")
                    {
                        thisNode.InnerText = "+" +
                            xNode1.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        thisNode.InnerText = "-" +
                        xNode1.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                }

                parentNode.AppendChild(thisNode);

                thisNode = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", TxGroup);
                // Unlike Slutsaldo, this read has no existence check. It assumes a CLBD balance is
                // present and throws when it is not. The raw indicator text (for example CRDT) is
                // copied unchanged.
                thisNode.InnerText = xNode1.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", ns).SelectSingleNode("x:CdtDbtInd", ns).InnerText;
                parentNode.AppendChild(thisNode);

                thisNode = resultXml.CreateNode(XmlNodeType.Element, "MessageId", TxGroup);
                thisNode.InnerText = messageId;
                parentNode.AppendChild(thisNode);

                thisNode = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", TxGroup);

                // Prefers the proprietary account id under Othr and falls back to the IBAN. If
                // neither exists, HeaderIBAN stays empty. A missing Acct element throws on the
                // chained call.
                XmlNode sNigrarorIBAN = xNode1.SelectSingleNode("x:Acct", ns);
                sNigrarorIBAN = sNigrarorIBAN.SelectSingleNode("x:Id/x:Othr/x:Id", ns);
                if (sNigrarorIBAN != null)
                {
                    thisNode.InnerText = sNigrarorIBAN.InnerText;
                }
                else
                {
                    sNigrarorIBAN = xNode1.SelectSingleNode("x:Acct", ns);
                    sNigrarorIBAN = sNigrarorIBAN.SelectSingleNode("x:Id/x:IBAN", ns);
                    if (sNigrarorIBAN != null)
                    {
                        thisNode.InnerText = sNigrarorIBAN.InnerText;
                    }
                }

                parentNode.AppendChild(thisNode);


                //Edm_statement.Line
                XmlNode statementNode = parentNode;

                // Only direct Ntry children of this Stmt are converted. Entries of other
                // statements in the same file go under their own Kontoudtog.
                foreach (XmlNode xNode2 in xNode1.SelectNodes("x:Ntry", ns))
                {
                    // Resetting here is required: the previous iteration left parentNode pointing
                    // at its Advisering element, and new Postering elements would otherwise nest
                    // inside it.
                    parentNode = statementNode;
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", TxGroup);
                    parentNode.AppendChild(thisNode);
                    parentNode = thisNode;

                    //Posteringstype
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", TxGroup);
                    parentNode.AppendChild(thisNode);
                    string rowPostingsType = "";

                    // The type code is built by concatenating domain, family and sub-family codes
                    // in that order, skipping any that are missing. For example, PMNT, RCDT and
                    // ESCT give PMNTRCDTESCT. With no BkTxCd, the element is empty.
                    if (xNode2.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", ns) != null)
                    {
                        rowPostingsType += xNode2.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", ns).InnerText;
                    }

                    if (xNode2.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", ns) != null)
                    {
                        rowPostingsType += xNode2.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", ns).InnerText;
                    }

                    if (xNode2.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", ns) != null)
                    {
                        rowPostingsType += xNode2.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", ns).InnerText;
                    }

                    thisNode.InnerText = rowPostingsType;

                    //Posteringsdato
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", TxGroup);
                    // BookgDt/Dt is required for every entry. The value date below is optional and
                    // leaves Rentedato empty when absent.
                    thisNode.InnerText = CommonTools.FormatAccDate(xNode2.SelectSingleNode("x:BookgDt/x:Dt", ns).InnerText);
                    parentNode.AppendChild(thisNode);

                    //Rentedato
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", TxGroup);
                    if (xNode2.SelectSingleNode("x:ValDt/x:Dt", ns) != null)
                    {
                        thisNode.InnerText = CommonTools.FormatAccDate(xNode2.SelectSingleNode("x:ValDt/x:Dt", ns).InnerText);
                    }
                    parentNode.AppendChild(thisNode);

                    //Valutakode
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", TxGroup);
                    // The currency comes from the Ccy attribute on the entry's Amt. An entry
                    // without Amt or without that attribute throws.
                    thisNode.InnerText = xNode2.SelectSingleNode("x:Amt", ns).Attributes.GetNamedItem("Ccy").InnerText;
                    parentNode.AppendChild(thisNode);

                    //Valutakurs - Kursfeltet ændres ikke
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", TxGroup);
                    // Valutakurs is always emitted empty, as are Afsenderreference, Saldo,
                    // Kontonavn, Tilbageforsel, the Indbetaler fields and the Ref fields below.
                    // Each Postering therefore carries the same element sequence whatever the
                    // input holds.
                    parentNode.AppendChild(thisNode);

                    //Belob
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", TxGroup);


                    // Same sign rule as the balances: CRDT gives a leading "+", any other
                    // indicator gives "-", and the decimal point becomes a comma. For example,
                    // DBIT with 50.00 gives "-50,00".
                    if (xNode2.SelectSingleNode("x:CdtDbtInd", ns).InnerText == "CRDT")
                    {
                        thisNode.InnerText = "+" + xNode2.SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        thisNode.InnerText = "-" + xNode2.SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }

                    parentNode.AppendChild(thisNode);

                    //Posteringstekst
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", TxGroup);

                    // The text is chosen in priority order: creditor name, then debtor name, then
                    // the proprietary bank transaction code. Only the first TxDtls of the entry is
                    // consulted for each path.
                    if (xNode2.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", ns) != null)
                    {
                        thisNode.InnerText = xNode2.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", ns).InnerText;
                    }
                    else if (xNode2.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", ns) != null)
                    {
                        thisNode.InnerText = xNode2.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", ns).InnerText;
                    }
                    else if (xNode2.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", ns) != null)
                    {
                        thisNode.InnerText = xNode2.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", ns).InnerText;
                    }

                    parentNode.AppendChild(thisNode);

                    //Egenreference
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", TxGroup);

                    // The payer's EndToEndId becomes the entry's own reference. It is empty when
                    // the entry has no transaction details.
                    if (xNode2.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", ns) != null)
                    {
                        thisNode.InnerText = xNode2.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", ns).InnerText;
                    }

                    parentNode.AppendChild(thisNode);

                    //Afsenderreference
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", TxGroup);
                    parentNode.AppendChild(thisNode);

                    //Bankreference
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", TxGroup);

                    // Bankreference takes MsgNmId from the additional-information indicator, if
                    // one is present.
                    if (xNode2.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", ns) != null)
                    {
                        thisNode.InnerText = xNode2.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", ns).InnerText;
                    }

                    parentNode.AppendChild(thisNode);

                    //Saldo
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", TxGroup);
                    parentNode.AppendChild(thisNode);

                    //Kontonavn
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", TxGroup);
                    parentNode.AppendChild(thisNode);

                    //IBAN - Evt felt med kontonummer på modpart
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "IBAN", TxGroup);

                    // Only the creditor account IBAN is carried over. A debtor-side counterparty
                    // account leaves IBAN empty.
                    if (xNode2.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", ns) != null)
                    {
                        thisNode.InnerText = xNode2.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", ns).InnerText;
                    }

                    parentNode.AppendChild(thisNode);

                    //Tilbageforsel
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", TxGroup);
                    parentNode.AppendChild(thisNode);

                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", TxGroup);
                    parentNode.AppendChild(thisNode);

                    //Debitorident
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", TxGroup);
                    // Debitorident holds the structured creditor reference from the first TxDtls,
                    // when present.
                    if (xNode2.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", ns) != null)
                    {
                        thisNode.InnerText = xNode2.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", ns).InnerText;
                    }

                    parentNode.AppendChild(thisNode);

                    //Params
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", TxGroup);
                    parentNode.AppendChild(thisNode);

                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", TxGroup);
                    parentNode.AppendChild(thisNode);

                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", TxGroup);
                    parentNode.AppendChild(thisNode);

                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", TxGroup);
                    parentNode.AppendChild(thisNode);
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", TxGroup);
                    parentNode.AppendChild(thisNode);

                    // Advisering is the last child of Postering, and parentNode moves into it so
                    // that the loop below appends its Tekst lines there.
                    thisNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", TxGroup);
                    parentNode.AppendChild(thisNode);
                    parentNode = thisNode;

                    // Each unstructured remittance line becomes its own Tekst element, in document
                    // order. An entry with none still gets an empty Advisering.
                    foreach (XmlNode xNode3 in xNode2.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", ns))
                    {
                        thisNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", TxGroup);
                        thisNode.InnerText = xNode3.InnerText;
                        parentNode.AppendChild(thisNode);
                    }
                }
            }

            // The result is always true here; invalid or incomplete input surfaces only as the
            // exceptions thrown above.
            return true;
        }

        /// <summary>
        /// Builds the pain.001 document in the following order: a group header from the input's
        /// GrpHdr, then a PmtInf holding exactly one CdtTrfTxInf for each Betaling. Each section
        /// runs inside its own try/catch, which passes the channel and the failing node to a
        /// section-specific CustomExceptionHandler method and then rethrows. Log rows accumulate in
        /// rowSql and are executed only after the loop, so a failure in any payment leaves nothing
        /// logged for the whole file.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList xPayments;
            XmlNode xPayment;

            string messageId = string.Empty;
            string rowSql = "";
            string country = string.Empty;
            // The root element supplies GrpHdr. Unlike Betaling, GrpHdr is looked up as a direct
            // child of the root, and a missing GrpHdr throws on the first access.
            XmlNode xHead = paymentXml.DocumentElement;

            // Finds Betaling elements at any depth under the root, not only direct children. The
            // same count is written as NbOfTxs.
            xPayments = paymentXml.GetElementsByTagName("Betaling");
            // With no payments, sepaXmlDoc is left as the caller passed it and the method still
            // returns true.
            if (xPayments.Count > 0)
            {
                try
                {

                    // Replaces the caller's document reference outright, so nothing the caller had
                    // loaded into sepaXmlDoc survives.
                    sepaXmlDoc = new XmlDocument();
                    sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                    sepaXmlDoc.PreserveWhitespace = true;

                    XmlElement eDocument = sepaXmlDoc.CreateElement("Document");
                    eDocument.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    // The default namespace is set as a plain attribute, and the elements created
                    // below have no namespace of their own. The reload after the loop is what
                    // moves them into pain.001.001.03.
                    eDocument.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                    sepaXmlDoc.AppendChild(eDocument);

                    string channel = usedChannel;
                    string transactionStartTimeHeader = string.Empty;
                    string transactionStartTime = string.Empty;
                    string transactionEndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    // This value is used only for logging. When MsgId is missing or empty, the log
                    // gets this fixed text while the document's MsgId gets a generated id from
                    // CommonTools.GetMsgid, so the two can differ.
                    messageId = xHead["GrpHdr"]["MsgId"] != null && xHead["GrpHdr"]["MsgId"].InnerText != "" ? xHead["GrpHdr"]["MsgId"].InnerText : "No message id available";
                    XmlElement eSubGrpHdr = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

                    try
                    {
                        transactionStartTimeHeader = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        XmlElement eGrpHdr = sepaXmlDoc.CreateElement("GrpHdr");

                        if (xHead["GrpHdr"]["MsgId"] != null && xHead["GrpHdr"]["MsgId"].InnerText != "")
                            eGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", xHead["GrpHdr"]["MsgId"].InnerText));
                        else
                            eGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));

                        eGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        // NbOfTxs equals the number of Betaling elements. That matches the number
                        // of CdtTrfTxInf blocks, because each payment produces exactly one.
                        eGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", xPayments.Count.ToString()));

                        XmlElement eInitgPty = sepaXmlDoc.CreateElement("InitgPty");

                        // The initiating party name is optional. InitgPty is still appended,
                        // possibly empty, because the append below is unconditional.
                        if (xHead["GrpHdr"]["InitgPtyNm"] != null && xHead["GrpHdr"]["InitgPtyNm"].InnerText != "")
                            eInitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xHead["GrpHdr"]["InitgPtyNm"].InnerText));


                        eGrpHdr.AppendChild(eInitgPty);
                        eSubGrpHdr.AppendChild(eGrpHdr);

                        //start converting payments
                        XmlElement ePmtInf = sepaXmlDoc.CreateElement("PmtInf");

                        // Pre-sets country from the root's first direct Betaling child. The loop
                        // overwrites it from each payment before using it.
                        if (xHead["Betaling"]["Betalingsmetode"].InnerText != "" && xHead["Betaling"]["Betalingsmetode"] != null)
                        {
                            country = xHead["Betaling"]["Betalingsmetode"].InnerText;
                        }

                        transactionEndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // The header row uses its own start and end timestamps. The returned
                        // string replaces rowSql, which is threaded through every later call and
                        // executed once at the end.
                        rowSql = DBConnection.GenerateColumnValuesForTransactionLog(rowSql, messageId, EnumTransactionType.Main(TransactionType.Header), channel, transactionStartTimeHeader, transactionEndTime, xHead);
                    }
                    catch (Exception e)
                    {
                        // The handler receives the whole input root because the failure concerns
                        // the group header, not a single payment.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(channel, e, xHead);

                        throw e;
                    }


                    foreach (XmlNode xPayment1 in xPayments)
                    {
                        transactionStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // Betalingsmetode drives the branches below (SEPA, TRFI, TRFD). It is
                        // required: a payment without it throws here, outside any section handler.
                        country = xPayment1.SelectSingleNode("Betalingsmetode").InnerText;

                        xPayment = xPayment1;

                        // Each payment gets its own PmtInf, so debtor, debtor account and
                        // execution date are repeated per payment rather than grouped.
                        XmlElement ePmtInf = sepaXmlDoc.CreateElement("PmtInf");
                        // Kanal and Kanal2 are optional and become empty strings when absent, so
                        // the string comparisons below never see null.
                        string Kanal = xPayment["Kanal"] != null ? xPayment["Kanal"].InnerText : string.Empty;
                        string Kanal2 = xPayment["Kanal2"] != null ? xPayment["Kanal2"].InnerText : string.Empty;
                        XmlElement eCdtTrfTxInf;

                        try
                        {
                            // TekniskReference serves both as PmtInfId here and as EndToEndId in
                            // PmtId below.
                            ePmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", xPayment["TekniskReference"].InnerText));
                            ePmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            ePmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(xPayment["Betalingsdato"].InnerText)));
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(channel, e, xPayment1);
                            throw e;
                        }

                        try
                        {
                            XmlElement eDbtr;
                            eDbtr = sepaXmlDoc.CreateElement("Dbtr");
                            eDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xPayment["Firmanavn"].InnerText));

                            ePmtInf.AppendChild(eDbtr);

                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(channel, e, xPayment1);
                            throw e;
                        }


                        //Dealing with exceptions for DebitorAccount  
                        try
                        {
                            XmlElement eDbtrAcct, eId;
                            eDbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
                            eId = sepaXmlDoc.CreateElement("Id");

                            // With an empty sender IBAN, the account is sent as a BBAN made by
                            // concatenating registration number and account number. For example,
                            // 1234 and 0001234567 give 12340001234567.
                            if (xPayment["Afsenderbankiban"].InnerText == "")
                            {
                                XmlElement eOthr, eSchmeNm;
                                eOthr = sepaXmlDoc.CreateElement("Othr");
                                eOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xPayment["Afsenderbankregnr"].InnerText + xPayment["Afsenderbankkontonr"].InnerText));

                                eSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                eSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                eOthr.AppendChild(eSchmeNm);

                                eId.AppendChild(eOthr);
                            }
                            else
                                eId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", xPayment["Afsenderbankiban"].InnerText));


                            eDbtrAcct.AppendChild(eId);
                            ePmtInf.AppendChild(eDbtrAcct);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(channel, e, xPayment1);

                            throw e;
                        }




                        try
                        {
                            XmlElement eDbtrAgt, eFinInstnId, eClrSysMmbId, eClrSysId = null;

                            eDbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
                            eFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                            // BIC is added only when a sender SWIFT code is present. The
                            // clearing-system block below is added in every case.
                            if (!string.IsNullOrEmpty(xPayment["Afsenderbankswift"].InnerText))
                            {
                                eFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", xPayment["Afsenderbankswift"].InnerText));
                            }


                            // The clearing-system member id always carries the fixed code Cd
                            // PLKNR.
                            eClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                            eClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                            eClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "PLKNR"));
                            eClrSysMmbId.AppendChild(eClrSysId);
                            // MmbId is cut from the sender IBAN by Extensions.SafeSubstring with
                            // start 4 and argument 8, skipping the IBAN's two-letter country code
                            // and two check digits. When the IBAN is empty (the BBAN case above),
                            // the result depends on SafeSubstring.
                            string iMmbId = QUAMEREN.Common.Extensions.SafeSubstring(xPayment["Afsenderbankiban"].InnerText, 4, 8);
                            eClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", iMmbId));
                            eFinInstnId.AppendChild(eClrSysMmbId);

                            eDbtrAgt.AppendChild(eFinInstnId);
                            ePmtInf.AppendChild(eDbtrAgt);

                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(channel, e, xPayment1);
                            throw e;
                        }


                        //Payments

                        eCdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");

                        try
                        {

                            XmlElement ePmtId = sepaXmlDoc.CreateElement("PmtId");
                            ePmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", xPayment["Afsenderreference"].InnerText));
                            ePmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", xPayment["TekniskReference"].InnerText));
                            eCdtTrfTxInf.AppendChild(ePmtId);

                            XmlElement ePmtTpInf;
                            ePmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                            XmlElement eAmt;


                            // The payment type block depends on the method. For SEPA it is a
                            // service level of SEPA, or URGP when Kanal is URGP. For TRFI it is
                            // HIGH priority with SDVA and INTC. For TRFD it is written only when
                            // Kanal is RGTS. Any other combination omits PmtTpInf entirely.
                            if (country == "SEPA")
                            {
                                XmlElement eSvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                if (Kanal != "URGP")
                                {
                                    eSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                }
                                else
                                {
                                    eSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                ePmtTpInf.AppendChild(eSvcLvl);


                                // The category purpose is copied from Kanal2 only when it is
                                // non-empty.
                                if (!string.IsNullOrEmpty(Kanal2))
                                {
                                    XmlElement eCtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                                    eCtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", xPayment["Kanal2"].InnerText));
                                    ePmtTpInf.AppendChild(eCtgyPurp);
                                }

                                eCdtTrfTxInf.AppendChild(ePmtTpInf);
                            }

                            else if (country == "TRFI")
                            {
                                ePmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "HIGH"));
                                XmlElement SvcLvl1 = sepaXmlDoc.CreateElement("SvcLvl");
                                SvcLvl1.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                ePmtTpInf.AppendChild(SvcLvl1);
                                XmlElement CtgyPurp1 = sepaXmlDoc.CreateElement("CtgyPurp");
                                CtgyPurp1.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                                ePmtTpInf.AppendChild(CtgyPurp1);
                                eCdtTrfTxInf.AppendChild(ePmtTpInf);
                            }

                            else if (country.Equals("TRFD") && Kanal.Equals("RGTS"))
                            {
                                XmlElement eSvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                eSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", Kanal));
                                ePmtTpInf.AppendChild(eSvcLvl);

                                if (!string.IsNullOrEmpty(Kanal2))
                                {
                                    XmlElement eCtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                                    eCtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", Kanal2));
                                    ePmtTpInf.AppendChild(eCtgyPurp);
                                }

                                eCdtTrfTxInf.AppendChild(ePmtTpInf);
                            }


                            eAmt = sepaXmlDoc.CreateElement("Amt");

                            // An empty Modvaerdivalutakode means a plain instructed amount in
                            // Valutakode. Otherwise the amount is sent as an equivalent amount.
                            if (xPayment["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement eInstdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                                // CommonTools.GetAmount converts the input amount text before it
                                // is written. The currency goes into the Ccy attribute, not the
                                // element text.
                                eInstdAmt.InnerText = CommonTools.GetAmount(xPayment["Belob"].InnerText);
                                eInstdAmt.SetAttribute("Ccy", xPayment["Valutakode"].InnerText);
                                eAmt.AppendChild(eInstdAmt);
                                eCdtTrfTxInf.AppendChild(eAmt);
                            }
                            else
                            {
                                // Belob in Valutakode is an equivalent amount; CcyOfTrf names the
                                // currency actually transferred.
                                XmlElement eEqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement eEqvtAmtAmt = CommonTools.CreateNode(sepaXmlDoc, "Amt", CommonTools.GetAmount(xPayment["Belob"].InnerText));
                                eEqvtAmtAmt.SetAttribute("Ccy", xPayment["Valutakode"].InnerText);
                                eEqvtAmt.AppendChild(eEqvtAmtAmt);
                                eEqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", xPayment["Modvaerdivalutakode"].InnerText));
                                eAmt.AppendChild(eEqvtAmt);
                                eCdtTrfTxInf.AppendChild(eAmt);
                            }

                            //ChargeBearer
                            if (xPayment["Omkostningskode1"].InnerText != "")
                            {
                                // The charge-bearer code is copied as given, and ChrgBr is omitted
                                // when Omkostningskode1 is empty.
                                eCdtTrfTxInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", xPayment["Omkostningskode1"].InnerText));
                            }
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(channel, e, xPayment1);
                            throw e;
                        }


                        //#5 Dealing with exceptions for CdtrAgt
                        try
                        {
                            XmlElement eCdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                            XmlElement eFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                            // CdtrAgt is built bottom-up. The BIC and country are added only when
                            // present, and each container is attached only if it gained children,
                            // so a payment with neither leaves out CdtrAgt entirely.
                            if (xPayment["Modtagerbankswift"].InnerText != "")
                            {
                                eFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", xPayment["Modtagerbankswift"].InnerText));
                            }

                            // Domestic TRFD payments never get a creditor-agent postal address,
                            // even when Modtagerbanklandekode is set.
                            if (country != "TRFD")
                            {
                                XmlElement ePstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                if (!string.IsNullOrEmpty(xPayment["Modtagerbanklandekode"].InnerText))
                                {
                                    ePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xPayment["Modtagerbanklandekode"].InnerText));
                                }

                                if (ePstlAdr.HasChildNodes)
                                {
                                    eFinInstnId.AppendChild(ePstlAdr);
                                }
                            }

                            if (eFinInstnId.HasChildNodes)
                            {
                                eCdtrAgt.AppendChild(eFinInstnId);
                            }

                            if (eCdtrAgt.HasChildNodes)
                            {
                                eCdtTrfTxInf.AppendChild(eCdtrAgt);
                            }

                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(channel, e, xPayment1);
                            throw e;
                        }

                        //#6 Dealing with exceptions for CreditorInformation
                        try
                        {
                            XmlElement eCdtr, ePstlAdr;

                            eCdtr = sepaXmlDoc.CreateElement("Cdtr");
                            eCdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xPayment["Modtagernavn"].InnerText));
                            ePstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

                            // The creditor country is the first two characters of
                            // ModtagerbankIBAN; for example, an IBAN beginning DE yields DE. A
                            // value shorter than two characters is used whole.
                            string Ctry = xPayment["ModtagerbankIBAN"].InnerText;
                            //Extracting the first 2 letters of the IBAN.
                            if (Ctry.Length >= 2)
                            {
                                Ctry = Ctry.Substring(0, 2);
                            }

                            // Ctry and the address lines are written only when a Modtageradresse
                            // element exists. Otherwise an empty PstlAdr is still appended to
                            // Cdtr.
                            if (xPayment["Modtageradresse"] != null)
                            {
                                ePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", Ctry));
                                string AddressLine1 = string.Empty;
                                string AddressLine2 = string.Empty;

                                if (!string.IsNullOrEmpty(xPayment["Modtageradresse"].InnerText))
                                {
                                    // The first address line is street plus a space plus the
                                    // optional second street line. For example, "Main Street 1"
                                    // and "Floor 2" give "Main Street 1 Floor 2". When the second
                                    // line is missing, the trailing space remains.
                                    AddressLine1 = AddressLine1 + xPayment["Modtageradresse"].InnerText + " ";
                                }


                                if ((xPayment["Modtageradresse2"] != null) && (!string.IsNullOrEmpty(xPayment["Modtageradresse2"].InnerText)))
                                {
                                    AddressLine1 += xPayment["Modtageradresse2"].InnerText;
                                }


                                // Each AdrLine is capped at 35 characters by truncation, for
                                // example a 40-character street line keeps its first 35
                                // characters. Nothing is carried over to the next line.
                                if ((AddressLine1).Length > 35)
                                {
                                    AddressLine1 = AddressLine1.Substring(0, 35);
                                }

                                if ((xPayment["Modtagerpostnr"] != null) && (!string.IsNullOrEmpty(xPayment["Modtagerpostnr"].InnerText)))
                                {
                                    // The second address line is postcode, a space, then city,
                                    // built and truncated the same way as the first.
                                    AddressLine2 = AddressLine2 + xPayment["Modtagerpostnr"].InnerText + " ";
                                }


                                if ((xPayment["Modtagerby"] != null) && (!string.IsNullOrEmpty(xPayment["Modtagerby"].InnerText)))
                                {
                                    AddressLine2 += xPayment["Modtagerby"].InnerText;
                                }

                                if ((AddressLine2).Length > 35)
                                {
                                    AddressLine2 = AddressLine2.Substring(0, 35);
                                }

                                // An empty line is skipped, so PstlAdr can hold zero, one or two
                                // AdrLine elements after Ctry.
                                if (!string.IsNullOrEmpty(AddressLine1))
                                {
                                    ePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", AddressLine1));
                                }

                                if (!string.IsNullOrEmpty(AddressLine2))
                                {
                                    ePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", AddressLine2));
                                }


                            }
                            eCdtr.AppendChild(ePstlAdr);
                            eCdtTrfTxInf.AppendChild(eCdtr);

                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(channel, e, xPayment1);
                            throw e;
                        }

                        //#7 Dealing with exceptions for Creditor Account
                        try
                        {
                            XmlElement eCdtrAcct, eId, eOthr;
                            eCdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                            eId = sepaXmlDoc.CreateElement("Id");
                            // The creditor account form depends on the method. SEPA uses the IBAN
                            // when it is present. TRFD uses Othr/Id with the first two characters
                            // removed. TRFI uses Othr/Id with the value unchanged. Any other
                            // method leaves Id empty.
                            if (country.Equals("SEPA"))
                            {
                                if (xPayment["ModtagerbankIBAN"].InnerText != "")
                                {
                                    eId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", xPayment["ModtagerbankIBAN"].InnerText));
                                }
                            }
                            else if (country.Equals("TRFD"))
                            {
                                // Drops the leading two characters, for example DK0012345678
                                // becomes 0012345678. A value shorter than two characters throws
                                // on Substring, and the creditor-account handler receives that
                                // exception.
                                string eDKNo = xPayment["ModtagerbankIBAN"] != null ? xPayment["ModtagerbankIBAN"].InnerText.Substring(2, xPayment["ModtagerbankIBAN"].InnerText.Length - 2) : string.Empty;
                                eOthr = sepaXmlDoc.CreateElement("Othr");
                                eOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", eDKNo));
                                eId.AppendChild(eOthr);
                            }
                            else if (country.Equals("TRFI"))
                            {
                                eOthr = sepaXmlDoc.CreateElement("Othr");
                                eOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xPayment["ModtagerbankIBAN"].InnerText));
                                eId.AppendChild(eOthr);
                            }
                            eCdtrAcct.AppendChild(eId);
                            eCdtTrfTxInf.AppendChild(eCdtrAcct);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(channel, e, xPayment1);
                            throw e;
                        }


                        // Only TRFI payments carry the proprietary purpose FRGN.
                        if (country.Equals("TRFI"))
                        {
                            XmlElement ePurp = sepaXmlDoc.CreateElement("Purp");
                            ePurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "FRGN"));
                            eCdtTrfTxInf.AppendChild(ePurp);
                        }

                        //#8 Dealing with exceptions for Remittance Information
                        try
                        {
                            XmlElement eRmtInf = sepaXmlDoc.CreateElement("RmtInf");
                            //Aviserings tekster - ustruktureret/strukturedret
                            XmlNodeList tekstNode = xPayment["Advisering"].SelectNodes("Tekst");

                            if (tekstNode.Count > 0)
                            {
                                // Called only when there is at least one Tekst line.
                                // CommonTools.BuildAdviceLines writes Ustrd children into eRmtInf,
                                // and RmtInf is attached only if that produced any.
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", tekstNode, ref eRmtInf, ref sepaXmlDoc);
                            }
                            if (eRmtInf.HasChildNodes)
                            {
                                eCdtTrfTxInf.AppendChild(eRmtInf);
                            }

                            // The transaction block is attached to its PmtInf only after every
                            // section has succeeded, so a rethrown failure never leaves a
                            // half-built payment in the document.
                            ePmtInf.AppendChild(eCdtTrfTxInf);

                            eSubGrpHdr.AppendChild(ePmtInf);
                            // Each iteration appends the same CstmrCdtTrfInitn element again. DOM
                            // AppendChild moves a node that is already in the tree, so it still
                            // appears once under Document, with all PmtInf children inside.
                            eDocument.AppendChild(eSubGrpHdr);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(channel, e, xPayment1);
                            throw e;
                        }

                        if (xPayment1.SelectSingleNode("Betalingsmetode").InnerText != "" && xPayment1.SelectSingleNode("Betalingsmetode") != null)
                        {
                            // country is set again from this payment's method; nothing later in
                            // this iteration reads it.
                            country = xPayment1.SelectSingleNode("Betalingsmetode").InnerText;
                        }

                        transactionEndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // Adds this payment's log row, timed from the start of this iteration. The
                        // timestamps are then cleared so the next payment starts fresh.
                        rowSql = DBConnection.GenerateColumnValuesForTransactionLog(rowSql, messageId, EnumTransactionType.Main(TransactionType.Payment), channel, transactionStartTime, transactionEndTime, xPayment1);
                        transactionEndTime = string.Empty;
                        transactionStartTime = string.Empty;

                    }

                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // All header and payment rows run in a single call, reached only when every
                    // payment converted. A failure in any payment therefore logs nothing for the
                    // file.
                    DBConnection.ExecuteTransactionFromString(rowSql);
                }
                catch (Exception)
                {
                    // A bare throw rethrows the exception as raised, including those already
                    // passed to a section handler.
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces resultXml's content with a fixed version document and always returns true.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }
    }
}
