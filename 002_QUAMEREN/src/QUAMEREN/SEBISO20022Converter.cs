/*
 * Converts bank XML in two directions. ConvertAccountStatement reads an ISO 20022 camt.053.001.02
 * statement into a flat result document, with one Kontoudtog per statement and one Postering per
 * entry. ConvertPayment reads a file of Betaling records and builds a pain.001.001.03 credit
 * transfer initiation in a new document. The class keeps no fields, so each method works only on
 * the documents it is given and on static helpers in CommonTools, DBConnection and
 * CustomExceptionHandler. ConvertPayment also passes a transaction-log value through one
 * DBConnection call per step and runs it once, after every record has been converted. Version
 * writes a fixed identification document.
 */
using System;
using System.Data;
using System.Xml;
using System.ComponentModel.Composition;

namespace QUAMEREN
{
    /// <summary>
    /// MEF exports this type under the IXmlConverter contract. The three ExportMetadata entries go
    /// with the export as key/value metadata, so a host that imports the interface can choose this
    /// converter by its Channel value without creating an instance. Description and Bank are set to
    /// empty text.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "DALRAVIK-ISO")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public class SEBISO20022Converter : IXmlConverter
    {
        /// <summary>
        /// Rebuilds resultXml from scratch: the content is replaced by an empty result root, then
        /// each Stmt adds a Kontoudtog with header fields followed by one Postering per Ntry.
        /// Optional input values become empty elements when they are absent. CreDtTm, Acct, a CLBD
        /// balance, and for each entry BookgDt/Dt, Amt with a Ccy attribute and CdtDbtInd are all
        /// read without a null check. If any of them is missing, a NullReferenceException is thrown
        /// partway through and resultXml is left partly filled. Returns true when it finishes.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {
            // Only camt.053.001.02 is accepted. The root element's namespace must match exactly,
            // so a statement in another camt version, or one with no namespace, is rejected with a
            // plain Exception before resultXml is touched.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
            {
                throw new Exception(string.Format("The file format ({0}) is incorrect according to the channel",
                    accXml.DocumentElement.NamespaceURI));
            }

            // XPath 1.0 has no default namespace, so every camt element in the queries below is
            // written with the prefix x, which is bound here to the camt URI. An unprefixed step
            // such as Stmt/Id would match nothing in this namespaced document.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(accXml.NameTable);
            nsmgr.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");

            // Replaces whatever resultXml held. The caller must pass a non-null document, because
            // LoadXml is called on it directly.
            resultXml.LoadXml("<result></result>");

            string messageId = "";
            
            // current is the parent that the next header field is appended to, and created is the
            // node just built; both are reused for every element written below.
            XmlNode current;
            XmlNode created;

            // ".//x:MsgId" run against the whole document returns the first MsgId in document
            // order anywhere in the file. That single value is copied into the MessageId of every
            // Kontoudtog produced below.
            XmlNode messageIdNode = accXml.SelectSingleNode(".//x:MsgId", nsmgr);
            string messageid = string.Empty;

            // When the file has no MsgId, messageid stays empty and every MessageId element below
            // is written with no text.
            if (messageIdNode != null)
            {
                messageid = messageIdNode.InnerText;
            }

            // GetElementsByTagName matches the element's qualified name and ignores nsmgr. It
            // finds unprefixed Stmt elements at any depth, in document order. A file that writes
            // the camt elements with a namespace prefix yields an empty list, and the result is a
            // bare result root.
            XmlNodeList statements = accXml.GetElementsByTagName("Stmt");
            foreach (XmlNode statement in statements)
            {
                // get reference to result element
                current = resultXml.DocumentElement;

                // Write "Kontoudtog" elelment
                created = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", messageId);
                // current moves down to the new Kontoudtog, so every header field and every
                // Postering below becomes its child. It is reset to the root at the start of each
                // Stmt iteration.
                current.AppendChild(created);
                current = created;

                //Write "ID" element
                created = resultXml.CreateNode(XmlNodeType.Element, "ID", messageId);
                // This pattern is used throughout: the element is always created and appended, and
                // its text is filled only when the source node exists. The output therefore keeps
                // the same children in the same order whether or not the input had the value.
                if (statement.SelectSingleNode("x:Id", nsmgr) != null)
                {
                    created.InnerText = statement.SelectSingleNode("x:Id", nsmgr).InnerText;
                }
                current.AppendChild(created);

                //Write "Dannelsestidspunkt" element
                created = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", messageId);
                // CreDtTm is required: SelectSingleNode returns null when it is missing, and
                // reading InnerText then throws. The text stored is whatever
                // CommonTools.FormatAccDate returns for the timestamp.
                created.InnerText = CommonTools.FormatAccDate(statement.SelectSingleNode("x:CreDtTm", nsmgr).InnerText);
                current.AppendChild(created);

                //Write "Regnummer" element
                created = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", messageId);
                // Regnummer is always written empty; no source field feeds it.
                current.AppendChild(created);

                //Write "Kontonummer" element
                created = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", messageId);
                // Kontonummer takes only the account's IBAN. An account identified by Othr/Id
                // leaves it empty; that identifier goes to HeaderIBAN further down.
                if (statement.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr) != null)
                {
                    created.InnerText = statement.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr).InnerText;
                }
                current.AppendChild(created);

                //Write "Valutakode" element
                created = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", messageId);
                if (statement.SelectSingleNode("x:Acct/x:Ccy", nsmgr) != null)
                {
                    created.InnerText = statement.SelectSingleNode("x:Acct/x:Ccy", nsmgr).InnerText;
                }
                current.AppendChild(created);

                // BalanceType is the constant CLBD for every statement, whatever balances the
                // input actually lists.
                created = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", messageId);
                created.InnerText = "CLBD";
                current.AppendChild(created);

                //Write "Starting balance" element
                created = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", messageId);
                // The existence test uses one path, and the value reads use a second path with a
                // predicate on Bal; both select the first Bal whose type code is OPBD. The sign
                // comes from CdtDbtInd and the decimal point becomes a comma. For example, Amt
                // 1234.50 with CRDT gives +1234,50, and with DBIT, or any value other than CRDT,
                // gives -1234,50. With no OPBD balance the element is appended empty.
                if (statement.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", nsmgr) != null)
                {
                    if (statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                    {
                        created.InnerText = "+" + statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        created.InnerText = "-" + statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                }
                current.AppendChild(created);

                //Write "Closing balance" element
                created = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", messageId);
                // Slutsaldo follows the same rule using the CLBD balance, so Amt 87.05 with DBIT
                // gives -87,05. With no CLBD balance this element stays empty, but CrdDbInd just
                // below reads that balance without a check and throws.
                if (statement.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", nsmgr) != null)
                {
                    if (statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                    {
                        created.InnerText = "+" + statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        created.InnerText = "-" + statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                }
                current.AppendChild(created);

                //Write "Credit or Debit indicator" element
                created = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", messageId);
                // CrdDbInd copies the closing balance's indicator text unchanged, e.g. CRDT or
                // DBIT. The same sign is already carried by the prefix on Slutsaldo.
                created.InnerText = statement.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText;
                current.AppendChild(created);

                //Write "Message Id" element
                created = resultXml.CreateNode(XmlNodeType.Element, "MessageId", messageId);

                // This is the file-level message id read before the loop, so it is the same for
                // every Kontoudtog.
                created.InnerText = messageid;
                current.AppendChild(created);

                //Write "IBAN" element
                created = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", messageId);

                // HeaderIBAN prefers the account's Othr/Id over its IBAN. An account with both
                // gets the Othr value, one with only an IBAN gets the IBAN, and one with neither
                // gets an empty element. Acct itself must exist, because SelectSingleNode is
                // called on it.
                XmlNode acct = statement.SelectSingleNode("x:Acct", nsmgr);
                XmlNode testNode = acct.SelectSingleNode("x:Id/x:Othr/x:Id", nsmgr);
                XmlNode newTested;

                //Insert swedish 'bankkonto' in the created field.
                if (testNode != null)
                {
                    created.InnerText = testNode.InnerText;
                }
                else //Else insert IBAN in the created field from the start
                {
                    acct = statement.SelectSingleNode("x:Acct", nsmgr);
                    newTested = acct.SelectSingleNode("x:Id/x:IBAN", nsmgr);
                    if (newTested != null)
                    {
                        created.InnerText = newTested.InnerText;
                    }
                }
                current.AppendChild(created);

                // iterate all "Ntry" elements
                XmlNode entry;
                // Only Ntry elements that are direct children of this Stmt are taken, in document
                // order. Each becomes a Postering appended to the Kontoudtog after the header
                // fields, so header fields and postings are siblings under the same element.
                XmlNodeList entires = statement.SelectNodes("x:Ntry", nsmgr);
                foreach (XmlNode ntry in entires)
                {
                    //Write "Postering" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Postering", messageId);
                    current.AppendChild(created);
                    // entry tracks the current Postering. Later it is moved to that Postering's
                    // Advisering child, and it is pointed back to a new Postering here for the
                    // next Ntry.
                    entry = created;

                    // Write "Posteringstype" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", messageId);
                    entry.AppendChild(created);
                    string postType = "";
                    // Posteringstype joins the domain code, family code and sub-family code with
                    // no separator and skips any that are missing. For example, PMNT, RCDT and
                    // ESCT give PMNTRCDTESCT. An entry with only a proprietary BkTxCd gives an
                    // empty string.
                    if (ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr) != null)
                    {
                        postType += ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr).InnerText;
                    }
                    if (ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr) != null)
                    {
                        postType += ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr).InnerText;
                    }
                    if (ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr) != null)
                    {
                        postType += ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr).InnerText;
                    }
                    created.InnerText = postType;

                    //Write "Posteringsdato" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", messageId);
                    // BookgDt/Dt is required for every entry. An entry booked with BookgDt/DtTm
                    // only, or with no booking date, makes InnerText throw on null.
                    created.InnerText = CommonTools.FormatAccDate(ntry.SelectSingleNode("x:BookgDt/x:Dt", nsmgr).InnerText);
                    entry.AppendChild(created);

                    //Write "Rentedato" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", messageId);
                    // Rentedato is optional and uses only a ValDt given as Dt. A ValDt given as
                    // DtTm leaves the element empty.
                    if (ntry.SelectSingleNode("x:ValDt/x:Dt", nsmgr) != null)
                    {
                        created.InnerText = CommonTools.FormatAccDate(ntry.SelectSingleNode("x:ValDt/x:Dt", nsmgr).InnerText);
                    }
                    entry.AppendChild(created);

                    //Write "Valutakode" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", messageId);
                    // The currency comes from the Ccy attribute on the entry's Amt, not from the
                    // account currency. Both the Amt element and the attribute must be present.
                    created.InnerText = ntry.SelectSingleNode("x:Amt", nsmgr).Attributes.GetNamedItem("Ccy").InnerText;
                    entry.AppendChild(created);

                    //Write "Valutakurs" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", messageId);
                    // Valutakurs is always empty; no exchange rate is read from the entry.
                    entry.AppendChild(created);

                    //Write "Belob" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Belob", messageId);
                    // This uses the same signing rule as the balances: any CdtDbtInd other than
                    // CRDT is treated as a debit. So 250.00 with CRDT becomes +250,00, and 250.00
                    // with DBIT becomes -250,00. CdtDbtInd and Amt must both exist.
                    if (ntry.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                    {
                        created.InnerText = "+" + ntry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        created.InnerText = "-" + ntry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    entry.AppendChild(created);

                    // Write "Posteringstekst" tag
                    created = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", messageId);
                    // Posteringstekst holds the proprietary bank transaction code, not free text.
                    // The unstructured remittance lines go to Advisering.
                    if (ntry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr) != null)
                    {
                        created.InnerText = ntry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr).InnerText;
                    }
                    entry.AppendChild(created);

                    //Write "Egenreference" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", messageId);
                    // For an entry with several TxDtls, SelectSingleNode returns the first match
                    // in document order, so only the first transaction's EndToEndId is kept. The
                    // same applies to the IBAN and Debitorident fields below.
                    if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr) != null)
                    {
                        created.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr).InnerText;
                    }
                    entry.AppendChild(created);

                    //Write "Afsenderreference" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", messageId);
                    // Afsenderreference is written empty here. So are Saldo, Kontonavn,
                    // Tilbageforsel, the five Indbetaler fields and the Refkode/Reftekst pairs
                    // below. This gives every Postering the same fixed set of children in the same
                    // order.
                    entry.AppendChild(created);

                    //Write "Bankreference" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", messageId);
                    // Bankreference is taken from AddtlInfInd/MsgNmId when the entry has one.
                    if (ntry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr) != null)
                    {
                        created.InnerText = ntry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr).InnerText;
                    }
                    entry.AppendChild(created);

                    //Write "Saldo" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Saldo", messageId);
                    entry.AppendChild(created);

                    //Write "Kontonavn" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", messageId);
                    entry.AppendChild(created);

                    //Write "IBAN" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "IBAN", messageId);
                    // The counterparty IBAN is read only from the creditor account, so it stays
                    // empty for an entry whose related account is given only as a debtor account.
                    if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr) != null)
                    {
                        created.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr).InnerText;
                    }
                    entry.AppendChild(created);

                    //Write "Tilbageforsel" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", messageId);
                    entry.AppendChild(created);

                    //Write "Indbetaler1" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", messageId);
                    entry.AppendChild(created);

                    //Write "Indbetaler2" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", messageId);
                    entry.AppendChild(created);

                    //Write "Indbetaler3" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", messageId);
                    entry.AppendChild(created);

                    //Write "Indbetaler4" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", messageId);
                    entry.AppendChild(created);

                    //Write "Indbetaler5" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", messageId);
                    entry.AppendChild(created);

                    //Write "Debitorident" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", messageId);
                    // Debitorident is the structured creditor reference
                    // (RmtInf/Strd/CdtrRefInf/Ref) of the first transaction, when there is one.
                    if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr) != null)
                    {
                        created.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr).InnerText;
                    }
                    entry.AppendChild(created);

                    //Write "Refprimdok" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", messageId);
                    entry.AppendChild(created);

                    //Write "Meddelelsesnr" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", messageId);
                    entry.AppendChild(created);

                    //Write "Arkivopl" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", messageId);
                    entry.AppendChild(created);

                    //Write "Refkode1" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", messageId);
                    entry.AppendChild(created);

                    //Write "Reftekst1" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", messageId);
                    entry.AppendChild(created);

                    //Write "Refkode2" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", messageId);
                    entry.AppendChild(created);

                    //Write "Reftekst2" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", messageId);
                    entry.AppendChild(created);

                    //Write "Refkode3" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", messageId);
                    entry.AppendChild(created);

                    //Write "Reftekst3" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", messageId);
                    entry.AppendChild(created);

                    //Write "Refkode4" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", messageId);
                    entry.AppendChild(created);

                    //Write "Reftekst4" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", messageId);
                    entry.AppendChild(created);

                    //Write "Refkode5" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", messageId);
                    entry.AppendChild(created);

                    //Write "Reftekst5" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", messageId);
                    entry.AppendChild(created);

                    //Write "Refkode6" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", messageId);
                    entry.AppendChild(created);

                    //Write "Reftekst6" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", messageId);
                    entry.AppendChild(created);

                    //Write "Advisering" element
                    created = resultXml.CreateNode(XmlNodeType.Element, "Advisering", messageId);
                    entry.AppendChild(created);
                    // entry is moved to Advisering, so the Tekst lines below land inside it rather
                    // than directly in the Postering.
                    entry = created;

                    // Every unstructured remittance line of every TxDtls in the entry becomes one
                    // Tekst, in document order. For example, two TxDtls with one Ustrd each give
                    // two Tekst children. An entry with no Ustrd leaves Advisering empty.
                    XmlNodeList xmlRmtInfList = ntry.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", nsmgr);
                    foreach (XmlNode n in xmlRmtInfList)
                    {
                        created = resultXml.CreateNode(XmlNodeType.Element, "Tekst", messageId);
                        created.InnerText = n.InnerText;
                        entry.AppendChild(created);
                    }
                }
            }

            // Returns true whenever the loop completes; failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// Builds a pain.001.001.03 customer credit transfer initiation. The root's GrpHdr supplies
        /// the group header, and each Betaling becomes one PmtInf holding exactly one CdtTrfTxInf.
        /// When paymentXml has no Betaling, sepaXmlDoc is left as passed. Otherwise sepaXmlDoc is
        /// replaced with a new document through ref before any field is read, so if a record fails,
        /// the caller's variable already points at the partly built document.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList subNodes;
            // batchHeader is the root element of the payment file. GrpHdr and the first Betaling
            // are looked up below as its direct children through the element indexer.
            XmlNode batchHeader = paymentXml.DocumentElement;
                       
            // GetElementsByTagName finds Betaling elements at any depth, in document order. Their
            // count is also written as NbOfTxs.
            subNodes = paymentXml.GetElementsByTagName("Betaling");
            if (subNodes.Count > 0)
            {
                sepaXmlDoc = new XmlDocument();
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                sepaXmlDoc.PreserveWhitespace = true;
                XmlElement xmlRoot = sepaXmlDoc.CreateElement("Document");
                // The xmlns attributes are set as ordinary attributes. Elements created afterwards
                // with CreateElement(name) still have no namespace URI in the DOM until the
                // document is parsed again after the loop.
                xmlRoot.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                xmlRoot.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(xmlRoot);

                string messageId = "";
                string hThisKey;
                string subThisKey;
                // mssgId is used only as a key for the transaction log. It holds the header's
                // MsgId when that is present and non-empty, otherwise a fixed placeholder text.
                // The MsgId written to the output falls back to CommonTools.GetMsgid() instead.
                // GrpHdr must be a direct child of the root, or the indexer returns null and this
                // line throws before any stage handler can run.
                string mssgId = batchHeader["GrpHdr"]["MsgId"] != null && batchHeader["GrpHdr"]["MsgId"].InnerText != "" ? batchHeader["GrpHdr"]["MsgId"].InnerText : "No message id available";
                // This element is CstmrCdtTrfInitn; it holds GrpHdr and every PmtInf block, and it
                // is attached to the Document root inside the payment loop.
                XmlElement xmlPmtInf = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

                try
                {
                    try
                    {
                        DateTime logtidpunkt = DateTime.Now;
                        // hThisKey records when header processing began, to the millisecond.
                        // Together with subThisKey, taken after the header is built, it brackets
                        // the header step in the log call.
                        hThisKey = logtidpunkt.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        XmlElement xmlGrpHdr = sepaXmlDoc.CreateElement("GrpHdr");

                        if (batchHeader["GrpHdr"]["MsgId"] != null && batchHeader["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            xmlGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", batchHeader["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            xmlGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        // CreDtTm is the conversion time returned by CommonTools.GetDateTime, not
                        // a value from the input file.
                        xmlGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        // batchHeader["Betaling"] is the first Betaling that is a direct child of
                        // the root. Its Statusniveau, when non-empty, becomes GrpHdr/Authstn/Cd
                        // for the whole file. If that Betaling is nested deeper, the indexer
                        // returns null and the header step fails.
                        if (batchHeader["Betaling"]["Statusniveau"] != null && batchHeader["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement xmlAuthstn = sepaXmlDoc.CreateElement("Authstn");
                            xmlAuthstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", batchHeader["Betaling"]["Statusniveau"].InnerText));
                            xmlGrpHdr.AppendChild(xmlAuthstn);
                        }
                        // NbOfTxs is the number of Betaling elements, which matches the one
                        // CdtTrfTxInf emitted per record. No CtrlSum is written.
                        xmlGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", subNodes.Count.ToString()));
                        XmlElement xmlInitgPty = sepaXmlDoc.CreateElement("InitgPty");
                        // InitgPty/Nm is added only when InitgPtyNm is non-empty. The InitgPty
                        // element itself is appended even when it ends up with no children.
                        if (batchHeader["GrpHdr"]["InitgPtyNm"] != null && batchHeader["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            xmlInitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", batchHeader["GrpHdr"]["InitgPtyNm"].InnerText));
                        }
                        // BankIdentifikation becomes InitgPty/Id/OrgId/Othr, with Id first and
                        // then SchmeNm/Cd CUST.
                        if (batchHeader["GrpHdr"]["BankIdentifikation"] != null && batchHeader["GrpHdr"]["BankIdentifikation"].InnerText != "")
                        {
                            XmlElement xmlId = sepaXmlDoc.CreateElement("Id");
                            xmlInitgPty.AppendChild(xmlId);
                            XmlElement xmlOrgId = sepaXmlDoc.CreateElement("OrgId");
                            xmlId.AppendChild(xmlOrgId);
                            XmlElement xmlId2 = sepaXmlDoc.CreateElement("Othr");
                            xmlId2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", batchHeader["GrpHdr"]["BankIdentifikation"].InnerText));
                            xmlOrgId.AppendChild(xmlId2);
                            XmlElement xmlSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            xmlSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                            xmlId2.AppendChild(xmlSchmeNm);

                        }
                        xmlGrpHdr.AppendChild(xmlInitgPty);
                        xmlPmtInf.AppendChild(xmlGrpHdr);
                        logtidpunkt = DateTime.Now;
                        subThisKey = logtidpunkt.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // GenerateColumnValuesForTransactionLog receives the value built so far
                        // and returns the next one. That value is passed through every record's
                        // call and run once by ExecuteTransactionFromString after the loop, so an
                        // exception anywhere before then skips that call.
                        messageId = DBConnection.GenerateColumnValuesForTransactionLog(messageId, mssgId, EnumTransactionType.Main(TransactionType.Header), usedChannel,
                            hThisKey, subThisKey, batchHeader);
                    }
                    catch (Exception ex)
                    {
                        // Each stage has its own CustomExceptionHandler method, which is called
                        // with the channel and the node that failed before the exception is
                        // rethrown. The first failing stage ends the whole conversion, and no
                        // later record is processed.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, paymentXml);
                        throw ex;
                    }

                    foreach (XmlNode transaction in subNodes)
                    {
                        // Betalingsmetode drives most of the choices below. The values tested are
                        // CHK, SEPA, TRFI and TRFD; anything else falls into the default branches.
                        // The read has no null check and sits outside the stage try blocks, so a
                        // record without this field throws without any stage handler being called.
                        string paymentType = transaction.SelectSingleNode("Betalingsmetode").InnerText;
                        XmlNode recordNode = transaction;
                        DateTime logtidpunkt = DateTime.Now;
                        // subThisKey marks the start of this record. Together with the end time
                        // taken after the record is assembled, it goes to the log with the record
                        // node.
                        subThisKey = logtidpunkt.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        XmlElement xmlPmtInfSub = sepaXmlDoc.CreateElement("PmtInf");
                        // Both flags are set from Kanal just below. They then steer the creditor
                        // agent, creditor account and remittance sections.
                        bool useFinSVC = false;
                        bool useCreDbtr = false;

                        try
                        {
                            // Every recordNode["Name"].InnerText read without a null test requires
                            // that child to exist on the Betaling, even if it is empty. A missing
                            // child throws NullReferenceException, which the current stage's
                            // handler reports. PmtInfId is UnikRegnskabsKode followed directly by
                            // TekniskReference, so AB and 0001 give AB0001. EndToEndId below is
                            // built the same way.
                            xmlPmtInfSub.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", recordNode["UnikRegnskabsKode"].InnerText + recordNode["TekniskReference"].InnerText));

                            // PmtMtd is CHK for cheques and TRF for every other method, including
                            // unrecognised ones.
                            if (paymentType != "CHK")
                            {
                                xmlPmtInfSub.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                xmlPmtInfSub.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }
                            // useFinSVC is set for seven specific numeric Kanal codes. For these
                            // records no BIC or clearing member is written, the creditor account
                            // comes from Kreditornummer, and the creditor reference is prefixed
                            // with the Kanal code.
                            if (recordNode["Kanal"].InnerText == "01" ||
                                recordNode["Kanal"].InnerText == "04" ||
                                recordNode["Kanal"].InnerText == "15" ||
                                recordNode["Kanal"].InnerText == "41" ||
                                recordNode["Kanal"].InnerText == "71" ||
                                recordNode["Kanal"].InnerText == "73" ||
                                recordNode["Kanal"].InnerText == "75")
                            {
                                useFinSVC = true;
                            }

                            // useCreDbtr marks POCR, BOCR and BANK. Its only effect is to route
                            // the creditor account to the Kreditornummer form.
                            if (recordNode["Kanal"].InnerText == "POCR" ||
                                recordNode["Kanal"].InnerText == "BOCR" ||
                                recordNode["Kanal"].InnerText == "BANK")
                            {
                                useCreDbtr = true;
                            }
                            // PmtTpInf is always appended, so for CHK or an unrecognised method it
                            // is an empty element.
                            XmlElement xmlPmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                            // SEPA always gets SvcLvl/Cd NURG and LclInstrm/Cd IN.
                            if (paymentType == "SEPA")
                            {
                                XmlElement xmlSvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement xmlLclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                xmlSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                xmlLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                xmlPmtTpInf.AppendChild(xmlSvcLvl);
                                if (xmlLclInstrm.HasChildNodes)
                                {
                                    xmlPmtTpInf.AppendChild(xmlLclInstrm);
                                }
                            }
                            // For TRFI, Kanal URGP gives SDVA alone when Kanal2 is GB, and URGP
                            // plus LclInstrm IN otherwise. ITC gives SDVA, IN and CtgyPurp INTC.
                            // Any other Kanal, including empty, gives NURG with IN. LclInstrm and
                            // CtgyPurp are attached only if a case filled them, so URGP with
                            // Kanal2 GB yields only PmtTpInf/SvcLvl/Cd SDVA.
                            if (paymentType == "TRFI")
                            {
                                XmlElement xmlSvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement xmlLclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                XmlElement xmlCtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                                switch (recordNode["Kanal"].InnerText)
                                {
                                    case "URGP":
                                        if (recordNode["Kanal2"].InnerText == "GB") // UK
                                        {
                                            xmlSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        }
                                        else
                                        {
                                            xmlSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                            xmlLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                        }
                                        break;
                                    case "ITC":
                                        xmlSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        xmlLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                        xmlCtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                                        break;
                                    default:
                                        xmlSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                        xmlLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                        break;
                                }

                                xmlPmtTpInf.AppendChild(xmlSvcLvl);
                                if (xmlLclInstrm.HasChildNodes)
                                {
                                    xmlPmtTpInf.AppendChild(xmlLclInstrm);
                                }
                                if (xmlCtgyPurp.HasChildNodes)
                                {
                                    xmlPmtTpInf.AppendChild(xmlCtgyPurp);
                                }
                            }
                            // TRFD maps Kanal to a service level. CHAPS and ITC get SDVA, and ITC
                            // also gets CtgyPurp INTC. SAL gets NURG with CtgyPurp SALA. The
                            // listed formats from POCR to KID get plain NURG with no local
                            // instrument.
                            if (paymentType == "TRFD")
                            {
                                XmlElement xmlSvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                XmlElement xmlLclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                XmlElement xmlCtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                                switch (recordNode["Kanal"].InnerText)
                                {
                                    case "CHAPS":
                                        xmlSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        break;
                                    case "POCR":
                                    case "BOCR":
                                    case "PLUS":
                                    case "BANK":
                                    case "SHORT":
                                    case "OCR":
                                    case "REF":
                                    case "KID":
                                        xmlSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                        break;
                                    case "SAL":
                                        xmlSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                        xmlCtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SALA"));
                                        break;
                                    case "ITC":
                                        xmlSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        xmlCtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                                        break;
                                    // Every other TRFD Kanal gets NURG. A local instrument is
                                    // added only for a non-empty Kanal that is not a FinSVC code
                                    // and whose Kanal2 is not GB. URGP reaches this branch and
                                    // gets SDCL; any other qualifying Kanal gets ONCL. So Kanal
                                    // 73, or an empty Kanal, gets NURG alone.
                                    default:
                                        xmlSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                        if ((recordNode["Kanal"].InnerText != null && recordNode["Kanal"].InnerText != "") &&
                                            useFinSVC == false &&
                                            recordNode["Kanal2"].InnerText != "GB")
                                        {
                                            if (recordNode["Kanal"].InnerText == "URGP")
                                            {
                                                xmlLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                            }
                                            else
                                            {
                                                xmlLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                            }
                                        }
                                        break;
                                }
                                xmlPmtTpInf.AppendChild(xmlSvcLvl);
                                if (xmlLclInstrm.HasChildNodes)
                                {
                                    xmlPmtTpInf.AppendChild(xmlLclInstrm);
                                }
                                if (xmlCtgyPurp.HasChildNodes)
                                {
                                    xmlPmtTpInf.AppendChild(xmlCtgyPurp);
                                }
                            }
                            xmlPmtInfSub.AppendChild(xmlPmtTpInf);
                            // ReqdExctnDt comes from Betalingsdato through CommonTools.FormatDate.
                            // It is the last element this stage adds to PmtInf.
                            xmlPmtInfSub.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(recordNode["Betalingsdato"].InnerText)));
                        }
                        catch (Exception ex)
                        {
                            // Failures while building PmtInfId, PmtMtd, PmtTpInf or ReqdExctnDt
                            // are reported through the payment-method handler.
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, transaction);
                            throw ex;
                        }

                        // Debitor information from payment file
                        try
                        {
                            // Dbtr always gets Nm and PstlAdr/Ctry, with no check for empty text.
                            // The Id block is added only for a non-empty Bankaftalenummer; its
                            // Othr carries the agreement number and SchmeNm/Cd CUST.
                            XmlElement xmlDbtr = sepaXmlDoc.CreateElement("Dbtr");
                            xmlDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", recordNode["Firmanavn"].InnerText));
                            XmlElement xmlPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", recordNode["Afsenderlandekode"].InnerText));
                            xmlDbtr.AppendChild(xmlPstlAdr);
                            if (recordNode["Bankaftalenummer"].InnerText != "")
                            {
                                XmlElement xmlId = sepaXmlDoc.CreateElement("Id");
                                XmlElement xmlOrgId = sepaXmlDoc.CreateElement("OrgId");
                                XmlElement xmlId2 = sepaXmlDoc.CreateElement("Othr");
                                xmlId.AppendChild(xmlOrgId);
                                xmlId2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", recordNode["Bankaftalenummer"].InnerText));
                                XmlElement xmlSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                xmlSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                                xmlId2.AppendChild(xmlSchmeNm);
                                xmlOrgId.AppendChild(xmlId2);
                                xmlDbtr.AppendChild(xmlId);
                            }
                            xmlPmtInfSub.AppendChild(xmlDbtr);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, transaction);
                            throw ex;
                        }
                        //Bankoplysninger afsender
                        try
                        {
                            XmlElement xmlDbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
                            XmlElement xmlId = sepaXmlDoc.CreateElement("Id");
                            // DbtrAcct uses the IBAN when Afsenderbankiban is non-empty. Otherwise
                            // Othr/Id is the registration number and account number joined with no
                            // separator, under scheme BBAN; for example, 1234 and 0012345678 give
                            // 12340012345678. Ccy is appended in both cases.
                            if (recordNode["Afsenderbankiban"].InnerText == "")
                            {
                                XmlElement xmlId2 = sepaXmlDoc.CreateElement("Othr");
                                xmlId2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", recordNode["Afsenderbankregnr"].InnerText + recordNode["Afsenderbankkontonr"].InnerText));
                                XmlElement xmlSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                xmlSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                xmlId2.AppendChild(xmlSchmeNm);
                                xmlId.AppendChild(xmlId2);
                            }
                            else
                            {
                                xmlId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", recordNode["Afsenderbankiban"].InnerText));
                            }
                            xmlDbtrAcct.AppendChild(xmlId);
                            xmlDbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", recordNode["Afsenderbankvaluta"].InnerText));
                            xmlPmtInfSub.AppendChild(xmlDbtrAcct);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, transaction);
                            throw ex;
                        }

                        // Debitor agent
                        try
                        {
                            // DbtrAgt always carries BIC and PstlAdr/Ctry from the sender bank
                            // fields, with no check for empty text.
                            XmlElement xmlDbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
                            XmlElement xmlFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                            xmlFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", recordNode["Afsenderbankswift"].InnerText));
                            XmlElement xmlPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", recordNode["Afsenderbanklandekode"].InnerText));
                            xmlFinInstnId.AppendChild(xmlPstlAdr);
                            xmlDbtrAgt.AppendChild(xmlFinInstnId);
                            xmlPmtInfSub.AppendChild(xmlDbtrAgt);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, transaction);
                            throw ex;
                        }

                        // tempChqInstr is created for every record but attached only when the
                        // method is CHK. xmlCdtTrfTxInf collects the transaction-level parts from
                        // the stages below and is appended to PmtInf only at the end of the
                        // remittance stage.
                        var tempChqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                        XmlElement xmlCdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");

                        try
                        {
                            // ChrgBr goes into PmtInf, not into the transaction, and only when
                            // Omkostningskode1 is non-empty. It lands after DbtrAgt because PmtInf
                            // receives its children in statement order.
                            if (recordNode["Omkostningskode1"].InnerText != "")
                            {
                                xmlPmtInfSub.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", recordNode["Omkostningskode1"].InnerText));
                            }
                            XmlElement xmlPmtId = sepaXmlDoc.CreateElement("PmtId");
                            // InstrId is written only for a non-empty Afsenderreference.
                            // EndToEndId always repeats the PmtInfId value.
                            if (recordNode["Afsenderreference"].InnerText != "")
                            {
                                xmlPmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", recordNode["Afsenderreference"].InnerText));
                            }
                            xmlPmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", recordNode["UnikRegnskabsKode"].InnerText + recordNode["TekniskReference"].InnerText));
                            xmlCdtTrfTxInf.AppendChild(xmlPmtId);


                            XmlElement xmlAmt = sepaXmlDoc.CreateElement("Amt");

                            // Without a Modvaerdivalutakode, the amount is InstdAmt in Valutakode.
                            // With one, it is EqvtAmt: Amt in Valutakode plus CcyOfTrf set to the
                            // counter-value currency. For example, Valutakode DKK and
                            // Modvaerdivalutakode EUR give Amt with Ccy DKK and CcyOfTrf EUR.
                            // Belob goes through CommonTools.GetAmount in both branches.
                            if (recordNode["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement xmlInstdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                                xmlInstdAmt.InnerText = CommonTools.GetAmount(recordNode["Belob"].InnerText);
                                xmlInstdAmt.SetAttribute("Ccy", recordNode["Valutakode"].InnerText);
                                xmlAmt.AppendChild(xmlInstdAmt);
                                xmlCdtTrfTxInf.AppendChild(xmlAmt);
                            }
                            else
                            {
                                XmlElement xmlEqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement xmlAmt2 = sepaXmlDoc.CreateElement("Amt");
                                xmlAmt2.InnerText = CommonTools.GetAmount(recordNode["Belob"].InnerText);
                                xmlAmt2.SetAttribute("Ccy", recordNode["Valutakode"].InnerText);
                                xmlEqvtAmt.AppendChild(xmlAmt2);
                                xmlEqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", recordNode["Modvaerdivalutakode"].InnerText));
                                xmlAmt.AppendChild(xmlEqvtAmt);
                                xmlCdtTrfTxInf.AppendChild(xmlAmt);
                            }
                            // ChqTp is always BCHQ. Unless Kanal is CASH, Kanal itself becomes
                            // DlvryMtd/Cd and a non-empty Kanal2 becomes FrmsCd. For PUDB from a
                            // DK sender bank, the sender registration number also becomes PrtLctn.
                            // With Kanal CASH, ChqInstr holds only ChqTp.
                            if (paymentType == "CHK")
                            {
                                tempChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                                if (recordNode["Kanal"].InnerText != "CASH")
                                {
                                    XmlElement tempDlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");

                                    tempDlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", recordNode["Kanal"].InnerText));

                                    tempChqInstr.AppendChild(tempDlvryMtd);

                                    if (recordNode["Kanal2"].InnerText != "")
                                    {
                                        tempChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", recordNode["Kanal2"].InnerText));
                                    }
                                    if (recordNode["Kanal"].InnerText == "PUDB" && recordNode["Afsenderbanklandekode"].InnerText == "DK")
                                    {
                                        tempChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", recordNode["Afsenderbankregnr"].InnerText));
                                    }
                                }
                                xmlCdtTrfTxInf.AppendChild(tempChqInstr);
                            }

                            // UltmtDbtr is written for Kanal PLUS, or for a TRFD record with an
                            // empty Kanal and Kanal2 NO, and then only when Afsender1 is
                            // non-empty. It goes into PmtInf, after ChrgBr if that was added.
                            if (recordNode["Kanal"].InnerText == "PLUS" ||
                                (recordNode["Kanal"].InnerText == "" && recordNode["Kanal2"].InnerText == "NO" && paymentType == "TRFD"))
                            {
                                if (recordNode["Afsender1"].InnerText != "")
                                {
                                    XmlElement xmlUltmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
                                    xmlUltmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", recordNode["Afsender1"].InnerText));
                                    XmlElement xmlPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                    if (recordNode["Afsender3"].InnerText != "")
                                    {
                                        XmlElement xmlStrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                        XmlElement xmlBldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                        // SplitAddress receives both nodes by reference, and they
                                        // are appended only after the call, so whichever nodes it
                                        // leaves in the two variables are the ones attached.
                                        // PstCd, TwnNm and Ctry follow with no check.
                                        CommonTools.SplitAddress(recordNode["Afsender3"].InnerText, ref xmlStrtNm, ref xmlBldgNb);
                                        xmlPstlAdr.AppendChild(xmlStrtNm);
                                        xmlPstlAdr.AppendChild(xmlBldgNb);
                                    }

                                    xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", recordNode["Afsenderpostnr"].InnerText));
                                    xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", recordNode["Afsenderby"].InnerText));
                                    xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", recordNode["Afsenderlandekode"].InnerText));
                                    xmlUltmtDbtr.AppendChild(xmlPstlAdr);
                                    xmlPmtInfSub.AppendChild(xmlUltmtDbtr);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reported through the transaction-information handler, which covers
                            // ChrgBr, PmtId, Amt, ChqInstr and UltmtDbtr.
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, transaction);
                            throw ex;
                        }

                        try
                        {
                            XmlElement xmlCdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                            XmlElement xmlFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                            // BACS and CHAPS always identify the creditor bank by clearing system:
                            // ClrSysId/Cd comes from Modtagerbankkode and MmbId from
                            // Modtagerbanknummer, even when those fields are empty.
                            if (recordNode["Kanal"].InnerText == "BACS" || recordNode["Kanal"].InnerText == "CHAPS")
                            {
                                XmlElement xmlClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                XmlElement xmlClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                xmlClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", recordNode["Modtagerbankkode"].InnerText));
                                xmlClrSysMmbId.AppendChild(xmlClrSysId);
                                xmlClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", recordNode["Modtagerbanknummer"].InnerText));
                                xmlFinInstnId.AppendChild(xmlClrSysMmbId);
                            }
                            else
                            {
                                // CHK, BOCR and POCR never get a creditor agent, and the other
                                // channels get one only when a creditor bank SWIFT code or
                                // bank number is present.
                                if (paymentType != "CHK" && recordNode["Kanal"].InnerText != "BOCR" && recordNode["Kanal"].InnerText != "POCR")
                                {
                                    if (recordNode["Modtagerbankswift"].InnerText != "" || recordNode["Modtagerbanknummer"].InnerText != "")
                                    {
                                        // A record that is not FinSVC gets a BIC when
                                        // Modtagerbankswift is set, and clearing membership from
                                        // the bank number otherwise. A FinSVC record gets neither
                                        // and keeps only the country part below.
                                        if (useFinSVC == false)
                                        {
                                            if (recordNode["Modtagerbankswift"].InnerText != "")
                                            {
                                                xmlFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", recordNode["Modtagerbankswift"].InnerText));
                                            }
                                            else
                                            {
                                                if (recordNode["Modtagerbanknummer"].InnerText != "")
                                                {
                                                    XmlElement xmlClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                                    XmlElement xmlClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                                    xmlClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", recordNode["Modtagerbankkode"].InnerText));
                                                    xmlClrSysMmbId.AppendChild(xmlClrSysId);
                                                    xmlClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", recordNode["Modtagerbanknummer"].InnerText));
                                                    xmlFinInstnId.AppendChild(xmlClrSysMmbId);
                                                }
                                            }
                                        }
                                        // The creditor bank country is added for every method
                                        // except TRFD. For TRFD it is added only when useFinSVC is
                                        // set or Kanal2 is GB. In both cases Modtagerbanklandekode
                                        // must be non-empty. So a TRFI record with a BIC and
                                        // country DE gets BIC followed by PstlAdr/Ctry DE, while a
                                        // TRFD record with the same data gets the BIC alone.
                                        if (paymentType != "TRFD" || useFinSVC == true || recordNode["Kanal2"].InnerText == "GB")
                                        {
                                            XmlElement xmlPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                            if (recordNode["Modtagerbanklandekode"].InnerText != "" && recordNode["Modtagerbanklandekode"].InnerText != null)
                                            {
                                                xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", recordNode["Modtagerbanklandekode"].InnerText));
                                            }
                                            if (xmlPstlAdr.HasChildNodes)
                                            {
                                                xmlFinInstnId.AppendChild(xmlPstlAdr);
                                            }
                                        }
                                    }
                                }
                            }
                            // Empty wrappers are dropped: FinInstnId is attached only if it
                            // received a child, and CdtrAgt only if FinInstnId was attached.
                            // Records without any bank identifier therefore get no CdtrAgt element
                            // rather than an empty one.
                            if (xmlFinInstnId.HasChildNodes)
                            {
                                xmlCdtrAgt.AppendChild(xmlFinInstnId);
                            }
                            if (xmlCdtrAgt.HasChildNodes)
                            {
                                xmlCdtTrfTxInf.AppendChild(xmlCdtrAgt);
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, transaction);
                            throw ex;
                        }
                        // Modtager information

                        try
                        {
                            // Cdtr/Nm is always written from Modtagernavn, and the address layout
                            // depends on the payment method. The fields checked for null in this
                            // stage may be absent from the record without causing an error.
                            XmlElement xmlCdtr = sepaXmlDoc.CreateElement("Cdtr");
                            xmlCdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", recordNode["Modtagernavn"].InnerText));

                            XmlElement xmlPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            switch (paymentType)
                            {
                                case "TRFD":
                                    // TRFD uses structured address parts. Modtageradresse is split
                                    // into StrtNm and BldgNb, and PstCd and TwnNm are added only
                                    // together with a non-empty street address. Ctry is added on
                                    // its own terms, so a record with only a country gets
                                    // PstlAdr/Ctry alone.
                                    if (recordNode["Modtageradresse"] != null && !String.IsNullOrEmpty(recordNode["Modtageradresse"].InnerText))
                                    {
                                        XmlElement xmlStrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                        XmlElement xmlBldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                        CommonTools.SplitAddress(recordNode["Modtageradresse"].InnerText, ref xmlStrtNm, ref xmlBldgNb);
                                        xmlPstlAdr.AppendChild(xmlStrtNm);
                                        xmlPstlAdr.AppendChild(xmlBldgNb);
                                        if (recordNode["Modtagerpostnr"] != null && !String.IsNullOrEmpty(recordNode["Modtagerpostnr"].InnerText))
                                            xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", recordNode["Modtagerpostnr"].InnerText));
                                        if (recordNode["Modtagerby"] != null && !String.IsNullOrEmpty(recordNode["Modtagerby"].InnerText))
                                            xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", recordNode["Modtagerby"].InnerText));
                                    }
                                    if (recordNode["Modtagerlandekode"] != null && recordNode["Modtagerlandekode"].InnerText != "")
                                        xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", recordNode["Modtagerlandekode"].InnerText));
                                    break;
                                // TRFI writes the country first, then up to two AdrLine elements.
                                // The first line joins Modtageradresse and Modtageradresse2, each
                                // right-padded to 35 characters; for example, Main St 1 gets 26
                                // trailing spaces before the second part. Longer values are not
                                // cut. The second line is the postal code, a space and the town,
                                // so 1000 and Town give "1000 Town". A code without a town leaves
                                // a trailing space.
                                case "TRFI":
                                    if (recordNode["Modtagerlandekode"] != null && recordNode["Modtagerlandekode"].InnerText != "")
                                    {
                                        xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", recordNode["Modtagerlandekode"].InnerText));
                                    }
                                    string adrLine = "";
                                    if (recordNode["Modtageradresse"] != null && recordNode["Modtageradresse"].InnerText != "")
                                    {
                                        adrLine = recordNode["Modtageradresse"].InnerText.PadRight(35, ' ');
                                    }
                                    if (recordNode["Modtageradresse2"] != null && recordNode["Modtageradresse2"].InnerText != "")
                                    {
                                        adrLine += recordNode["Modtageradresse2"].InnerText.PadRight(35, ' ');
                                    }
                                    if (adrLine != "")
                                    {
                                        xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", adrLine));
                                    }
                                    adrLine = "";
                                    if (recordNode["Modtagerpostnr"] != null && recordNode["Modtagerpostnr"].InnerText != "")
                                    {
                                        adrLine = recordNode["Modtagerpostnr"].InnerText + " ";
                                    }
                                    if (recordNode["Modtagerby"] != null && recordNode["Modtagerby"].InnerText != "")
                                    {
                                        adrLine += recordNode["Modtagerby"].InnerText;
                                    }
                                    if (adrLine != "")
                                    {
                                        xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", adrLine));
                                    }
                                    break;
                                // SEPA, CHK and any other method get Ctry, then street, postal
                                // code and town as separate AdrLine elements. Each is added only
                                // when present and non-empty.
                                default:
                                    if (recordNode["Modtagerlandekode"] != null && !String.IsNullOrEmpty(recordNode["Modtagerlandekode"].InnerText))
                                        xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", recordNode["Modtagerlandekode"].InnerText));
                                    if (recordNode["Modtageradresse"] != null && recordNode["Modtageradresse"].InnerText != "")
                                        xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", recordNode["Modtageradresse"].InnerText));
                                    if (recordNode["Modtagerpostnr"] != null && recordNode["Modtagerpostnr"].InnerText != "")
                                        xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", recordNode["Modtagerpostnr"].InnerText));
                                    if (recordNode["Modtagerby"] != null && recordNode["Modtagerby"].InnerText != "")
                                        xmlPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", recordNode["Modtagerby"].InnerText));
                                    break;
                            }
                            // PstlAdr is attached only when at least one part was written.
                            if (xmlPstlAdr.HasChildNodes)
                            {
                                xmlCdtr.AppendChild(xmlPstlAdr);
                            }
                            xmlCdtTrfTxInf.AppendChild(xmlCdtr);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, transaction);
                            throw ex;
                        }
                        // Creditor account
                        try
                        {
                            // Cheques get no CdtrAcct. For the FinSVC codes, POCR, BOCR, BANK and
                            // PLUS, the account is Othr/Id from Kreditornummer, with a scheme
                            // chosen by Kanal. PLUS and POCR use Cd BBAN, and BOCR and BANK use
                            // Prtry BGNR. The default, which only the FinSVC codes reach, uses
                            // Prtry OCR.
                            if (paymentType != "CHK")
                            {
                                if (useFinSVC == true || useCreDbtr == true || recordNode["Kanal"].InnerText == "PLUS")
                                {
                                    XmlElement xmlCdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement xmlId = sepaXmlDoc.CreateElement("Id");
                                    XmlElement xmlId2 = sepaXmlDoc.CreateElement("Othr");
                                    xmlId2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", recordNode["Kreditornummer"].InnerText));
                                    xmlId.AppendChild(xmlId2);
                                    XmlElement xmlSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    switch (recordNode["Kanal"].InnerText)
                                    {
                                        case "PLUS":
                                        case "POCR":
                                            xmlSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                            break;
                                        case "BOCR":
                                        case "BANK":
                                            xmlSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                                            break;
                                        default:
                                            xmlSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                            break;
                                    }
                                    xmlId2.AppendChild(xmlSchmeNm);

                                    xmlCdtrAcct.AppendChild(xmlId);
                                    xmlCdtTrfTxInf.AppendChild(xmlCdtrAcct);
                                }
                                else
                                {
                                    // All other non-cheque records use ModtagerbankIBAN when it is
                                    // non-empty. Otherwise they use the registration and account
                                    // numbers joined as a BBAN, the same way as the debtor
                                    // account.
                                    XmlElement xmlCdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement xmlId = sepaXmlDoc.CreateElement("Id");
                                    if (recordNode["ModtagerbankIBAN"].InnerText != "")
                                    {
                                        xmlId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", recordNode["ModtagerbankIBAN"].InnerText));
                                    }
                                    else
                                    {
                                        XmlElement xmlId2 = sepaXmlDoc.CreateElement("Othr");
                                        xmlId2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", recordNode["Modtagerbankregnr"].InnerText + recordNode["Modtagerbankkontonr"].InnerText));
                                        xmlId.AppendChild(xmlId2);
                                        XmlElement xmlSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                        xmlSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                        xmlId2.AppendChild(xmlSchmeNm);
                                    }
                                    xmlCdtrAcct.AppendChild(xmlId);
                                    xmlCdtTrfTxInf.AppendChild(xmlCdtrAcct);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, transaction);
                            throw ex;
                        }

                        // Purpose code
                        try
                        {
                            // Purp/Prtry carries Modtagerreference only when Kanal2 is empty; with
                            // any Kanal2 value the reference is not written.
                            if (recordNode["Kanal2"].InnerText == "" && recordNode["Modtagerreference"].InnerText != "")
                            {
                                XmlElement xmlPurp = sepaXmlDoc.CreateElement("Purp");
                                xmlPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", recordNode["Modtagerreference"].InnerText));
                                xmlCdtTrfTxInf.AppendChild(xmlPurp);
                            }
                            // RgltryRptg is added when Kategorikode is present and non-empty. Dtls
                            // gets the creditor bank country if non-empty, then the category code,
                            // then the description when given. Modtagerbanklandekode is read
                            // directly here, so it must exist as a child.
                            if (recordNode["Kategorikode"] != null && recordNode["Kategorikode"].InnerText != "")
                            {
                                XmlElement xmlRgltryRptg = sepaXmlDoc.CreateElement("RgltryRptg");
                                XmlElement xmlDtls = sepaXmlDoc.CreateElement("Dtls");
                                if (recordNode["Modtagerbanklandekode"].InnerText != "" && recordNode["Modtagerbanklandekode"] != null)
                                {
                                    xmlDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", recordNode["Modtagerbanklandekode"].InnerText));
                                }
                                xmlDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", recordNode["Kategorikode"].InnerText));
                                if (recordNode["Kategoribeskrivelse"] != null && recordNode["Kategoribeskrivelse"].InnerText != "")
                                {
                                    xmlDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", recordNode["Kategoribeskrivelse"].InnerText));
                                }
                                xmlRgltryRptg.AppendChild(xmlDtls);
                                xmlCdtTrfTxInf.AppendChild(xmlRgltryRptg);
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerPurposeCode(usedChannel, ex, transaction);
                            throw ex;
                        }
                        // Payment advice
                        try
                        {
                            // Advisering must exist on every record. Its Tekst children are
                            // formatted by method and Kanal below. With no Tekst, no Ustrd is
                            // written, although the structured blocks further down can still be
                            // added.
                            XmlElement xmlRmtInf = sepaXmlDoc.CreateElement("RmtInf");
                            XmlNodeList subNodes2 = recordNode["Advisering"].SelectNodes("Tekst");
                            if (subNodes2.Count > 0)
                            {
                                int counter = 1;
                                switch (paymentType)
                                {
                                    case "TRFI":
                                    case "SEPA":
                                        // TRFI and SEPA call CommonTools.BuildAdviceLines with 1,
                                        // 140 and tag Ustrd. The exception is TRFI with Kanal2 FI,
                                        // which passes 1 and 105.
                                        if (paymentType == "TRFI" && recordNode["Kanal2"].InnerText == "FI")
                                        {
                                            CommonTools.BuildAdviceLines(1, 105, "Ustrd", subNodes2, ref xmlRmtInf, ref sepaXmlDoc);
                                        }
                                        else
                                        {
                                            CommonTools.BuildAdviceLines(1, 140, "Ustrd", subNodes2, ref xmlRmtInf, ref sepaXmlDoc);
                                        }
                                        break;
                                    case "TRFD":
                                        // TRFD picks the BuildAdviceLines arguments by the first
                                        // matching test. An empty Kanal2 without FinSVC gives 10
                                        // and 140 with Ustrd. BANK, PLUS, or an empty Kanal with
                                        // Kanal2 NO, gives 5 and 70. CHAPS, ITC, or an empty Kanal
                                        // with Kanal2 FI, gives 1 and 140. OCR gives 1 and 20 with
                                        // Strd, KID gives 1 and 25 with Strd, and BACS gives 1 and
                                        // 18 with Ustrd. Because the first test wins, an OCR
                                        // record with an empty Kanal2 takes the 10 and 140 Ustrd
                                        // form.
                                        if (recordNode["Kanal2"].InnerText == "" && useFinSVC == false)
                                        {
                                            CommonTools.BuildAdviceLines(10, 140, "Ustrd", subNodes2, ref xmlRmtInf, ref sepaXmlDoc);
                                        }
                                        else
                                        {
                                            if (recordNode["Kanal"].InnerText == "BANK" ||
                                                recordNode["Kanal"].InnerText == "PLUS" ||
                                                (recordNode["Kanal"].InnerText == "" && recordNode["Kanal2"].InnerText == "NO"))
                                            {
                                                CommonTools.BuildAdviceLines(5, 70, "Ustrd", subNodes2, ref xmlRmtInf, ref sepaXmlDoc);
                                            }
                                            else
                                            {
                                                if (recordNode["Kanal"].InnerText == "CHAPS" ||
                                                    recordNode["Kanal"].InnerText == "ITC" ||
                                                    (recordNode["Kanal"].InnerText == "" && recordNode["Kanal2"].InnerText == "FI"))
                                                {
                                                    CommonTools.BuildAdviceLines(1, 140, "Ustrd", subNodes2, ref xmlRmtInf, ref sepaXmlDoc);
                                                }
                                                else
                                                {
                                                    if (recordNode["Kanal"].InnerText == "OCR")
                                                    {
                                                        CommonTools.BuildAdviceLines(1, 20, "Strd", subNodes2, ref xmlRmtInf, ref sepaXmlDoc);
                                                    }
                                                    else
                                                    {
                                                        if (recordNode["Kanal"].InnerText == "KID")
                                                        {
                                                            CommonTools.BuildAdviceLines(1, 25, "Strd", subNodes2, ref xmlRmtInf, ref sepaXmlDoc);
                                                        }
                                                        else
                                                        {
                                                            if (recordNode["Kanal"].InnerText == "BACS")
                                                            {
                                                                CommonTools.BuildAdviceLines(1, 18, "Ustrd", subNodes2, ref xmlRmtInf, ref sepaXmlDoc);
                                                            }
                                                            else
                                                            {
                                                                // The remaining TRFD channels copy each Tekst into
                                                                // its own Ustrd. An empty Tekst becomes a single dot
                                                                // unless it is the last one, which is skipped. For
                                                                // example, texts A, empty, empty give Ustrd A and
                                                                // Ustrd "."; for the last text counter is 3, and 3 <
                                                                // 3 fails.
                                                                foreach (XmlNode advisering_tekst in subNodes2)
                                                                {
                                                                    if (!String.IsNullOrEmpty(advisering_tekst.InnerText))
                                                                    {
                                                                        xmlRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", advisering_tekst.InnerText));
                                                                    }
                                                                    else if (String.IsNullOrEmpty(advisering_tekst.InnerText) && counter < subNodes2.Count)
                                                                    {
                                                                        xmlRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));
                                                                    }
                                                                    counter++;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    default:
                                        // CHK and any other method join all Tekst texts into one
                                        // Ustrd with no separator, so Invoice and 42 give
                                        // Invoice42. If all lines are empty, one empty Ustrd is
                                        // written.
                                        string fullmsg = "";
                                        foreach (XmlNode adviceLine in subNodes2)
                                        {
                                            fullmsg += adviceLine.InnerText;
                                        }
                                        xmlRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", fullmsg));
                                        break;
                                }
                            }

                            // A creditor reference block is added for the FinSVC codes and for
                            // OCR, BOCR, POCR and KID, after any Ustrd lines. Its type is
                            // CdOrPrtry/Cd SCOR. Issr ISO is added when Debitoridentifikation is
                            // longer than two characters and starts with RF, so a value of exactly
                            // RF gets no issuer.
                            if (useFinSVC == true || recordNode["Kanal"].InnerText == "OCR" || recordNode["Kanal"].InnerText == "BOCR" || recordNode["Kanal"].InnerText == "POCR" || recordNode["Kanal"].InnerText == "KID")
                            {
                                XmlElement xmlStrd = sepaXmlDoc.CreateElement("Strd");
                                XmlElement xmlCdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");
                                XmlElement xmlTp = sepaXmlDoc.CreateElement("Tp");
                                XmlElement xmlCdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                                xmlCdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                                xmlTp.AppendChild(xmlCdOrPrtry);
                                if (recordNode["Debitoridentifikation"].InnerText.Length > 2 && recordNode["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                                {
                                    xmlTp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                                }

                                xmlCdtrRefInf.AppendChild(xmlTp);
                                // FinSVC records prefix the reference with the Kanal code and a
                                // slash; for example, Kanal 71 and Debitoridentifikation 12345
                                // give 71/12345. All others use Debitoridentifikation as it is.
                                if (useFinSVC == true)
                                {
                                    xmlCdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", recordNode["Kanal"].InnerText + "/" + recordNode["Debitoridentifikation"].InnerText));
                                }
                                else
                                {
                                    xmlCdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", recordNode["Debitoridentifikation"].InnerText));
                                }
                                xmlStrd.AppendChild(xmlCdtrRefInf);
                                xmlRmtInf.AppendChild(xmlStrd);
                            }
                            // Kanal REF with Kanal2 FI adds a referred-document block with type
                            // CINV, Nb from Dokumentreference, and RltdDt from Dokumentdato
                            // through CommonTools.FormatDate. Both fields must exist on such
                            // records.
                            if (recordNode["Kanal"].InnerText == "REF" && recordNode["Kanal2"].InnerText == "FI")
                            {
                                XmlElement xmlStrd = sepaXmlDoc.CreateElement("Strd");
                                XmlElement xmlRfrdDocInf = sepaXmlDoc.CreateElement("RfrdDocInf");
                                XmlElement xmlTp = sepaXmlDoc.CreateElement("Tp");
                                XmlElement xmlCdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                                xmlCdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CINV"));
                                xmlTp.AppendChild(xmlCdOrPrtry);
                                xmlRfrdDocInf.AppendChild(xmlTp);
                                xmlRfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", recordNode["Dokumentreference"].InnerText));
                                xmlRfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RltdDt", CommonTools.FormatDate(recordNode["Dokumentdato"].InnerText)));
                                xmlStrd.AppendChild(xmlRfrdDocInf);
                                xmlRmtInf.AppendChild(xmlStrd);
                            }
                            // RmtInf is dropped when nothing was added to it, e.g. a SEPA record
                            // whose Advisering has no Tekst.
                            if (xmlRmtInf.HasChildNodes)
                            {
                                xmlCdtTrfTxInf.AppendChild(xmlRmtInf);
                            }

                            // CdtTrfTxInf is closed into PmtInf last, so everything added to
                            // PmtInf in earlier stages comes before it. Appending xmlPmtInf to the
                            // root on every iteration moves the same node rather than copying it.
                            // The Document therefore ends with one CstmrCdtTrfInitn holding GrpHdr
                            // and all PmtInf blocks in record order.
                            xmlPmtInfSub.AppendChild(xmlCdtTrfTxInf);
                            xmlPmtInf.AppendChild(xmlPmtInfSub);
                            xmlRoot.AppendChild(xmlPmtInf);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, transaction);
                            throw ex;
                        }
                        // The record's log call is made only after all of its stages succeeded. It
                        // is bracketed by subThisKey from the start of the record and this end
                        // timestamp.
                        logtidpunkt = DateTime.Now;
                        string subThisKey2 = logtidpunkt.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        messageId = DBConnection.GenerateColumnValuesForTransactionLog(messageId, mssgId, EnumTransactionType.Main(TransactionType.Payment), usedChannel,
                            subThisKey, subThisKey2, recordNode);

                        subThisKey2 = "";
                        subThisKey = "";
                    }
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // Runs the accumulated log value once, after the document has been parsed
                    // again. Reaching this line means every Betaling was converted.
                    DBConnection.ExecuteTransactionFromString(messageId);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            // Returns true both when a document was built and when the file had no Betaling
            // records.
            return true;
        }

        /// <summary>
        /// Replaces resultXml's content with a fixed document whose version element names this
        /// converter and its version. The caller must supply a non-null document.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");

            return true;
        }
    }
}
