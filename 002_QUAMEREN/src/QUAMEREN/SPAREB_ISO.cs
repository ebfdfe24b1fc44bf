/*
 * Converts bank XML in both directions through one converter class. ConvertAccountStatement reads
 * an ISO 20022 camt.053.001.02 statement and rebuilds it as a flat `<result>` document, with one
 * Kontoudtog per Stmt and one Postering per Ntry. Amounts in that output are signed and use a
 * decimal comma. ConvertPayment turns a document of Betaling elements into a pain.001.001.03
 * credit-transfer initiation, with one group header and then one PmtInf per Betaling. It collects
 * timing log rows for the header and for each payment, and runs them against the database in a
 * single call at the end. Version writes a fixed text. The three methods share no fields; each
 * writes only into the XmlDocument passed by ref.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using QUAMEREN;
using System.Xml.Linq;

using System.Xml.Serialization;

using System.ComponentModel.Composition;

namespace QUAMEREN
{
    /// <summary>
    /// Exported through MEF as an IXmlConverter. The Channel metadata key is declared twice with
    /// IsMultiple, so the export carries both channel names. Description and Bank are exported as
    /// empty strings.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "SPAREB-ISO", IsMultiple = true)]
    [ExportMetadata("Channel", "SDC-NORWAY", IsMultiple = true)]

    [ExportMetadata("Description", @"")]
    [ExportMetadata("Bank", @"")]
    internal class SPAREB_ISO : IXmlConverter
    {
        /// <summary>
        /// Fills resultXml from a camt.053.001.02 document and returns true. Any other root
        /// namespace, or a missing required node, ends the call with an exception instead of a
        /// false result. resultXml must already be an instance, because LoadXml is called on it
        /// rather than assigning a new document.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {
            // This is an exact string comparison on the root element's namespace, so every other
            // camt message or version is rejected before any output is written.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
            {
                throw new Exception($"The file format ({accXml.DocumentElement.NamespaceURI}) is incorrect according to the channel");
            }

            // XPath 1.0 cannot match elements in a default namespace without a prefix. Every query
            // below therefore uses the prefix x, bound to the camt namespace through this manager.
            XmlNamespaceManager nmsp = new XmlNamespaceManager(accXml.NameTable);
            nmsp.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");

            // Replaces whatever the caller's document held, so the output starts from an empty
            // root on every call.
            resultXml.LoadXml("<result></result>");

            XmlNode parent;
            XmlNode child;
            // Output elements are created with this empty namespace URI, so the result document
            // carries no namespace.
            string NameSpace = "";
            //
            // Get msgid
            //
            XmlNode msgidnode = accXml.SelectSingleNode(".//x:MsgId", nmsp);
            // The first MsgId anywhere in the input (".//"), or an empty string when there is
            // none. It is read once and copied into every Kontoudtog as MessageId.
            string msgid = string.Empty;
            if (msgidnode != null)
            {
                msgid = msgidnode.InnerText;
            }
            //
            // Build kontoudtogskabelon
            //
            foreach (XmlNode stmtNode in accXml.GetElementsByTagName("Stmt"))
            {
                // GetElementsByTagName matches the qualified tag name, so Stmt elements are found
                // when they are written without a prefix. Parent is reset to the result root for
                // each statement, so every Kontoudtog becomes a sibling under `<result>`.
                parent = resultXml.DocumentElement;
                // Kontoudtog
                child = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", NameSpace);
                parent.AppendChild(child);
                // From here on, parent is the current Kontoudtog; each header field and later each
                // Postering is appended under it.
                parent = child;
                // ID
                child = resultXml.CreateNode(XmlNodeType.Element, "ID", NameSpace);
                // Optional field; when Stmt/Id is missing, the ID element is still appended, just
                // empty. Most header fields follow this pattern, so every Kontoudtog has the same
                // children in the same order.
                if (stmtNode.SelectSingleNode("x:Id", nmsp) != null)
                {
                    child.InnerText = stmtNode.SelectSingleNode("x:Id", nmsp).InnerText;
                }

                parent.AppendChild(child);
                // Dannelsestidspunkt
                child = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", NameSpace);
                // CreDtTm has no null check. A statement without it makes InnerText throw a
                // NullReferenceException, which aborts the whole conversion.
                child.InnerText = CommonTools.FormatAccDate(stmtNode.SelectSingleNode("x:CreDtTm", nmsp).InnerText);
                parent.AppendChild(child);
                // Regnummer
                child = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", NameSpace);
                // Regnummer is never filled. It is appended empty, only to keep its place in the
                // element order.
                parent.AppendChild(child);
                // Kontonummer
                child = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", NameSpace);
                // Kontonummer is filled only from an IBAN account id. An account identified
                // through Othr leaves it empty; HeaderIBAN below does read Othr.
                if (stmtNode.SelectSingleNode("x:Acct/x:Id/x:IBAN", nmsp) != null)
                {
                    child.InnerText = stmtNode.SelectSingleNode("x:Acct/x:Id/x:IBAN", nmsp).InnerText;
                }

                parent.AppendChild(child);
                // Valutakode
                child = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", NameSpace);
                if (stmtNode.SelectSingleNode("x:Acct/x:Ccy", nmsp) != null)
                {
                    child.InnerText = stmtNode.SelectSingleNode("x:Acct/x:Ccy", nmsp).InnerText;
                }

                parent.AppendChild(child);
                // BalanceType
                child = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", NameSpace);
                // BalanceType is the constant CLBD whatever balances the statement contains.
                child.InnerText = "CLBD";
                parent.AppendChild(child);
                // Startsaldo
                child = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", NameSpace);
                // The existence test looks for an OPBD balance code, then the first Bal carrying
                // that code supplies the indicator and the amount. CRDT gives "+" and any other
                // indicator gives "-". The decimal point becomes a comma, e.g. Amt 1234.50 with
                // DBIT becomes "-1234,50". With no OPBD balance, Startsaldo stays empty.
                if (stmtNode.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", nmsp) != null) // Start balance
                {
                    if (stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nmsp).SelectSingleNode("x:CdtDbtInd", nmsp).InnerText == "CRDT")
                    {
                        child.InnerText = "+" + stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nmsp).SelectSingleNode("x:Amt", nmsp).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        child.InnerText = "-" + stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nmsp).SelectSingleNode("x:Amt", nmsp).InnerText.Replace('.', ',');
                    }
                }

                parent.AppendChild(child);
                // Slutsaldo
                child = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", NameSpace);
                // Same rule as Startsaldo, applied to the first CLBD balance. For example, CRDT
                // with 987.00 becomes "+987,00".
                if (stmtNode.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", nmsp) != null) // End balance
                {
                    if (stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nmsp).SelectSingleNode("x:CdtDbtInd", nmsp).InnerText == "CRDT")
                    {
                        child.InnerText = "+" + stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nmsp).SelectSingleNode("x:Amt", nmsp).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        child.InnerText = "-" + stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nmsp).SelectSingleNode("x:Amt", nmsp).InnerText.Replace('.', ',');
                    }
                }

                parent.AppendChild(child);
                // CrdDbInd
                child = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", NameSpace); // Credit debit indicator
                // Copies the raw CdtDbtInd of the CLBD balance, e.g. "CRDT". There is no existence
                // check here, so a statement without a CLBD balance throws a
                // NullReferenceException at this line.
                child.InnerText = stmtNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nmsp).SelectSingleNode("x:CdtDbtInd", nmsp).InnerText;
                parent.AppendChild(child);
                // MessageId
                child = resultXml.CreateNode(XmlNodeType.Element, "MessageId", NameSpace);
                child.InnerText = msgid;
                parent.AppendChild(child);
                // HeaderIBAN
                child = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", NameSpace);
                // Stmt/Acct is required, since the result is dereferenced on the next line. The
                // Othr id is preferred, and the IBAN is used only when no Othr id exists.
                XmlNode tempXmlNode = stmtNode.SelectSingleNode("x:Acct", nmsp);
                tempXmlNode = tempXmlNode.SelectSingleNode("x:Id/x:Othr/x:Id", nmsp);
                if (tempXmlNode != null)
                {
                    child.InnerText = tempXmlNode.InnerText;
                }
                else
                {
                    tempXmlNode = stmtNode.SelectSingleNode("x:Acct", nmsp);
                    tempXmlNode = tempXmlNode.SelectSingleNode("x:Id/x:IBAN", nmsp);
                    if (tempXmlNode != null)
                    {
                        child.InnerText = tempXmlNode.InnerText;
                    }
                }
                parent.AppendChild(child);
                //
                // Postering
                //
                foreach (XmlNode entryNode in stmtNode.SelectNodes("x:Ntry", nmsp))
                {
                    // Each Ntry becomes a Postering under the current Kontoudtog. Child2 holds the
                    // Postering because child is reused for every field below.
                    child = resultXml.CreateNode(XmlNodeType.Element, "Postering", NameSpace);
                    parent.AppendChild(child);
                    XmlNode child2 = child;
                    // Posteringstype
                    child = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", NameSpace);
                    child2.AppendChild(child);
                    // The domain code, family code and sub-family code are concatenated with no
                    // separator, skipping any that are missing. For example, PMNT, RCDT and ESCT
                    // give "PMNTRCDTESCT".
                    string posteringsType = "";
                    if (entryNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nmsp) != null)
                    {
                        posteringsType += entryNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nmsp).InnerText;
                    }
                    if (entryNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nmsp) != null)
                    {
                        posteringsType += entryNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nmsp).InnerText;
                    }
                    if (entryNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nmsp) != null)
                    {
                        posteringsType += entryNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nmsp).InnerText;
                    }

                    child.InnerText = posteringsType;
                    // Posteringsdato
                    child = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", NameSpace);
                    // The booking date is required: an entry without BookgDt/Dt throws here. The
                    // value date below is optional.
                    child.InnerText = CommonTools.FormatAccDate(entryNode.SelectSingleNode("x:BookgDt/x:Dt", nmsp).InnerText); // booking date
                    child2.AppendChild(child);
                    // Rentedato
                    child = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", NameSpace);
                    if (entryNode.SelectSingleNode("x:ValDt/x:Dt", nmsp) != null)
                    {
                        child.InnerText = CommonTools.FormatAccDate(entryNode.SelectSingleNode("x:ValDt/x:Dt", nmsp).InnerText);// Value date
                    }
                    child2.AppendChild(child);
                    // Valutakode
                    child = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", NameSpace);
                    // The currency comes from the Ccy attribute of the entry's own Amt, not from
                    // the account. Amt must be present, or this line throws.
                    child.InnerText = entryNode.SelectSingleNode("x:Amt", nmsp).Attributes.GetNamedItem("Ccy").InnerText;
                    child2.AppendChild(child);
                    // Valutakurs
                    child = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", NameSpace);
                    child2.AppendChild(child);
                    // Belob
                    child = resultXml.CreateNode(XmlNodeType.Element, "Belob", NameSpace);
                    // Uses the same sign and comma rule as the balances, taken from the entry's
                    // own indicator. For example, DBIT with 250.75 gives "-250,75". CdtDbtInd is
                    // required.
                    if (entryNode.SelectSingleNode("x:CdtDbtInd", nmsp).InnerText == "CRDT")
                    {
                        child.InnerText = "+" + entryNode.SelectSingleNode("x:Amt", nmsp).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        child.InnerText = "-" + entryNode.SelectSingleNode("x:Amt", nmsp).InnerText.Replace('.', ',');
                    }

                    child2.AppendChild(child);
                    // Posteringstekst
                    child = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", NameSpace);
                    if (entryNode.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nmsp) != null)
                    {
                        child.InnerText = entryNode.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nmsp).InnerText;
                    }

                    child2.AppendChild(child);
                    // Egenreference
                    child = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", NameSpace);
                    // SelectSingleNode returns the first match in document order. When an entry
                    // has several TxDtls, only the first EndToEndId, creditor IBAN and creditor
                    // reference are used.
                    if (entryNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nmsp) != null)
                    {
                        child.InnerText = entryNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nmsp).InnerText;
                    }

                    child2.AppendChild(child);
                    // Afsenderreference
                    child = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", NameSpace);
                    child2.AppendChild(child);
                    // Bankreference
                    child = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", NameSpace);
                    // Bankreference is taken from AddtlInfInd/MsgNmId when present, and otherwise
                    // stays empty.
                    if (entryNode.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nmsp) != null)
                    {
                        child.InnerText = entryNode.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nmsp).InnerText;
                    }

                    child2.AppendChild(child);
                    // Saldo
                    child = resultXml.CreateNode(XmlNodeType.Element, "Saldo", NameSpace);
                    child2.AppendChild(child);
                    // Kontonavn
                    child = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", NameSpace);
                    child2.AppendChild(child);
                    // IBAN
                    child = resultXml.CreateNode(XmlNodeType.Element, "IBAN", NameSpace);
                    // Only the creditor account of the related parties is read; a debtor account
                    // in the same entry is not used.
                    if (entryNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nmsp) != null)
                    {
                        child.InnerText = entryNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nmsp).InnerText;
                    }

                    child2.AppendChild(child);
                    // Tilbageforsel
                    child = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", NameSpace);
                    child2.AppendChild(child);
                    // Indbetaler1
                    child = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", NameSpace);
                    // Indbetaler1 to Indbetaler5 are always appended empty, which keeps the
                    // Postering layout fixed.
                    child2.AppendChild(child);
                    // Indbetaler2
                    child = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", NameSpace);
                    child2.AppendChild(child);
                    // Indbetaler3
                    child = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", NameSpace);
                    child2.AppendChild(child);
                    // Indbetaler4
                    child = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", NameSpace);
                    child2.AppendChild(child);
                    // Indbetaler5
                    child = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", NameSpace);
                    child2.AppendChild(child);
                    // Debitorident
                    child = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", NameSpace);
                    if (entryNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nmsp) != null)
                    {
                        child.InnerText = entryNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nmsp).InnerText;
                    }

                    child2.AppendChild(child);
                    // Refprimdok
                    child = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", NameSpace);
                    // The fields from Refprimdok through Reftekst6 are also always empty. They
                    // exist only to complete the fixed element set ahead of Advisering.
                    child2.AppendChild(child);
                    // Meddelelsesnr
                    child = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", NameSpace);
                    child2.AppendChild(child);
                    // Arkivopl
                    child = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", NameSpace);
                    child2.AppendChild(child);
                    // Refkode1
                    child = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", NameSpace);
                    child2.AppendChild(child);
                    // Reftekst1
                    child = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", NameSpace);
                    child2.AppendChild(child);
                    // Refkode2
                    child = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", NameSpace);
                    child2.AppendChild(child);
                    // Reftekst2
                    child = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", NameSpace);
                    child2.AppendChild(child);
                    // Refkode3
                    child = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", NameSpace);
                    child2.AppendChild(child);
                    // Reftekst3
                    child = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", NameSpace);
                    child2.AppendChild(child);
                    // Refkode4
                    child = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", NameSpace);
                    child2.AppendChild(child);
                    // Reftekst4
                    child = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", NameSpace);
                    child2.AppendChild(child);
                    // Refkode5
                    child = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", NameSpace);
                    child2.AppendChild(child);
                    // Reftekst5
                    child = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", NameSpace);
                    child2.AppendChild(child);
                    // Refkode6
                    child = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", NameSpace);
                    child2.AppendChild(child);
                    // Reftekst6
                    child = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", NameSpace);
                    child2.AppendChild(child);
                    // Advisering
                    child = resultXml.CreateNode(XmlNodeType.Element, "Advisering", NameSpace);
                    child2.AppendChild(child);
                    // Child2 is re-pointed at Advisering so the Tekst lines nest inside it. This
                    // is safe because child2 is reassigned to the new Postering at the start of
                    // the next entry.
                    child2 = child;
                    // Each unstructured remittance line becomes one Tekst, in document order,
                    // across all TxDtls of the entry. With no Ustrd, Advisering stays empty.
                    foreach (XmlNode tekstNode in entryNode.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", nmsp))
                    {
                        child = resultXml.CreateNode(XmlNodeType.Element, "Tekst", NameSpace);
                        child.InnerText = tekstNode.InnerText;
                        child2.AppendChild(child);
                    }
                }
            }

            // Reached only when every statement converted. An input with no unprefixed Stmt
            // elements still returns true, with an empty `<result>`.
            return true;
        }

        /// <summary>
        /// Builds a pain.001.001.03 document from the Betaling elements of paymentXml. Work runs in
        /// stages (header, payment method, debtor, debtor account, debtor agent, transaction,
        /// creditor agent, creditor, creditor account, remittance). Each stage reports a failure
        /// through its own CustomExceptionHandler method, passing the failing Betaling node, and
        /// then rethrows. Log rows are only accumulated until every payment has converted.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList tempPaymentNodeList;
            XmlNode tempPaymentNode;
            XmlNode parentNode = paymentXml.DocumentElement;
            // Betaling elements are collected from anywhere in the input, so NbOfTxs and the loop
            // below both count every one of them.
            tempPaymentNodeList = paymentXml.GetElementsByTagName("Betaling");

            // With no Betaling elements, sepaXmlDoc is left exactly as the caller passed it, and
            // the method still returns true.
            if (tempPaymentNodeList.Count > 0)

            {
                // A new document is assigned to the ref parameter, so the caller's variable points
                // at the new instance from this line on, even if a later stage throws.
                sepaXmlDoc = new XmlDocument();
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                sepaXmlDoc.PreserveWhitespace = true;
                // Children are created by local name only, so in this DOM they carry no namespace
                // URI. The pain.001.001.03 namespace is present only as this xmlns attribute, and
                // takes effect once the finished document is read back below.
                XmlElement sepaDocument = sepaXmlDoc.CreateElement("Document");
                sepaDocument.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                sepaDocument.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(sepaDocument);

                string transactionLogQuery = "";
                string timePerConversionStart = "";
                string timePerConversionEnd = "";
                // This value is used only for the log rows. When the input MsgId is empty, the
                // file gets a generated id while the log gets the fixed fallback text. The root
                // must contain a GrpHdr element, or the indexer returns null and this line throws.
                string messageId = parentNode["GrpHdr"]["MsgId"] != null && parentNode["GrpHdr"]["MsgId"].InnerText != "" ? parentNode["GrpHdr"]["MsgId"].InnerText : "No message id available";

                // One CstmrCdtTrfInitn is shared by all payments. It is appended to the root on
                // each iteration; appending a node that is already a child moves it, so the root
                // still holds exactly one.
                XmlElement CstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

                //
                // Group Header (Meddelelsesheader)
                // Element		     Name				          Datatype				Obligatorisk 	Beskrivelse og adgang til BBS datastruktur Type	 RFM(Radio/TV) Fax Print Opkrævning Indbet. Kort Autogiro Regnskab Skemapost SWIFT SDC Link UCITT XML
                // 1)					MessageId			   Max35Text			       M							X	    X	X	    X		  X		    X		  X	     X		X	    X			X    X
                // 2)					CreationDatetime	   DateTime				       M                            X       X   X       X         X         X         X      X      X       X           X    X
                // 3)		            BatchBooking           Indicator                   O
                // 4)					NumberOfTransactions   Max15NumericText            M                            X       X   X       X         X         X         X      X      X       X           X    X
                // 5)					ControlSum			   DecimalNumber		       O                                                                      X
                // 6)					InitialisingParty	   ++			               M
                // 7) +					Name				   Max70Text		           O
                // 8) +					Identification		   ++				           O
                // 9) ++				OrganisationIdentification++	                   O
                //10) +++               Other                       ++                  O
                //11) ++++				Identification			     Max35Text			   O        X (when using a bankagreement where the part of the cstmrcrdttrfinitn is a constant part of the regnskabskodes)
                //

                string transactionType = EnumTransactionType.Main(TransactionType.Header);

                // The outer try covers the header, every payment, the re-parse and the log write.
                // Any failure therefore leaves the database untouched for this call.
                try
                {
                    try
                    {
                        // Local time with milliseconds, written as text for the header log row.
                        string headerConversionStart = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        XmlElement GrpHdr = sepaXmlDoc.CreateElement("GrpHdr");
                        // 1)
                        if (parentNode["GrpHdr"]["MsgId"] != null && parentNode["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            // The input MsgId is copied when non-empty; otherwise
                            // CommonTools.GetMsgid supplies one.
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", parentNode["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        // 2)
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                        // 3)
                        if (parentNode["Betaling"]["Statusniveau"] != null && parentNode["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            // The root's indexer returns only its first Betaling child, so the
                            // Statusniveau of the first payment decides this element for the whole
                            // group header.
                            XmlElement TrxStaReq = sepaXmlDoc.CreateElement("Authstn");
                            TrxStaReq.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", parentNode["Betaling"]["Statusniveau"].InnerText));
                            GrpHdr.AppendChild(TrxStaReq);
                        }
                        // 4)
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", tempPaymentNodeList.Count.ToString()));
                        // 5)
                        if (parentNode["GrpHdr"]["CtrlSum"] != null && parentNode["GrpHdr"]["CtrlSum"].InnerText != "")
                        {
                            // CtrlSum is copied from the input through GetAmount, not summed from
                            // the payments. Just before this, NbOfTxs was written as the count of
                            // Betaling elements, e.g. "3" for three payments.
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", CommonTools.GetAmount(parentNode["GrpHdr"]["CtrlSum"].InnerText)));
                        }
                        // 6)
                        XmlElement InitgPty = sepaXmlDoc.CreateElement("InitgPty");
                        // 7)
                        if (parentNode["GrpHdr"]["InitgPtyNm"] != null && parentNode["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            // InitgPty is appended even when it ends up with no name and no Id.
                            InitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", parentNode["GrpHdr"]["InitgPtyNm"].InnerText));
                        }
                        // 8)
                        if (parentNode["Betaling"]["Bankaftalenummer"] != null && parentNode["Betaling"]["Bankaftalenummer"].InnerText != "")
                        {
                            // Entered when the first Betaling has a Bankaftalenummer. The id
                            // itself is read from GrpHdr/BankIdentifikation through
                            // GetStringBeforePipe, so that element must then exist or the line
                            // below throws.
                            XmlElement Id = sepaXmlDoc.CreateElement("Id");
                            InitgPty.AppendChild(Id);
                            XmlElement OrgId = sepaXmlDoc.CreateElement("OrgId");
                            Id.AppendChild(OrgId);
                            XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                            Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.GetStringBeforePipe(parentNode["GrpHdr"]["BankIdentifikation"].InnerText)));
                            OrgId.AppendChild(Othr);
                        }
                        GrpHdr.AppendChild(InitgPty);
                        CstmrCdtTrfInitn.AppendChild(GrpHdr);

                        string headerConversionEnd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // GenerateColumnValuesForTransactionLog takes the text built so far and
                        // returns it extended. One header row is added here, and one row per
                        // payment is added later.
                        transactionLogQuery = DBConnection.GenerateColumnValuesForTransactionLog(transactionLogQuery, messageId, transactionType, usedChannel, headerConversionStart, headerConversionEnd, parentNode);
                    }
                    catch (Exception e)
                    {
                        // The header failure is reported with the whole input root, then rethrown
                        // to the outer try.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, e, parentNode);
                        throw e;
                    }

                    foreach (XmlNode tempPaymentNode2 in tempPaymentNodeList)
                    {
                        // Betalingsmetode is required for every payment. Its value (SEPA, TRFI,
                        // TRFD, CHK or another) picks most branches below, and the comparisons are
                        // case-sensitive except where OrdinalIgnoreCase is used.
                        string paymentMethod = tempPaymentNode2.SelectSingleNode("Betalingsmetode").InnerText;
                        tempPaymentNode = tempPaymentNode2;
                        string transactionType2 = EnumTransactionType.Main(TransactionType.Payment);

                        timePerConversionStart = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        //
                        // PaymentInformation
                        //
                        XmlElement PmtInf = sepaXmlDoc.CreateElement("PmtInf");
                        // Becomes true for Kanal POCR, BOCR or BANK, and later selects the OCR
                        // form of the creditor account.
                        bool OCRKonto = false;
                        // PmtInfId is UnikRegnskabsKode followed by TekniskReference; the same
                        // string is reused as EndToEndId. This block also writes BtchBookg as
                        // false and ends with ReqdExctnDt, taken from Betalingsdato through
                        // FormatDate. Kanal and Betalingsdato are required.
                        try
                        {

                            // 1)
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", tempPaymentNode["UnikRegnskabsKode"].InnerText + tempPaymentNode["TekniskReference"].InnerText));
                            // 2)
                            if (paymentMethod != "CHK")
                            {
                                // Every method other than CHK is sent as a TRF transfer.
                                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }

                            if (tempPaymentNode["Kanal"].InnerText == "POCR" || tempPaymentNode["Kanal"].InnerText == "BOCR" || tempPaymentNode["Kanal"].InnerText == "BANK")
                            {
                                OCRKonto = true;
                            }

                            // 3)
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "false"));
                            // 4)
                            if (paymentMethod == "SEPA")
                            {
                                // SEPA gets a payment-type block with InstrPrty NORM and service
                                // level SEPA. A local instrument IN is added for every Kanal2
                                // except SE, and Kanal2 must exist here.
                                XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                                XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");

                                XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");

                                if (paymentMethod == "SEPA")
                                {
                                    SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                }
                                else
                                {
                                    SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", tempPaymentNode["Kanal"].InnerText)); 
                                }

                                if (tempPaymentNode["Kanal2"].InnerText != "SE")
                                {
                                    LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                }

                                PmtTpInf.AppendChild(SvcLvl);
                                // Child-less wrappers are left out throughout this method, so an
                                // empty LclInstrm or CtgyPurp never appears in the output.
                                if (LclInstrm.HasChildNodes)
                                {
                                    PmtTpInf.AppendChild(LclInstrm);
                                }
                                PmtInf.AppendChild(PmtTpInf);
                            }

                            if (paymentMethod == "TRFI")
                            {

                                // TRFI uses service level NURG. Local instrument IN is added
                                // unless Kanal2 is SE or NO.
                                XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                                XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                                SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                if (tempPaymentNode["Kanal2"].InnerText != "SE" && tempPaymentNode["Kanal2"].InnerText != "NO")
                                {
                                    LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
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
                                PmtInf.AppendChild(PmtTpInf);
                            }
                            if (paymentMethod == "TRFD")
                            {
                                // TRFD uses InstrPrty NORM and service level NURG. The local
                                // instrument is SDCL for Kanal URGP and ONCL for any other
                                // non-empty Kanal, and is left out for an empty Kanal or Kanal2
                                // GB.
                                XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                                XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                                SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                if (tempPaymentNode["Kanal"].InnerText != null && tempPaymentNode["Kanal"].InnerText != "" && tempPaymentNode["Kanal2"].InnerText != "GB")
                                {
                                    if (tempPaymentNode["Kanal"].InnerText == "URGP")
                                    {
                                        LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                    }
                                    else
                                    {
                                        LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                    }
                                }
                                if (tempPaymentNode["Kanal"].InnerText == "KID")
                                {
                                    // For Kanal KID, PmtTpInf is appended holding only InstrPrty;
                                    // the service level and local instrument built above are
                                    // dropped.
                                    PmtInf.AppendChild(PmtTpInf);
                                }
                                else
                                {
                                    PmtTpInf.AppendChild(SvcLvl);
                                    if (LclInstrm.HasChildNodes)
                                    {
                                        PmtTpInf.AppendChild(LclInstrm);
                                    }
                                    if (CtgyPurp.HasChildNodes)
                                    {
                                        PmtTpInf.AppendChild(CtgyPurp);
                                    }
                                    PmtInf.AppendChild(PmtTpInf);
                                }
                            }
                            // 5)
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(tempPaymentNode["Betalingsdato"].InnerText)));
                        }
                        catch (Exception e)
                        {
                            // Failures in this block are reported as a payment-method error for
                            // this Betaling, then rethrown.
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, e, tempPaymentNode2);
                            throw e;
                        }
                        try
                        {
                            // Firmanavn is required and becomes the debtor name. A country block
                            // is added only when Afsenderlandekode has text. An organisation id is
                            // added from the payment's Bankaftalenummer, passed through
                            // GetStringBeforePipe.
                            XmlElement Dbtr = sepaXmlDoc.CreateElement("Dbtr");
                            // 7)
                            Dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", tempPaymentNode["Firmanavn"].InnerText));

                            if (tempPaymentNode["Afsenderlandekode"] != null && tempPaymentNode["Afsenderlandekode"].InnerText != "")
                            {
                                //8)
                                XmlElement debtorPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                debtorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", tempPaymentNode["Afsenderlandekode"].InnerText));
                                Dbtr.AppendChild(debtorPstlAdr);
                            }
                            if (tempPaymentNode["Bankaftalenummer"] != null && !string.IsNullOrEmpty(tempPaymentNode["Bankaftalenummer"].InnerText))
                            {
                                XmlElement Id = sepaXmlDoc.CreateElement("Id");
                                Dbtr.AppendChild(Id);
                                XmlElement OrgId = sepaXmlDoc.CreateElement("OrgId");
                                Id.AppendChild(OrgId);
                                XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.GetStringBeforePipe(tempPaymentNode["Bankaftalenummer"].InnerText)));
                                OrgId.AppendChild(Othr);
                            }
                            PmtInf.AppendChild(Dbtr);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, e, tempPaymentNode2);
                            throw e;
                        }

                        //
                        // DebtorAccount/DbtrAcct
                        //
                        try
                        {
                            XmlElement DbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
                            XmlElement DbtrAcctId = sepaXmlDoc.CreateElement("Id");
                            // Afsenderbankiban must exist. When it is empty, the account is sent
                            // as BBAN by joining the registration and account numbers without a
                            // separator, e.g. "1234" and "5678901" give "12345678901". The
                            // currency from Afsenderbankvaluta is always written.
                            if (tempPaymentNode["Afsenderbankiban"].InnerText == "")  // Afsenderbankiban = Debitorkontonummeret (IBAN)
                            {
                                XmlElement DbtrOthr = sepaXmlDoc.CreateElement("Othr");
                                DbtrOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", tempPaymentNode["Afsenderbankregnr"].InnerText + tempPaymentNode["Afsenderbankkontonr"].InnerText));
                                XmlElement DbtrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm"); 
                                DbtrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                // Basic Bank Account Number
                                DbtrOthr.AppendChild(DbtrSchmeNm);

                                DbtrAcctId.AppendChild(DbtrOthr);
                            }
                            else
                            {
                                DbtrAcctId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", tempPaymentNode["Afsenderbankiban"].InnerText));
                                
                            }
                            DbtrAcct.AppendChild(DbtrAcctId);
                            DbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", tempPaymentNode["Afsenderbankvaluta"].InnerText));
                            PmtInf.AppendChild(DbtrAcct);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, e, tempPaymentNode2);
                            throw e;
                        }
                        try
                        {
                            // DbtrAgt is always appended. It carries a BIC only when
                            // Afsenderbankswift has text, and is an empty element otherwise.
                            XmlElement DbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");

                            if (tempPaymentNode["Afsenderbankswift"] != null && tempPaymentNode["Afsenderbankswift"].InnerText != "") // Debitorsbanken er angivet
                            {
                                //Debitorbankens IBAN hører til under FinInstnId
                                XmlElement DbtrFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                                DbtrFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", tempPaymentNode["Afsenderbankswift"].InnerText));
                                DbtrAgt.AppendChild(DbtrFinInstnId);
                            }
                            PmtInf.AppendChild(DbtrAgt);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, e, tempPaymentNode2);
                            throw e;
                        }
                        // Collects this payment's single transaction: PmtId through RmtInf. It is
                        // attached to PmtInf only at the end of the remittance stage.
                        XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        //
                        // PaymentIdentification/PmtId
                        //
                        try
                        {
                            XmlElement PmtId = sepaXmlDoc.CreateElement("PmtId");
                            // 2)
                            if (tempPaymentNode["Afsenderreference"].InnerText != "")
                            {
                                PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", tempPaymentNode["Afsenderreference"].InnerText));
                            }
                            // 3)
                            PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", tempPaymentNode["UnikRegnskabsKode"].InnerText + tempPaymentNode["TekniskReference"].InnerText));
                            CdtTrfTxInf.AppendChild(PmtId);

                            // TRFD repeats InstrPrty NORM at the transaction level, in addition to
                            // the PmtInf-level block built earlier.
                            if (paymentMethod.Equals("TRFD", System.StringComparison.OrdinalIgnoreCase))
                            {
                                XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "NORM"));
                                CdtTrfTxInf.AppendChild(PmtTpInf);
                            }
                            XmlElement Amt = sepaXmlDoc.CreateElement("Amt");

                            // An empty Modvaerdivalutakode means an instructed amount in
                            // Valutakode. Otherwise an equivalent amount is sent; e.g. Valutakode
                            // NOK and Modvaerdivalutakode EUR give Amt Ccy="NOK" with CcyOfTrf
                            // EUR.
                            if (tempPaymentNode["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement InstdAmt = sepaXmlDoc.CreateElement("InstdAmt");

                                InstdAmt.InnerText = CommonTools.GetAmount(tempPaymentNode["Belob"].InnerText);
                                InstdAmt.SetAttribute("Ccy", tempPaymentNode["Valutakode"].InnerText);
                                Amt.AppendChild(InstdAmt);
                                CdtTrfTxInf.AppendChild(Amt);

                                // ChrgBr is written only in this instructed-amount branch, and
                                // only when Omkostningskode1 has text.
                                if (tempPaymentNode["Omkostningskode1"] != null && !string.IsNullOrEmpty(tempPaymentNode["Omkostningskode1"].InnerText))
                                {
                                    CdtTrfTxInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", tempPaymentNode["Omkostningskode1"].InnerText));
                                }
                                // PLUS Bankgiro + OCR
                                XmlElement ultmtDbtrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                // 11)
                                if (tempPaymentNode["Afsender3"].InnerText != "")
                                {
                                    XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                    XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                    CommonTools.SplitAddress(tempPaymentNode["Afsender3"].InnerText, ref StrtNm, ref BldgNb);
                                    ultmtDbtrPstlAdr.AppendChild(StrtNm);
                                    ultmtDbtrPstlAdr.AppendChild(BldgNb);
                                }
                                // 12)
                                ultmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", tempPaymentNode["Afsenderpostnr"].InnerText));
                                // 13)
                                ultmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", tempPaymentNode["Afsenderby"].InnerText));
                                // 14)
                                ultmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", tempPaymentNode["Afsenderlandekode"].InnerText));
                            }
                            else 
                            {
                                XmlElement EqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement EqvtAmt_Amt = sepaXmlDoc.CreateElement("Amt");

                                EqvtAmt_Amt.InnerText = CommonTools.GetAmount(tempPaymentNode["Belob"].InnerText);
                                EqvtAmt_Amt.SetAttribute("Ccy", tempPaymentNode["Valutakode"].InnerText);

                                EqvtAmt.AppendChild(EqvtAmt_Amt);
                                EqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", tempPaymentNode["Modvaerdivalutakode"].InnerText));
                                Amt.AppendChild(EqvtAmt);
                                CdtTrfTxInf.AppendChild(Amt);
                            }

                            // Set once an UltmtDbtr is written, so the TRFD fallback further down
                            // cannot add a second one.
                            bool ultimateDebtorAdded = false;
                            // 9)		### UltimateDebtor making the payment for the debtor ###
                            // check for plusgiro
                            if (tempPaymentNode["Kanal"].InnerText == "PLUS" || (tempPaymentNode["Kanal"].InnerText == "" && tempPaymentNode["Kanal2"].InnerText == "NO" && paymentMethod == "TRFD"))
                            {
                                // 10)
                                if (tempPaymentNode["Afsender1"].InnerText != "")
                                {
                                    // Runs for Kanal PLUS, or for TRFD with an empty Kanal and
                                    // Kanal2 NO, and only when Afsender1 has text. Afsender3 is
                                    // split into street and building by SplitAddress. Postal code,
                                    // town and country are always appended, even when empty.
                                    XmlElement ultmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
                                    ultmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", tempPaymentNode["Afsender1"].InnerText));

                                    XmlElement ultmtDbtrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                    // 11)
                                    if (tempPaymentNode["Afsender3"].InnerText != "")
                                    {
                                        XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                        XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                        CommonTools.SplitAddress(tempPaymentNode["Afsender3"].InnerText, ref StrtNm, ref BldgNb);
                                        ultmtDbtrPstlAdr.AppendChild(StrtNm);
                                        ultmtDbtrPstlAdr.AppendChild(BldgNb);
                                    }
                                    // 12)
                                    ultmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", tempPaymentNode["Afsenderpostnr"].InnerText));
                                    // 13)
                                    ultmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", tempPaymentNode["Afsenderby"].InnerText));
                                    // 14)
                                    ultmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", tempPaymentNode["Afsenderlandekode"].InnerText));
                                    ultmtDbtr.AppendChild(ultmtDbtrPstlAdr);

                                    // UltmtDbtr is appended to PmtInf before CdtTrfTxInf, which is
                                    // added only at the end of the loop. That keeps it between
                                    // DbtrAgt and the transaction in element order.
                                    PmtInf.AppendChild(ultmtDbtr);
                                    ultimateDebtorAdded = true;
                                }
                            }
                            // check for Swift betaling

                            if (!ultimateDebtorAdded && tempPaymentNode["Kanal2"] != null && tempPaymentNode["Kanal2"].InnerText == "" && paymentMethod == "TRFD")
                            {
                                // Fallback for TRFD payments whose Kanal2 is empty and that
                                // received no UltmtDbtr above; the name is taken from Firmanavn.
                                XmlElement ultmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
                                ultmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", tempPaymentNode["Firmanavn"].InnerText));

                                XmlElement ultmtDbtrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                if (tempPaymentNode["Afsender3"].InnerText != "")
                                {
                                    XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                    XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                    CommonTools.SplitAddress(tempPaymentNode["Afsender3"].InnerText, ref StrtNm, ref BldgNb);
                                    ultmtDbtrPstlAdr.AppendChild(StrtNm);
                                    ultmtDbtrPstlAdr.AppendChild(BldgNb);
                                }
                                PmtInf.AppendChild(ultmtDbtr);
                            }
                        }
                        catch (Exception e)
                        {
                            // Covers PmtId, amount, charges and ultimate debtor, all reported
                            // together as a transaction-information error.
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, e, tempPaymentNode2);
                            throw e;
                        }


                        //
                        // Initialising/creditor agent CdtrAgt
                        //

                        if (!paymentMethod.Equals("TRFD", System.StringComparison.OrdinalIgnoreCase)) // 18)
                        {
                            try
                            {
                                // Runs only for non-TRFD methods. For CHK, or for Kanal BOCR or
                                // POCR, nothing is added, and the emptiness checks below then
                                // leave CdtrAgt out entirely.
                                XmlElement CdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                                XmlElement CdtrFinInstnId_Id = sepaXmlDoc.CreateElement("FinInstnId");

                                if (paymentMethod != "CHK" && tempPaymentNode["Kanal"].InnerText != "BOCR" && tempPaymentNode["Kanal"].InnerText != "POCR")    // 19)
                                {

                                    // A BIC is preferred. Without one, the bank name is written
                                    // instead, and Modtagerbanknavn must then exist.
                                    if (tempPaymentNode["Modtagerbankswift"] != null && tempPaymentNode["Modtagerbankswift"].InnerText != "")
                                    {
                                        CdtrFinInstnId_Id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", tempPaymentNode["Modtagerbankswift"].InnerText));
                                    }
                                    else
                                    {
                                        CdtrFinInstnId_Id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", tempPaymentNode["Modtagerbanknavn"].InnerText));
                                    }

                                    if (tempPaymentNode["Modtagerbanknummer"] != null && tempPaymentNode["Modtagerbanknummer"].InnerText != "")
                                    {
                                        // When Modtagerbanknummer has text, a clearing-system
                                        // member id is added, with the system code from
                                        // Modtagerbankkode and the member id from
                                        // Modtagerbanknummer.
                                        XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                        XmlElement ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                        ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", tempPaymentNode["Modtagerbankkode"].InnerText));
                                        ClrSysMmbId.AppendChild(ClrSysId);
                                        ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", tempPaymentNode["Modtagerbanknummer"].InnerText));
                                        CdtrFinInstnId_Id.AppendChild(ClrSysMmbId);
                                    }
                                    // check for indenlandsk sepa til utenlandsk bank, sepa til utlandet
                                    if (paymentMethod == "SEPA" || paymentMethod.Equals("TRFI", System.StringComparison.OrdinalIgnoreCase))
                                    {
                                        // For SEPA and TRFI, the creditor bank's country goes
                                        // inside FinInstnId. Modtagerbanklandekode must exist for
                                        // these methods.
                                        XmlElement CdtrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                        if (tempPaymentNode["Modtagerbanklandekode"].InnerText != "" && tempPaymentNode["Modtagerbanklandekode"].InnerText != null)
                                        {
                                            CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", tempPaymentNode["Modtagerbanklandekode"].InnerText));
                                        }
                                        if (CdtrPstlAdr.HasChildNodes)
                                        {
                                            CdtrFinInstnId_Id.AppendChild(CdtrPstlAdr);
                                        }
                                    }
                                }
                                if (CdtrFinInstnId_Id.HasChildNodes)
                                {
                                    CdtrAgt.AppendChild(CdtrFinInstnId_Id);
                                }

                                if (CdtrAgt.HasChildNodes)
                                {
                                    CdtTrfTxInf.AppendChild(CdtrAgt);
                                }
                            }
                            catch (Exception e)
                            {
                                CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, e, tempPaymentNode2);
                                throw e;
                            }
                        }
                        //
                        // Creditor
                        //
                        try
                        {
                            // Modtagernavn is required. The shape of the postal address then
                            // depends on the payment method.
                            XmlElement Cdtr = sepaXmlDoc.CreateElement("Cdtr");
                            // 21)		### Intern Bankgiro-Reskontro/OCR ###
                            Cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", tempPaymentNode["Modtagernavn"].InnerText));

                            XmlElement creditorPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

                            switch (paymentMethod)
                            {
                                case "TRFD"://31)
                                    // TRFD splits Modtageradresse into StrtNm and BldgNb. Postal
                                    // code and town are added only together with an address, while
                                    // the country is added independently of them.
                                    if (tempPaymentNode["Modtageradresse"] != null && !string.IsNullOrEmpty(tempPaymentNode["Modtageradresse"].InnerText))
                                    {
                                        XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                        XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");

                                        CommonTools.SplitAddress(tempPaymentNode["Modtageradresse"].InnerText, ref StrtNm, ref BldgNb);
                                        creditorPstlAdr.AppendChild(StrtNm);
                                        creditorPstlAdr.AppendChild(BldgNb);
                                        if (tempPaymentNode["Modtagerpostnr"] != null && !string.IsNullOrEmpty(tempPaymentNode["Modtagerpostnr"].InnerText))
                                        {
                                            creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", tempPaymentNode["Modtagerpostnr"].InnerText));
                                        }
                                        if (tempPaymentNode["Modtagerby"] != null && !string.IsNullOrEmpty(tempPaymentNode["Modtagerby"].InnerText))
                                        {
                                            creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", tempPaymentNode["Modtagerby"].InnerText));
                                        }
                                    }

                                    if (tempPaymentNode["Modtagerlandekode"] != null && tempPaymentNode["Modtagerlandekode"].InnerText != "")
                                    {
                                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", tempPaymentNode["Modtagerlandekode"].InnerText));
                                    }
                                    break;
                                case "TRFI"://32)
                                    // TRFI pads each address line to 35 characters and joins them
                                    // into one StrtNm. For example, "Road 1" (6 chars) gets 29
                                    // spaces and is followed by the second line, also padded,
                                    // giving 70 characters.
                                    string tempString = "";
                                    if ((tempPaymentNode["Modtageradresse"] != null) && tempPaymentNode["Modtageradresse"].InnerText != "")
                                    {
                                        tempString = tempPaymentNode["Modtageradresse"].InnerText.PadRight(35, ' ');
                                    }
                                    if ((tempPaymentNode["Modtageradresse2"] != null) && tempPaymentNode["Modtageradresse2"].InnerText != "")
                                    {
                                        tempString += tempPaymentNode["Modtageradresse2"].InnerText.PadRight(35, ' ');
                                    }
                                    if (tempString != "")
                                    {
                                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "StrtNm", tempString));
                                    }
                                    if ((tempPaymentNode["Modtagerpostnr"] != null) && tempPaymentNode["Modtagerpostnr"].InnerText != "")
                                    {
                                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", tempPaymentNode["Modtagerpostnr"].InnerText));
                                    }
                                    if ((tempPaymentNode["Modtagerby"] != null) && tempPaymentNode["Modtagerby"].InnerText != "")
                                    {
                                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", tempPaymentNode["Modtagerby"].InnerText));
                                    }
                                    if (tempPaymentNode["Modtagerlandekode"] != null && tempPaymentNode["Modtagerlandekode"].InnerText != "")
                                    {
                                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", tempPaymentNode["Modtagerlandekode"].InnerText));
                                    }
                                    break;
                                default:
                                    // For other methods the country comes first, followed by up to
                                    // three AdrLine elements (address, postal code, town), each
                                    // only when it has text.
                                    if (tempPaymentNode["Modtagerlandekode"] != null && !string.IsNullOrEmpty(tempPaymentNode["Modtagerlandekode"].InnerText))
                                    {
                                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", tempPaymentNode["Modtagerlandekode"].InnerText));
                                    }
                                    if (tempPaymentNode["Modtageradresse"] != null && tempPaymentNode["Modtageradresse"].InnerText != "")
                                    {
                                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", tempPaymentNode["Modtageradresse"].InnerText));
                                    }
                                    if (tempPaymentNode["Modtagerpostnr"] != null && tempPaymentNode["Modtagerpostnr"].InnerText != "")
                                    {
                                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", tempPaymentNode["Modtagerpostnr"].InnerText));
                                    }
                                    if (tempPaymentNode["Modtagerby"] != null && tempPaymentNode["Modtagerby"].InnerText != "")
                                    {
                                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", tempPaymentNode["Modtagerby"].InnerText));
                                    }
                                    break;
                            }

                            // An address block with no children is left out, so Cdtr may carry
                            // only Nm.
                            if (creditorPstlAdr.HasChildNodes)
                            {
                                Cdtr.AppendChild(creditorPstlAdr);
                            }

                            CdtTrfTxInf.AppendChild(Cdtr);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, e, tempPaymentNode2);
                            throw e;
                        }
                        //
                        // Start CreditorAccount
                        //
                        try
                        {
                            // For OCR-type channels (POCR, BOCR, BANK, PLUS), the creditor account
                            // is Kreditornummer under the proprietary scheme OCR, with no
                            // currency.
                            if (OCRKonto || tempPaymentNode["Kanal"].InnerText == "PLUS")		// OCR
                            {
                                XmlElement CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                XmlElement Id = sepaXmlDoc.CreateElement("Id");
                                XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", tempPaymentNode["Kreditornummer"].InnerText));
                                Id.AppendChild(Othr);

                                XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                Othr.AppendChild(SchmeNm);

                                CdtrAcct.AppendChild(Id);
                                CdtTrfTxInf.AppendChild(CdtrAcct);
                            }
                            else //24)+ 25)
                            {
                                XmlElement CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                XmlElement Id = sepaXmlDoc.CreateElement("Id");

                                // ModtagerbankIBAN must exist. When it is empty, the BBAN is the
                                // concatenation of Modtagerbankregnr and Modtagerbankkontonr, as
                                // on the debtor side.
                                if (tempPaymentNode["ModtagerbankIBAN"].InnerText != "")
                                {
                                    Id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", tempPaymentNode["ModtagerbankIBAN"].InnerText));
                                }
                                else
                                {
                                    //24)
                                    XmlElement CdtrOthr = sepaXmlDoc.CreateElement("Othr");
                                    CdtrOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", tempPaymentNode["Modtagerbankregnr"].InnerText + tempPaymentNode["Modtagerbankkontonr"].InnerText));
                                    Id.AppendChild(CdtrOthr);
                                    // 25)
                                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                    CdtrOthr.AppendChild(SchmeNm);
                                }
                                CdtrAcct.AppendChild(Id);
                                // Only SEPA adds the account currency; the match here ignores
                                // case.
                                if (paymentMethod.Equals("SEPA", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    CdtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", tempPaymentNode["Valutakode"].InnerText));
                                }
                                CdtTrfTxInf.AppendChild(CdtrAcct);
                            }

                            // Purpose code DEPT is added for SEPA only. This check is
                            // case-sensitive, unlike the currency check above.
                            if (paymentMethod == "SEPA")
                            {
                                XmlElement Purp = sepaXmlDoc.CreateElement("Purp");
                                Purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "DEPT"));
                                CdtTrfTxInf.AppendChild(Purp);
                            }
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, e, tempPaymentNode2);
                            throw e;
                        }
                        // Regulatory reporting is written only when Kategorikode has text, with
                        // optional country and description. This block sits outside any stage try,
                        // so its errors go straight to the outer catch.
                        if (tempPaymentNode["Kategorikode"] != null && tempPaymentNode["Kategorikode"].InnerText != "")
                        {
                            XmlElement RgltryRptg = sepaXmlDoc.CreateElement("RgltryRptg");
                            XmlElement Dtls = sepaXmlDoc.CreateElement("Dtls");
                            if (tempPaymentNode["Modtagerbanklandekode"] != null && tempPaymentNode["Modtagerbanklandekode"].InnerText != "")
                            {
                                Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", tempPaymentNode["Modtagerbanklandekode"].InnerText));
                            }
                            Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", tempPaymentNode["Kategorikode"].InnerText));
                            if (tempPaymentNode["Kategoribeskrivelse"] != null && tempPaymentNode["Kategoribeskrivelse"].InnerText != "")
                            {
                                Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", tempPaymentNode["Kategoribeskrivelse"].InnerText));
                            }
                            RgltryRptg.AppendChild(Dtls);
                            CdtTrfTxInf.AppendChild(RgltryRptg);
                        }
                        //
                        // CustomNode/RemittanceInformation
                        //
                        try
                        {
                            XmlElement RmtInf = sepaXmlDoc.CreateElement("RmtInf");

                            // Advisering is required on every payment, because SelectNodes is
                            // called on it directly. Its Tekst children are the advice lines.
                            XmlNodeList ustrdNodeList = tempPaymentNode["Advisering"].SelectNodes("Tekst");
                            if (ustrdNodeList.Count > 0)
                            {
                                //27)
                                int iHold = 1;

                                // SEPA, and TRFI outside Kanal2 FI, get no unstructured lines.
                                // TRFI with Kanal2 FI passes the values 1 and 105 to
                                // BuildAdviceLines.
                                switch (paymentMethod)
                                {
                                    case "TRFI":
                                    case "SEPA":
                                        if (paymentMethod == "TRFI" && tempPaymentNode["Kanal2"].InnerText == "FI")
                                        {
                                            CommonTools.BuildAdviceLines(1, 105, "Ustrd", ustrdNodeList, ref RmtInf, ref sepaXmlDoc);
                                        }
                                        break;
                                    case "TRFD":
                                        // The TRFD cases are tested in order. An empty Kanal2
                                        // passes (10, 140). An empty Kanal with Kanal2 NO passes
                                        // (5, 70), and with Kanal2 FI passes (1, 140). Kanal KID
                                        // passes (1, 25) with element name Strd. Any other
                                        // combination falls to the loop below.
                                        if (tempPaymentNode["Kanal2"].InnerText == "")
                                        {
                                            CommonTools.BuildAdviceLines(10, 140, "Ustrd", ustrdNodeList, ref RmtInf, ref sepaXmlDoc);
                                        }
                                        else if (tempPaymentNode["Kanal"].InnerText == "" && tempPaymentNode["Kanal2"].InnerText == "NO")
                                        {
                                            // 27)
                                            CommonTools.BuildAdviceLines(5, 70, "Ustrd", ustrdNodeList, ref RmtInf, ref sepaXmlDoc);
                                        }
                                        else if (tempPaymentNode["Kanal"].InnerText == "" && tempPaymentNode["Kanal2"].InnerText == "FI")
                                        {
                                            // 27)
                                            CommonTools.BuildAdviceLines(1, 140, "Ustrd", ustrdNodeList, ref RmtInf, ref sepaXmlDoc);
                                        }
                                        else if (tempPaymentNode["Kanal"].InnerText == "KID")
                                        {
                                            //27)
                                            CommonTools.BuildAdviceLines(1, 25, "Strd", ustrdNodeList, ref RmtInf, ref sepaXmlDoc);
                                        }
                                        else
                                        {
                                            // Iterates by 1-based position, held in iHold.
                                            // Non-empty lines are copied; an empty line becomes
                                            // "." unless it is the last one. For example, "A", "",
                                            // "" gives Ustrd "A" and Ustrd ".", and nothing for
                                            // the third line.
                                            foreach (XmlNode tmp in ustrdNodeList)
                                            {
                                                if (!string.IsNullOrEmpty(tmp.InnerText))
                                                {
                                                    RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", tmp.InnerText));
                                                }
                                                else if (string.IsNullOrEmpty(tmp.InnerText) && iHold < ustrdNodeList.Count) // Last value should stay null if no value has been specified.
                                                {
                                                    RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));
                                                }
                                                iHold += 1;
                                            }
                                        }
                                        break;
                                    default:
                                        // For CHK and any unlisted method, all lines are joined
                                        // without a separator into one Ustrd; e.g. "Inv 12" and
                                        // "May" give "Inv 12May".
                                        string ustrd = "";
                                        foreach (XmlNode tmp in ustrdNodeList)
                                        {
                                            ustrd = ustrd + tmp.InnerText;
                                        }
                                        RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", ustrd));

                                        break;
                                }

                            }

                            // Adds structured remittance for SEPA, TRFD or Kanal KID. Non-KID
                            // payments get RfrdDocInf typed CINV carrying Modtagerreference. KID
                            // gets CdtrRefInf typed SCOR carrying Debitoridentifikation. SEPA also
                            // adds RltdDt from Dokumentdato.
                            if (paymentMethod == "SEPA" || paymentMethod.Equals("TRFD", System.StringComparison.OrdinalIgnoreCase) || tempPaymentNode["Kanal"].InnerText == "KID")
                            {
                                XmlElement Strd = sepaXmlDoc.CreateElement("Strd");
                                // 28)		### ISO XtraForm & Betalingslink-Regning ###
                                XmlElement CdtrRefInf = null;

                                if (!tempPaymentNode["Kanal"].InnerText.Equals("KID", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    CdtrRefInf = sepaXmlDoc.CreateElement("RfrdDocInf");
                                }
                                else
                                {
                                    CdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");
                                }

                                XmlElement Tp = sepaXmlDoc.CreateElement("Tp");
                                XmlElement CdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");

                                if (tempPaymentNode["Kanal"].InnerText != "KID")
                                {
                                    CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CINV"));
                                }
                                else
                                {
                                    CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                                }

                                Tp.AppendChild(CdOrPrtry);
                                CdtrRefInf.AppendChild(Tp);

                                if (tempPaymentNode["Kanal"].InnerText != "KID")
                                {
                                    CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", tempPaymentNode["Modtagerreference"].InnerText));
                                }
                                else
                                {
                                    CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", tempPaymentNode["Debitoridentifikation"].InnerText));
                                }

                                //28)
                                if (paymentMethod.Equals("SEPA", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RltdDt", CommonTools.FormatDate(tempPaymentNode["Dokumentdato"].InnerText)));
                                }
                                Strd.AppendChild(CdtrRefInf);
                                RmtInf.AppendChild(Strd);
                            }
                            // RmtInf is attached only when it received lines or a Strd block.
                            if (RmtInf.HasChildNodes)
                            {
                                CdtTrfTxInf.AppendChild(RmtInf);
                            }

                            // Appended last, after every earlier stage has added its elements to
                            // PmtInf, which gives the order ... DbtrAgt, UltmtDbtr, CdtTrfTxInf.
                            PmtInf.AppendChild(CdtTrfTxInf);
                            CstmrCdtTrfInitn.AppendChild(PmtInf);

                            sepaDocument.AppendChild(CstmrCdtTrfInitn);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, e, tempPaymentNode2);
                            throw e;
                        }

                        // This per-payment log row is added only after all stages of the payment
                        // succeed.
                        timePerConversionEnd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        transactionLogQuery = DBConnection.GenerateColumnValuesForTransactionLog(transactionLogQuery, messageId, transactionType2, usedChannel, timePerConversionStart, timePerConversionEnd, tempPaymentNode2);

                        // The timestamps are cleared so the next payment starts its timing afresh.
                        timePerConversionEnd = "";
                        timePerConversionStart = "";
                    }
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // All accumulated log rows are executed in one call, only after every payment
                    // was built and the document was re-parsed.
                    DBConnection.ExecuteTransactionFromString(transactionLogQuery);
                }
                catch (Exception)
                {
                    // A bare throw passes the exception on with its original stack trace.
                    throw;
                }
            }
            // Returns true whether payments were converted or the input held no Betaling at all.
            return true;
        }

        // return the camt version that is suitable for the converter
        public bool Version(ref XmlDocument resultXml)
        {

            // Replaces resultXml with a fixed version text inside `<result>`. The text is a
            // constant and does not depend on the input.
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");

            return true;
        }
    }
}
