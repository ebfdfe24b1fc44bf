/*
 * Converts between ISO 20022 bank XML and an XML layout with Danish element names, in both
 * directions. ConvertAccountStatement reads a camt.053.001.02 statement and writes one Kontoudtog
 * per Stmt into the caller's result document, with header fields and one Postering per entry.
 * ConvertPayment reads the Betaling elements of a payment document and builds a pain.001.001.03
 * Document, with one PmtInf holding one CdtTrfTxInf per payment. While it builds, it collects
 * transaction-log values, and it writes them through DBConnection only after every payment has
 * converted. Version returns a fixed version string, and the three methods share no state.
 */
using System;
using System.Xml;
using System.Data;
using System.ComponentModel.Composition;

namespace QUAMEREN
{
    /// <summary>
    /// Exported through MEF as an IXmlConverter, with Channel metadata "SE_ISO" that a host can use
    /// to pick this converter among other exports; the Description and Bank metadata are empty
    /// strings. Each of the three members returns true whenever it does not throw.
    /// </summary>
    [Export(typeof(IXmlConverter)), ExportMetadata("Channel", "SE_ISO"), ExportMetadata("Description", ""), ExportMetadata("Bank", "")]
    public class SE_ISO20022Converter : IXmlConverter
    {
        #region IXmlConverter Members

        /// <summary>
        /// Fills resultXml from the camt.053 document in accXml. The ref parameter is written
        /// through but never reassigned, so the caller must pass an existing XmlDocument, whose old
        /// content LoadXml discards. Optional source fields leave an empty element. CreDtTm, the
        /// CLBD balance, BookgDt/Dt, Amt with its Ccy attribute and the entry CdtDbtInd are
        /// required, and a missing one ends the conversion with an exception.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {
            // Only version 02 of camt.053 is accepted. A root in any other namespace, including a
            // later camt.053 version or a payment file, is rejected before resultXml is touched,
            // and the message includes the namespace URI that was found.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
            {
                throw new Exception(String.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));
            }
            // XPath 1.0 matches an unprefixed name only against elements with no namespace, so
            // every query below uses the prefix x, bound to the camt.053 namespace.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(accXml.NameTable);
            nsmgr.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");

            // Output starts from an empty result root, so a statement file with no Stmt elements
            // still yields "<result></result>" and a return value of true.
            resultXml.LoadXml("<result></result>");
            // Every output element is created with this empty namespace URI, so the result carries
            // no namespace declarations and can be queried by plain element names.
            string emptyNamespace = "";
            XmlNode resultElement = resultXml.DocumentElement;
            XmlNode prevNode;

            // Each Stmt becomes one Kontoudtog under the result root, in document order.
            // resultElement is reset to the root at the top of each pass because the previous pass
            // left it pointing inside the last Postering.
            foreach (XmlNode xmlStmt in accXml.GetElementsByTagName("Stmt"))
            {
                // ****** Account information ******
                // *********************************
                resultElement = resultXml.DocumentElement;

                // ## Kontoudtog(Statement)
                prevNode = resultElement;
                // Kontoudtog is appended first and then held in prevNode. Every header field and
                // every Postering of this statement is appended to it, while resultElement only
                // holds the element currently being filled.
                resultElement = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", emptyNamespace);
                prevNode.AppendChild(resultElement);

                // ## ID(Statement/Id)
                prevNode = resultElement;
                // ID is copied from Stmt/Id when present. Like the other optional fields, the
                // query runs twice, once to test for the node and once to read it. An absent node
                // leaves the element empty rather than omitting it, so every Kontoudtog has the
                // same set of children.
                resultElement = resultXml.CreateNode(XmlNodeType.Element, "ID", emptyNamespace);
                if (xmlStmt.SelectSingleNode("x:Id", nsmgr) != null) resultElement.InnerText = xmlStmt.SelectSingleNode("x:Id", nsmgr).InnerText;
                prevNode.AppendChild(resultElement);

                // ## Dannelsestidspunkt(Statement/CreDtTm)
                resultElement = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", emptyNamespace);
                // CreDtTm has no presence check, so a Stmt without it throws a
                // NullReferenceException, and the elements already appended for this statement
                // stay in resultXml. The value passes through CommonTools.FormatAccDate, the same
                // helper used later for booking and value dates.
                resultElement.InnerText = CommonTools.FormatAccDate(xmlStmt.SelectSingleNode("x:CreDtTm", nsmgr).InnerText);
                prevNode.AppendChild(resultElement);

                // ## Regnummer
                resultElement = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", emptyNamespace);
                // Regnummer has no source and is always emitted empty.
                prevNode.AppendChild(resultElement);

                // ## Kontonummer(Statement/Account/Id/IBAN)
                resultElement = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", emptyNamespace);
                // Only the IBAN form of the account id is read, so an account identified by any
                // other id form leaves Kontonummer empty.
                if (xmlStmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr) != null) resultElement.InnerText = xmlStmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr).InnerText;
                prevNode.AppendChild(resultElement);

                // ## Valutakode(Statement/Account/Currency)
                resultElement = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", emptyNamespace);
                if (xmlStmt.SelectSingleNode("x:Acct/x:Ccy", nsmgr) != null) resultElement.InnerText = xmlStmt.SelectSingleNode("x:Acct/x:Ccy", nsmgr).InnerText;
                prevNode.AppendChild(resultElement);

                // ## BalanceType
                resultElement = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", emptyNamespace);
                // BalanceType is the constant CLBD for every statement, whichever balance types
                // the Stmt actually contains.
                resultElement.InnerText = "CLBD";
                prevNode.AppendChild(resultElement);

                // ## Startsaldo(Statement/Balance[Type/CodeOrProprietary/Code=’OPBD’]/Amount)
                resultElement = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", emptyNamespace);
                // The opening balance is looked up by the Cd under Bal/Tp/CdOrPrtry. When one
                // exists, the first Bal whose code is OPBD supplies both the sign and the amount;
                // when none exists, Startsaldo stays empty.
                if (xmlStmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", nsmgr) != null)
                {
                    // The sign comes from the chosen balance's CdtDbtInd, which must exist. CRDT
                    // gives a plus sign and any other value, such as DBIT, gives a minus sign. The
                    // decimal point becomes a comma, so an Amt of 1234.50 with DBIT is written as
                    // -1234,50.
                    if (xmlStmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                    {
                        resultElement.InnerText = "+" + xmlStmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        resultElement.InnerText = "-" + xmlStmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                }
                prevNode.AppendChild(resultElement);

                // ## Slutsaldo(Statement/Balance[Type/CodeOrProprietary/Code=’CLBD’]/Amount)
                resultElement = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", emptyNamespace);
                // Slutsaldo follows the same rules with the CLBD code; a CRDT closing balance of
                // 500.00 becomes +500,00.
                if (xmlStmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", nsmgr) != null)
                {
                    if (xmlStmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                    {
                        resultElement.InnerText = "+" + xmlStmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        resultElement.InnerText = "-" + xmlStmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                }
                prevNode.AppendChild(resultElement);

                // ## CrdDbInd(Statement/Balance[Type/CodeOrProprietary/Code=’CLBD’]/CreditDebitIndicator)
                resultElement = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", emptyNamespace);
                // CrdDbInd copies the CLBD balance's CdtDbtInd unchanged, for example CRDT,
                // without the + or - translation used above. There is no presence check here, so a
                // Stmt without a CLBD balance throws at this point even though Slutsaldo tolerated
                // its absence.
                resultElement.InnerText = xmlStmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText;
                prevNode.AppendChild(resultElement);

                // ****** Entry information ******
                // *******************************
                // ## Posteringer()
                foreach (XmlNode xmlNtry in xmlStmt.SelectNodes("x:Ntry", nsmgr))
                {
                    // ## Postering
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Postering", emptyNamespace);
                    // Each Ntry becomes a Postering appended to the Kontoudtog after all the
                    // header fields, so header children always come first within a statement. A
                    // Stmt with no Ntry gives a Kontoudtog with header fields only.
                    prevNode.AppendChild(resultElement);

                    // txdtls keeps the Postering while resultElement moves on to each field. Every
                    // field below is appended in the fixed order written here, and that order is
                    // the child order the result's consumers will see.
                    XmlNode txdtls = resultElement;
                    // ## Posteringstype
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", emptyNamespace);
                    txdtls.AppendChild(resultElement);
                    string posteringstype = "";
                    // Posteringstype joins the bank transaction code parts with no separator, in
                    // the order domain, family, sub-family, and skips missing parts. Domn Cd PMNT,
                    // Fmly Cd RCDT and SubFmlyCd ESCT give PMNTRCDTESCT, and an entry without
                    // BkTxCd/Domn gives an empty string.
                    if (xmlNtry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr) != null) posteringstype += xmlNtry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr).InnerText;
                    if (xmlNtry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr) != null) posteringstype += xmlNtry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr).InnerText;
                    if (xmlNtry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr) != null) posteringstype += xmlNtry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr).InnerText;
                    resultElement.InnerText = posteringstype;


                    // ## Posteringsdato
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", emptyNamespace);
                    // BookgDt/Dt is required, so an entry whose booking date is given only as a
                    // date-time, or not at all, throws here. The value date below is optional and
                    // stays empty when ValDt/Dt is absent.
                    resultElement.InnerText = CommonTools.FormatAccDate(xmlNtry.SelectSingleNode("x:BookgDt/x:Dt", nsmgr).InnerText);
                    txdtls.AppendChild(resultElement);

                    // ## Rentedato
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", emptyNamespace);
                    if (xmlNtry.SelectSingleNode("x:ValDt/x:Dt", nsmgr) != null)
                    {
                        resultElement.InnerText = CommonTools.FormatAccDate(xmlNtry.SelectSingleNode("x:ValDt/x:Dt", nsmgr).InnerText);
                    }
                    txdtls.AppendChild(resultElement);

                    // ## Valutakode(LcyCurrency)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", emptyNamespace);
                    // The entry currency is the Ccy attribute of Amt, so Amt and that attribute
                    // must both exist. GetNamedItem returns null for a missing attribute, and the
                    // InnerText call then throws.
                    resultElement.InnerText = xmlNtry.SelectSingleNode("x:Amt", nsmgr).Attributes.GetNamedItem("Ccy").InnerText;
                    txdtls.AppendChild(resultElement);

                    // ## Valutakurs(n/a)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", emptyNamespace);
                    // Valutakurs has no source and is always emitted empty. So are the other
                    // fields below that are marked n/a or have no source path.
                    txdtls.AppendChild(resultElement);

                    // ## Belob(Amount)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Belob", emptyNamespace);
                    // Belob uses the same sign rule as the balances, and the dot again becomes a
                    // comma; Amt 75.20 with DBIT gives -75,20. CdtDbtInd is required on every
                    // entry.
                    if (xmlNtry.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
                    {
                        resultElement.InnerText = "+" + xmlNtry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        resultElement.InnerText = "-" + xmlNtry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
                    }
                    txdtls.AppendChild(resultElement);

                    // ## Posteringstekst
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", emptyNamespace);
                    // Posteringstekst takes the proprietary bank transaction code BkTxCd/Prtry/Cd,
                    // not free text. Free text is gathered later as Tekst lines under Advisering.
                    if (xmlNtry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr) != null) resultElement.InnerText = xmlNtry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr).InnerText;
                    txdtls.AppendChild(resultElement);

                    // ## Egenreference(EndToEndrId)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", emptyNamespace);
                    // SelectSingleNode returns the first match, so this path and the creditor IBAN
                    // and creditor reference paths below read only the first TxDtls. An entry that
                    // batches several transactions contributes those values from its first
                    // transaction only.
                    if (xmlNtry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr) != null) resultElement.InnerText = xmlNtry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr).InnerText;
                    txdtls.AppendChild(resultElement);

                    // ## Afsenderreference
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Bankreference
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", emptyNamespace);
                    // Bankreference comes from AddtlInfInd/MsgNmId when that element exists and
                    // otherwise stays empty.
                    if (xmlNtry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr) != null) resultElement.InnerText = xmlNtry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr).InnerText;
                    txdtls.AppendChild(resultElement);

                    // ## Saldo
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Saldo", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Kontonavn
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## IBAN(RelatedParties/CreditorAccount/IBAN)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "IBAN", emptyNamespace);
                    // The IBAN field always reads the creditor account, whether the entry is a
                    // credit or a debit on the statement's own account.
                    if (xmlNtry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr) != null) resultElement.InnerText = xmlNtry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr).InnerText;
                    txdtls.AppendChild(resultElement);

                    // ## Tilbageforsel(n/a)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Indbetaler1(n/a)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Indbetaler2(n/a)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Indbetaler3(n/a)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Indbetaler4(n/a)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Indbetaler5(n/a)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Debitorident(RemittanceInfo/Strd/CreditorReferenceInfo/Ref)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", emptyNamespace);
                    // Debitorident takes the structured creditor reference
                    // RmtInf/Strd/CdtrRefInf/Ref of the first transaction.
                    if (xmlNtry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr) != null) resultElement.InnerText = xmlNtry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr).InnerText;
                    txdtls.AppendChild(resultElement);

                    // ## Refprimdok(AddtlTxInf)
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", emptyNamespace);
                    // Refprimdok, Meddelelsesnr, Arkivopl and the six Refkode/Reftekst pairs are
                    // emitted empty. They keep the fixed child list identical for every Postering.
                    txdtls.AppendChild(resultElement);


                    // ## Meddelelsesnr
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Arkivopl
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Refkode1
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Reftekst1
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Refkode2
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Reftekst2
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Refkode3
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Reftekst3
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Refkode4
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Reftekst4
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Refkode5
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Reftekst5
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Refkode6
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Reftekst6
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // ## Advisering
                    resultElement = resultXml.CreateNode(XmlNodeType.Element, "Advisering", emptyNamespace);
                    txdtls.AppendChild(resultElement);

                    // Advisering is the last field and the only one with children. xmlNode holds
                    // it while each unstructured remittance line is added as its own Tekst
                    // element.
                    XmlNode xmlNode = resultElement;
                    // Unlike the single-value fields above, this uses SelectNodes, so Ustrd lines
                    // from every TxDtls of the entry are collected in document order. An entry
                    // with no Ustrd leaves Advisering empty.
                    foreach (XmlNode xmlInf in xmlNtry.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", nsmgr))
                    {
                        // # Tekst
                        resultElement = resultXml.CreateNode(XmlNodeType.Element, "Tekst", emptyNamespace);
                        resultElement.InnerText = xmlInf.InnerText;
                        xmlNode.AppendChild(resultElement);
                    }
                }
            }

            // Returns true whenever both loops complete; any failure reaches the caller as an
            // exception rather than a false result.
            return true;
        }
        /// <summary>
        /// Builds a pain.001.001.03 credit-transfer document in sepaXmlDoc from the Betaling
        /// elements of paymentXml. sepaXmlDoc is replaced by a new XmlDocument only when at least
        /// one Betaling exists; otherwise it comes back exactly as passed and nothing is logged.
        /// Each payment is built in stages, each in its own try block whose catch reports the stage
        /// and the Betaling before rethrowing, so the error log shows which part of which payment
        /// failed. usedChannel goes to the log and to every handler.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            // root must have a GrpHdr child: root["GrpHdr"]["MsgId"] is dereferenced below without
            // first testing GrpHdr itself.
            XmlNode root = paymentXml.DocumentElement;

            #region Load payments

            // Load payments
            XmlNodeList payments = paymentXml.GetElementsByTagName("Betaling");

            #endregion

            #region CustomerCreditTransfer
            // GetElementsByTagName searches the whole document, so Betaling elements are found at
            // any depth, in document order. The same count is written as NbOfTxs, since each
            // Betaling becomes exactly one CdtTrfTxInf.
            if (payments.Count > 0)
            {
                // Create new XML doc
                sepaXmlDoc = new XmlDocument();
                // Append root node and add XML declaration to head with character encoding UTF-8
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                // Enable node line breaks to prevent the document from being saved with all its content in one row
                sepaXmlDoc.PreserveWhitespace = true;

                // Create new XML root element
                XmlElement sepaRootElement = sepaXmlDoc.CreateElement("Document");
                // Set root element attributes
                sepaRootElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // Setting xmlns as an ordinary attribute does not place the CreateElement children
                // in that namespace in memory. Only the reparse after the loop does, so anything
                // that queries sepaXmlDoc by namespace must run after it.
                sepaRootElement.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                // Add root element to XML document
                sepaXmlDoc.AppendChild(sepaRootElement);

                // Create new SQL statement for transaction log
                string sqlFLValues = "";
                // sqlFLValues accumulates the log column values for the header and then for each
                // payment. It is executed as one batch only after the loop, so a failure in any
                // payment means this call writes no log rows. eventTimeStart and eventTimeEnd
                // carry the timing of the step being logged.
                string eventTimeStart = "";
                string eventTimeEnd = "";
                // The header and payment transaction-type strings are computed once, before the
                // loop, and reused for every log row.
                string transactionTypeHeader = EnumTransactionType.Main(TransactionType.Header);
                string transactionTypePayment = EnumTransactionType.Main(TransactionType.Payment);

                // Get message id for logging;
                string messageId = root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "" ? root["GrpHdr"]["MsgId"].InnerText : "No message id available";

                // CstmrCdtTrfInitn
                XmlElement sepaCstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

                // The outer try only rethrows; the inner try blocks do the reporting. When MsgId
                // is missing or empty, the log gets the text "No message id available" while the
                // document gets a generated id from GetMsgid, so the log and the document then
                // carry different ids.
                try
                {
                    try
                    {
                        // The group header's build time runs from here to the log call. It is
                        // recorded in local time as yyyy-MM-dd HH:mm:ss.fff, which keeps
                        // milliseconds.
                        DateTime eventStartTime = DateTime.Now;
                        eventTimeStart = eventStartTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // GrpHdr
                        XmlElement sepaGrpHdr = sepaXmlDoc.CreateElement("GrpHdr");
                        // MsgId
                        if (root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "")
                            sepaGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", root["GrpHdr"]["MsgId"].InnerText));
                        else
                            sepaGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        // CreDtTm
                        sepaGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        // Authstn
                        if (root["Betaling"]["Statusniveau"] != null && root["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            // Authstn
                            XmlElement sepaAuthstn = sepaXmlDoc.CreateElement("Authstn");
                            // Cd
                            sepaAuthstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", root["Betaling"]["Statusniveau"].InnerText));
                            // Authstn is taken from Statusniveau of root["Betaling"], the first
                            // direct Betaling child of the root, and applies to the whole message.
                            // It is placed after CreDtTm and before NbOfTxs.
                            sepaGrpHdr.AppendChild(sepaAuthstn);
                        }
                        // NbOfTxs
                        sepaGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", payments.Count.ToString()));
                        // InitgPty
                        XmlElement sepaInitgPty = sepaXmlDoc.CreateElement("InitgPty");
                        // Nm
                        if (root["GrpHdr"]["InitgPtyNm"] != null && root["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            sepaInitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", root["GrpHdr"]["InitgPtyNm"].InnerText));
                        }
                        // Id
                        if (root["GrpHdr"]["BankIdentifikation"] != null && root["GrpHdr"]["BankIdentifikation"].InnerText != "")
                        {
                            // Id
                            XmlElement sepaId = sepaXmlDoc.CreateElement("Id");
                            // The initiating party gets an Id only when BankIdentifikation is
                            // filled: OrgId/Othr with that value and scheme code CUST. When
                            // BankIdentifikation is empty, InitgPty carries at most Nm, or no
                            // children at all if InitgPtyNm is empty too.
                            sepaInitgPty.AppendChild(sepaId);
                            // OrgId
                            XmlElement sepaOrgId = sepaXmlDoc.CreateElement("OrgId");
                            sepaId.AppendChild(sepaOrgId);
                            // Othr
                            XmlElement sepaOthr = sepaXmlDoc.CreateElement("Othr");
                            sepaOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", root["GrpHdr"]["BankIdentifikation"].InnerText));
                            sepaOrgId.AppendChild(sepaOthr);
                            // SchmeNm
                            XmlElement sepaSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            sepaSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                            sepaOthr.AppendChild(sepaSchmeNm);
                        }
                        sepaGrpHdr.AppendChild(sepaInitgPty);
                        sepaCstmrCdtTrfInitn.AppendChild(sepaGrpHdr);

                        //Log group header
                        DateTime eventEndTime = DateTime.Now;
                        eventTimeEnd = eventEndTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // The header row is built from the whole payment root. The current string
                        // is passed in and the return value replaces it, so each call must be
                        // reassigned or the earlier rows are lost.
                        sqlFLValues = DBConnection.GenerateColumnValuesForTransactionLog(sqlFLValues, messageId, transactionTypeHeader, usedChannel, eventTimeStart, eventTimeEnd, root);
                    }
                    catch (Exception ex)
                    {
                        // A header failure is reported through ExceptionHandlerGroupHeader with
                        // the whole input document and then rethrown, so no payment is processed.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, paymentXml);
                        throw ex;
                    }

                    // Iterate through each Betaling-element and create PaymentInfo within the CstmrCdtTrfInitn
                    foreach (XmlNode betaling in payments)
                    {
                        // Betalingsmetode decides almost every later branch. The code tests for
                        // SEPA, TRFI, TRFD and CHK, and any other value falls into the default
                        // paths. It is read outside the stage try blocks, so a Betaling without it
                        // throws without going through a stage handler.
                        string paymentmethod = betaling.SelectSingleNode("Betalingsmetode").InnerText;

                        // Start time stamp - Event generation
                        DateTime eventStartTime = DateTime.Now;
                        eventTimeStart = eventStartTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // PmtInf
                        XmlElement sepaPmtInf = sepaXmlDoc.CreateElement("PmtInf");

                        // isOCR and isDomestic are set from Kanal in the first stage and reused by
                        // the creditor agent, creditor account and remittance stages, so that
                        // stage must keep running first.
                        bool isOCR = false;
                        bool isDomestic = false;

                        // PmtInfId is UnikRegnskabsKode followed directly by TekniskReference. The
                        // same concatenation later becomes EndToEndId, so values A1 and 0007 give
                        // A10007 in both places.
                        try
                        {
                            // PmtInfId
                            sepaPmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", betaling["UnikRegnskabsKode"].InnerText + betaling["TekniskReference"].InnerText));

                            // PmtMtd
                            if (paymentmethod != "CHK")
                            {
                                // Every method except CHK is sent as TRF, including SEPA, TRFI and
                                // TRFD; only CHK keeps its own code.
                                sepaPmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                sepaPmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }

                            // Chech if payment is OCR
                            if (betaling["Kanal"].InnerText == "01" ||
                                betaling["Kanal"].InnerText == "04" ||
                                betaling["Kanal"].InnerText == "15" ||
                                betaling["Kanal"].InnerText == "41" ||
                                betaling["Kanal"].InnerText == "71" ||
                                betaling["Kanal"].InnerText == "73" ||
                                betaling["Kanal"].InnerText == "75")
                            {
                                // Seven two-digit Kanal values mark an OCR payment. They are
                                // compared as exact strings, so a value with spaces or a single
                                // digit does not match.
                                isOCR = true;
                            }

                            // Check if payment is domastic
                            if (betaling["Kanal"].InnerText == "POCR" ||
                                betaling["Kanal"].InnerText == "BOCR" ||
                                betaling["Kanal"].InnerText == "BANK")
                            {
                                // POCR, BOCR and BANK mark a domestic payment. POCR and BOCR are
                                // not in the OCR list, so for them isOCR stays false while
                                // isDomestic is true.
                                isDomestic = true;
                            }

                            // PmtTpInf
                            XmlElement sepaPmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                            // PmtTpInf gets content only for SEPA, TRFI and TRFD. For CHK or any
                            // other method it is still appended below, with no children. The three
                            // tests are independent, but a given method matches at most one of
                            // them.
                            if (paymentmethod == "SEPA")
                            {
                                // SvcLvl
                                XmlElement sepaSvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                // LclInstrm
                                XmlElement sepaLclInstrm = sepaXmlDoc.CreateElement("LclInstrm");

                                // SEPA always gets service level NURG and local instrument IN,
                                // whatever its Kanal.
                                sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                sepaLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                sepaPmtTpInf.AppendChild(sepaSvcLvl);
                                if (sepaLclInstrm.HasChildNodes)
                                    sepaPmtTpInf.AppendChild(sepaLclInstrm);
                            }
                            if (paymentmethod == "TRFI")
                            {
                                // SvcLvl
                                XmlElement sepaSvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                // LclInstrm
                                XmlElement sepaLclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                // CtgyPurp
                                XmlElement sepaCtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                                // For TRFI the codes depend on Kanal being URGP, ITC or anything
                                // else. SvcLvl always gets exactly one Cd, while LclInstrm and
                                // CtgyPurp are appended only if a case filled them.
                                switch (betaling["Kanal"].InnerText)
                                {
                                    case "URGP":

                                        // URGP with Kanal2 GB uses SDVA and no local instrument.
                                        // URGP with any other Kanal2 uses URGP plus local
                                        // instrument IN, so Kanal URGP with Kanal2 SE yields
                                        // SvcLvl/Cd URGP and LclInstrm/Cd IN.
                                        if (betaling["Kanal2"].InnerText == "GB")
                                        {
                                            sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        }
                                        else
                                        {
                                            // SvcLvl
                                            sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                            // LclInstrm
                                            sepaLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                        }

                                        break;

                                    // ITC is the only TRFI case that sets a category purpose,
                                    // INTC, alongside SDVA and IN.
                                    case "ITC":

                                        // SvcLvl
                                        sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        // LclInstrm
                                        sepaLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                        // CtgyPurp
                                        sepaCtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));

                                        break;

                                    // Any other Kanal under TRFI, including an empty one, gets
                                    // NURG and IN, the same as SEPA.
                                    default:

                                        sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                        sepaLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));

                                        break;
                                }


                                // Child order inside PmtTpInf is SvcLvl, LclInstrm, CtgyPurp.
                                // Empty wrappers are skipped so they never reach the output.
                                sepaPmtTpInf.AppendChild(sepaSvcLvl);
                                if (sepaLclInstrm.HasChildNodes)
                                    sepaPmtTpInf.AppendChild(sepaLclInstrm);
                                if (sepaCtgyPurp.HasChildNodes)
                                    sepaPmtTpInf.AppendChild(sepaCtgyPurp);
                            }
                            if (paymentmethod == "TRFD")
                            {
                                // SvcLvl
                                XmlElement sepaSvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                // LclInstrm
                                XmlElement sepaLclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                // CtgyPurp
                                XmlElement sepaCtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                                // For TRFD, Kanal chooses between SDVA and NURG and decides
                                // whether a category purpose or a local instrument is added.
                                switch (betaling["Kanal"].InnerText)
                                {
                                    // CHAPS sets SDVA only, with no local instrument and no
                                    // category purpose.
                                    case "CHAPS":
                                        // SvcLvl
                                        sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        break;

                                    // These eight Kanal values share plain NURG with nothing else.
                                    // URGP is not among the TRFD cases, so it falls to the default
                                    // branch.
                                    case "POCR":
                                    case "BOCR":
                                    case "PLUS":
                                    case "BANK":
                                    case "SHORT":
                                    case "OCR":
                                    case "REF":
                                    case "KID":

                                        // SvcLvl
                                        sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                        break;

                                    // SAL is NURG with category purpose SALA.
                                    case "SAL":

                                        // SvcLvl
                                        sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

                                        // CtgyPurp
                                        sepaCtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SALA"));

                                        break;

                                    // ITC under TRFD gets SDVA and INTC but, unlike ITC under
                                    // TRFI, no local instrument.
                                    case "ITC":
                                        // SvcLvl
                                        sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                                        // CtgyPurp
                                        sepaCtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                                        break;

                                    default:
                                        // SvcLvl
                                        sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                        // In the default branch a local instrument is added only
                                        // when Kanal is non-empty, the payment is not OCR, and
                                        // Kanal2 is not GB. An empty Kanal, any of the seven OCR
                                        // codes, or Kanal2 GB leave only NURG.
                                        if (betaling["Kanal"].InnerText != null && betaling["Kanal"].InnerText != "" && !isOCR && betaling["Kanal2"].InnerText != "GB")
                                        {
                                            // URGP gets SDCL and every other qualifying Kanal gets
                                            // ONCL. Kanal URGP with Kanal2 SE gives NURG plus
                                            // SDCL, while Kanal 01 gives NURG alone because it is
                                            // in the OCR list.
                                            if (betaling["Kanal"].InnerText == "URGP")
                                            {
                                                sepaLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                            }
                                            else
                                            {
                                                sepaLclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                            }
                                        }
                                        break;
                                }
                                sepaPmtTpInf.AppendChild(sepaSvcLvl);
                                if (sepaLclInstrm.HasChildNodes)
                                    sepaPmtTpInf.AppendChild(sepaLclInstrm);
                                if (sepaCtgyPurp.HasChildNodes)
                                    sepaPmtTpInf.AppendChild(sepaCtgyPurp);
                            }
                            // PmtTpInf is appended before ReqdExctnDt, which comes from
                            // Betalingsdato through CommonTools.FormatDate. A failure in either,
                            // or in anything earlier in this stage, is reported through
                            // ExceptionHandlerPaymentMethod.
                            sepaPmtInf.AppendChild(sepaPmtTpInf);

                            // ReqdExctnDt
                            sepaPmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(betaling["Betalingsdato"].InnerText)));
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, betaling);
                            throw ex;
                        }

                        // The debtor is the sending company: Nm from Firmanavn and a postal
                        // address holding only the country Afsenderlandekode. Both are written
                        // even when empty.
                        try
                        {
                            // Dbtr
                            XmlElement sepaDbtr = sepaXmlDoc.CreateElement("Dbtr");

                            // Nm
                            sepaDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", betaling["Firmanavn"].InnerText));
                            // PstlAdr
                            XmlElement sepaPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            sepaPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", betaling["Afsenderlandekode"].InnerText));
                            sepaDbtr.AppendChild(sepaPstlAdr);

                            // Id
                            if (betaling["Bankaftalenummer"].InnerText != "")
                            {
                                // Id
                                XmlElement sepaDbtrId = sepaXmlDoc.CreateElement("Id");
                                // OrgId
                                XmlElement sepaOrgId = sepaXmlDoc.CreateElement("OrgId");
                                // Othr
                                XmlElement sepaOthr = sepaXmlDoc.CreateElement("Othr");

                                // A filled Bankaftalenummer becomes the debtor's OrgId/Othr id
                                // with scheme code CUST, the same shape as InitgPty in the header.
                                // When it is empty, Dbtr has no Id.
                                sepaDbtrId.AppendChild(sepaOrgId);
                                sepaOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", betaling["Bankaftalenummer"].InnerText));

                                // SchmeNm
                                XmlElement sepaSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                sepaSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                                sepaOthr.AppendChild(sepaSchmeNm);

                                sepaOrgId.AppendChild(sepaOthr);
                                sepaDbtr.AppendChild(sepaDbtrId);
                            }
                            // PmtInf children appear in the order the stages run, so Dbtr follows
                            // ReqdExctnDt and precedes DbtrAcct and DbtrAgt.
                            sepaPmtInf.AppendChild(sepaDbtr);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, betaling);
                            throw ex;
                        }

                        try
                        {
                            // DbtrAcct
                            XmlElement sepaDbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");

                            // Id
                            XmlElement sepaDbtrAcctId = sepaXmlDoc.CreateElement("Id");
                            // The debtor account is an IBAN when Afsenderbankiban is filled.
                            // Otherwise it is Othr with Id = Afsenderbankregnr followed directly
                            // by Afsenderbankkontonr and scheme code BBAN, so registration 1234
                            // and account 5678901 give Id 12345678901.
                            if (betaling["Afsenderbankiban"].InnerText == "")
                            {
                                // Othr
                                XmlElement sepaOthr = sepaXmlDoc.CreateElement("Othr");
                                sepaOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", betaling["Afsenderbankregnr"].InnerText + betaling["Afsenderbankkontonr"].InnerText));
                                // SchmeNm
                                XmlElement sepaSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                sepaSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                sepaOthr.AppendChild(sepaSchmeNm);

                                sepaDbtrAcctId.AppendChild(sepaOthr);
                            }
                            else
                            {
                                sepaDbtrAcctId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", betaling["Afsenderbankiban"].InnerText));
                            }
                            sepaDbtrAcct.AppendChild(sepaDbtrAcctId);
                            // Ccy comes from Afsenderbankvaluta and follows Id inside DbtrAcct; it
                            // is written even when empty.
                            sepaDbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", betaling["Afsenderbankvaluta"].InnerText));
                            sepaPmtInf.AppendChild(sepaDbtrAcct);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, betaling);
                            throw ex;
                        }

                        try
                        {
                            // DbtrAgt
                            XmlElement sepaDbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
                            // FinInstnId
                            XmlElement sepaDbtrFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                            // The debtor agent always gets BIC Afsenderbankswift plus the bank's
                            // country. Neither value is tested, so a blank field yields an empty
                            // element.
                            sepaDbtrFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", betaling["Afsenderbankswift"].InnerText));

                            // PstlAdr
                            XmlElement sepaDbtrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            sepaDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", betaling["Afsenderbanklandekode"].InnerText));
                            sepaDbtrFinInstnId.AppendChild(sepaDbtrPstlAdr);

                            sepaDbtrAgt.AppendChild(sepaDbtrFinInstnId);
                            sepaPmtInf.AppendChild(sepaDbtrAgt);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, betaling);
                            throw ex;
                        }

                        // CdtTrfTxInf
                        XmlElement sepaCdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");

                        // ChrgBr goes onto PmtInf, not onto the transaction, and only when
                        // Omkostningskode1 is filled. It lands after DbtrAgt because this stage
                        // runs after the debtor agent stage. The CdtTrfTxInf created above
                        // collects every later transaction element.
                        try
                        {
                            // ChrgBr
                            if (betaling["Omkostningskode1"].InnerText != "")
                                sepaPmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", betaling["Omkostningskode1"].InnerText));

                            // PmtId
                            XmlElement sepaPmtId = sepaXmlDoc.CreateElement("PmtId");
                            // InstrId is written only when Afsenderreference is filled, while
                            // EndToEndId is always written and repeats PmtInfId.
                            if (betaling["Afsenderreference"].InnerText != "")
                                sepaPmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", betaling["Afsenderreference"].InnerText));

                            // EndToEndId
                            sepaPmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", betaling["UnikRegnskabsKode"].InnerText + betaling["TekniskReference"].InnerText));
                            sepaCdtTrfTxInf.AppendChild(sepaPmtId);

                            // Amt
                            XmlElement sepaAmt = sepaXmlDoc.CreateElement("Amt");

                            // With no Modvaerdivalutakode, Amt holds InstdAmt in Valutakode. With
                            // one, Amt holds EqvtAmt: the amount in Valutakode plus CcyOfTrf set
                            // to Modvaerdivalutakode. In both forms the number comes from
                            // CommonTools.GetAmount.
                            if (betaling["Modvaerdivalutakode"].InnerText == "")
                            {
                                // InstdAmt
                                XmlElement sepaInstdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                                sepaInstdAmt.InnerText = CommonTools.GetAmount(betaling["Belob"].InnerText);
                                sepaInstdAmt.SetAttribute("Ccy", betaling["Valutakode"].InnerText);

                                sepaAmt.AppendChild(sepaInstdAmt);
                                sepaCdtTrfTxInf.AppendChild(sepaAmt);
                            }
                            else
                            {
                                // EqvtAmt
                                XmlElement sepaEqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                                // Amt
                                XmlElement sepaAmtNode = sepaXmlDoc.CreateElement("Amt");
                                sepaAmtNode.InnerText = CommonTools.GetAmount(betaling["Belob"].InnerText);
                                sepaAmtNode.SetAttribute("Ccy", betaling["Valutakode"].InnerText);
                                sepaEqvtAmt.AppendChild(sepaAmtNode);
                                sepaEqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", betaling["Modvaerdivalutakode"].InnerText));

                                sepaAmt.AppendChild(sepaEqvtAmt);
                                sepaCdtTrfTxInf.AppendChild(sepaAmt);
                            }

                            // Cheque payments add ChqInstr after Amt, with cheque type BCHQ. For
                            // Kanal CASH nothing else is added to it.
                            if (paymentmethod == "CHK")
                            {
                                // ChqInstr
                                XmlElement sepaChqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                                sepaChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                                // For any other Kanal, Kanal itself becomes the delivery method
                                // code and a filled Kanal2 becomes FrmsCd. Kanal PUDB with a DK
                                // sending bank also puts the sender's registration number into
                                // PrtLctn.
                                if (betaling["Kanal"].InnerText != "CASH")
                                {
                                    // DlvryMtd
                                    XmlElement sepaDlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                                    sepaDlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", betaling["Kanal"].InnerText));
                                    sepaChqInstr.AppendChild(sepaDlvryMtd);

                                    if (betaling["Kanal2"].InnerText != "")
                                    {
                                        sepaChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", betaling["Kanal2"].InnerText));
                                    }
                                    if (betaling["Kanal"].InnerText == "PUDB" && betaling["Afsenderbanklandekode"].InnerText == "DK")
                                    {
                                        sepaChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", betaling["Afsenderbankregnr"].InnerText));
                                    }
                                }
                                sepaCdtTrfTxInf.AppendChild(sepaChqInstr);
                            }

                            // Indbetalerlogik
                            if (betaling["Kanal"].InnerText == "PLUS" ||
                                (betaling["Kanal"].InnerText == "" && betaling["Kanal2"].InnerText == "NO" && paymentmethod == "TRFD"))
                            {
                                // UltmtDbtr is added for Kanal PLUS, or for a TRFD payment with
                                // empty Kanal and Kanal2 NO, and then only when Afsender1 is
                                // filled. It is appended to PmtInf, after ChrgBr if that was
                                // written, not to CdtTrfTxInf.
                                if (betaling["Afsender1"].InnerText != "")
                                {
                                    // UltmtDbtr
                                    XmlElement sepaUltmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
                                    sepaUltmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", betaling["Afsender1"].InnerText));

                                    XmlElement sepaUltmtDbtrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                    if (betaling["Afsender3"].InnerText != "")
                                    {
                                        XmlElement strtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                        XmlElement bldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                        // SplitAddress receives the Afsender3 text and both empty
                                        // elements by ref, and both elements are appended
                                        // afterwards in that order. An empty Afsender3 gives no
                                        // street elements, while PstCd, TwnNm and Ctry are always
                                        // added, even when empty.
                                        CommonTools.SplitAddress(betaling["Afsender3"].InnerText, ref strtNm, ref bldgNb);
                                        sepaUltmtDbtrPstlAdr.AppendChild(strtNm);
                                        sepaUltmtDbtrPstlAdr.AppendChild(bldgNb);
                                    }
                                    sepaUltmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", betaling["Afsenderpostnr"].InnerText));
                                    sepaUltmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", betaling["Afsenderby"].InnerText));
                                    sepaUltmtDbtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", betaling["Afsenderlandekode"].InnerText));

                                    sepaUltmtDbtr.AppendChild(sepaUltmtDbtrPstlAdr);

                                    sepaPmtInf.AppendChild(sepaUltmtDbtr);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures anywhere in ChrgBr, PmtId, Amt, ChqInstr or UltmtDbtr are
                            // all reported as transaction-information errors.
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, betaling);
                            throw ex;
                        }

                        try
                        {
                            // CdtrAgt
                            XmlElement sepaCdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                            // FinInstnId
                            XmlElement sepaCdtrFInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                            // BACS and CHAPS identify the creditor bank by clearing system:
                            // ClrSysId/Cd from Modtagerbankkode and MmbId from Modtagerbanknummer,
                            // with no BIC and no address. Both values are written even when empty.
                            if (betaling["Kanal"].InnerText == "BACS" || betaling["Kanal"].InnerText == "CHAPS")
                            {
                                XmlElement sepaClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                XmlElement sepaClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                sepaClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", betaling["Modtagerbankkode"].InnerText));
                                sepaClrSysMmbId.AppendChild(sepaClrSysId);
                                sepaClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", betaling["Modtagerbanknummer"].InnerText));

                                sepaCdtrFInstnId.AppendChild(sepaClrSysMmbId);
                            }
                            else
                            {
                                // Other channels get a creditor agent only when the method is not
                                // CHK, Kanal is not BOCR or POCR, and Modtagerbankswift or
                                // Modtagerbanknummer is filled.
                                if (paymentmethod != "CHK" &&
                                    betaling["Kanal"].InnerText != "BOCR" &&
                                    betaling["Kanal"].InnerText != "POCR" &&
                                    (betaling["Modtagerbankswift"].InnerText != "" || betaling["Modtagerbanknummer"].InnerText != ""))
                                {
                                    // OCR payments pass the outer test but get no BIC or clearing
                                    // id, at most the bank country below. For the rest, BIC wins:
                                    // a filled Modtagerbankswift means Modtagerbanknummer is
                                    // ignored, and only an empty BIC leads to the ClrSysMmbId
                                    // form.
                                    if (!isOCR)
                                    {
                                        if (betaling["Modtagerbankswift"].InnerText != "")
                                        {
                                            sepaCdtrFInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", betaling["Modtagerbankswift"].InnerText));
                                        }
                                        else if (betaling["Modtagerbanknummer"].InnerText != "")
                                        {
                                            XmlElement sepaClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                            XmlElement sepaClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                            sepaClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", betaling["Modtagerbankkode"].InnerText));
                                            sepaClrSysMmbId.AppendChild(sepaClrSysId);
                                            sepaClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", betaling["Modtagerbanknummer"].InnerText));

                                            sepaCdtrFInstnId.AppendChild(sepaClrSysMmbId);
                                        }
                                    }

                                    // The bank address is added for every method except TRFD, and
                                    // for TRFD only when the payment is OCR or Kanal2 is GB. So
                                    // TRFD with Kanal2 SE gets no PstlAdr, while TRFI does
                                    // whenever Modtagerbanklandekode is filled.
                                    if (!(paymentmethod == "TRFD") ||
                                        (isOCR || betaling["Kanal2"].InnerText == "GB"))
                                    {
                                        // PstlAdr
                                        XmlElement sepaCdtrFInstnIdPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                        if (betaling["Modtagerbanklandekode"].InnerText != "" && betaling["Modtagerbanklandekode"].InnerText != null)
                                        {
                                            sepaCdtrFInstnIdPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", betaling["Modtagerbanklandekode"].InnerText));
                                        }

                                        if (sepaCdtrFInstnIdPstlAdr.HasChildNodes)
                                            sepaCdtrFInstnId.AppendChild(sepaCdtrFInstnIdPstlAdr);
                                    }
                                }
                            }
                            // Empty FinInstnId and CdtrAgt wrappers are dropped, so when no branch
                            // above added anything, the transaction has no CdtrAgt element at all.
                            if (sepaCdtrFInstnId.HasChildNodes)
                                sepaCdtrAgt.AppendChild(sepaCdtrFInstnId);
                            if (sepaCdtrAgt.HasChildNodes)
                                sepaCdtTrfTxInf.AppendChild(sepaCdtrAgt);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, betaling);
                            throw ex;
                        }

                        try
                        {
                            // Cdtr
                            XmlElement sepaCdtr = sepaXmlDoc.CreateElement("Cdtr");

                            // Nm
                            sepaCdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", betaling["Modtagernavn"].InnerText));

                            // PstlAdr
                            XmlElement sepaPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

                            // Nm always comes from Modtagernavn. The postal address has one of
                            // three shapes by method: street, postcode and town for TRFD; country
                            // plus fixed-width address lines for TRFI; country plus one AdrLine
                            // per field for SEPA, CHK and any other method.
                            switch (paymentmethod)
                            {
                                case "TRFD":

                                    #region TRFD
                                    // In TRFD the street, postcode and town are written only when
                                    // Modtageradresse is filled, so a postcode or town without a
                                    // street address is dropped. Ctry is tested on its own.
                                    if (betaling["Modtageradresse"] != null && !string.IsNullOrEmpty(betaling["Modtageradresse"].InnerText))
                                    {
                                        XmlElement strtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                        XmlElement bldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                        // SplitAddress receives the address text and the empty
                                        // StrtNm and BldgNb elements by ref, and both are appended
                                        // after the call in that order.
                                        CommonTools.SplitAddress(betaling["Modtageradresse"].InnerText, ref strtNm, ref bldgNb);
                                        sepaPstlAdr.AppendChild(strtNm);
                                        sepaPstlAdr.AppendChild(bldgNb);

                                        // PstCd
                                        if (betaling["Modtagerpostnr"] != null && !string.IsNullOrEmpty(betaling["Modtagerpostnr"].InnerText))
                                        {
                                            sepaPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", betaling["Modtagerpostnr"].InnerText));
                                        }

                                        // TwnNm
                                        if (betaling["Modtagerby"] != null && !string.IsNullOrEmpty(betaling["Modtagerby"].InnerText))
                                        {
                                            sepaPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", betaling["Modtagerby"].InnerText));
                                        }
                                    }

                                    // Ctry
                                    if (betaling["Modtagerlandekode"] != null && betaling["Modtagerlandekode"].InnerText != "")
                                    {
                                        sepaPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", betaling["Modtagerlandekode"].InnerText));
                                    }

                                    break;
                                    #endregion

                                case "TRFI":

                                    #region TRFI
                                    // PstlAdr
                                    if (betaling["Modtagerlandekode"] != null && betaling["Modtagerlandekode"].InnerText != "")
                                    {
                                        sepaPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", betaling["Modtagerlandekode"].InnerText));
                                    }

                                    // Adresse
                                    String adresse = "";
                                    // TRFI joins the two address fields into one AdrLine, each
                                    // padded with spaces to 35 characters. "abc" and "def" give a
                                    // 70-character line with "def" starting at position 36. A
                                    // single filled field is still padded, and PadRight never
                                    // shortens a longer value.
                                    if (betaling["Modtageradresse"] != null && betaling["Modtageradresse"].InnerText != "")
                                    {
                                        adresse = betaling["Modtageradresse"].InnerText.PadRight(35, ' ');
                                    }

                                    if (betaling["Modtageradresse2"] != null && betaling["Modtageradresse2"].InnerText != "")
                                    {
                                        adresse += betaling["Modtageradresse2"].InnerText.PadRight(35, ' ');
                                    }

                                    if (adresse != "")
                                    {
                                        sepaPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", adresse));
                                    }

                                    // Postnr + city
                                    String postnr_city = "";
                                    // Postcode and town share a second AdrLine, joined by one
                                    // space: 1234 and Town give "1234 Town". A postcode alone
                                    // gives "1234 " with a trailing space, and a town alone gives
                                    // just the town.
                                    if (betaling["Modtagerpostnr"] != null && betaling["Modtagerpostnr"].InnerText != "")
                                    {
                                        postnr_city = betaling["Modtagerpostnr"].InnerText + " ";
                                    }
                                    if (betaling["Modtagerby"] != null && betaling["Modtagerby"].InnerText != "")
                                    {
                                        postnr_city += betaling["Modtagerby"].InnerText;
                                    }

                                    if (postnr_city != "")
                                    {
                                        sepaPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", postnr_city));
                                    }

                                    break;
                                    #endregion

                                // SEPA, CHK and any other method write the country first, then up
                                // to three AdrLine elements (address, postcode, town), each
                                // skipped when empty. A payment with only a town therefore gets a
                                // single AdrLine holding the town.
                                default:

                                    #region SEPA
                                    if (betaling["Modtagerlandekode"] != null && !string.IsNullOrEmpty(betaling["Modtagerlandekode"].InnerText))
                                    {
                                        // Ctry
                                        sepaPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", betaling["Modtagerlandekode"].InnerText));
                                    }

                                    // AdrLine1
                                    if (betaling["Modtageradresse"] != null && betaling["Modtageradresse"].InnerText != "")
                                    {
                                        // AdrLine
                                        sepaPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", betaling["Modtageradresse"].InnerText));
                                    }

                                    // AdrLine2
                                    if (betaling["Modtagerpostnr"] != null && betaling["Modtagerpostnr"].InnerText != "")
                                    {
                                        // AdrLine
                                        sepaPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", betaling["Modtagerpostnr"].InnerText));
                                    }

                                    // AdrLine3
                                    if (betaling["Modtagerby"] != null && betaling["Modtagerby"].InnerText != "")
                                    {
                                        sepaPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", betaling["Modtagerby"].InnerText));
                                    }
                                    break;
                                    #endregion
                            }
                            // PstlAdr is kept only when some branch added a child, so a creditor
                            // with no address data gets Nm alone.
                            if (sepaPstlAdr.HasChildNodes)
                                sepaCdtr.AppendChild(sepaPstlAdr);

                            sepaCdtTrfTxInf.AppendChild(sepaCdtr);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, betaling);
                            throw ex;
                        }

                        try
                        {
                            // Cheque payments never get a creditor account; every other method
                            // gets CdtrAcct in one of the two forms below.
                            if (paymentmethod != "CHK")
                            {
                                // OCR, domestic and PLUS payments identify the creditor account by
                                // Kreditornummer under Othr rather than by bank account fields.
                                // Kanal BOCR with Kreditornummer 12345 gives Othr/Id 12345 with
                                // scheme Prtry BGNR.
                                if (isOCR | isDomestic || betaling["Kanal"].InnerText == "PLUS")
                                {
                                    // CdtrAcct
                                    XmlElement sepaCdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                    // Id
                                    XmlElement sepaCdtrAcctId = sepaXmlDoc.CreateElement("Id");
                                    // Oth
                                    XmlElement sepaCdtrAcctOthr = sepaXmlDoc.CreateElement("Othr");
                                    sepaCdtrAcctOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", betaling["Kreditornummer"].InnerText));
                                    sepaCdtrAcctId.AppendChild(sepaCdtrAcctOthr);
                                    // SchmeNm
                                    XmlElement sepaSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    // PLUS and POCR give Cd BBAN, and BOCR and BANK give Prtry
                                    // BGNR. Only the seven OCR codes can reach the default, which
                                    // gives Prtry OCR.
                                    switch (betaling["Kanal"].InnerText)
                                    {
                                        case "PLUS":
                                        case "POCR":
                                            sepaSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                            break;
                                        case "BOCR":
                                        case "BANK":
                                            sepaSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                                            break;
                                        default:
                                            sepaSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                            break;
                                    }
                                    sepaCdtrAcctOthr.AppendChild(sepaSchmeNm);
                                    sepaCdtrAcct.AppendChild(sepaCdtrAcctId);
                                    sepaCdtTrfTxInf.AppendChild(sepaCdtrAcct);
                                }
                                else
                                {
                                    // CdtrAcct
                                    XmlElement sepaCdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                    // Id
                                    XmlElement sepaCdtrAcctId = sepaXmlDoc.CreateElement("Id");
                                    // Other payments use ModtagerbankIBAN when filled. Otherwise
                                    // they use Othr with Id = Modtagerbankregnr followed directly
                                    // by Modtagerbankkontonr and scheme code BBAN, the same rule
                                    // as the debtor account.
                                    if (betaling["ModtagerbankIBAN"].InnerText != "")
                                    {
                                        sepaCdtrAcctId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", betaling["ModtagerbankIBAN"].InnerText));
                                    }
                                    else
                                    {
                                        // Othr
                                        XmlElement sepaOthr = sepaXmlDoc.CreateElement("Othr");
                                        sepaOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", betaling["Modtagerbankregnr"].InnerText + betaling["Modtagerbankkontonr"].InnerText));
                                        sepaCdtrAcctId.AppendChild(sepaOthr);
                                        // SchmeNm
                                        XmlElement sepaSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                        sepaSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                        sepaOthr.AppendChild(sepaSchmeNm);
                                    }
                                    sepaCdtrAcct.AppendChild(sepaCdtrAcctId);
                                    sepaCdtTrfTxInf.AppendChild(sepaCdtrAcct);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, betaling);
                            throw ex;
                        }

                        try
                        {
                            XmlElement sepaPurp;
                            XmlNodeList adviceLines;

                            // Purp carries Modtagerreference as a proprietary purpose only when
                            // Kanal2 is empty; with any Kanal2 the reference is not sent here.
                            if (betaling["Kanal2"].InnerText == "" && betaling["Modtagerreference"].InnerText != "")
                            {
                                // Purp
                                sepaPurp = sepaXmlDoc.CreateElement("Purp");
                                sepaPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", betaling["Modtagerreference"].InnerText));
                                sepaCdtTrfTxInf.AppendChild(sepaPurp);
                            }

                            // Regulatory reporting is added when Kategorikode is filled. Dtls
                            // holds, in order, the creditor bank country when present, the code,
                            // and Kategoribeskrivelse as Inf when filled.
                            if (betaling["Kategorikode"] != null && betaling["Kategorikode"].InnerText != "")
                            {
                                // RgltryRptg
                                XmlElement sepaRltryRptg = sepaXmlDoc.CreateElement("RgltryRptg");

                                // Dtls
                                XmlElement sepaDtls = sepaXmlDoc.CreateElement("Dtls");

                                if (betaling["Modtagerbanklandekode"].InnerText != "" && betaling["Modtagerbanklandekode"] != null)
                                {
                                    sepaDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", betaling["Modtagerbanklandekode"].InnerText));
                                }
                                sepaDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", betaling["Kategorikode"].InnerText));
                                if (betaling["Kategoribeskrivelse"] != null && betaling["Kategoribeskrivelse"].InnerText != "")
                                {
                                    sepaDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", betaling["Kategoribeskrivelse"].InnerText));
                                }

                                sepaRltryRptg.AppendChild(sepaDtls);

                                sepaCdtTrfTxInf.AppendChild(sepaRltryRptg);
                            }

                            // RmtInf
                            XmlElement sepaRmtInf = sepaXmlDoc.CreateElement("RmtInf");
                            // adviceLines are the Tekst children of the payment's Advisering
                            // element, which must exist on every Betaling or this stage throws.
                            // Unstructured lines and structured references built below all go into
                            // this one RmtInf.
                            adviceLines = betaling["Advisering"].SelectNodes("Tekst");
                            if (adviceLines.Count > 0)
                            {
                                int i = 1;
                                string concat_txt;
                                // How advice lines become Ustrd or Strd elements depends on method
                                // and channel. Each branch passes BuildAdviceLines a different
                                // pair of numbers and a tag name.
                                switch (paymentmethod)
                                {
                                    case "TRFI":
                                    case "SEPA":
                                    // TRFI and SEPA share this case. Only TRFI with Kanal2 FI
                                    // passes 1 and 105; every other TRFI payment and every SEPA
                                    // payment passes 1 and 140.
                                    if (paymentmethod == "TRFI" && betaling["Kanal2"].InnerText == "FI")
                                    {
                                        CommonTools.BuildAdviceLines(1, 105, "Ustrd", adviceLines, ref sepaRmtInf, ref sepaXmlDoc);
                                    }
                                    else
                                    {
                                        CommonTools.BuildAdviceLines(1, 140, "Ustrd", adviceLines, ref sepaRmtInf, ref sepaXmlDoc);
                                    }


                                    break;

                                    case "TRFD":

                                    // Find out, which advice lines to split
                                    if (betaling["Kanal2"].InnerText == "" && !isOCR)
                                    {
                                        // A TRFD payment with empty Kanal2 that is not OCR passes
                                        // 10 and 140. Every other TRFD payment picks its arguments
                                        // from Kanal below.
                                        CommonTools.BuildAdviceLines(10, 140, "Ustrd", adviceLines, ref sepaRmtInf, ref sepaXmlDoc);
                                    }
                                    else
                                    {
                                        // && binds tighter than ||, so each empty-Kanal test reads
                                        // as one pair. The tests run in order: BANK, PLUS or
                                        // (empty Kanal with NO); then CHAPS, ITC or (empty Kanal
                                        // with FI); then OCR, KID and BACS. OCR and KID pass the
                                        // Strd tag, the others Ustrd, and anything else falls to
                                        // the line-by-line copy.
                                        if (betaling["Kanal"].InnerText == "BANK" ||
                                        betaling["Kanal"].InnerText == "PLUS" ||
                                        betaling["Kanal"].InnerText == "" && betaling["Kanal2"].InnerText == "NO")
                                        {
                                            CommonTools.BuildAdviceLines(5, 70, "Ustrd", adviceLines, ref sepaRmtInf, ref sepaXmlDoc);
                                        }
                                        else if (betaling["Kanal"].InnerText == "CHAPS" ||
                                            betaling["Kanal"].InnerText == "ITC" ||
                                            betaling["Kanal"].InnerText == "" && betaling["Kanal2"].InnerText == "FI")
                                        {
                                            CommonTools.BuildAdviceLines(1, 140, "Ustrd", adviceLines, ref sepaRmtInf, ref sepaXmlDoc);
                                        }
                                        else if (betaling["Kanal"].InnerText == "OCR")
                                        {
                                            CommonTools.BuildAdviceLines(1, 20, "Strd", adviceLines, ref sepaRmtInf, ref sepaXmlDoc);
                                        }
                                        else if (betaling["Kanal"].InnerText == "KID")
                                        {
                                            CommonTools.BuildAdviceLines(1, 25, "Strd", adviceLines, ref sepaRmtInf, ref sepaXmlDoc);
                                        }
                                        else if (betaling["Kanal"].InnerText == "BACS")
                                        {
                                            CommonTools.BuildAdviceLines(1, 18, "Ustrd", adviceLines, ref sepaRmtInf, ref sepaXmlDoc);
                                        }
                                        else
                                        {
                                            // Each non-empty line goes into its own Ustrd. An
                                            // empty line becomes "." unless it is the last, which
                                            // the 1-based counter i tracks. For lines "A", "" and
                                            // "", the output is "A" then "."; the third, last line
                                            // adds nothing.
                                            foreach (XmlNode linje in adviceLines)
                                            {
                                                if (!string.IsNullOrEmpty(linje.InnerText))
                                                {
                                                    sepaRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", linje.InnerText));
                                                }
                                                else if (string.IsNullOrEmpty(linje.InnerText) && (i < adviceLines.Count))
                                                {
                                                    // Insert dot (.) in place of empty return
                                                    sepaRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));
                                                }
                                                i++;
                                            }
                                        }
                                    }


                                    break;

                                    default:

                                    // Every other method, CHK included, joins all advice lines
                                    // into one Ustrd with no separator, so "Line one" and "Line
                                    // two" become "Line oneLine two".
                                    concat_txt = "";
                                    foreach (XmlNode linie in adviceLines)
                                    {
                                        concat_txt += linie.InnerText;
                                    }
                                    sepaRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", concat_txt));

                                    break;
                                }
                            }
                            // A structured creditor reference is added for the seven OCR codes and
                            // for Kanal OCR, BOCR, POCR and KID, after any unstructured lines. Its
                            // type is always Cd SCOR.
                            if (isOCR ||
                                betaling["Kanal"].InnerText == "OCR" ||
                                betaling["Kanal"].InnerText == "BOCR" ||
                                betaling["Kanal"].InnerText == "POCR" ||
                                betaling["Kanal"].InnerText == "KID")
                            {
                                // Strd
                                XmlElement sepaStrd = sepaXmlDoc.CreateElement("Strd");
                                // CdtrRefInf
                                XmlElement sepaCdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");
                                // Tp
                                XmlElement sepaTp = sepaXmlDoc.CreateElement("Tp");
                                // CdOrPrtry
                                XmlElement sepaCdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                                sepaCdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                                sepaTp.AppendChild(sepaCdOrPrtry);
                                // Issr ISO is added only when Debitoridentifikation is longer than
                                // two characters and starts with RF in capitals. "RF123"
                                // qualifies, but "rf123" and a bare "RF" do not.
                                if (betaling["Debitoridentifikation"].InnerText.Length > 2 && betaling["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                                {
                                    sepaTp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                                }
                                sepaCdtrRefInf.AppendChild(sepaTp);

                                //Append channel if payment is OCR
                                if (isOCR)
                                {
                                    // For the seven OCR codes the reference is prefixed with Kanal
                                    // and a slash, so Kanal 71 with Debitoridentifikation 123456
                                    // gives 71/123456. OCR, BOCR, POCR and KID send
                                    // Debitoridentifikation alone.
                                    sepaCdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", betaling["Kanal"].InnerText + "/" + betaling["Debitoridentifikation"].InnerText));
                                }
                                else
                                {
                                    sepaCdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", betaling["Debitoridentifikation"].InnerText));
                                }
                                sepaStrd.AppendChild(sepaCdtrRefInf);
                                sepaRmtInf.AppendChild(sepaStrd);
                            }
                            // Fakturareference
                            if (betaling["Kanal"].InnerText == "REF" && betaling["Kanal2"].InnerText == "FI")
                            {
                                //Strd
                                XmlElement sepaStrd = sepaXmlDoc.CreateElement("Strd");
                                //RfrdDocInf
                                XmlElement sepaRfrdDocInf = sepaXmlDoc.CreateElement("RfrdDocInf");
                                //Tp
                                XmlElement sepaTp = sepaXmlDoc.CreateElement("Tp");
                                //CdOrPrtry
                                XmlElement sepaCdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                                // Kanal REF with Kanal2 FI adds a further Strd holding an invoice
                                // reference: type Cd CINV, Nb from Dokumentreference, and RltdDt
                                // from Dokumentdato through FormatDate.
                                sepaCdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CINV"));
                                sepaTp.AppendChild(sepaCdOrPrtry);
                                sepaRfrdDocInf.AppendChild(sepaTp);
                                //Nb
                                sepaRfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", betaling["Dokumentreference"].InnerText));
                                //RltdDt
                                sepaRfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RltdDt", CommonTools.FormatDate(betaling["Dokumentdato"].InnerText)));
                                sepaStrd.AppendChild(sepaRfrdDocInf);
                                sepaRmtInf.AppendChild(sepaStrd);
                            }

                            // An empty RmtInf is dropped. CdtTrfTxInf then goes into PmtInf, and
                            // PmtInf into the shared CstmrCdtTrfInitn. Appending CstmrCdtTrfInitn
                            // to the root again for each payment moves the same node rather than
                            // copying it, so the root keeps one CstmrCdtTrfInitn with GrpHdr first
                            // and the PmtInf elements in payment order.
                            if (sepaRmtInf.HasChildNodes)
                                sepaCdtTrfTxInf.AppendChild(sepaRmtInf);

                            // Append CdtTrfTxInf to PmtInf
                            sepaPmtInf.AppendChild(sepaCdtTrfTxInf);

                            // Append PmtInf to CstmrCdtTrfInitn
                            sepaCstmrCdtTrfInitn.AppendChild(sepaPmtInf);

                            // Append CstmrCdtTrfInitn to Document
                            sepaRootElement.AppendChild(sepaCstmrCdtTrfInitn);
                        }
                        catch (Exception ex)
                        {
                            // Remittance failures, including failures in the final appends of this
                            // payment, are reported with the Betaling before rethrowing.
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, betaling);
                            throw ex;
                        }

                        // The payment's logged time runs from just before PmtInf was created to
                        // here, covering every stage above.
                        DateTime eventEndTime = DateTime.Now;
                        eventTimeEnd = eventEndTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // Each payment adds its own row, built from its Betaling node, after the
                        // header row, so rows keep payment order. Both time strings are then
                        // cleared and set again at the start of the next payment.
                        sqlFLValues = DBConnection.GenerateColumnValuesForTransactionLog(sqlFLValues, messageId, transactionTypePayment, usedChannel, eventTimeStart, eventTimeEnd, betaling);
                        eventTimeEnd = "";
                        eventTimeStart = "";
                    }

                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // Execute all generated SQL statements for transaction log
                    DBConnection.ExecuteTransactionFromString(sqlFLValues);
                }
                catch (Exception)
                {
                    // Reached by any exception from the header, a payment stage, the reparse or
                    // the log execution, and rethrown unchanged. Because the log batch runs after
                    // the reparse, rows are written only when the whole document built and
                    // reparsed without error.
                    throw;
                }

            }
            #endregion

            // This is reached only when conversion succeeds or there are no payments. A conversion
            // error is passed on to the caller.
            return true;
        }

        /// <summary>
        /// Replaces resultXml's content with a fixed result/version element. resultXml must already
        /// refer to a document, since it is loaded rather than created.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");

            return true;
        }

        #endregion
    }
}
