/*
 * Converts between ISO 20022 XML and the program's own XML. ConvertAccountStatement reads a
 * camt.053.001.02 statement and writes a <result> document with one Kontoudtog per Stmt and one
 * Postering per Ntry. ConvertPayment reads a document of Betaling elements and builds a
 * pain.001.001.03 credit transfer initiation with one PmtInf, holding one CdtTrfTxInf, per
 * payment. Both fill a caller-supplied XmlDocument passed by ref and return true, so problems
 * surface as exceptions rather than as false. ConvertPayment also builds a transaction-log string
 * through DBConnection as it goes and runs it once, only after every payment has converted. The
 * class is exported through MEF as an IXmlConverter, so an importer can obtain it through that
 * interface.
 */
using System;
using System.Linq;
using System.Xml;
using System.ComponentModel.Composition;
using QUAMEREN.Common;

namespace QUAMEREN
{
    /// <summary>
    /// MEF exports the class under the IXmlConverter contract, and an importer can read the three
    /// ExportMetadata entries (Channel, Description, Bank) without creating an instance. That
    /// metadata is what tells this converter apart from others exporting the same contract.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "BARCLAYS")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "Barclays Bank")]

    class BARCLAYSISO20022 : IXmlConverter
    {
        /// <summary>
        /// Reads a camt.053.001.02 statement and rebuilds resultXml as &lt;result&gt;, with one
        /// Kontoudtog per Stmt holding fixed header fields followed by one Postering per Ntry.
        /// Optional source values are guarded and leave empty elements when missing. Some reads are
        /// not guarded (CreDtTm, the CLBD balance, Acct, BookgDt/Dt, Amt with its Ccy attribute,
        /// CdtDbtInd), so a statement lacking any of them throws and leaves resultXml partly built.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {
            // Only the 001.02 version of camt.053 is accepted. A root in any other namespace,
            // including other camt.053 versions, is rejected before resultXml is touched, so the
            // caller's document keeps its previous content.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
                throw new Exception(String.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));

            #region <Namespace>
            // XPath 1.0 cannot match elements in a default namespace by bare name, so every query
            // below uses the prefix x, bound here to the camt.053 namespace. The manager shares
            // the input document's name table.
            XmlNamespaceManager nameSpace = new XmlNamespaceManager(accXml.NameTable);
            nameSpace.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");
            #endregion
            
            // Replaces whatever resultXml held with an empty <result> root. resultXml must
            // therefore be a non-null document on entry, even though it is passed by ref.
            resultXml.LoadXml("<result></result>");
            // Every output element is created with this empty namespace URI, so the result
            // document carries no namespace.
            string EmptyNamespace = "";
            XmlNode iXmlNode;
            XmlNode resultNode;
            XmlNode temp1Node;

            // The query descends from the document, so it takes the first MsgId in document order.
            // That single value is copied into every statement's MessageId, and an input without
            // MsgId gives empty MessageId elements.
            XmlNode msgidNode = accXml.SelectSingleNode(".//x:MsgId", nameSpace);
            string MsgId = string.Empty;
            if (msgidNode != null)
                MsgId = msgidNode.InnerText;

            // GetElementsByTagName matches on the qualified name, so it finds unprefixed Stmt
            // elements anywhere in the document. A file that writes the camt elements with a
            // namespace prefix yields no statements and an empty <result>.
            foreach (XmlNode stmtXmlNode in accXml.GetElementsByTagName("Stmt"))
            {
                // Each statement starts a new Kontoudtog under the root. resultNode is then moved
                // down to it, so the header fields and Postering elements that follow become its
                // children.
                resultNode = resultXml.DocumentElement;
                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", EmptyNamespace);
                resultNode.AppendChild(temp1Node);

                resultNode = temp1Node;
                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "ID", EmptyNamespace);
                // The statement Id is optional; when it is missing, the ID element is still
                // appended, just empty.
                if (stmtXmlNode.SelectSingleNode("x:Id", nameSpace) != null)
                    temp1Node.InnerText = stmtXmlNode.SelectSingleNode("x:Id", nameSpace).InnerText;

                resultNode.AppendChild(temp1Node);

                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", EmptyNamespace);
                // CreDtTm is read without a null check, so a statement without it throws. Its text
                // is passed through CommonTools.FormatAccDate before being stored.
                temp1Node.InnerText = CommonTools.FormatAccDate(stmtXmlNode.SelectSingleNode("x:CreDtTm", nameSpace).InnerText);
                resultNode.AppendChild(temp1Node);

                // Regnummer is always emitted empty.
                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", EmptyNamespace);
                resultNode.AppendChild(temp1Node);

                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", EmptyNamespace);
                // Kontonummer only takes Acct/Id/IBAN. An account identified by Othr leaves it
                // empty, though HeaderIBAN below still picks up that Othr value.
                if (stmtXmlNode.SelectSingleNode("x:Acct/x:Id/x:IBAN", nameSpace) != null)
                    temp1Node.InnerText = stmtXmlNode.SelectSingleNode("x:Acct/x:Id/x:IBAN", nameSpace).InnerText;
                resultNode.AppendChild(temp1Node);

                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", EmptyNamespace);
                // The statement-level Valutakode is Acct/Ccy and stays empty if absent; each
                // Postering gets its own Valutakode from the entry amount.
                if (stmtXmlNode.SelectSingleNode("x:Acct/x:Ccy", nameSpace) != null)
                    temp1Node.InnerText = stmtXmlNode.SelectSingleNode("x:Acct/x:Ccy", nameSpace).InnerText;
                resultNode.AppendChild(temp1Node);

                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", EmptyNamespace);
                // BalanceType is the constant CLBD for every statement, whichever balances the
                // source actually carries.
                temp1Node.InnerText = "CLBD";
                resultNode.AppendChild(temp1Node);

                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", EmptyNamespace);
                // The existence test and the read both look for a Bal whose Tp/CdOrPrtry/Cd is
                // OPBD, and the read takes the first such Bal. The sign comes from its CdtDbtInd:
                // CRDT gives '+', anything else '-'. The decimal point is swapped for a comma, so
                // Amt 1234.56 with CRDT becomes '+1234,56' and with DBIT '-1234,56'. With no OPBD
                // balance, Startsaldo stays empty.
                if (stmtXmlNode.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", nameSpace) != null)
                {
                    if (stmtXmlNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nameSpace).SelectSingleNode("x:CdtDbtInd", nameSpace).InnerText == "CRDT")
                    {
                        temp1Node.InnerText = "+" + stmtXmlNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nameSpace).SelectSingleNode("x:Amt", nameSpace).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        temp1Node.InnerText = "-" + stmtXmlNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nameSpace).SelectSingleNode("x:Amt", nameSpace).InnerText.Replace('.', ',');

                    }
                }
                resultNode.AppendChild(temp1Node);

                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", EmptyNamespace);
                // Uses the same sign and comma handling as Startsaldo, applied to the first CLBD
                // balance; for example, Amt 250.00 with DBIT gives '-250,00'.
                if (stmtXmlNode.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", nameSpace) != null)
                {
                    if (stmtXmlNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nameSpace).SelectSingleNode("x:CdtDbtInd", nameSpace).InnerText == "CRDT")
                    {
                        temp1Node.InnerText = "+" + stmtXmlNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nameSpace).SelectSingleNode("x:Amt", nameSpace).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        temp1Node.InnerText = "-" + stmtXmlNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nameSpace).SelectSingleNode("x:Amt", nameSpace).InnerText.Replace('.', ',');
                    }
                }
                resultNode.AppendChild(temp1Node);

                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", EmptyNamespace);
                // Unlike Slutsaldo, this read has no guard, so every statement needs a CLBD
                // balance with a CdtDbtInd. The indicator text, such as CRDT or DBIT, is copied
                // unchanged.
                temp1Node.InnerText = stmtXmlNode.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nameSpace).SelectSingleNode("x:CdtDbtInd", nameSpace).InnerText;
                resultNode.AppendChild(temp1Node);

                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "MessageId", EmptyNamespace);
                // Every Kontoudtog in the file gets the same MsgId, which was read once before the
                // loop.
                temp1Node.InnerText = MsgId;
                resultNode.AppendChild(temp1Node);

                temp1Node = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", EmptyNamespace);
                // HeaderIBAN prefers the account id under Acct/Id/Othr/Id and falls back to
                // Acct/Id/IBAN. Acct itself must be present, because SelectSingleNode is called on
                // it without a check. If neither id is found, HeaderIBAN is left empty.
                iXmlNode = stmtXmlNode.SelectSingleNode("x:Acct", nameSpace);
                iXmlNode = iXmlNode.SelectSingleNode("x:Id/x:Othr/x:Id", nameSpace);
                if (iXmlNode != null)
                    temp1Node.InnerText = iXmlNode.InnerText;
                else
                {
                    iXmlNode = stmtXmlNode.SelectSingleNode("x:Acct", nameSpace);
                    iXmlNode = iXmlNode.SelectSingleNode("x:Id/x:IBAN", nameSpace);
                    if (iXmlNode != null)
                        temp1Node.InnerText = iXmlNode.InnerText;
                }
                resultNode.AppendChild(temp1Node);

                XmlNode postingNode;
                // Only Ntry elements that are direct children of this Stmt are taken. Each becomes
                // one Postering, and postingNode is reset to the new Postering at the start of
                // every pass.
                foreach (XmlNode transactionNode in stmtXmlNode.SelectNodes("x:Ntry", nameSpace))
                {
                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Postering", EmptyNamespace);
                    resultNode.AppendChild(temp1Node);
                    postingNode = temp1Node;

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", EmptyNamespace);
                    // Appending the element before its text is set is fine: it is a live node, and
                    // setting InnerText afterwards updates it in place.
                    postingNode.AppendChild(temp1Node);
                    // Posteringstype joins the domain code, family code and sub-family code with
                    // no separator, skipping any that are absent. For example, PMNT, RCDT and ESCT
                    // give 'PMNTRCDTESCT', and an entry with only a proprietary code gets an empty
                    // type.
                    string typeValue = "";
                    if (transactionNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nameSpace) != null)
                    {
                        typeValue += transactionNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nameSpace).InnerText;
                    }
                    if (transactionNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nameSpace) != null)
                    {
                        typeValue += transactionNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nameSpace).InnerText;
                    }
                    if (transactionNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nameSpace) != null)
                    {
                        typeValue += transactionNode.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nameSpace).InnerText;
                    }

                    temp1Node.InnerText = typeValue;

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", EmptyNamespace);
                    // BookgDt/Dt is required, so an entry whose booking date is given as DtTm has
                    // no Dt child and throws here. The value goes through
                    // CommonTools.FormatAccDate, like the statement creation time.
                    temp1Node.InnerText = CommonTools.FormatAccDate(transactionNode.SelectSingleNode("x:BookgDt/x:Dt", nameSpace).InnerText);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", EmptyNamespace);
                    // The value date is optional; when it is missing, Rentedato stays empty.
                    if (transactionNode.SelectSingleNode("x:ValDt/x:Dt", nameSpace) != null)
                    {
                        temp1Node.InnerText = CommonTools.FormatAccDate(transactionNode.SelectSingleNode("x:ValDt/x:Dt", nameSpace).InnerText);
                    }
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", EmptyNamespace);
                    // The entry currency is read from the Ccy attribute of Amt, not from the
                    // account currency, and both Amt and that attribute must exist.
                    temp1Node.InnerText = transactionNode.SelectSingleNode("x:Amt", nameSpace).Attributes.GetNamedItem("Ccy").InnerText;
                    postingNode.AppendChild(temp1Node);

                    // Valutakurs, Afsenderreference, Saldo, Kontonavn, Tilbageforsel, the
                    // Indbetaler series and the Refkode/Reftekst series are appended with no text.
                    // As a result, every Postering has the same child elements in the same order,
                    // whatever the source provides.
                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Belob", EmptyNamespace);
                    // CdtDbtInd is required for each entry. As with the balances, CRDT yields '+'
                    // and any other value '-', and the decimal point becomes a comma, so Amt 99.5
                    // with DBIT gives '-99,5'.
                    if (transactionNode.SelectSingleNode("x:CdtDbtInd", nameSpace).InnerText == "CRDT")
                    {
                        temp1Node.InnerText = "+" + transactionNode.SelectSingleNode("x:Amt", nameSpace).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        temp1Node.InnerText = "-" + transactionNode.SelectSingleNode("x:Amt", nameSpace).InnerText.Replace('.', ',');
                    }
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", EmptyNamespace);
                    // Posteringstekst takes the proprietary bank transaction code, not free text;
                    // entries without BkTxCd/Prtry/Cd leave it empty.
                    if (transactionNode.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nameSpace) != null)
                        temp1Node.InnerText = transactionNode.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nameSpace).InnerText;
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", EmptyNamespace);
                    // SelectSingleNode consults only the first TxDtls, so an entry that batches
                    // several transactions reports the first EndToEndId.
                    if (transactionNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nameSpace) != null)
                        temp1Node.InnerText = transactionNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nameSpace).InnerText;
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", EmptyNamespace);
                    // Bankreference takes AddtlInfInd/MsgNmId when present and stays empty
                    // otherwise.
                    if (transactionNode.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nameSpace) != null)
                        temp1Node.InnerText = transactionNode.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nameSpace).InnerText;
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Saldo", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "IBAN", EmptyNamespace);
                    // This IBAN is the creditor account IBAN of the first TxDtls; entries without
                    // related parties leave it empty.
                    if (transactionNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nameSpace) != null)
                        temp1Node.InnerText = transactionNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nameSpace).InnerText;
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", EmptyNamespace);
                    // Debitorident comes from the structured creditor reference of the first
                    // TxDtls.
                    if (transactionNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nameSpace) != null)
                        temp1Node.InnerText = transactionNode.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nameSpace).InnerText;
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);

                    // Advisering is the last child of each Postering. postingNode is redirected to
                    // it so the following loop nests the Tekst lines inside Advisering rather than
                    // in the Postering.
                    temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Advisering", EmptyNamespace);
                    postingNode.AppendChild(temp1Node);
                    postingNode = temp1Node;

                    // Every Ustrd line from every TxDtls of the entry becomes one Tekst, in
                    // document order. An entry without unstructured remittance gets an empty
                    // Advisering.
                    foreach (XmlNode lineNode in transactionNode.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", nameSpace))
                    {
                        temp1Node = resultXml.CreateNode(XmlNodeType.Element, "Tekst", EmptyNamespace);
                        temp1Node.InnerText = lineNode.InnerText;

                        postingNode.AppendChild(temp1Node);
                    }
                }
            }

            // Reached only when every statement and entry has converted; any failure before this
            // point propagates as an exception.
            return true;
        }

        /// <summary>
        /// Builds a pain.001.001.03 document from the Betaling elements in paymentXml: first a
        /// GrpHdr from the root's GrpHdr, then, for each payment, a PmtInf holding exactly one
        /// CdtTrfTxInf. Each section runs in its own try block, whose catch reports through the
        /// matching CustomExceptionHandler method and rethrows. The first failing payment therefore
        /// stops the whole conversion. With no Betaling at all, sepaXmlDoc is left as passed in and
        /// true is returned.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList payments;
            XmlNode paymentNode;
            XmlNode groupHeader;
            groupHeader = paymentXml.DocumentElement;

            payments = paymentXml.GetElementsByTagName("Betaling"); //Henter alle betalinger i een eller flere batches
           

            // All of the work, including replacing sepaXmlDoc with a fresh document, happens only
            // when at least one Betaling exists.
            if (payments.Count > 0)
            {
                //Oprettelse af Deklarationselementet

                sepaXmlDoc = new XmlDocument();
                // The declaration is appended first, so it precedes the root when the document is
                // written. PreserveWhitespace keeps whitespace nodes through the reload at the
                // end.
                XmlDeclaration decl = sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "");
                sepaXmlDoc.AppendChild(decl);
                sepaXmlDoc.PreserveWhitespace = true;
                // The root is created without a namespace URI, and xmlns is set only as an
                // attribute. In the DOM, every element built below is therefore namespace-less
                // until the document is reparsed after the loop.
                XmlElement documentElement = sepaXmlDoc.CreateElement("Document");
                documentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                documentElement.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(documentElement);

                #region <LOGGING ID>
                // These strings hold the transaction-log state: sqlLogString is replaced by the
                // return value of each DBConnection.GenerateColumnValuesForTransactionLog call,
                // and the two time stamps mark the start and stop of each payment.
                string channelUsed = usedChannel;
                string sqlLogString = "";
                string dateTimeNow = "";
                string dateTimeStop = "";

                // We unfortunately need to explicitly define a message id if none is provided in the original message.
                string initgPty = (groupHeader["GrpHdr"]["MsgId"] != null && groupHeader["GrpHdr"]["MsgId"].InnerText != "") ? groupHeader["GrpHdr"]["MsgId"].InnerText : "No message id available";

                // A single CstmrCdtTrfInitn collects the GrpHdr and then every PmtInf.
                XmlElement sepaType2Node = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                #endregion end <LOGGING ID>
                try
                {
                    try
                    {
                        #region generate Create Header Element

                        // Records the start time for the header's log row, before any header
                        // element is built.
                        string dateTimeNowGroupHeader = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        //genererer message ID og Tid for modtagelse af data
                        XmlElement grpHdrNode = sepaXmlDoc.CreateElement("GrpHdr");
                        // MsgId is copied from the input GrpHdr when present and non-empty, and
                        // otherwise generated by CommonTools.GetMsgid. In that case, initgPty
                        // above holds the fixed text instead, so the logged id differs from the
                        // document MsgId. The root must have a GrpHdr child, or this indexer chain
                        // throws.
                        if (groupHeader["GrpHdr"]["MsgId"] != null && groupHeader["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            grpHdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", groupHeader["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            grpHdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        grpHdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        // groupHeader["Betaling"] is the first Betaling that is a direct child of
                        // the root, so the header's Authstn code is taken from that payment only.
                        // An input whose payments sit deeper than the root has no such child, and
                        // this read throws.
                        if (groupHeader["Betaling"]["Statusniveau"] != null && groupHeader["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement grpHdrAuthstnNode = sepaXmlDoc.CreateElement("Authstn");
                            grpHdrAuthstnNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", groupHeader["Betaling"]["Statusniveau"].InnerText));
                            grpHdrNode.AppendChild(grpHdrAuthstnNode);
                        }
                        // NbOfTxs counts every Betaling found anywhere in the input. This matches
                        // the number of CdtTrfTxInf produced, since each payment yields exactly
                        // one.
                        grpHdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", payments.Count.ToString()));

                        XmlElement grpHdrEleNode = sepaXmlDoc.CreateElement("InitgPty");
                        // Nm under InitgPty is optional; when neither the name nor
                        // BankIdentifikation has text, InitgPty is still appended, empty.
                        if (groupHeader["GrpHdr"]["InitgPtyNm"] != null && groupHeader["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            grpHdrEleNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", groupHeader["GrpHdr"]["InitgPtyNm"].InnerText));
                        }

                        // BankIdentifikation becomes InitgPty/Id/OrgId/Othr/Id with scheme code
                        // CUST. Id is added to Othr before SchmeNm, the order pain.001 uses inside
                        // Othr.
                        if (groupHeader["GrpHdr"]["BankIdentifikation"] != null && groupHeader["GrpHdr"]["BankIdentifikation"].InnerText != "")
                        {
                            XmlElement grpHdrEleNodeId = sepaXmlDoc.CreateElement("Id");
                            grpHdrEleNode.AppendChild(grpHdrEleNodeId);

                            XmlElement orgEleNodeId = sepaXmlDoc.CreateElement("OrgId");
                            grpHdrEleNodeId.AppendChild(orgEleNodeId);

                            XmlElement orgEleNodeOthr = sepaXmlDoc.CreateElement("Othr");
                            orgEleNodeOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", groupHeader["GrpHdr"]["BankIdentifikation"].InnerText));
                            orgEleNodeId.AppendChild(orgEleNodeOthr);

                            XmlElement schmeEleNodeOthr = sepaXmlDoc.CreateElement("SchmeNm");
                            schmeEleNodeOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                            orgEleNodeOthr.AppendChild(schmeEleNodeOthr);
                        }

                        grpHdrNode.AppendChild(grpHdrEleNode);
                        // The header goes into CstmrCdtTrfInitn before any PmtInf, which keeps it
                        // as the first child.
                        sepaType2Node.AppendChild(grpHdrNode);
                        #endregion generate Create Header Element

                        #region <LOGGING>

                        string dateTimeStopGroupHeader = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (groupHeader["Betaling"]["Betalingsmetode"].InnerText != "" &&
                            groupHeader["Betaling"]["Betalingsmetode"] != null)
                        {
                            string curPaymentType = groupHeader["Betaling"]["Betalingsmetode"].InnerText;
                        }

                        // Adds the header's log row. The call receives the current sqlLogString
                        // and its return value replaces it; nothing reaches the database until
                        // after the payment loop.
                        sqlLogString = DBConnection.GenerateColumnValuesForTransactionLog(sqlLogString, initgPty, EnumTransactionType.Main(TransactionType.Header), channelUsed, dateTimeNowGroupHeader, dateTimeStopGroupHeader, groupHeader);

                        #endregion <LOGGING>
                    }
                    catch (Exception ex)
                    {
                        // Header failures are reported with the whole input document, since no
                        // single payment can be pointed to, and are then rethrown.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(channelUsed, ex, paymentXml);
                        throw ex;
                    }

                    // Each Betaling yields one PmtInf. The method code read below drives most
                    // branches: CHK, SEPA, TRFI, TRFD and a default for anything else.
                    foreach (XmlNode betaling in payments)
                    {
                        // SelectSingleNode with a bare name looks for a Betalingsmetode child of
                        // this payment. A payment without one throws here, outside every section's
                        // try block, so no CustomExceptionHandler method sees it.
                        string eachPaymentMethod = betaling.SelectSingleNode("Betalingsmetode").InnerText;

                        paymentNode = betaling;

                        #region <LOGGING> set timestamp

                        // We set the start date and time
                        dateTimeNow = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        #endregion

                        // forceZip and cclCode are set per payment from Kanal and steer later
                        // sections. forceZip drops the creditor agent BIC and clearing id and the
                        // TRFD local instrument, takes the creditor account from Kreditornummer,
                        // and adds a structured creditor reference. cclCode only switches the
                        // creditor account to Kreditornummer.
                        XmlElement pmtInfNode = sepaXmlDoc.CreateElement("PmtInf");
                        bool forceZip = false;
                        bool cclCode = false;

                        try
                        {
                            // Unique identifier of the transaction
                            pmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", paymentNode["UnikRegnskabsKode"].InnerText + paymentNode["TekniskReference"].InnerText));

                            // Only the CHK method produces PmtMtd CHK. Every other method,
                            // including unrecognised ones, is sent as TRF.
                            if (eachPaymentMethod != "CHK")
                            {
                                pmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                pmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }


                            // A Kanal that matches one of the seven listed codes exactly sets
                            // forceZip.
                            if (paymentNode["Kanal"].InnerText == "01" || paymentNode["Kanal"].InnerText == "04" || paymentNode["Kanal"].InnerText == "15" ||
                                paymentNode["Kanal"].InnerText == "41" || paymentNode["Kanal"].InnerText == "71" || paymentNode["Kanal"].InnerText == "73" || paymentNode["Kanal"].InnerText == "75")
                            {
                                forceZip = true;
                            }

                            if (paymentNode["Kanal"].InnerText == "POCR" || paymentNode["Kanal"].InnerText == "BOCR" || paymentNode["Kanal"].InnerText == "BANK")
                            {
                                cclCode = true;
                            }

                            // BtchBookg is false for every PmtInf.
                            pmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "false"));

                            // PmtTpInf is always appended to the PmtInf further down, even when no
                            // branch adds a child. For CHK, or any method other than SEPA, TRFI
                            // and TRFD, it is emitted empty.
                            XmlElement pmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");

                            //Valg af PmtTpInf baseret på C5 vejledning 
                            if (eachPaymentMethod == "SEPA")
                            {
                                // SEPA payments get service level NURG and local instrument IN,
                                // except that Kanal2 SE drops the local instrument. LclInstrm is
                                // only attached when it has a child, and Kanal2 must exist.
                                XmlElement pmtTpInfServiceLevel = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement pmtTpInfLocalInstrument = sepaXmlDoc.CreateElement("LclInstrm");
                                pmtTpInfServiceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

                                if (paymentNode["Kanal2"].InnerText != "SE")
                                    pmtTpInfLocalInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));


                                pmtTpInf.AppendChild(pmtTpInfServiceLevel);
                                if (pmtTpInfLocalInstrument.HasChildNodes)
                                    pmtTpInf.AppendChild(pmtTpInfLocalInstrument);

                            }

                            //Valg af PmtTpInf baseret på C5 vejledning 
                            if (eachPaymentMethod == "TRFI")
                            {
                                // TRFI uses service level NURG and adds local instrument IN only
                                // when Kanal2 is GB.
                                XmlElement pmtTpInfServiceLevel = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement pmtTpInfLocalInstrument = sepaXmlDoc.CreateElement("LclInstrm");
                                XmlElement pmtTpInfCategoryPurpose = sepaXmlDoc.CreateElement("CtgyPurp");
                                pmtTpInfServiceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

                                if ((paymentNode["Kanal2"].InnerText == "GB") && paymentNode["Kanal2"].InnerText != "")
                                    pmtTpInfLocalInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));

                                pmtTpInf.AppendChild(pmtTpInfServiceLevel);
                                if (pmtTpInfLocalInstrument.HasChildNodes)
                                    pmtTpInf.AppendChild(pmtTpInfLocalInstrument);

                                if (pmtTpInfCategoryPurpose.HasChildNodes)
                                    pmtTpInf.AppendChild(pmtTpInfCategoryPurpose);
                            }

                            //Valg af PmtTpInf baseret på C5 vejledning 
                            if (eachPaymentMethod == "TRFD")
                            {
                                // TRFD chooses the service level from Kanal: CHAPS gives SDVA and
                                // no local instrument, and anything else gives NURG. A local
                                // instrument is then added only if Kanal is non-empty, forceZip is
                                // off and Kanal2 is not GB, with URGP mapping to SDCL and every
                                // other Kanal to ONCL. For example, Kanal URGP with Kanal2 DK
                                // gives NURG plus SDCL; with Kanal2 GB it gives NURG alone.
                                XmlElement pmtTpInfServiceLevel = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement pmtTpInfLocalInstrument = sepaXmlDoc.CreateElement("LclInstrm");
                                XmlElement pmtTpInfCategoryPurpose = sepaXmlDoc.CreateElement("CtgyPurp");

                                if (paymentNode["Kanal"].InnerText == "CHAPS")
                                    pmtTpInfServiceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                else
                                {
                                    pmtTpInfServiceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

                                    if (paymentNode["Kanal"].InnerText != null && paymentNode["Kanal"].InnerText != "") //Forskellige koder på danske channels.
                                    {
                                        if (!forceZip)
                                        {
                                            if (paymentNode["Kanal2"].InnerText != "GB") //Lighed - FTS request A0122
                                            {
                                                if (paymentNode["Kanal"].InnerText == "URGP")
                                                    pmtTpInfLocalInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                                else
                                                    pmtTpInfLocalInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                            }
                                        }
                                    }
                                }

                                pmtTpInf.AppendChild(pmtTpInfServiceLevel);
                                if (pmtTpInfLocalInstrument.HasChildNodes)
                                    pmtTpInf.AppendChild(pmtTpInfLocalInstrument);

                                if (pmtTpInfCategoryPurpose.HasChildNodes)
                                    pmtTpInf.AppendChild(pmtTpInfCategoryPurpose);

                            }

                            // Order inside PmtInf follows the order of the AppendChild calls, so
                            // PmtTpInf sits after BtchBookg and before ReqdExctnDt.
                            pmtInfNode.AppendChild(pmtTpInf);

                            // Settlement date
                            pmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(paymentNode["Betalingsdato"].InnerText)));
                        }
                        catch (Exception ex)
                        {
                            // Every section catch follows this pattern: report through the
                            // section's handler with the failing Betaling, then rethrow. The outer
                            // catch passes the exception on, and the log string is never executed.
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(channelUsed, ex, betaling);
                            throw ex;
                        }

                        #region Debitor Information

                        try
                        {
                            #region <DBTR></DBTR>
                            // Dbtr always has Nm and a PstlAdr holding only Ctry, so Firmanavn and
                            // Afsenderlandekode must exist in every payment.
                            XmlElement dbPtyNode = sepaXmlDoc.CreateElement("Dbtr");
                            dbPtyNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentNode["Firmanavn"].InnerText));
                            XmlElement dbPtyAdrNode = sepaXmlDoc.CreateElement("PstlAdr");
                            dbPtyAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Afsenderlandekode"].InnerText));
                            dbPtyNode.AppendChild(dbPtyAdrNode);
                            // With a Bankaftalenummer, the debtor also gets Id/OrgId/Othr/Id with
                            // scheme code BANK. The nodes are linked before they are filled, which
                            // works because appended nodes stay live and later appends to them
                            // appear in the tree.
                            if (paymentNode["Bankaftalenummer"] != null && paymentNode["Bankaftalenummer"].InnerText != "")
                            {
                                XmlElement dbPtyIdNode = sepaXmlDoc.CreateElement("Id");
                                XmlElement orgIdNode = sepaXmlDoc.CreateElement("OrgId");
                                XmlElement othrNode = sepaXmlDoc.CreateElement("Othr");
                                dbPtyIdNode.AppendChild(orgIdNode);
                                othrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Bankaftalenummer"].InnerText));
                                XmlElement shcmeNmNode = sepaXmlDoc.CreateElement("SchmeNm");
                                shcmeNmNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                                othrNode.AppendChild(shcmeNmNode);
                                orgIdNode.AppendChild(othrNode);
                                dbPtyNode.AppendChild(dbPtyIdNode);
                            }

                            pmtInfNode.AppendChild(dbPtyNode);
                            #endregion <DBTR></DBTR>
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(channelUsed, ex, betaling);
                            throw ex;
                        }

                        #region <DebitorAccount>

                        try
                        {
                            #region <DBTRACT></DBTRACT>

                            XmlElement dbAccNode = sepaXmlDoc.CreateElement("DbtrAcct");

                            XmlElement dbAccNodeId = sepaXmlDoc.CreateElement("Id");
                            // An empty Afsenderbankiban switches the debtor account to a BBAN:
                            // register number and account number concatenated, under Othr/Id with
                            // SchmeNm/Cd BBAN. For example, '1234' and '0001234567' give
                            // '12340001234567'. The Afsenderbankiban element itself must still
                            // exist.
                            if (paymentNode["Afsenderbankiban"].InnerText == "")  //Problem id (afsender bank ikke udfyldt)
                            {
                                XmlElement dbAccNodeIdOther = sepaXmlDoc.CreateElement("Othr");
                                dbAccNodeIdOther.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Afsenderbankregnr"].InnerText + paymentNode["Afsenderbankkontonr"].InnerText));

                                XmlElement dbAccNodeIdOtherSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                dbAccNodeIdOtherSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                dbAccNodeIdOther.AppendChild(dbAccNodeIdOtherSchmeNm);
                                dbAccNodeId.AppendChild(dbAccNodeIdOther);
                            }
                            else
                            {
                                dbAccNodeId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentNode["Afsenderbankiban"].InnerText));
                            }

                            dbAccNode.AppendChild(dbAccNodeId);
                            // Ccy follows Id inside DbtrAcct and is written even when
                            // Afsenderbankvaluta is empty.
                            dbAccNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", paymentNode["Afsenderbankvaluta"].InnerText));
                            pmtInfNode.AppendChild(dbAccNode);
                            #endregion <DBTRACT></DBTRACT>
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(channelUsed, ex, betaling);
                            throw ex;
                        }
                        #endregion

                        #region <DebitorAgent>
                        try
                        {
                            #region <DBTRAGT></DBTRAGT>
                            // DbtrAgt always carries the sender bank BIC, followed by a PstlAdr
                            // holding only the bank's country.
                            XmlElement dbFinNode = sepaXmlDoc.CreateElement("DbtrAgt");

                            XmlElement dbFinInstnIdNode = sepaXmlDoc.CreateElement("FinInstnId");

                            // Afsenderbankswift must exist, and its text is used as the BIC as it
                            // stands.
                            dbFinInstnIdNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentNode["Afsenderbankswift"].InnerText));

                            #region <Bank info addresses>
                            //<PstlAdr></PstlAdr>
                            XmlElement dbFinInstrAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            dbFinInstrAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Afsenderbanklandekode"].InnerText));
                            dbFinInstnIdNode.AppendChild(dbFinInstrAdr);
                            #endregion </Bank info addresses>

                            dbFinNode.AppendChild(dbFinInstnIdNode);
                            pmtInfNode.AppendChild(dbFinNode);
                            #endregion </DBTRAGT></DBTRAGT>
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(channelUsed, ex, betaling);
                            throw ex;
                        }
                        #endregion
                        #endregion

                        #region <Transaction Info>
                        //Specific payment info
                        //<CdtTrfTxInf></CdtTrfTxInf>
                        XmlElement pTINode = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        try
                        {
                            // ChrgBr belongs to PmtInf, so it is appended to pmtInfNode.
                            // CdtTrfTxInf is attached only at the end of the remittance section,
                            // so ChrgBr still lands after DbtrAgt and before CdtTrfTxInf.
                            if (paymentNode["Omkostningskode1"].InnerText != "")
                            {
                                pmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", paymentNode["Omkostningskode1"].InnerText));//charge code DEBT=debitor or CRED=kreditor which pay the charges

                            }



                            #region <Transaction Ids>
                            // InstrId is added only when Afsenderreference has text; EndToEndId is
                            // always present.
                            XmlElement pmtIDNode = sepaXmlDoc.CreateElement("PmtId");
                            if (paymentNode["Afsenderreference"].InnerText != "")
                            {
                                pmtIDNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", paymentNode["Afsenderreference"].InnerText));
                            }
                            pmtIDNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", paymentNode["UnikRegnskabsKode"].InnerText + paymentNode["TekniskReference"].InnerText));
                            pTINode.AppendChild(pmtIDNode);
                            #endregion

                            #region <Amount>
                            XmlElement amtNode = sepaXmlDoc.CreateElement("Amt");
                            // With no counter-value currency, the amount is sent as InstdAmt in
                            // Valutakode. Otherwise it becomes EqvtAmt: Amt in Valutakode plus
                            // CcyOfTrf set to Modvaerdivalutakode, so Valutakode EUR with
                            // Modvaerdivalutakode GBP gives an EUR amount with CcyOfTrf GBP. Belob
                            // passes through CommonTools.GetAmount in both cases.
                            if (paymentNode["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement instdAmtNode = sepaXmlDoc.CreateElement("InstdAmt");
                                instdAmtNode.InnerText = CommonTools.GetAmount(paymentNode["Belob"].InnerText);
                                instdAmtNode.SetAttribute("Ccy", paymentNode["Valutakode"].InnerText);
                                amtNode.AppendChild(instdAmtNode);
                                pTINode.AppendChild(amtNode);
                            }
                            else
                            {
                                XmlElement eqvtAmtNode = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement eqvtAmtAmountNode = sepaXmlDoc.CreateElement("Amt");
                                eqvtAmtAmountNode.InnerText = CommonTools.GetAmount(paymentNode["Belob"].InnerText);
                                eqvtAmtAmountNode.SetAttribute("Ccy", paymentNode["Valutakode"].InnerText);
                                eqvtAmtNode.AppendChild(eqvtAmtAmountNode);
                                eqvtAmtNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", paymentNode["Modvaerdivalutakode"].InnerText));
                                amtNode.AppendChild(eqvtAmtNode);
                                pTINode.AppendChild(amtNode);
                            }
                            #endregion

                            #region <PmtType> PAYMENT TYPE

                            //betalingsinstruks med yderligere information 
                            if (eachPaymentMethod == "CHK")
                            {
                                // Cheques get ChqTp BCHQ. Unless Kanal is CASH, Kanal becomes the
                                // delivery method code and Kanal2, when set, the form code. A PUDB
                                // cheque from a DK sender bank also adds the sender register
                                // number as PrtLctn.
                                XmlElement chqInstrNode = sepaXmlDoc.CreateElement("ChqInstr");
                                chqInstrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                                if (paymentNode["Kanal"].InnerText != "CASH")
                                {
                                    XmlElement dlvryMtdNode = sepaXmlDoc.CreateElement("DlvryMtd");
                                    dlvryMtdNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentNode["Kanal"].InnerText));
                                    chqInstrNode.AppendChild(dlvryMtdNode);
                                    if (paymentNode["Kanal2"].InnerText != "")
                                        chqInstrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", paymentNode["Kanal2"].InnerText));
                                    if (paymentNode["Kanal"].InnerText == "PUDB" && paymentNode["Afsenderbanklandekode"].InnerText == "DK")
                                        chqInstrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", paymentNode["Afsenderbankregnr"].InnerText));
                                }
                                pTINode.AppendChild(chqInstrNode);
                            }

                            // An ultimate debtor is written only for TRFD payments with an empty
                            // Kanal and a non-empty Afsender1. It is appended to pmtInfNode, so it
                            // follows ChrgBr and precedes CdtTrfTxInf there.
                            if (paymentNode["Kanal"].InnerText == "" && eachPaymentMethod == "TRFD" && paymentNode["Afsender1"].InnerText != "")
                            {
                                XmlElement ultmtDbtrNode = sepaXmlDoc.CreateElement("UltmtDbtr");
                                ultmtDbtrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentNode["Afsender1"].InnerText));
                                XmlElement ultmtDbtrAdrNode = sepaXmlDoc.CreateElement("PstlAdr");
                                if (paymentNode["Afsender3"].InnerText != "")
                                {
                                    // CommonTools.SplitAddress receives both empty elements by ref
                                    // together with Afsender3, and they are then appended in
                                    // StrtNm, BldgNb order.
                                    XmlElement strtNmNode = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                    XmlElement bldgNbNode = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                    CommonTools.SplitAddress(paymentNode["Afsender3"].InnerText, ref strtNmNode, ref bldgNbNode);
                                    ultmtDbtrAdrNode.AppendChild(strtNmNode);
                                    ultmtDbtrAdrNode.AppendChild(bldgNbNode);
                                }
                                // PstCd, TwnNm and Ctry are appended unconditionally, even when
                                // their source fields are empty.
                                ultmtDbtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", paymentNode["Afsenderpostnr"].InnerText));
                                ultmtDbtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", paymentNode["Afsenderby"].InnerText));
                                ultmtDbtrAdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Afsenderlandekode"].InnerText));
                                ultmtDbtrNode.AppendChild(ultmtDbtrAdrNode);

                                pmtInfNode.AppendChild(ultmtDbtrNode);
                            }
                            #endregion </PmtType>
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(channelUsed, ex, betaling);
                            throw ex;
                        }
                        #endregion

                        #region <CreditorIssuing>
                        //<CdtrAgt></CdtrAgt>
                        try
                        {
                            XmlElement cbiCreditorPersonNode = sepaXmlDoc.CreateElement("CdtrAgt");

                            #region <FINANCIAL INSTITUTION INFO>
                            XmlElement cbiFinancialInstructionNode = sepaXmlDoc.CreateElement("FinInstnId");

                            // BACS and CHAPS identify the creditor bank by clearing system:
                            // ClrSysId/Cd from Modtagerbankkode and MmbId from Modtagerbanknummer,
                            // with no BIC. Cheques outside these two get no agent details at all.
                            if (paymentNode["Kanal"].InnerText == "BACS" || paymentNode["Kanal"].InnerText == "CHAPS")
                            {
                                XmlElement cbiClearningMemberNode = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                XmlElement cbiClearingSystemIDNode = sepaXmlDoc.CreateElement("ClrSysId");
                                cbiClearingSystemIDNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentNode["Modtagerbankkode"].InnerText));
                                cbiClearningMemberNode.AppendChild(cbiClearingSystemIDNode);

                                cbiClearningMemberNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", paymentNode["Modtagerbanknummer"].InnerText));
                                cbiFinancialInstructionNode.AppendChild(cbiClearningMemberNode);
                            }
                            else if (eachPaymentMethod != "CHK")
                            {
                                // Without forceZip, a non-cheque payment gets the creditor bank
                                // BIC when known and a clearing member id when Modtagerbanknummer
                                // has text. With forceZip, both are skipped.
                                if (!forceZip)
                                {
                                    if (paymentNode["Modtagerbankswift"].InnerText != "")
                                        cbiFinancialInstructionNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentNode["Modtagerbankswift"].InnerText));

                                    if (paymentNode["Modtagerbanknummer"] != null && paymentNode["Modtagerbanknummer"].InnerText != "")
                                    {
                                        XmlElement cbiClearningMemberNode = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                        XmlElement cbiClearingSystemIDNode = sepaXmlDoc.CreateElement("ClrSysId");
                                        cbiClearingSystemIDNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentNode["Modtagerbankkode"].InnerText));
                                        cbiClearningMemberNode.AppendChild(cbiClearingSystemIDNode);

                                        cbiClearningMemberNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", paymentNode["Modtagerbanknummer"].InnerText));
                                        cbiFinancialInstructionNode.AppendChild(cbiClearningMemberNode);
                                    }
                                }
                                // A PstlAdr with the creditor bank country is added when the
                                // method is anything but TRFD, when forceZip is set, or when
                                // Kanal2 is GB. It follows BIC and ClrSysMmbId because of the
                                // append order.
                                if (!(eachPaymentMethod == "TRFD") | forceZip || paymentNode["Kanal2"].InnerText == "GB") //Lighed - FTS request A0122
                                {
                                    XmlElement pstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                    if (paymentNode["Modtagerbanklandekode"].InnerText != "" && paymentNode["Modtagerbanklandekode"] != null)
                                        pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerbanklandekode"].InnerText));
                                    if (pstlAdr.HasChildNodes)
                                        cbiFinancialInstructionNode.AppendChild(pstlAdr);
                                }
                            }

                            // Empty FinInstnId and CdtrAgt elements are never attached, so a
                            // cheque outside BACS/CHAPS has no CdtrAgt in its CdtTrfTxInf.
                            if (cbiFinancialInstructionNode.HasChildNodes)
                                cbiCreditorPersonNode.AppendChild(cbiFinancialInstructionNode);
                            if (cbiCreditorPersonNode.HasChildNodes)
                                pTINode.AppendChild(cbiCreditorPersonNode);
                            #endregion </FINANCIAL INSTITUTION INFO>
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(channelUsed, ex, betaling);
                            throw ex;
                        }
                        #endregion

                        #region <CreditorInformation>
                        //<Cdtr></Cdtr>
                        try
                        {
                            // Cdtr always has Nm; what its PstlAdr holds depends on the payment
                            // method.
                            XmlElement trfPersonNode = sepaXmlDoc.CreateElement("Cdtr");
                            trfPersonNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentNode["Modtagernavn"].InnerText));

                            #region adresse og notat info 
                            XmlElement id = sepaXmlDoc.CreateElement("Id");

                            XmlElement adr = sepaXmlDoc.CreateElement("PstlAdr");

                            switch (eachPaymentMethod)
                            {
                                case "TRFD":
                                    // For TRFD with Kanal SUPP, the street name and building
                                    // number always come from Modtageradresse, which must exist;
                                    // optional postcode, town and country follow. The variable
                                    // townName holds the StrtNm element.
                                    if (paymentNode["Kanal"].InnerText == "SUPP") //Man kan fx have en adresse:{} hvor indbetalingskort felter også skal udfyldes.
                                    {
                                        XmlElement townName = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                        XmlElement buildingNumber = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                        CommonTools.SplitAddress(paymentNode["Modtageradresse"].InnerText, ref townName, ref buildingNumber);
                                        adr.AppendChild(townName);
                                        adr.AppendChild(buildingNumber);

                                        if (paymentNode["Modtagerpostnr"] != null && !String.IsNullOrEmpty(paymentNode["Modtagerpostnr"].InnerText))
                                        {
                                            adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", paymentNode["Modtagerpostnr"].InnerText));
                                        }
                                        if (paymentNode["Modtagerby"] != null && !String.IsNullOrEmpty(paymentNode["Modtagerby"].InnerText))
                                        {
                                            adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", paymentNode["Modtagerby"].InnerText));
                                        }
                                        if (paymentNode["Modtagerlandekode"] != null && paymentNode["Modtagerlandekode"].InnerText != "")
                                        {
                                            adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerlandekode"].InnerText));
                                        }
                                    }
                                    else
                                    {
                                        // Other TRFD payments split the address only when
                                        // Modtageradresse has text, and take postcode and town
                                        // only in that case. The country is added independently of
                                        // the address.
                                        if (paymentNode["Modtageradresse"] != null && !String.IsNullOrEmpty(paymentNode["Modtageradresse"].InnerText))
                                        {
                                            XmlElement townName = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                            XmlElement buildingNumber = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                            CommonTools.SplitAddress(paymentNode["Modtageradresse"].InnerText, ref townName, ref buildingNumber);
                                            adr.AppendChild(townName);
                                            adr.AppendChild(buildingNumber);

                                            if (paymentNode["Modtagerpostnr"] != null && !String.IsNullOrEmpty(paymentNode["Modtagerpostnr"].InnerText))
                                            {
                                                adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", paymentNode["Modtagerpostnr"].InnerText));
                                            }
                                            if (paymentNode["Modtagerby"] != null && !String.IsNullOrEmpty(paymentNode["Modtagerby"].InnerText))
                                            {
                                                adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", paymentNode["Modtagerby"].InnerText));
                                            }
                                        }
                                        if (paymentNode["Modtagerlandekode"] != null && paymentNode["Modtagerlandekode"].InnerText != "")
                                        {
                                            adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerlandekode"].InnerText));
                                        }
                                    }
                                    break;
                                case "TRFI":
                                    {
                                        // TRFI writes both address lines into one StrtNm, each
                                        // right-padded with spaces to 35 characters. For example,
                                        // 'High Street 1' (13 characters) gains 22 spaces before a
                                        // second line is appended. Two lines of at most 35
                                        // characters give a 70-character value, and longer lines
                                        // are not cut.
                                        string streetName = "";
                                        if (paymentNode["Modtageradresse"] != null && paymentNode["Modtageradresse"].InnerText != "")
                                            streetName = paymentNode["Modtageradresse"].InnerText.PadRight(35, ' ');
                                        if (paymentNode["Modtageradresse2"] != null && paymentNode["Modtageradresse2"].InnerText != "")
                                            streetName += paymentNode["Modtageradresse2"].InnerText.PadRight(35, ' ');
                                        if (streetName != "")
                                            adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "StrtNm", streetName));
                                        if (paymentNode["Modtagerpostnr"] != null && paymentNode["Modtagerpostnr"].InnerText != "")
                                            adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", paymentNode["Modtagerpostnr"].InnerText));
                                        if (paymentNode["Modtagerby"] != null && paymentNode["Modtagerby"].InnerText != "")
                                            adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", paymentNode["Modtagerby"].InnerText));
                                        if (paymentNode["Modtagerlandekode"] != null && paymentNode["Modtagerlandekode"].InnerText != "")
                                            adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerlandekode"].InnerText));
                                    }
                                    break;
                                default:
                                    // Any other method writes Ctry first, then the address,
                                    // postcode and town as separate AdrLine elements, each only
                                    // when non-empty and without splitting the address.
                                    if (paymentNode["Modtagerlandekode"] != null && !String.IsNullOrEmpty(paymentNode["Modtagerlandekode"].InnerText))
                                        adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerlandekode"].InnerText));
                                    if (paymentNode["Modtageradresse"] != null && paymentNode["Modtageradresse"].InnerText != "")
                                        adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentNode["Modtageradresse"].InnerText));
                                    if (paymentNode["Modtagerpostnr"] != null && paymentNode["Modtagerpostnr"].InnerText != "")
                                        adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentNode["Modtagerpostnr"].InnerText));
                                    if (paymentNode["Modtagerby"] != null && paymentNode["Modtagerby"].InnerText != "")
                                        adr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentNode["Modtagerby"].InnerText));
                                    break;
                            }

                            #endregion adresse og notat info

                            // PstlAdr is attached to Cdtr only when one of the branches above gave
                            // it a child.
                            if (adr.HasChildNodes)
                                trfPersonNode.AppendChild(adr);
                            if (paymentNode["Kanal"].InnerText == "SUPP" && id.HasChildNodes)
                                trfPersonNode.AppendChild(id);

                            pTINode.AppendChild(trfPersonNode);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(channelUsed, ex, betaling);
                            throw ex;
                        }
                        #endregion

                        #region <CreditorAccount>
                        //CreditorAccount information
                        //<CdtrAcct></CdtrAcct>
                        try
                        {
                            // Cheques get no CdtrAcct. Otherwise the account comes from
                            // Kreditornummer under Othr/Id when forceZip or cclCode is set, or
                            // from the fixed id NOTPROVIDED for Kanal SUPP. In all other cases it
                            // is the creditor IBAN, or a BBAN when ModtagerbankIBAN is empty.
                            if (eachPaymentMethod != "CHK") //If the payment method is cheque then the bank-sendt account information is ignored. 
                            {
                                if (forceZip || cclCode)
                                {
                                    XmlElement dbtAccInf = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement iDNum = sepaXmlDoc.CreateElement("Id");
                                    XmlElement othr = sepaXmlDoc.CreateElement("Othr");
                                    othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Kreditornummer"].InnerText));
                                    iDNum.AppendChild(othr);

                                    XmlElement shcmeNmNode = sepaXmlDoc.CreateElement("SchmeNm");
                                    if (shcmeNmNode.HasChildNodes)
                                        othr.AppendChild(shcmeNmNode);

                                    dbtAccInf.AppendChild(iDNum);

                                    pTINode.AppendChild(dbtAccInf);
                                }
                                else if (paymentNode["Kanal"].InnerText == "SUPP")
                                {
                                    XmlElement dbtAccInf = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement iDNum = sepaXmlDoc.CreateElement("Id");
                                    XmlElement othr = sepaXmlDoc.CreateElement("Othr");
                                    XmlElement id = sepaXmlDoc.CreateElement("Id");
                                    if (paymentNode["Kanal"].InnerText == "SUPP")
                                    {
                                        othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", "NOTPROVIDED"));
                                    }
                                    else
                                    {
                                        id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                    }

                                    // iDNum is linked to dbtAccInf before othr is added to it; the
                                    // resulting tree is still CdtrAcct/Id/Othr/Id.
                                    dbtAccInf.AppendChild(iDNum);
                                    iDNum.AppendChild(othr);

                                    pTINode.AppendChild(dbtAccInf);
                                }

                                else
                                {
                                    XmlElement dbtAccInf = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement trfCurrency = sepaXmlDoc.CreateElement("Id");

                                    // The BBAN fallback mirrors the debtor account:
                                    // Modtagerbankregnr '1234' and Modtagerbankkontonr '567890'
                                    // give Othr/Id '1234567890' with scheme code BBAN.
                                    if (paymentNode["ModtagerbankIBAN"].InnerText != "")
                                    {
                                        trfCurrency.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentNode["ModtagerbankIBAN"].InnerText));
                                    }
                                    else
                                    {
                                        XmlElement othrNode = sepaXmlDoc.CreateElement("Othr");
                                        othrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Modtagerbankregnr"].InnerText + paymentNode["Modtagerbankkontonr"].InnerText));
                                        trfCurrency.AppendChild(othrNode);
                                        XmlElement dbAccNodeIdOtherSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                        dbAccNodeIdOtherSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                        othrNode.AppendChild(dbAccNodeIdOtherSchmeNm);
                                    }
                                    dbtAccInf.AppendChild(trfCurrency);


                                    pTINode.AppendChild(dbtAccInf);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(channelUsed, ex, betaling);
                            throw ex;
                        }
                        #endregion

                        #region PmtRmtInfFields

                        //Remittance information
                        //<RmtInf></RmtInf>
                        #region <Payment UnStructured Purpose>Modtagerreference
                        try
                        {
                            // Purp/Prtry carries Modtagerreference only when Kanal2 is empty; any
                            // Kanal2 value suppresses it.
                            if (paymentNode["Kanal2"].InnerText == "" && paymentNode["Modtagerreference"].InnerText != "")
                            {
                                XmlElement pmrNode = sepaXmlDoc.CreateElement("Purp");
                                pmrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", paymentNode["Modtagerreference"].InnerText));
                                pTINode.AppendChild(pmrNode);
                            }
                            // A Kategorikode adds regulatory reporting. Its Dtls holds, in this
                            // order, the creditor bank country when known, the code, and
                            // Kategoribeskrivelse as Inf when present.
                            if (paymentNode["Kategorikode"] != null && paymentNode["Kategorikode"].InnerText != "")
                            {
                                XmlElement pmrNodeReporting = sepaXmlDoc.CreateElement("RgltryRptg");

                                XmlElement pmrNodeReportingDetails = sepaXmlDoc.CreateElement("Dtls");
                                if (paymentNode["Modtagerbanklandekode"].InnerText != "" && paymentNode["Modtagerbanklandekode"] != null)
                                    pmrNodeReportingDetails.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerbanklandekode"].InnerText));
                                pmrNodeReportingDetails.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentNode["Kategorikode"].InnerText));
                                if (paymentNode["Kategoribeskrivelse"] != null && paymentNode["Kategoribeskrivelse"].InnerText != "")
                                    pmrNodeReportingDetails.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", paymentNode["Kategoribeskrivelse"].InnerText));

                                pmrNodeReporting.AppendChild(pmrNodeReportingDetails);
                                pTINode.AppendChild(pmrNodeReporting);
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerPurposeCode(channelUsed, ex, betaling);
                            throw ex;
                        }
                        #endregion

                        #region <Payment Ustructured Tekst>and Unstructured text - format UStruct adviceLines - Same for all channels
                        try
                        {
                            XmlElement pRINode = sepaXmlDoc.CreateElement("RmtInf");

                            // Advice lines are the Tekst children of the payment's Advisering
                            // element. Advisering must exist even when it has no lines.
                            XmlNodeList adviceNodes = paymentNode["Advisering"].SelectNodes("Tekst");
                            int adviceCounter;
                            if (adviceNodes.Count > 0)
                            {
                                adviceCounter = 1;
                                // TRFI and SEPA pass the same arguments to
                                // CommonTools.BuildAdviceLines, while TRFD picks among several
                                // argument pairs depending on Kanal2, forceZip and Kanal. Any
                                // other method, CHK included, joins all lines with no separator
                                // into one Ustrd, so 'Inv 12' and 'Inv 13' give 'Inv 12Inv 13'.
                                switch (eachPaymentMethod)
                                {
                                    case "TRFI":
                                        CommonTools.BuildAdviceLines(1, 140, "Ustrd", adviceNodes, ref pRINode, ref sepaXmlDoc);
                                        break;
                                    case "SEPA":
                                        CommonTools.BuildAdviceLines(1, 140, "Ustrd", adviceNodes, ref pRINode, ref sepaXmlDoc);
                                        break;
                                    case "TRFD":
                                        // The TRFD branches are tried in order. An empty Kanal2
                                        // without forceZip is matched first, so the Kanal checks
                                        // below apply only when Kanal2 has a value or forceZip is
                                        // set.
                                        if (paymentNode["Kanal2"].InnerText == "" && !forceZip)
                                        {
                                            CommonTools.BuildAdviceLines(10, 140, "Ustrd", adviceNodes, ref pRINode, ref sepaXmlDoc);
                                        }
                                        else if (paymentNode["Kanal"].InnerText == "") //interne udland konto
                                        {
                                            CommonTools.BuildAdviceLines(5, 70, "Ustrd", adviceNodes, ref pRINode, ref sepaXmlDoc);
                                        }
                                        else if (paymentNode["Kanal"].InnerText == "CHAPS" || paymentNode["Kanal"].InnerText == "") //udland konto 140 tegn på een linie i danske bank. 
                                        {
                                            CommonTools.BuildAdviceLines(1, 140, "Ustrd", adviceNodes, ref pRINode, ref sepaXmlDoc);
                                        }
                                        else if (paymentNode["Kanal"].InnerText == "BACS")
                                        {
                                            CommonTools.BuildAdviceLines(1, 18, "Ustrd", adviceNodes, ref pRINode, ref sepaXmlDoc);
                                        }
                                        else
                                        {
                                            // Writes each advice line as its own Ustrd and
                                            // replaces an empty line with '.' unless it is the
                                            // last one. adviceCounter starts at 1, so lines 'A',
                                            // '', 'B', '' give A, '.', B: the final empty line is
                                            // skipped because 4 is not less than 4.
                                            foreach (XmlNode eachAdviceLine in adviceNodes)
                                            {
                                                if (!String.IsNullOrEmpty(eachAdviceLine.InnerText))
                                                    pRINode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", eachAdviceLine.InnerText));
                                                else if (String.IsNullOrEmpty(eachAdviceLine.InnerText) && adviceCounter < adviceNodes.Count)
                                                    pRINode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));

                                                adviceCounter++;
                                            }
                                        }
                                        break;
                                    default:
                                        string allAdviceLines = "";
                                        foreach (XmlNode eachAdviceLine in adviceNodes)
                                        {
                                            allAdviceLines += eachAdviceLine.InnerText;
                                        }
                                        pRINode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", allAdviceLines));

                                        break;
                                }
                            }
                            // forceZip payments also get a structured creditor reference with type
                            // code SCOR, written after any Ustrd lines.
                            if (forceZip)
                            {
                                XmlElement strdNode = sepaXmlDoc.CreateElement("Strd");
                                XmlElement creditorNode = sepaXmlDoc.CreateElement("CdtrRefInf");
                                XmlElement typeNode = sepaXmlDoc.CreateElement("Tp");
                                XmlElement cdOrPrtryNode = sepaXmlDoc.CreateElement("CdOrPrtry");
                                cdOrPrtryNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                                typeNode.AppendChild(cdOrPrtryNode);
                                // Issr ISO is added only when Debitoridentifikation is longer than
                                // two characters and starts with RF, so a value of exactly 'RF'
                                // gets no issuer.
                                if (paymentNode["Debitoridentifikation"].InnerText.Length > 2 && paymentNode["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                                {
                                    typeNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                                }
                                creditorNode.AppendChild(typeNode);
                                // Ref is Kanal, a slash and Debitoridentifikation; for example,
                                // Kanal '71' and Debitoridentifikation '000123' give '71/000123'.
                                if (forceZip)
                                    creditorNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", paymentNode["Kanal"].InnerText + "/" + paymentNode["Debitoridentifikation"].InnerText));
                                else
                                    creditorNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", paymentNode["Debitoridentifikation"].InnerText));
                                strdNode.AppendChild(creditorNode);
                                pRINode.AppendChild(strdNode);
                            }
                            // RmtInf is omitted when there are neither advice lines nor a
                            // structured reference.
                            if (pRINode.HasChildNodes)
                                pTINode.AppendChild(pRINode);

                            // The finished CdtTrfTxInf is attached last, after ChrgBr and any
                            // UltmtDbtr are already in PmtInf. CstmrCdtTrfInitn is appended to the
                            // root on every pass, but AppendChild on a node already in the tree
                            // moves it to the end. The root therefore keeps one CstmrCdtTrfInitn
                            // while its PmtInf list grows.
                            pmtInfNode.AppendChild(pTINode);
                            sepaType2Node.AppendChild(pmtInfNode);
                            documentElement.AppendChild(sepaType2Node);

                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(channelUsed, ex, betaling);
                            throw ex;
                        }
                        #endregion
                        #endregion

                        #region <LOGGING> append Posting Transaction Rows
                        if (betaling.SelectSingleNode("Betalingsmetode").InnerText != "" &&
                            betaling.SelectSingleNode("Betalingsmetode") != null)
                        {
                            string currentMethod = betaling.SelectSingleNode("Betalingsmetode").InnerText;
                        }

                        // We set the stop date and time
                        dateTimeStop = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // Adds one log row per payment, timed from the stamp set at the top of the
                        // loop to now; both stamps are cleared afterwards.
                        sqlLogString = DBConnection.GenerateColumnValuesForTransactionLog(sqlLogString, initgPty, EnumTransactionType.Main(TransactionType.Payment), channelUsed, dateTimeNow, dateTimeStop, betaling);
                        dateTimeStop = "";
                        dateTimeNow = "";
                        #endregion
                    }


                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    #region <LOGGING> execute log string
                    // The log rows are executed once, and only when every payment has converted;
                    // an exception in any section skips this call.
                    DBConnection.ExecuteTransactionFromString(sqlLogString);
                    #endregion
                }
                catch (Exception)
                {
                    throw;
                }
            }
            // Returns true both after a full conversion and when the input had no Betaling
            // elements.
            return true;
        }

        /// <summary>
        /// Replaces resultXml's content with a &lt;result&gt; holding a single version element
        /// built from fixed text, so resultXml must be non-null on entry.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result>" +
                              "<version>Dalrodex ISO20022 Converter 1.00.20 (" + "ISO20022" + ")</version>" +
                              "</result>");

            return true;
        }
    }
}
