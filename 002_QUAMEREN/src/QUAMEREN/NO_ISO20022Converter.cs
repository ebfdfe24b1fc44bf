/*
 * Converts bank XML for one channel in two directions. ConvertAccountStatement reads a
 * camt.053.001.02 statement and writes a flat, namespace-less result document: one Kontoudtog
 * element for each Stmt, holding header fields and then one Postering for each Ntry.
 * ConvertPayment reads an internal payment document and writes a pain.001.001.03 Document in which
 * every Betaling element becomes one PmtInf with one CdtTrfTxInf. As it goes, it accumulates
 * transaction-log values in one string, which goes to DBConnection only after the whole output has
 * been built. Version writes a fixed version string. All three methods return true when they
 * finish and signal failure only by throwing.
 */
namespace QUAMEREN
{
    using System.Xml;
    using System.ComponentModel.Composition;
    using System;

    /// <summary>
    /// MEF exports the class under the IXmlConverter contract. The Channel metadata value "NO-ISO"
    /// is the only non-empty metadata, so it is what a host can use to tell this converter apart
    /// from other exports. Description and Bank are blank.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "NO-ISO")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public class NO_ISO20022Converter : IXmlConverter
    {
        /// <summary>
        /// The class declares no fields, so each call works only on its own arguments and one
        /// instance can be reused across calls.
        /// </summary>
        public NO_ISO20022Converter()
        {
        }
        /// <summary>
        /// Requires a root element in the camt.053.001.02 namespace. The caller must pass a
        /// non-null resultXml, because the method loads into that instance instead of assigning a
        /// new one. Whatever the instance held before is replaced by a fresh &lt;result&gt; root,
        /// and one Kontoudtog is appended under it for each Stmt found. Missing optional source
        /// fields leave the matching output element empty. The required fields listed below throw
        /// when absent.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {
            // A document with no root element makes DocumentElement null, so such input fails here
            // before the namespace check.
            string namespaceUrl = accXml.DocumentElement.NamespaceURI;

            // The comparison is exact, so any other camt.053 version or a different message type
            // is rejected with the namespace shown in the message.
            if (namespaceUrl != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
            {
                throw new Exception(string.Format("The file format ({0}) is incorrect according to the channel", namespaceUrl));
            }
            else
            {
                // The camt elements sit in a default namespace, and XPath can only address them
                // through a prefix. So "x" is bound to the same URI, and every path step below
                // must carry x:.
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(accXml.NameTable);
                nsmgr.AddNamespace("x", namespaceUrl);
                // Passing this empty namespace to CreateNode keeps every output element outside
                // any namespace, matching the plain <result> root.
                string nsEmpty = "";
                resultXml.LoadXml("<result></result>");
                XmlNode resultRootNode;
                XmlNode tempNode;
                XmlNode appendedNode;
                XmlNode tmpNode;
                // The descendant search starts at the root and returns the first MsgId in document
                // order, normally the group header's. Its text is copied unchanged into every
                // Kontoudtog. If the document has no MsgId, each Kontoudtog gets an empty
                // MessageId.
                tmpNode = accXml.SelectSingleNode(".//x:MsgId", nsmgr);
                string messageId = string.Empty;
                
                if (tmpNode != null)
                {
                    messageId = tmpNode.InnerText;
                }

                // GetElementsByTagName matches the qualified name, so Stmt elements written with a
                // prefix such as "ns:Stmt" are not found; only unprefixed ones in the default
                // namespace match. With no Stmt at all, the result stays as an empty <result> and
                // true is still returned.
                foreach (XmlNode xn in accXml.GetElementsByTagName("Stmt"))
                {
                    // resultRootNode is reset to the document root on every pass, so each
                    // Kontoudtog becomes a sibling under <result> and never nests inside the
                    // previous statement.
                    resultRootNode = resultXml.DocumentElement;
                    tempNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", nsEmpty);
                    resultRootNode.AppendChild(tempNode);
                    resultRootNode = tempNode;

                    // The statement Id is optional: without x:Id the ID element is still emitted,
                    // but empty, so every Kontoudtog keeps the same element layout.
                    appendedNode = resultXml.CreateNode(XmlNodeType.Element, "ID", nsEmpty);
                    if (xn.SelectSingleNode("x:Id", nsmgr) != null)
                    {
                        appendedNode.InnerText = xn.SelectSingleNode("x:Id", nsmgr).InnerText;
                    }
                   
                    resultRootNode.AppendChild(appendedNode);

                    appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", nsEmpty);
                    // CreDtTm is required. SelectSingleNode returns null without it, and InnerText
                    // then throws. The raw value goes through CommonTools.FormatAccDate, the same
                    // routine later used for booking and value dates.
                    appendedNode.InnerText = CommonTools.FormatAccDate(xn.SelectSingleNode("x:CreDtTm", nsmgr).InnerText);
                    resultRootNode.AppendChild(appendedNode);

                    // Regnummer is always written empty. Only Acct/Id/IBAN feeds Kontonummer, so
                    // an account identified only by Othr/Id leaves Kontonummer empty here, even
                    // though HeaderIBAN below still picks it up.
                    appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", nsEmpty);
                    resultRootNode.AppendChild(appendedNode);

                    appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", nsEmpty);
                    if (xn.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr) != null)
                    {
                        appendedNode.InnerText = xn.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr).InnerText;
                    }
                    resultRootNode.AppendChild(appendedNode);

                    appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", nsEmpty);
                    if (xn.SelectSingleNode("x:Acct/x:Ccy", nsmgr) != null)
                    {
                        appendedNode.InnerText = xn.SelectSingleNode("x:Acct/x:Ccy", nsmgr).InnerText;
                    }
                    resultRootNode.AppendChild(appendedNode);

                    // BalanceType is the constant CLBD for every statement, whatever balance types
                    // the input carries.
                    appendedNode = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", nsEmpty);
                    appendedNode.InnerText = "CLBD";
                    resultRootNode.AppendChild(appendedNode);

                    appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", nsEmpty);
                    // First tests whether any balance has type code OPBD, then selects that Bal
                    // element again by predicate to read its indicator and amount. A CRDT
                    // indicator gives a "+" prefix and any other value gives "-". The decimal
                    // point becomes a comma. Example: Amt 1234.50 with CdtDbtInd DBIT yields
                    // "-1234,50". If the OPBD balance lacks CdtDbtInd or Amt, InnerText on null
                    // throws.
                    if (xn.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", nsmgr) != null)
                    {

                        string sCdtDbtIndOpb = xn.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText;
                        string sAmtOpb = xn.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText;
                        if (sCdtDbtIndOpb == "CRDT")
                        {
                            appendedNode.InnerText = "+" + sAmtOpb.Replace('.', ',');
                        }
                        else
                        {
                            appendedNode.InnerText = "-" + sAmtOpb.Replace('.', ',');
                        }
                    }
                    resultRootNode.AppendChild(appendedNode);

                    appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", nsEmpty);
                    // Same rule as Startsaldo, for the CLBD balance. Example: Amt 980.00 with CRDT
                    // yields "+980,00". Without a CLBD balance, Slutsaldo is emitted empty.
                    if (xn.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", nsmgr) != null)
                    {


                        string sCdtDbtIndClb = xn.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText;
                        string sAmtClb = xn.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText;
                        if (sCdtDbtIndClb == "CRDT")
                        {
                            appendedNode.InnerText = "+" + sAmtClb.Replace('.', ',');
                        }
                        else
                        {
                            appendedNode.InnerText = "-" + sAmtClb.Replace('.', ',');
                        }
                    }
                    resultRootNode.AppendChild(appendedNode);

                    appendedNode = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", nsEmpty);
                    // Unlike Slutsaldo, there is no existence check here, so a statement without a
                    // CLBD balance throws at this point. The raw indicator text (CRDT or DBIT) is
                    // copied as-is, with no sign conversion.
                    appendedNode.InnerText = xn.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText;
                    resultRootNode.AppendChild(appendedNode);

                    appendedNode = resultXml.CreateNode(XmlNodeType.Element, "MessageId", nsEmpty);
                    // The same document-wide messageId found before the loop is repeated in each
                    // statement.
                    appendedNode.InnerText = messageId;
                    resultRootNode.AppendChild(appendedNode);

                    //HeaderIBAN
                    appendedNode = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", nsEmpty);
                    // Acct is required: without it, accountIdNode is null and the next
                    // SelectSingleNode throws. Acct/Id/Othr/Id is preferred, and Acct/Id/IBAN is
                    // the fallback, so HeaderIBAN can hold a non-IBAN identifier.
                    XmlNode accountIdNode = xn.SelectSingleNode("x:Acct", nsmgr);
                    accountIdNode = accountIdNode.SelectSingleNode("x:Id/x:Othr/x:Id", nsmgr);

                    // try to get the account number as the others ID or id/Id/IBAN as IBAN
                    if (accountIdNode != null)
                    {
                        appendedNode.InnerText = accountIdNode.InnerText;
                    }
                    else
                    {
                        accountIdNode = xn.SelectSingleNode("x:Acct", nsmgr);
                        accountIdNode = accountIdNode.SelectSingleNode("x:Id/x:IBAN", nsmgr);
                        if (accountIdNode != null)
                        {
                            appendedNode.InnerText = accountIdNode.InnerText;
                        }
                    }

                    resultRootNode.AppendChild(appendedNode);

                    // Only Ntry elements that are direct children of this Stmt are read. Each
                    // Postering is appended after the header fields above, so within a Kontoudtog
                    // all header elements precede all postings.
                    foreach (XmlNode entry in xn.SelectNodes("x:Ntry", nsmgr))
                    {
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", nsEmpty);
                        resultRootNode.AppendChild(appendedNode);
                        // postering keeps the Postering element so the child fields can be
                        // appended to it, while appendedNode is reused for each new child.
                        XmlNode postering = appendedNode;

                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", nsEmpty);
                        postering.AppendChild(appendedNode);
                        // Posteringstype joins the domain code, family code and sub-family code
                        // with no separator, skipping any that are absent. Example: PMNT, RCDT and
                        // ESCT give "PMNTRCDTESCT". The node is appended before its text is set;
                        // this works because the text is assigned through the same reference.
                        string nodeValue = "";

                        if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr) != null)
                        {
                            nodeValue = nodeValue + entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr).InnerText;
                        }
                        if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr) != null)
                        {
                            nodeValue = nodeValue + entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr).InnerText;
                        }
                        if (entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr) != null)
                        {
                            nodeValue = nodeValue + entry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr).InnerText;
                        }
                        appendedNode.InnerText = nodeValue;


                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", nsEmpty);
                        // BookgDt/Dt is required; an entry whose booking date is given only as
                        // BookgDt/DtTm throws here. ValDt/Dt, by contrast, is optional and leaves
                        // Rentedato empty when absent.
                        appendedNode.InnerText = CommonTools.FormatAccDate(entry.SelectSingleNode("x:BookgDt/x:Dt", nsmgr).InnerText);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", nsEmpty);
                        if (entry.SelectSingleNode("x:ValDt/x:Dt", nsmgr) != null)
                        {
                            appendedNode.InnerText = CommonTools.FormatAccDate(entry.SelectSingleNode("x:ValDt/x:Dt", nsmgr).InnerText);
                        }
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", nsEmpty);
                        // The entry amount and its Ccy attribute are required. A missing Amt
                        // element or a missing Ccy attribute makes this line throw.
                        appendedNode.InnerText = entry.SelectSingleNode("x:Amt", nsmgr).Attributes.GetNamedItem("Ccy").InnerText;
                        postering.AppendChild(appendedNode);
                        // Valutakurs is always empty. The empty elements that follow, such as
                        // Afsenderreference, Saldo and Kontonavn, are still emitted so every
                        // Postering has the same fixed element order.
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", nsEmpty);
                        postering.AppendChild(appendedNode);

                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", nsEmpty);
                        // Same sign rule as the balances, using the entry's own CdtDbtInd, which
                        // is required. Example: Amt 250.00 with CRDT yields "+250,00", and 75.5
                        // with DBIT yields "-75,5"; the number is not reformatted beyond the comma
                        // swap.
                        if (entry.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                        {
                            appendedNode.InnerText = "+" + entry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                        }
                        else
                        {
                            appendedNode.InnerText = "-" + entry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                        }
                        postering.AppendChild(appendedNode);

                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", nsEmpty);
                        // Posteringstekst takes the proprietary bank transaction code, not free
                        // text; if BkTxCd/Prtry/Cd is absent, the element stays empty.
                        if (entry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr) != null)
                        {
                            appendedNode.InnerText = entry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr).InnerText;
                        }
                        postering.AppendChild(appendedNode);

                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", nsEmpty);
                        // SelectSingleNode returns only the first match, so an entry with several
                        // TxDtls contributes only the first transaction's EndToEndId.
                        if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr) != null)
                        {
                            appendedNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr).InnerText;
                        }
                        postering.AppendChild(appendedNode);

                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", nsEmpty);
                        // Bankreference comes from AddtlInfInd/MsgNmId on the entry itself, not
                        // from the transaction details.
                        if (entry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr) != null)
                        {
                            appendedNode.InnerText = entry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr).InnerText;
                        }
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "IBAN", nsEmpty);
                        // The IBAN is the creditor account of the first TxDtls. A debtor account,
                        // or an account identified only by Othr, is not read, and the element is
                        // then empty.
                        if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr) != null)
                        {
                            appendedNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr).InnerText;
                        }
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", nsEmpty);
                        // Debitorident takes the structured creditor reference
                        // (RmtInf/Strd/CdtrRefInf/Ref) of the first transaction detail that has
                        // one.
                        if (entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr) != null)
                        {
                            appendedNode.InnerText = entry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr).InnerText;
                        }
                        postering.AppendChild(appendedNode);

                        // Refprimdok through Reftekst6 are always emitted empty, so each Postering
                        // carries all these slots in fixed order.
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", nsEmpty);
                        postering.AppendChild(appendedNode);
                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", nsEmpty);
                        postering.AppendChild(appendedNode);

                        appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", nsEmpty);
                        postering.AppendChild(appendedNode);
                        // From here on, postering points at Advisering, so the Tekst lines below
                        // become its children. The next Ntry iteration creates a fresh Postering,
                        // so the reassignment does not leak across entries.
                        postering = appendedNode;

                        // One Tekst is written for each unstructured remittance line, across all
                        // TxDtls of the entry and in document order. An entry with no Ustrd lines
                        // leaves Advisering empty.
                        foreach (XmlNode xUstrd in entry.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", nsmgr))
                        {
                            appendedNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", nsEmpty);
                            appendedNode.InnerText = xUstrd.InnerText;
                            postering.AppendChild(appendedNode);
                        }
                    }

                }

                // True is returned after every statement has been converted; any missing required
                // field has already thrown before this point.
                return true;
            }
        }
        /// <summary>
        /// Converts every Betaling element of paymentXml into a pain.001.001.03 document, which is
        /// assigned to sepaXmlDoc. If there is no Betaling, sepaXmlDoc is left as the caller passed
        /// it, no log is written, and true is returned. usedChannel is passed to both the
        /// transaction log and each section's exception handler. Each payment section catches its
        /// own exception, reports it, and rethrows, so the first failing payment stops the whole
        /// conversion.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNode xnPayment;
            XmlNodeList pmtInfoList;
            // The string indexers on rootNode return the first child element with that name, or
            // null. GrpHdr is therefore required: without it, every rootNode["GrpHdr"]["MsgId"]
            // lookup below throws.
            XmlNode rootNode = paymentXml.DocumentElement;
            // sPostingQueries starts empty. Every GenerateColumnValuesForTransactionLog call
            // receives it and returns the extended string, so header and payment entries build up
            // in call order.
            string sPostingQueries = "";
            string statusName = "";
            // In the header section, statusNameStopTime holds the header start time. In the
            // payment loop, it holds each payment's finish time and is cleared afterwards.
            string statusNameStopTime = "";

            // GetElementsByTagName finds Betaling elements at any depth, by exact name. The header
            // reads from rootNode["Betaling"], which is only the first direct child, so those two
            // sources can differ in nested input.
            pmtInfoList = paymentXml.GetElementsByTagName("Betaling");

            if (pmtInfoList.Count > 0)
            {
                // A new document replaces the caller's instance only once at least one payment
                // exists. From here, the output is built in memory and is only re-read, not
                // validated.
                sepaXmlDoc = new XmlDocument();
                XmlDeclaration xDeclaration = sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                sepaXmlDoc.AppendChild(xDeclaration);
                // PreserveWhitespace is set before the final LoadXml, so any whitespace the
                // document holds is kept when it is serialized and parsed again.
                sepaXmlDoc.PreserveWhitespace = true;
                XmlElement sepaRootElement;
                DateTime dStartTime;
                DateTime dFinishTime;
                // All output elements are created without a namespace. The pain.001 namespace
                // exists only as this xmlns attribute until the finished document is read back
                // below, which puts every element in it.
                sepaRootElement = sepaXmlDoc.CreateElement("Document");
                sepaRootElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                sepaRootElement.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(sepaRootElement);

                // sMessageId identifies the run in the transaction log only. When the input has no
                // MsgId, the log gets this fixed text, while the document's own MsgId comes from
                // CommonTools.GetMsgid, so the two values differ in that case.
                string sMessageId = rootNode["GrpHdr"]["MsgId"] != null && rootNode["GrpHdr"]["MsgId"].InnerText != "" ? rootNode["GrpHdr"]["MsgId"].InnerText : "No message id available";



                // cstmrCdtTrfInitn is created outside the tries so that the header and every
                // PmtInf can be appended to the same element. It is attached to the root only
                // inside the payment loop.
                XmlElement cstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                // The outer catch rethrows with a bare throw, so an exception that a section
                // handler has already reported passes on to the caller unchanged.
                try
                {
                // Group header section: any exception while building GrpHdr is reported through
                // ExceptionHandlerGroupHeader with the whole input document and then rethrown, so
                // no payment is processed.
                try
                {
                    // The header start time is stamped with millisecond precision in this fixed
                    // format for the transaction log.
                    dStartTime = DateTime.Now;
                    statusNameStopTime = dStartTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                    XmlElement grpHdr = sepaXmlDoc.CreateElement("GrpHdr");

                    // An empty or missing input MsgId is replaced by a value from
                    // CommonTools.GetMsgid, so the output MsgId is never taken from empty input
                    // text.
                    if (rootNode["GrpHdr"]["MsgId"] != null && rootNode["GrpHdr"]["MsgId"].InnerText != "")
                    {
                        grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", rootNode["GrpHdr"]["MsgId"].InnerText));
                    }
                    else
                    {
                        grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                    }

                    // CreDtTm comes from CommonTools.GetDateTime at build time, not from the input
                    // document.
                    grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                    // Authstn/Cd is taken from the Statusniveau of the first direct Betaling child
                    // only, and applies to the whole message. If that first Betaling lacks
                    // Statusniveau, no Authstn is written, even when later payments have one.
                    if (rootNode["Betaling"]["Statusniveau"] != null && rootNode["Betaling"]["Statusniveau"].InnerText != "")
                    {
                        XmlElement authstn = sepaXmlDoc.CreateElement("Authstn");
                        authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", rootNode["Betaling"]["Statusniveau"].InnerText));
                        grpHdr.AppendChild(authstn);
                    }
                    // NbOfTxs is the number of Betaling elements found. Each one produces exactly
                    // one CdtTrfTxInf below, so the count matches; for example, three Betaling
                    // elements give "3".
                    grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", pmtInfoList.Count.ToString()));
                    XmlElement initgPty = sepaXmlDoc.CreateElement("InitgPty");

                    if (rootNode["GrpHdr"]["InitgPtyNm"] != null && rootNode["GrpHdr"]["InitgPtyNm"].InnerText != "")
                    {
                        initgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", rootNode["GrpHdr"]["InitgPtyNm"].InnerText));
                    }
                    // A non-empty BankIdentifikation becomes InitgPty/Id/OrgId/Othr with Id first
                    // and then SchmeNm/Cd CUST. Othr is attached to OrgId before its SchmeNm is
                    // added, which works because all of these are references within the same
                    // document.
                    if (rootNode["GrpHdr"]["BankIdentifikation"] != null && rootNode["GrpHdr"]["BankIdentifikation"].InnerText != "")
                    {
                        XmlElement iD = sepaXmlDoc.CreateElement("Id");
                        initgPty.AppendChild(iD);

                        XmlElement orgId = sepaXmlDoc.CreateElement("OrgId");
                        iD.AppendChild(orgId);

                        XmlElement othr = sepaXmlDoc.CreateElement("Othr");
                        othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", rootNode["GrpHdr"]["BankIdentifikation"].InnerText));
                        orgId.AppendChild(othr);

                        XmlElement schemeName = sepaXmlDoc.CreateElement("SchmeNm");
                        schemeName.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                        othr.AppendChild(schemeName);
                    }
                    // InitgPty is appended even when neither the name nor the identification was
                    // present, leaving an empty InitgPty element.
                    grpHdr.AppendChild(initgPty);
                    cstmrCdtTrfInitn.AppendChild(grpHdr);
                    dFinishTime = DateTime.Now;
                    string statusNameStartTime = dFinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                    if (rootNode["Betaling"]["Betalingsmetode"].InnerText != "" && rootNode["Betaling"]["Betalingsmetode"] != null)
                    {
                        string paymentMethod = rootNode["Betaling"]["Betalingsmetode"].InnerText;
                    }

                    // The header log entry uses the header start and finish times, the fixed
                    // message id and the root node. Within this method it only extends the string;
                    // nothing is executed until after the loop.
                    sPostingQueries = DBConnection.GenerateColumnValuesForTransactionLog(sPostingQueries, sMessageId, EnumTransactionType.Main(TransactionType.Header), usedChannel, statusNameStopTime, statusNameStartTime, rootNode);

                }
                catch (Exception ex)
                {
                    // The handler receives the channel, the exception and the whole input
                    // document, because a header failure cannot be tied to one payment.
                    CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, paymentXml);
                    throw ex;
                }

                // Each Betaling becomes one PmtInf. Its sections (method, debtor, debtor account,
                // debtor agent, transaction, creditor agent, creditor, creditor account,
                // remittance) each have their own try, so the matching handler is told which part
                // failed for which payment.
                foreach (XmlNode xnPmtInf in pmtInfoList)
                {
                   
                    // Betalingsmetode must be a direct child of each Betaling; a missing one
                    // throws outside any section try. The values CHK, SEPA, TRFI and TRFD select
                    // branches below, and other values fall through to defaults.
                    string pmntMethod = xnPmtInf.SelectSingleNode("Betalingsmetode").InnerText;
                    xnPayment = xnPmtInf;
                    // statusName is this payment's start time for the log entry written at the end
                    // of the iteration.
                    dFinishTime = DateTime.Now;
                    statusName = dFinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff");


                    XmlElement pmtInf = sepaXmlDoc.CreateElement("PmtInf");

                    // Both flags are derived from Kanal and drive later choices:
                    // isSwiftCodeOrSepaCode affects the creditor agent, the creditor account and
                    // the remittance reference, and isBankTransaction affects only the creditor
                    // account.
                    bool isSwiftCodeOrSepaCode = false;
                    bool isBankTransaction = false;
          
                    try
                    {
                        // PmtInfId joins UnikRegnskabsKode and TekniskReference without a
                        // separator, for example "A1" and "0007" give "A10007". The same joined
                        // value is reused as EndToEndId, so both identifiers are equal for every
                        // payment.
                        pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", xnPayment["UnikRegnskabsKode"].InnerText + xnPayment["TekniskReference"].InnerText));
                        // PmtMtd is CHK only for cheque payments; every other method, including
                        // SEPA, TRFI and TRFD, is sent as TRF.
                        if (pmntMethod != "CHK")
                        {
                            pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                        }
                        else
                        {
                            pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                        }

     
                        // These seven Kanal codes set isSwiftCodeOrSepaCode. Kanal must exist, and
                        // the comparison is exact string equality, so a code with extra spaces
                        // does not match.
                        if (xnPayment["Kanal"].InnerText == "01" || xnPayment["Kanal"].InnerText == "04" || xnPayment["Kanal"].InnerText == "15" || xnPayment["Kanal"].InnerText == "41" || xnPayment["Kanal"].InnerText == "71" || xnPayment["Kanal"].InnerText == "73" || xnPayment["Kanal"].InnerText == "75")
                        {
                            isSwiftCodeOrSepaCode = true;
                        }
                        // POCR, BOCR and BANK mark a bank transaction; later these take the
                        // Kreditornummer path for the creditor account.
                        if (xnPayment["Kanal"].InnerText == "POCR" || xnPayment["Kanal"].InnerText == "BOCR" || xnPayment["Kanal"].InnerText == "BANK")
                        {
                            isBankTransaction = true;
                        }
                        // PmtTpInf is always appended to the PmtInf, even when no branch below
                        // fills it, as for CHK or an unlisted method.
                        XmlElement pmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");

                            // SEPA always gets SvcLvl NURG and LclInstrm IN, so the HasChildNodes
                            // test is always true in this branch.
                            if (pmntMethod == "SEPA")
                            {
                                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement lclInstrm = sepaXmlDoc.CreateElement("LclInstrm");

                                svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));

                                pmtTpInf.AppendChild(svcLvl);
    
                            if (lclInstrm.HasChildNodes)
                            {
                                pmtTpInf.AppendChild(lclInstrm);
                            }
                        }
                        // TRFI picks codes from Kanal. Only the non-empty LclInstrm and CtgyPurp
                        // are appended, so the order stays SvcLvl, LclInstrm, CtgyPurp.
                        if (pmntMethod == "TRFI")
                        {
                            XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                            XmlElement lclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                            XmlElement ctgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");

                            switch (xnPayment["Kanal"].InnerText)
                            {
                                // URGP with Kanal2 GB gets SvcLvl SDVA and no local instrument.
                                // Any other Kanal2 gets URGP plus LclInstrm IN. Kanal2 must exist,
                                // or this line throws.
                                case "URGP":

                                    if (xnPayment["Kanal2"].InnerText == "GB")
                                    {
                                        svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                    }
                                    else
                                    {
                                        svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                        lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                    }
                                    break;
                                // ITC is the only TRFI case that also writes a category purpose
                                // (INTC).
                                case "ITC":
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                    lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                    ctgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                                    break;
                                default:
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                    lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                    break;
                            }
                            pmtTpInf.AppendChild(svcLvl);

                            if (lclInstrm.HasChildNodes)
                            {
                                pmtTpInf.AppendChild(lclInstrm);
                            }
                            if (ctgyPurp.HasChildNodes)
                            {
                                pmtTpInf.AppendChild(ctgyPurp);
                            }
                        }
                        // TRFD chooses codes from Kanal. Every case writes one SvcLvl, and only
                        // some cases add a local instrument or category purpose, which are
                        // appended only when non-empty.
                        if (pmntMethod == "TRFD")
                        {
                            XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                            XmlElement lclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                            XmlElement ctgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");

                            switch (xnPayment["Kanal"].InnerText)
                            {
                                case "CHAPS":
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                    break;
                                // These eight Kanal codes share the NURG service level and get no
                                // local instrument or category purpose.
                                case "POCR":
                                case "BOCR":
                                case "PLUS":
                                case "BANK":
                                case "SHORT":
                                case "OCR":
                                case "REF":
                                case "KID":
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                    break;
                                // SAL adds category purpose SALA on top of NURG.
                                case "SAL":
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                    ctgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SALA"));
                                    break;
                                case "ITC":
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                    ctgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                                    break;
                                default:
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                    // URGP is not a case label, so it reaches this default branch.
                                    // A local instrument is added only for a non-empty Kanal
                                    // outside the flagged set and with Kanal2 other than GB: URGP
                                    // gives SDCL, and any other code gives ONCL. Example: Kanal
                                    // URGP with Kanal2 DK gives NURG plus SDCL. An empty Kanal, or
                                    // a flagged code such as "71", gives NURG alone.
                                    if (xnPayment["Kanal"].InnerText != null && xnPayment["Kanal"].InnerText != "" && (!isSwiftCodeOrSepaCode) && xnPayment["Kanal2"].InnerText != "GB")
                                    {
                                        if (xnPayment["Kanal"].InnerText == "URGP")
                                        {
                                            lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                        }
                                        else
                                        {
                                            lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                        }
                                    }
                                    break;
                            }


                            pmtTpInf.AppendChild((svcLvl));

                            if (lclInstrm.HasChildNodes)
                            {
                                pmtTpInf.AppendChild((lclInstrm));
                            }
                            if (ctgyPurp.HasChildNodes)
                            {
                                pmtTpInf.AppendChild((ctgyPurp));
                            }
                        }
                        pmtInf.AppendChild((pmtTpInf));
                        // Betalingsdato is required and is reformatted by CommonTools.FormatDate.
                        // ReqdExctnDt always follows PmtTpInf.
                        pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(xnPayment["Betalingsdato"].InnerText)));
                    }
                    catch (Exception ex)
                    {
                        // A failure anywhere in the method and type section is reported with this
                        // payment's node, and then rethrown.
                        CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, xnPmtInf);
                        throw ex;
                    }
                    try
                    {
                        // The Firmanavn and Afsenderlandekode elements must exist in each
                        // Betaling, because InnerText is read without a null check.
                        XmlElement dbtr = sepaXmlDoc.CreateElement("Dbtr");
                        dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xnPayment["Firmanavn"].InnerText));

                        XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xnPayment["Afsenderlandekode"].InnerText));
                        dbtr.AppendChild(PstlAdr);

                        // Bankaftalenummer must exist. When it is non-empty, it becomes
                        // Dbtr/Id/OrgId/Othr/Id with scheme CUST; when empty, no Id is written.
                        if (xnPayment["Bankaftalenummer"].InnerText != "")
                        {
                            XmlElement id = sepaXmlDoc.CreateElement("Id");
                            XmlElement orgId = sepaXmlDoc.CreateElement("OrgId");
                            XmlElement othr = sepaXmlDoc.CreateElement("Othr");
                            id.AppendChild(orgId);
                            othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xnPayment["Bankaftalenummer"].InnerText));
                            XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                            othr.AppendChild(schmeNm);
                            orgId.AppendChild(othr);
                            dbtr.AppendChild(id);
                        }
                        pmtInf.AppendChild(dbtr);
                    }
                    catch (Exception ex)
                    {
                        CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, xnPmtInf);
                        throw ex;
                    }
                    try
                    {
                        XmlElement DbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
                        XmlElement DbtrAcctId = sepaXmlDoc.CreateElement("Id");
                        // An empty Afsenderbankiban falls back to a BBAN made by joining
                        // registration number and account number with no separator. For example,
                        // "1234" and "5678901" give Othr/Id "12345678901" with SchmeNm/Cd BBAN.
                        // Otherwise the IBAN is used directly.
                        if (xnPayment["Afsenderbankiban"].InnerText == "")
                        {
                            XmlElement DbtrAcctIdOthr = sepaXmlDoc.CreateElement("Othr");
                            DbtrAcctIdOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xnPayment["Afsenderbankregnr"].InnerText + xnPayment["Afsenderbankkontonr"].InnerText));
                            XmlElement DbtrAcctIdOthrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            DbtrAcctIdOthrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                            DbtrAcctIdOthr.AppendChild(DbtrAcctIdOthrSchmeNm);
                            DbtrAcctId.AppendChild(DbtrAcctIdOthr);
                        }
                        else
                        {
                            DbtrAcctId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", xnPayment["Afsenderbankiban"].InnerText));
                        }
                        DbtrAcct.AppendChild(DbtrAcctId);
                        // Ccy always follows Id inside DbtrAcct, and Afsenderbankvaluta must
                        // exist.
                        DbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", xnPayment["Afsenderbankvaluta"].InnerText));
                        pmtInf.AppendChild(DbtrAcct);
                    }
                    catch (Exception ex)
                    {
                        CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, xnPmtInf);
                        throw ex;
                    }

                    try
                    {
                        XmlElement DbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
                        XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                        // The debtor agent always gets a BIC from Afsenderbankswift and a
                        // PstlAdr/Ctry from Afsenderbanklandekode, with no emptiness check on
                        // either.
                        FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", xnPayment["Afsenderbankswift"].InnerText));
                        XmlElement DbtrAgtPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                        DbtrAgtPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xnPayment["Afsenderbanklandekode"].InnerText));
                        FinInstnId.AppendChild(DbtrAgtPstlAdr);
                        DbtrAgt.AppendChild(FinInstnId);
                        pmtInf.AppendChild(DbtrAgt);
                    }
                    catch (Exception ex)
                    {
                        CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, xnPmtInf);
                        throw ex;
                    }

                    // CdtTrfTxInf is created once per payment and filled across the following
                    // sections: payment id, amount, cheque, creditor agent, creditor, account,
                    // purpose, regulatory and remittance. It is attached to the PmtInf only at the
                    // end of the remittance section.
                    XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                    try
                    {
                        // ChrgBr goes on the PmtInf after DbtrAgt, not on the transaction. A later
                        // UltmtDbtr is inserted in front of it.
                        if (xnPayment["Omkostningskode1"].InnerText != "")
                        {
                            pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", xnPayment["Omkostningskode1"].InnerText));
                        }

                        XmlElement pmtId = sepaXmlDoc.CreateElement("PmtId");
                        if (xnPayment["Afsenderreference"].InnerText != "")
                        {
                            pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", xnPayment["Afsenderreference"].InnerText));
                        }
                        pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", xnPayment["UnikRegnskabsKode"].InnerText + xnPayment["TekniskReference"].InnerText));
                        CdtTrfTxInf.AppendChild(pmtId);

                        XmlElement instdAmountMain = sepaXmlDoc.CreateElement("Amt");
                        // An empty Modvaerdivalutakode gives Amt/InstdAmt carrying Belob in
                        // Valutakode. Otherwise Amt/EqvtAmt holds the same amount and currency
                        // plus CcyOfTrf. In both cases the amount text comes from
                        // CommonTools.GetAmount.
                        if (xnPayment["Modvaerdivalutakode"].InnerText == "")
                        {
                            XmlElement instdAmount = sepaXmlDoc.CreateElement("InstdAmt");
                            instdAmount.InnerText = CommonTools.GetAmount(xnPayment["Belob"].InnerText);
                            instdAmount.SetAttribute("Ccy", xnPayment["Valutakode"].InnerText);
                            instdAmountMain.AppendChild((instdAmount));
                            CdtTrfTxInf.AppendChild(instdAmountMain);
                        }
                        else
                        {
                            XmlElement instdAmount = sepaXmlDoc.CreateElement("EqvtAmt");
                            XmlElement innerInstdAmount = sepaXmlDoc.CreateElement("Amt");
                            innerInstdAmount.InnerText = CommonTools.GetAmount(xnPayment["Belob"].InnerText);
                            innerInstdAmount.SetAttribute("Ccy", xnPayment["Valutakode"].InnerText);
                            instdAmount.AppendChild((innerInstdAmount));
                            instdAmount.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", xnPayment["Modvaerdivalutakode"].InnerText));
                            instdAmountMain.AppendChild((instdAmount));
                            CdtTrfTxInf.AppendChild(instdAmountMain);
                        }

                        // Cheques get ChqTp BCHQ. Unless Kanal is CASH, the Kanal text itself
                        // becomes the delivery method code, Kanal2 becomes FrmsCd when non-empty,
                        // and the combination PUDB with sender bank country DK adds PrtLctn from
                        // Afsenderbankregnr.
                        if (pmntMethod == "CHK")
                        {
                            XmlElement chqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                            chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                            if (xnPayment["Kanal"].InnerText != "CASH")
                            {
                                XmlElement chqDlvyMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                                chqDlvyMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", xnPayment["Kanal"].InnerText));
                                chqInstr.AppendChild(chqDlvyMtd);

                                if (xnPayment["Kanal2"].InnerText != "")
                                {
                                    chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", xnPayment["Kanal2"].InnerText));
                                }
                                if (xnPayment["Kanal"].InnerText == "PUDB" && xnPayment["Afsenderbanklandekode"].InnerText == "DK")
                                {
                                    chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", xnPayment["Afsenderbankregnr"].InnerText));
                                }
                            }
                            CdtTrfTxInf.AppendChild(chqInstr);
                        }
                    }
                    catch (Exception ex)
                    {
                        CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, xnPmtInf);
                        throw ex;
                    }

                    try
                    {
                        // UltmtDbtr is written for Kanal PLUS, or for an empty Kanal with Kanal2
                        // NO on a TRFD payment, and only when Afsender1 is non-empty. Postcode,
                        // town and country are always added, and street and building only when
                        // Afsender3 is set.
                        if (xnPayment["Kanal"].InnerText == "PLUS" || (xnPayment["Kanal"].InnerText == "" && xnPayment["Kanal2"].InnerText == "NO" && pmntMethod == "TRFD"))
                        {
                            if (xnPayment["Afsender1"].InnerText != "")
                            {
                                XmlElement ultmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
                                ultmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xnPayment["Afsender1"].InnerText));
                                XmlElement ultmtDbtrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                if (xnPayment["Afsender3"].InnerText != "")
                                {
                                    // Both elements are created empty and passed by ref, so
                                    // SplitAddress can fill or replace them from the single
                                    // address string before they are appended.
                                    XmlElement streetName = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                    XmlElement buildingNumber = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                    CommonTools.SplitAddress(xnPayment["Afsender3"].InnerText, ref streetName, ref buildingNumber);
                                    ultmtDbtrPstlAdr.AppendChild(streetName);
                                    ultmtDbtrPstlAdr.AppendChild(buildingNumber);
                                }
                                ultmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", xnPayment["Afsenderpostnr"].InnerText));
                                ultmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", xnPayment["Afsenderby"].InnerText));
                                ultmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xnPayment["Afsenderlandekode"].InnerText));
                                ultmtDbtr.AppendChild(ultmtDbtrPstlAdr);
                                // When no ChrgBr was written, pmtInf["ChrgBr"] is null, and
                                // InsertBefore with a null reference appends at the end. Either
                                // way UltmtDbtr lands after DbtrAgt and before any ChrgBr.
                                pmtInf.InsertBefore(ultmtDbtr, pmtInf["ChrgBr"]);
                            }
                        }
                        XmlElement cdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                        XmlElement finInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                        // BACS and CHAPS identify the creditor agent by clearing system member.
                        // Otherwise a BIC or a clearing member is used, but not for CHK, BOCR,
                        // POCR, empty Modtagerbankswift and Modtagerbanknummer, or flag-set Kanal codes.
                        if (xnPayment["Kanal"].InnerText == "BACS" || xnPayment["Kanal"].InnerText == "CHAPS")
                        {
                            // The clearing system code comes from Modtagerbankkode and the member
                            // id from Modtagerbanknummer. The same shape is reused below when no
                            // BIC is available.
                            XmlElement clrSysMmId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                            XmlElement clsSysId = sepaXmlDoc.CreateElement("ClrSysId");
                            clsSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", xnPayment["Modtagerbankkode"].InnerText));
                            clrSysMmId.AppendChild(clsSysId);
                            clrSysMmId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", xnPayment["Modtagerbanknummer"].InnerText));
                            finInstnId.AppendChild(clrSysMmId);
                        }
                        else
                            if (pmntMethod != "CHK" && xnPayment["Kanal"].InnerText != "BOCR" && xnPayment["Kanal"].InnerText != "POCR" && (xnPayment["Modtagerbankswift"].InnerText != "" || xnPayment["Modtagerbanknummer"].InnerText != ""))
                        {
                            // Flagged Kanal codes get no BIC or clearing member here, but can
                            // still receive the postal address below.
                            if (!isSwiftCodeOrSepaCode)
                            {
                                // A non-empty Modtagerbankswift wins. The clearing member is used
                                // only when the BIC is empty and Modtagerbanknummer is set.
                                if(xnPayment["Modtagerbankswift"].InnerText != "")
                                {
                                    finInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", xnPayment["Modtagerbankswift"].InnerText));
                                }
                                else if (xnPayment["Modtagerbanknummer"].InnerText != "")
                                {
                                    XmlElement clrSysMmId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                    XmlElement clsSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                    clsSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", xnPayment["Modtagerbankkode"].InnerText));
                                    clrSysMmId.AppendChild(clsSysId);
                                    clrSysMmId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", xnPayment["Modtagerbanknummer"].InnerText));
                                    finInstnId.AppendChild(clrSysMmId);
                                }
                            }
                            // The creditor agent address is added for any method other than TRFD,
                            // for flagged codes, or when Kanal2 is GB. Example: TRFD with Kanal
                            // empty and Kanal2 DK gets no address. It contains only Ctry, so an
                            // empty Modtagerbanklandekode leaves it out entirely.
                            if ((pmntMethod != "TRFD" | isSwiftCodeOrSepaCode) || xnPayment["Kanal2"].InnerText == "GB")
                            {
                                XmlElement cdtrAgtPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                if (xnPayment["Modtagerbanklandekode"].InnerText != ""  && xnPayment["Modtagerbanklandekode"].InnerText != null)
                                {
                                    cdtrAgtPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xnPayment["Modtagerbanklandekode"].InnerText));
                                }
                                if (cdtrAgtPstlAdr.HasChildNodes)
                                {
                                    finInstnId.AppendChild(cdtrAgtPstlAdr);
                                }
                            }

                        }
                        // Empty containers are dropped from the inside out, so a payment that
                        // matched no identification rule gets no CdtrAgt at all instead of an
                        // empty one.
                        if (finInstnId.HasChildNodes)
                        {
                            cdtrAgt.AppendChild(finInstnId);
                        }
                        if (cdtrAgt.HasChildNodes)
                        {
                            CdtTrfTxInf.AppendChild(cdtrAgt);
                        }
                    }
                    catch (Exception ex)
                    {
                        CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, xnPmtInf);
                        throw ex;
                    }

                    try
                    {
                        XmlElement Cdtr = sepaXmlDoc.CreateElement("Cdtr");
                        // Modtagernavn must exist in every Betaling, and Nm is always written. The
                        // postal address that follows depends on the payment method.
                        Cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xnPayment["Modtagernavn"].InnerText));
                        XmlElement CdtrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                        switch (pmntMethod)
                        {
                            // TRFD uses structured parts. Street and building come from
                            // SplitAddress, and postcode and town are read only inside that
                            // branch, so without Modtageradresse they are skipped even when
                            // present. Ctry is added last, independently.
                            case "TRFD":
                                if (xnPayment["Modtageradresse"] != null && !string.IsNullOrEmpty(xnPayment["Modtageradresse"].InnerText))
                                {
                                    XmlElement streetName = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                    XmlElement buildingNumber = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                    CommonTools.SplitAddress(xnPayment["Modtageradresse"].InnerText, ref streetName, ref buildingNumber);
                                    CdtrPstlAdr.AppendChild(streetName);
                                    CdtrPstlAdr.AppendChild(buildingNumber);
                                    if (xnPayment["Modtagerpostnr"] != null && !string.IsNullOrEmpty(xnPayment["Modtagerpostnr"].InnerText))
                                    {
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", xnPayment["Modtagerpostnr"].InnerText));
                                    }

                                    if (xnPayment["Modtagerby"] != null && !string.IsNullOrEmpty(xnPayment["Modtagerby"].InnerText))
                                    {
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", xnPayment["Modtagerby"].InnerText));
                                    }
                                }
                                if (xnPayment["Modtagerlandekode"] != null && xnPayment["Modtagerlandekode"].InnerText != "")
                                {
                                    CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xnPayment["Modtagerlandekode"].InnerText));
                                }
                                break;
                            // TRFI writes Ctry first and then up to two AdrLine values. Each
                            // address line is padded to 35 characters before joining, so "Main St
                            // 1" plus a second line yields a 70-character first AdrLine. The
                            // second AdrLine is postcode, a space and town; for example, "0150"
                            // and "Oslo" give "0150 Oslo", and a postcode alone keeps its trailing
                            // space.
                            case "TRFI":

                                if (xnPayment["Modtagerlandekode"] != null && xnPayment["Modtagerlandekode"].InnerText != "")
                                {
                                    CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xnPayment["Modtagerlandekode"].InnerText));
                                }

                                string modtagerAdresse = "";
                                if (xnPayment["Modtageradresse"] != null && xnPayment["Modtageradresse"].InnerText != "")
                                {
                                    modtagerAdresse = xnPayment["Modtageradresse"].InnerText.PadRight(35, ' ');
                                }

                                if (xnPayment["Modtageradresse2"] != null && xnPayment["Modtageradresse2"].InnerText != "")
                                {
                                    modtagerAdresse = modtagerAdresse + xnPayment["Modtageradresse2"].InnerText.PadRight(35, ' ');
                                }
                                if (modtagerAdresse != "")
                                {
                                    CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", modtagerAdresse));
                                }

                                modtagerAdresse = "";
                                if (xnPayment["Modtagerpostnr"] != null && xnPayment["Modtagerpostnr"].InnerText != "")
                                {
                                    modtagerAdresse = xnPayment["Modtagerpostnr"].InnerText + " ";
                                }
                                if (xnPayment["Modtagerby"] != null && xnPayment["Modtagerby"].InnerText != "")
                                {
                                    modtagerAdresse = modtagerAdresse + xnPayment["Modtagerby"].InnerText;
                                }
                                if (modtagerAdresse != "")
                                {
                                    CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", modtagerAdresse));
                                }
                                break;

                            // Any other method, including SEPA and CHK, writes Ctry and then
                            // address, postcode and town as up to three separate AdrLine elements,
                            // each only when non-empty.
                            default:
                                if (xnPayment["Modtagerlandekode"] != null && !string.IsNullOrEmpty(xnPayment["Modtagerlandekode"].InnerText))
                                {
                                    CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xnPayment["Modtagerlandekode"].InnerText));
                                }
                                if (xnPayment["Modtageradresse"] != null && xnPayment["Modtageradresse"].InnerText != "")
                                {
                                    CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", xnPayment["Modtageradresse"].InnerText));
                                }
                                if (xnPayment["Modtagerpostnr"] != null && xnPayment["Modtagerpostnr"].InnerText != "")
                                {
                                    CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", xnPayment["Modtagerpostnr"].InnerText));
                                }
                                if (xnPayment["Modtagerby"] != null && xnPayment["Modtagerby"].InnerText != "")
                                {
                                    CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", xnPayment["Modtagerby"].InnerText));
                                }
                                break;
                        }
                        // PstlAdr is attached only when some branch gave it content, so Cdtr can
                        // consist of Nm alone.
                        if (CdtrPstlAdr.HasChildNodes)
                        {
                            Cdtr.AppendChild(CdtrPstlAdr);
                        }

                        CdtTrfTxInf.AppendChild(Cdtr);
                    }
                    catch (Exception ex)
                    {
                        CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, xnPmtInf);
                        throw ex;
                    }

                    try
                    {
                        // Cheque payments get no creditor account.
                        if (pmntMethod != "CHK")
                        {
                            // Flagged codes, bank transactions and PLUS identify the creditor by
                            // Kreditornummer under Othr. The scheme depends on Kanal: PLUS and
                            // POCR use Cd BBAN, BOCR and BANK use Prtry BGNR, and every remaining
                            // case, which here is the flagged codes, uses Prtry OCR.
                            if (isSwiftCodeOrSepaCode || isBankTransaction || xnPayment["Kanal"].InnerText == "PLUS")
                            {
                                XmlElement cdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                XmlElement cdtrAcctId = sepaXmlDoc.CreateElement("Id");
                                XmlElement othr = sepaXmlDoc.CreateElement("Othr");
                                othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xnPayment["Kreditornummer"].InnerText));
                                cdtrAcctId.AppendChild(othr);
                                XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                switch (xnPayment["Kanal"].InnerText)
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
                                othr.AppendChild(schmeNm);
                                cdtrAcct.AppendChild(cdtrAcctId);
                                CdtTrfTxInf.AppendChild(cdtrAcct);
                            }
                            else
                            {
                                // Otherwise ModtagerbankIBAN is used when non-empty. If it is
                                // empty, registration and account number are joined without a
                                // separator into an Othr/Id with scheme BBAN, the same rule as the
                                // debtor account.
                                XmlElement cdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                XmlElement cdtrAcctId = sepaXmlDoc.CreateElement("Id");
                                if (xnPayment["ModtagerbankIBAN"].InnerText != "")
                                {
                                    cdtrAcctId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", xnPayment["ModtagerbankIBAN"].InnerText));
                                }
                                else
                                {
                                    XmlElement CdtrAcctIdOthr = sepaXmlDoc.CreateElement("Othr");
                                    CdtrAcctIdOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xnPayment["Modtagerbankregnr"].InnerText +
                                                                                xnPayment["Modtagerbankkontonr"].InnerText));
                                    cdtrAcctId.AppendChild(CdtrAcctIdOthr);
                                    XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                    CdtrAcctIdOthr.AppendChild(schmeNm);

                                }
                                cdtrAcct.AppendChild(cdtrAcctId);
                                CdtTrfTxInf.AppendChild(cdtrAcct);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, xnPmtInf);
                        throw ex;
                    }

                    try
                    {
                        // Purp/Prtry carries Modtagerreference only when Kanal2 is empty; any
                        // Kanal2 value suppresses it.
                        if (xnPayment["Kanal2"].InnerText == "" && xnPayment["Modtagerreference"].InnerText != "")
                        {
                            XmlElement purp = sepaXmlDoc.CreateElement("Purp");
                            purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", xnPayment["Modtagerreference"].InnerText));
                            CdtTrfTxInf.AppendChild(purp);
                        }

                        // A non-empty Kategorikode adds regulatory reporting details: the creditor
                        // bank country if set, the code, and an optional description as Inf.
                        if (xnPayment["Kategorikode"] != null && xnPayment["Kategorikode"].InnerText != "")
                        {
                            XmlElement rgltryRptg = sepaXmlDoc.CreateElement("RgltryRptg");
                            XmlElement rgltryRptgDtls = sepaXmlDoc.CreateElement("Dtls");
                            if (xnPayment["Modtagerbanklandekode"].InnerText != "" && xnPayment["Modtagerbanklandekode"] != null)
                            {
                                rgltryRptgDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xnPayment["Modtagerbanklandekode"].InnerText));
                            }
                            rgltryRptgDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", xnPayment["Kategorikode"].InnerText));
                            if (xnPayment["Kategoribeskrivelse"] != null && xnPayment["Kategoribeskrivelse"].InnerText != "")
                            {
                                rgltryRptgDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", xnPayment["Kategoribeskrivelse"].InnerText));
                            }
                            rgltryRptg.AppendChild(rgltryRptgDtls);
                            CdtTrfTxInf.AppendChild(rgltryRptg);
                        }
                        XmlElement rmtInf = sepaXmlDoc.CreateElement("RmtInf");
                        // The Advisering element must exist, though it may have no Tekst lines.
                        // With no lines, no unstructured remittance is written, but the structured
                        // references below can still fill RmtInf.
                        XmlNodeList advLines = xnPayment["Advisering"].SelectNodes("Tekst");
                        if (advLines.Count > 0)
                        {
                            // i counts lines only for the fallback loop in the TRFD branch, where
                            // it tells whether the current line is the last.
                            int i = 1;
                            switch (pmntMethod)
                            {
                                case "TRFI":
                                case "SEPA":
                                    // TRFI with Kanal2 FI uses a different BuildAdviceLines
                                    // argument pair from the other TRFI and SEPA payments. All of
                                    // these write Ustrd elements into rmtInf.
                                    if (pmntMethod == "TRFI" && xnPayment["Kanal2"].InnerText == "FI")
                                    {
                                        CommonTools.BuildAdviceLines(1, 105, "Ustrd", advLines, ref rmtInf, ref sepaXmlDoc);
                                    }
                                    else
                                    {
                                     
                                        CommonTools.BuildAdviceLines(1, 140, "Ustrd", advLines, ref rmtInf, ref sepaXmlDoc);
                                    }
                                    break;

                                case "TRFD":
                                    // TRFD with an empty Kanal2 and a Kanal outside the flagged
                                    // set uses one argument set. All other TRFD payments are split
                                    // by Kanal and Kanal2 in the chain below, with OCR and KID
                                    // writing Strd instead of Ustrd.
                                    if (xnPayment["Kanal2"].InnerText == "" && (!isSwiftCodeOrSepaCode))
                                    {
                                        CommonTools.BuildAdviceLines(10, 140, "Ustrd", advLines, ref rmtInf, ref sepaXmlDoc);
                                    }
                                    else
                                    {
                                        if (xnPayment["Kanal"].InnerText == "BANK" || xnPayment["Kanal"].InnerText == "PLUS" || (xnPayment["Kanal"].InnerText == "" && xnPayment["Kanal2"].InnerText == "NO"))
                                        {
                                            CommonTools.BuildAdviceLines(5, 70, "Ustrd", advLines, ref rmtInf, ref sepaXmlDoc);
                                        }
                                        else if (xnPayment["Kanal"].InnerText == "CHAPS" || xnPayment["Kanal"].InnerText == "ITC" || (xnPayment["Kanal"].InnerText == "" && xnPayment["Kanal2"].InnerText == "FI"))
                                        {
                                            CommonTools.BuildAdviceLines(1, 140, "Ustrd", advLines, ref rmtInf, ref sepaXmlDoc);
                                        }
                                        else if (xnPayment["Kanal"].InnerText == "OCR")
                                        {

                                            CommonTools.BuildAdviceLines(1, 20, "Strd", advLines, ref rmtInf, ref sepaXmlDoc);
                                        }
                                        else if (xnPayment["Kanal"].InnerText == "KID")
                                        {
                                            CommonTools.BuildAdviceLines(1, 25, "Strd", advLines, ref rmtInf, ref sepaXmlDoc);
                                        }
                                        else if (xnPayment["Kanal"].InnerText == "BACS")
                                        {
                                            CommonTools.BuildAdviceLines(1, 18, "Ustrd", advLines, ref rmtInf, ref sepaXmlDoc);
                                        }
                                        else
                                        {
                                            // The fallback writes each non-empty line as its own
                                            // Ustrd. An empty line becomes "." unless it is the
                                            // last line. Example with lines "A", "" and "": i=1
                                            // writes "A"; i=2 writes "." because 2 < 3; i=3 writes
                                            // nothing because 3 < 3 is false.
                                            foreach (XmlNode xnLine in advLines)
                                            {
                                                if (!string.IsNullOrEmpty(xnLine.InnerText))
                                                {
                                                    rmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", xnLine.InnerText));
                                                }
                                                else if (string.IsNullOrEmpty(xnLine.InnerText) && i < advLines.Count)
                                                {
                                                    rmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));
                                                }
                                                i++;
                                            }
                                        }
                                    }
                                    break;

                                default:
                                    // Methods other than TRFI, SEPA and TRFD join all advice lines
                                    // with no separator into one Ustrd. For example, "Inv 1" and
                                    // "Inv 2" give "Inv 1Inv 2".
                                    string advText = "";
                                    foreach (XmlNode xnLine in advLines)
                                    {
                                        advText = advText + xnLine.InnerText;
                                    }
                                    rmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", advText));
                                    break;
                            }
                        }

                        // These Kanal values add a structured creditor reference of type SCOR,
                        // placed after any advice lines already in RmtInf. Debitoridentifikation
                        // must exist.
                        if (isSwiftCodeOrSepaCode || xnPayment["Kanal"].InnerText == "OCR" || xnPayment["Kanal"].InnerText == "BOCR" || xnPayment["Kanal"].InnerText == "POCR" || xnPayment["Kanal"].InnerText == "KID")
                        {
                            XmlElement strd = sepaXmlDoc.CreateElement("Strd");
                            XmlElement cdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");
                            XmlElement tp = sepaXmlDoc.CreateElement("Tp");
                            XmlElement cdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                            cdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                            tp.AppendChild(cdOrPrtry);

                            // Issr ISO is added only when the reference is longer than two
                            // characters and starts with "RF". So "RF12345" gets it, while a bare
                            // "RF" or "rf12345" does not, because Equals is case-sensitive.
                            if (xnPayment["Debitoridentifikation"].InnerText.Length > 2 && xnPayment["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                            {
                                tp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                            }

                            cdtrRefInf.AppendChild(tp);
                            // For flagged codes the reference is prefixed with the Kanal and a
                            // slash; for example, Kanal "71" with "12345" gives "71/12345". OCR,
                            // BOCR, POCR and KID use the bare Debitoridentifikation.
                            if (isSwiftCodeOrSepaCode)
                            {
                                cdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", xnPayment["Kanal"].InnerText + "/" + xnPayment["Debitoridentifikation"].InnerText));
                            }
                            else
                            {
                                cdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", xnPayment["Debitoridentifikation"].InnerText));
                            }
                            strd.AppendChild(cdtrRefInf);
                            rmtInf.AppendChild(strd);
                        }
                        // REF with Kanal2 FI adds a referred document of type CINV, numbered by
                        // Dokumentreference and dated by Dokumentdato through FormatDate. Both
                        // elements must exist.
                        if (xnPayment["Kanal"].InnerText == "REF" && xnPayment["Kanal2"].InnerText == "FI")
                        {
                            XmlElement strd = sepaXmlDoc.CreateElement("Strd");
                            XmlElement rfrdDocInf = sepaXmlDoc.CreateElement("RfrdDocInf");
                            XmlElement tp = sepaXmlDoc.CreateElement("Tp");
                            XmlElement cdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                            cdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CINV"));
                            tp.AppendChild(cdOrPrtry);
                            rfrdDocInf.AppendChild(tp);
                            rfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", xnPayment["Dokumentreference"].InnerText));
                            rfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RltdDt", CommonTools.FormatDate(xnPayment["Dokumentdato"].InnerText)));
                            strd.AppendChild(rfrdDocInf);
                            rmtInf.AppendChild(strd);
                        }

                        // RmtInf is left out when neither advice lines nor structured references
                        // produced content.
                        if (rmtInf.HasChildNodes)
                        {
                            CdtTrfTxInf.AppendChild(rmtInf);
                        }

                        // AppendChild first removes a node already in the tree, so re-appending
                        // cstmrCdtTrfInitn on every iteration keeps it as the single child of
                        // Document, while each PmtInf is added after the previous one.
                        pmtInf.AppendChild(CdtTrfTxInf);
                        cstmrCdtTrfInitn.AppendChild(pmtInf);
                        sepaRootElement.AppendChild(cstmrCdtTrfInitn);
                    }
                    catch (Exception ex)
                    {
                        CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, xnPmtInf);
                        throw ex;
                    }

                    // The finish time is taken after all sections succeed, so a payment that
                    // throws never gets a log entry.
                    dFinishTime = DateTime.Now;
                    statusNameStopTime = dFinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                    // The payment entry records this payment's start and finish times and its own
                    // Betaling node, and is appended to the same accumulated string as the header.
                    sPostingQueries = DBConnection.GenerateColumnValuesForTransactionLog(sPostingQueries, sMessageId, EnumTransactionType.Main(TransactionType.Payment), usedChannel, statusName, statusNameStopTime, xnPmtInf);
                    // Both timestamps are cleared so that no value carries over into the next
                    // payment's entry.
                    statusNameStopTime = "";
                    statusName = "";
                }
                // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                // The accumulated log runs only after every payment has been built and the
                // document re-read, so any earlier exception leaves nothing executed.
                DBConnection.ExecuteTransactionFromString(sPostingQueries);
                }
                catch (Exception)
                {
                    // The bare throw passes on exceptions from the header, the sections, the
                    // read-back or the log execution with their original stack traces.
                    throw;
                }
            }
            // True is returned both after a full conversion and when there was no Betaling and
            // nothing was built.
            return true;
        }
        /// <summary>
        /// Replaces the contents of the caller's non-null document with a fixed result/version
        /// element and always returns true; the input is not inspected.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }
    }
}
