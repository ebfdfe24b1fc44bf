/*
 * Converts an XML payment file into an ISO 20022 pain.001.001.03 credit transfer document, and is
 * exported through MEF as an IXmlConverter for the ISO-SWE channel. The input root holds a GrpHdr
 * and Betaling elements. ConvertPayment builds one group header from the root and its first
 * Betaling child. It then builds one PmtInf with a single CdtTrfTxInf for each Betaling, all under
 * one shared CstmrCdtTrfInitn element. Along the way it builds up a transaction-log query through
 * DBConnection, one entry for the header and one per payment, and runs that query only after every
 * payment has been converted. Each section of the build reports its failures through its own
 * CustomExceptionHandler method and then rethrows, so any failure stops the whole conversion.
 */
using System;
using System.Xml;
using QUAMEREN;
using System.ComponentModel.Composition;

namespace QUAMEREN
{
    /// <summary>
    /// The Channel metadata is what a MEF host can match on to pick this converter among other
    /// IXmlConverter exports.
    /// </summary>
    [Export(typeof(QUAMEREN.IXmlConverter))]
    [ExportMetadata("Channel", "ISO-SWE")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public class SwedishISO20022Converter : QUAMEREN.IXmlConverter
    {
        #region IXMLConverter Members

        /// <summary>
        /// Always throws NotSupportedException, so a caller that routes account statements to this
        /// channel gets an exception rather than a false result.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a pain.001.001.03 document from every "Betaling" element in paymentXml. It returns
        /// true when it completes; conversion or logging errors are rethrown. sepaXmlDoc is replaced only when at least one payment exists; with no
        /// payments, whatever the caller passed in is left as it was.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            // docRemittances is refilled for each payment with that payment's Tekst nodes, and doc
            // points at the Betaling currently being converted.
            XmlNodeList docPayments, docRemittances;
            XmlNode doc;

            // The input root: its GrpHdr child feeds the group header, and its first direct
            // Betaling child feeds Authstn.
            XmlNode docGroupHeader = paymentXml.DocumentElement;

            // GetElementsByTagName matches Betaling elements at any depth, so nested ones are
            // counted and converted as well as direct children of the root.
            docPayments = paymentXml.GetElementsByTagName("Betaling");

            // With no Betaling elements nothing is built and nothing is logged, yet the method
            // still returns true.
            if (docPayments.Count > 0)
            {

                // The caller's reference is replaced here, before any section runs, so after a
                // later exception the caller holds a partly built document. Every node below is
                // created by this instance because XmlDocument refuses to append nodes owned by
                // another document.
                sepaXmlDoc = new XmlDocument();
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", String.Empty));
                //Create a Document element
                sepaXmlDoc.PreserveWhitespace = true;
                // Document is the pain.001 root; its single CstmrCdtTrfInitn child is attached
                // inside the payment loop.
                XmlElement root = sepaXmlDoc.CreateElement("Document");
                root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // The pain.001.001.03 namespace is declared on the root element. Every element
                // below it is created without a namespace argument, and gets the namespace when
                // the finished document is read back below.
                root.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(root);

                // Holds the log text built so far; each GenerateColumnValuesForTransactionLog call
                // receives it and returns the extended text, which is executed once after the
                // loop.
                string lastQuery = "";
                // Start time of the current payment's log entry, reset after each payment.
                string lastQueryDate = "";
                // End time for the header entry and then for each payment entry.
                string lastQueryDate2 = "";
                // This is the identifier written to every log entry. If GrpHdr is missing from the
                // input, the indexer returns null and this line throws before any handler can
                // report it. When MsgId is absent or blank, the log uses the placeholder text
                // while the output header gets a generated id from CommonTools.GetMsgid, so the
                // two differ in that case.
                string systemMessageId = (docGroupHeader["GrpHdr"]["MsgId"] != null && docGroupHeader["GrpHdr"]["MsgId"].InnerText != "") ? docGroupHeader["GrpHdr"]["MsgId"].InnerText : "No message id available";
                // Created once and shared by all payments: the group header becomes its first
                // child, and each PmtInf follows in input order.
                XmlElement docInitiateCustomerCreditTransfer = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                try
                {
                    #region BEGIN GROUP HEADER
                    try
                    {
                        // Start time of the header log entry, local time formatted to
                        // milliseconds.
                        string lastQueryDate3 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        //<GrpHdr>
                        XmlElement docGroupHeaderTag = sepaXmlDoc.CreateElement("GrpHdr");

                        // The input MsgId is carried over verbatim; only when it is missing or
                        // blank does CommonTools.GetMsgid supply one.
                        if (docGroupHeader["GrpHdr"]["MsgId"] != null && docGroupHeader["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            docGroupHeaderTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", docGroupHeader["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            docGroupHeaderTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        // CreDtTm comes from CommonTools.GetDateTime at conversion time, not from
                        // the input.
                        docGroupHeaderTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        #region IF Authstn
                        // Authstn depends only on the first direct Betaling child of the root,
                        // even if later payments carry a different Statusniveau. A root with no
                        // direct Betaling child makes this line throw, and the group header
                        // handler reports it.
                        if (docGroupHeader["Betaling"]["Statusniveau"] != null && docGroupHeader["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement docAuthorization = sepaXmlDoc.CreateElement("Authstn");
                            docAuthorization.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", docGroupHeader["Betaling"]["Statusniveau"].InnerText));
                            docGroupHeaderTag.AppendChild(docAuthorization);
                        }
                        #endregion
                        #region <NbOfTxs>
                        // NbOfTxs equals the number of Betaling elements, which matches the number
                        // of CdtTrfTxInf elements because each PmtInf gets exactly one. For
                        // example, three Betaling elements give NbOfTxs 3 and three PmtInf blocks.
                        docGroupHeaderTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", docPayments.Count.ToString()));
                        #endregion

                        // InitgPty is always appended; with neither InitgPtyNm nor InitgPtyId it
                        // stays empty.
                        XmlElement docInitiatingParty = sepaXmlDoc.CreateElement("InitgPty");
                        #region <Nm>
                        if (docGroupHeader["GrpHdr"]["InitgPtyNm"] != null && docGroupHeader["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            docInitiatingParty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", docGroupHeader["GrpHdr"]["InitgPtyNm"].InnerText));
                        }
                        #endregion
                        #region if Id tags
                        // The initiating party id is nested as Id/OrgId/Othr/Id with scheme code
                        // BANK. Parents are appended before their children are filled, which works
                        // because the appended elements stay live references.
                        if (docGroupHeader["GrpHdr"]["InitgPtyId"] != null && docGroupHeader["GrpHdr"]["InitgPtyId"].InnerText != "")
                        {
                            XmlElement docIdTag = sepaXmlDoc.CreateElement("Id");
                            docInitiatingParty.AppendChild(docIdTag);

                            XmlElement docOrgTagId = sepaXmlDoc.CreateElement("OrgId");
                            docIdTag.AppendChild(docOrgTagId);

                            XmlElement docOtherTagId = sepaXmlDoc.CreateElement("Othr");
                            docOtherTagId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", docGroupHeader["GrpHdr"]["InitgPtyId"].InnerText));
                            docOrgTagId.AppendChild(docOtherTagId);

                            XmlElement docSchemeNameTagId = sepaXmlDoc.CreateElement("SchmeNm");
                            docSchemeNameTagId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                            docOtherTagId.AppendChild(docSchemeNameTagId);
                        }
                        #endregion
                        docGroupHeaderTag.AppendChild(docInitiatingParty);
                        //</GrpHdr>
                        docInitiateCustomerCreditTransfer.AppendChild(docGroupHeaderTag);

                        // Marks the end of the header work for its log entry.
                        lastQueryDate2 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (docGroupHeader["Betaling"]["Betalingsmetode"].InnerText != "" && docGroupHeader["Betaling"]["Betalingsmetode"] != null)
                        {
                            string metode = docGroupHeader["Betaling"]["Betalingsmetode"].InnerText;
                        }

                        // Adds the header entry to lastQuery with the whole input root as its
                        // data; nothing reaches the database yet.
                        lastQuery = DBConnection.GenerateColumnValuesForTransactionLog(lastQuery, systemMessageId, EnumTransactionType.Main(TransactionType.Header),
                           usedChannel, lastQueryDate3, lastQueryDate2, docGroupHeader);
                    }
                    catch (Exception ex1)
                    {
                        // Reports the failure with the whole input document and then rethrows, so
                        // the payment loop and the log query never run.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex1, paymentXml);
                        throw ex1;
                    }
                    #endregion

                    // Each Betaling produces one PmtInf. Its sections run in the order their
                    // elements appear in pain.001, and each section has its own handler, so a
                    // failure is reported with its section and the Betaling node that caused it.
                    foreach (XmlNode xDocument in docPayments)
                    {
                        // Betalingsmetode must be a direct child. If it is missing, this line
                        // throws outside every section's try block, so only the outer catch sees
                        // the failure and no section handler reports it.
                        string paymentMethod = xDocument.SelectSingleNode("Betalingsmetode").InnerText;
                        doc = xDocument;
                        // Start time for this payment's log entry.
                        lastQueryDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        #region BEGIN PAYMENT
                        XmlElement docPaymentInformation = sepaXmlDoc.CreateElement("PmtInf");
                        try
                        {
                            // TekniskReference serves both as PmtInfId here and as EndToEndId in
                            // the transaction below.
                            docPaymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", doc["TekniskReference"].InnerText));
                            // Only CHK maps to PmtMtd CHK; every other method, including
                            // unrecognised ones, becomes TRF.
                            if (paymentMethod != "CHK")
                            {
                                docPaymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                docPaymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }

                            // PmtTpInf is filled only for SEPA, TRFI and TRFD. For CHK or any
                            // other method it is still appended, but empty.
                            XmlElement docPaymentTypeInformation = sepaXmlDoc.CreateElement("PmtTpInf");
                            #region if SEPA

                            // For SEPA, Kanal URGP yields service level URGP, and any other Kanal
                            // yields SEPA.
                            if (paymentMethod == "SEPA")
                            {
                                XmlElement docServiceLevel = sepaXmlDoc.CreateElement("SvcLvl");

                                if (doc["Kanal"].InnerText != "URGP")
                                {
                                    docServiceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                }
                                else
                                {
                                    docServiceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }

                                docPaymentTypeInformation.AppendChild(docServiceLevel);
                            }

                            #endregion  

                            #region if TRFI
                            // TRFI differs from SEPA only in its fallback: a Kanal other than URGP
                            // gives NURG.
                            if (paymentMethod == "TRFI")
                            {
                                XmlElement docServiceLevel = sepaXmlDoc.CreateElement("SvcLvl");

                                if (doc["Kanal"].InnerText == "URGP")
                                {
                                    docServiceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                else
                                {
                                    docServiceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                }
                                docPaymentTypeInformation.AppendChild(docServiceLevel);
                            }
                            #endregion

                            #region if TRFD
                            // TRFD always uses service level NURG, and Kanal picks the local
                            // instrument instead: SDCL for URGP, ONCL for anything else.
                            if (paymentMethod == "TRFD")
                            {
                                XmlElement docServiceLevel = sepaXmlDoc.CreateElement("SvcLvl");

                                docServiceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                docPaymentTypeInformation.AppendChild(docServiceLevel);

                                // LclInstrm is added whenever the Kanal element exists; a missing
                                // Kanal throws on this line and is reported by the payment method
                                // handler.
                                if (doc["Kanal"].InnerText != null)
                                {
                                    XmlElement docLocalInstrumenttag = sepaXmlDoc.CreateElement("LclInstrm");

                                    if (doc["Kanal"].InnerText == "URGP")
                                    {
                                        docLocalInstrumenttag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                    }
                                    else
                                    {
                                        docLocalInstrumenttag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                    }

                                    docPaymentTypeInformation.AppendChild(docLocalInstrumenttag);
                                }
                            }
                            #endregion
                            docPaymentInformation.AppendChild(docPaymentTypeInformation);

                            //</PmtTpInf>
                            docPaymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(doc["Betalingsdato"].InnerText)));

                        }
                        catch (Exception ex2)
                        {
                            // Unlike the header handler, this one gets only the current Betaling
                            // node, not the whole input.
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex2, xDocument);
                            throw ex2;
                        }
                        try
                        {
                            #region <Dbtr>
                            // The debtor name comes from Firmanavn, and its postal address carries
                            // only the country from Afsenderlandekode.
                            XmlElement docDebtorTag = sepaXmlDoc.CreateElement("Dbtr");

                            docDebtorTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", doc["Firmanavn"].InnerText));
                            #endregion

                            #region <PstlAdr>
                            XmlElement docPostalAddress = sepaXmlDoc.CreateElement("PstlAdr");
                            docPostalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", doc["Afsenderlandekode"].InnerText));

                            docDebtorTag.AppendChild(docPostalAddress);
                            //</Dbtr>
                            #endregion

                            #region if Bankaftalenummer
                            if (doc["Bankaftalenummer"].InnerText != "")
                            {
                                // A non-empty Bankaftalenummer becomes the debtor's OrgId/Othr/Id
                                // with scheme BANK, placed after PstlAdr inside Dbtr. When it is
                                // empty, Dbtr has no Id.
                                XmlElement docIdTag = sepaXmlDoc.CreateElement("Id");
                                XmlElement docOrgTagId = sepaXmlDoc.CreateElement("OrgId");

                                docIdTag.AppendChild(docOrgTagId);
                                XmlElement docOtherTagId = sepaXmlDoc.CreateElement("Othr");

                                docOtherTagId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", doc["Bankaftalenummer"].InnerText));

                                XmlElement docSchemeNameTagId = sepaXmlDoc.CreateElement("SchmeNm");
                                docSchemeNameTagId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));

                                docOtherTagId.AppendChild(docSchemeNameTagId);

                                docOrgTagId.AppendChild(docOtherTagId);
                                docDebtorTag.AppendChild(docIdTag);

                            }
                            // Dbtr follows PmtMtd, PmtTpInf and ReqdExctnDt inside PmtInf.
                            docPaymentInformation.AppendChild(docDebtorTag);
                            #endregion
                        }
                        catch (Exception ex3)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex3, xDocument);
                            throw ex3;
                        }
                        try
                        {
                            #region <DbtrAcct>
                            XmlElement docDebtorAccountTag = sepaXmlDoc.CreateElement("DbtrAcct");

                            XmlElement docDebtorAccountIdTag = sepaXmlDoc.CreateElement("Id");
                            // Without an IBAN, the debtor account falls back to a BBAN made by
                            // joining register number and account number with no separator. For
                            // example, 1234 and 5678901 give Id 12345678901.
                            if (doc["Afsenderbankiban"].InnerText == "")
                            {
                                XmlElement docDebtorAccountOtherTag = sepaXmlDoc.CreateElement("Othr");
                                docDebtorAccountOtherTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", doc["Afsenderbankregnr"].InnerText + doc["Afsenderbankkontonr"].InnerText));
                                XmlElement docDebtorAccountSchemeNameTag = sepaXmlDoc.CreateElement("SchmeNm");
                                docDebtorAccountSchemeNameTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                docDebtorAccountOtherTag.AppendChild(docDebtorAccountSchemeNameTag);
                                docDebtorAccountIdTag.AppendChild(docDebtorAccountOtherTag);
                            }
                            else
                            {
                                docDebtorAccountIdTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", doc["Afsenderbankiban"].InnerText));
                            }

                            docDebtorAccountTag.AppendChild(docDebtorAccountIdTag);

                            // The account currency comes from Afsenderbankvaluta, independently of
                            // the currency on the amount below.
                            docDebtorAccountTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", doc["Afsenderbankvaluta"].InnerText));
                            docPaymentInformation.AppendChild(docDebtorAccountTag);
                            #endregion
                        }
                        catch (Exception ex4)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex4, xDocument);
                            throw ex4;
                        }
                        try
                        {
                            #region <DbtrAgt>
                            XmlElement docDebtorAgentTag = sepaXmlDoc.CreateElement("DbtrAgt");
                            XmlElement docDebtorAgentInstitutionsIdTag = sepaXmlDoc.CreateElement("FinInstnId");

                            // BIC is added only when Afsenderbankswift has text; otherwise DbtrAgt
                            // holds an empty FinInstnId.
                            if (!String.IsNullOrEmpty(doc["Afsenderbankswift"].InnerText))
                            {
                                docDebtorAgentInstitutionsIdTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", doc["Afsenderbankswift"].InnerText));
                            }
                            docDebtorAgentTag.AppendChild(docDebtorAgentInstitutionsIdTag);

                            docPaymentInformation.AppendChild(docDebtorAgentTag);
                            #endregion
                        }
                        catch (Exception ex5)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex5, xDocument);
                            throw ex5;
                        }
                        #region BEGIN TRANSACTION
                        // The transaction element is created here but joins PmtInf only at the end
                        // of the loop body, after ChrgBr, so the charge bearer comes before it.
                        XmlElement docTransfer = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        try
                        {
                            #region if Omkostningskode1
                            // ChrgBr belongs to PmtInf, not to the transaction, and follows
                            // DbtrAgt there; it is left out when Omkostningskode1 is empty.
                            if (doc["Omkostningskode1"].InnerText != "")
                            {
                                docPaymentInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", doc["Omkostningskode1"].InnerText));
                            }
                            #endregion
                            #region <PmtId>
                            // <PmtId>
                            XmlElement docPaymentId = sepaXmlDoc.CreateElement("PmtId");

                            // InstrId comes from Afsenderreference, while EndToEndId reuses the
                            // TekniskReference already written as PmtInfId.
                            docPaymentId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", doc["Afsenderreference"].InnerText));
                            docPaymentId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", doc["TekniskReference"].InnerText));
                            //</PmtId>
                            docTransfer.AppendChild(docPaymentId);
                            #endregion
                            #region <If ModvaerdivalutaKode Amt>
                            //<Amt>				
                            XmlElement docAmount = sepaXmlDoc.CreateElement("Amt");
                            // With no Modvaerdivalutakode, the amount is an InstdAmt in
                            // Valutakode. Otherwise it becomes EqvtAmt holding the same amount and
                            // currency plus CcyOfTrf. For example, Valutakode EUR with
                            // Modvaerdivalutakode SEK gives EqvtAmt/Amt with Ccy EUR and CcyOfTrf
                            // SEK.
                            if (doc["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement docInstructedAmount = sepaXmlDoc.CreateElement("InstdAmt");

                                // CommonTools.GetAmount turns Belob into the element text, and the
                                // currency goes on a Ccy attribute rather than a child element.
                                docInstructedAmount.InnerText = CommonTools.GetAmount(doc["Belob"].InnerText);
                                docInstructedAmount.SetAttribute("Ccy", doc["Valutakode"].InnerText);
                                docAmount.AppendChild(docInstructedAmount);
                                docTransfer.AppendChild(docAmount);
                            }
                            else
                            {
                                //<EqvtAmt>
                                XmlElement docEquivalentAmountTag = sepaXmlDoc.CreateElement("EqvtAmt");

                                XmlElement docAmountTag = sepaXmlDoc.CreateElement("Amt");
                                docAmountTag.InnerText = CommonTools.GetAmount(doc["Belob"].InnerText);
                                docAmountTag.SetAttribute("Ccy", doc["Valutakode"].InnerText);

                                docEquivalentAmountTag.AppendChild(docAmountTag);
                                docEquivalentAmountTag.AppendChild(
                                    CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", doc["Modvaerdivalutakode"].InnerText));

                                docAmount.AppendChild(docEquivalentAmountTag);
                                docTransfer.AppendChild(docAmount);
                            }
                            #endregion
                            #region <If Kurstype || kursaftalenummer>
                            // XchgRateInf is written only when Kurstype has text, so a
                            // Kursaftalenummer without a Kurstype is not emitted.
                            if (doc["Kurstype"].InnerText != "")
                            {
                                XmlElement docExchangeRateInformation = sepaXmlDoc.CreateElement("XchgRateInf");

                                if (doc["Kurstype"].InnerText != "")
                                {
                                    docExchangeRateInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", doc["Kurstype"].InnerText));
                                }
                                if (doc["Kursaftalenummer"].InnerText != "")
                                {
                                    docExchangeRateInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", doc["Kursaftalenummer"].InnerText));
                                }

                                docTransfer.AppendChild(docExchangeRateInformation);
                            }
                            #endregion
                            #region <If Paymentmethod = CHK>
                            // Cheques get ChqInstr with type BCHQ. Kanal CASH suppresses delivery
                            // method, forms code and print location; any other Kanal value is
                            // copied as the DlvryMtd code.
                            if (paymentMethod == "CHK")
                            {
                                XmlElement docChequeInstructions = sepaXmlDoc.CreateElement("ChqInstr");

                                docChequeInstructions.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                                if (doc["Kanal"].InnerText != "CASH")
                                {
                                    XmlElement docDeliveryMethod = sepaXmlDoc.CreateElement("DlvryMtd");
                                    docDeliveryMethod.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", doc["Kanal"].InnerText));
                                    docChequeInstructions.AppendChild(docDeliveryMethod);

                                    if (doc["Kanal2"].InnerText != "")
                                    {
                                        docChequeInstructions.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", doc["Kanal2"].InnerText));
                                    }
                                    // PrtLctn is filled from the sender's register number only for
                                    // PUDB delivery when the sender bank's country code is DK.
                                    if (doc["Kanal"].InnerText == "PUDB" && doc["Afsenderbanklandekode"].InnerText == "DK")
                                    {
                                        docChequeInstructions.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", doc["Afsenderbankregnr"].InnerText));
                                    }

                                }
                                docTransfer.AppendChild(docChequeInstructions);

                            }
                            #endregion
                        }
                        catch (Exception ex6)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex6, xDocument);
                            throw ex6;
                        }
                        try
                        {
                            #region if paymentmethod != CHK
                            // Cheques carry neither a creditor agent nor a creditor account; this
                            // block and the CdtrAcct block both skip CHK.
                            if (paymentMethod != "CHK")
                            {
                                #region <CdtrAgt>
                                XmlElement docCreditorAgenttag = sepaXmlDoc.CreateElement("CdtrAgt");
                                XmlElement docCreditorAgentInstitutionIdTag = sepaXmlDoc.CreateElement("FinInstnId");

                                // A BIC takes precedence. A clearing-system member id is used only
                                // when there is no BIC but Modtagerbanknummer has text, with
                                // Modtagerbankkode as the system code. With neither, FinInstnId
                                // holds at most the postal address.
                                if (doc["Modtagerbankswift"].InnerText != "")
                                {
                                    docCreditorAgentInstitutionIdTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", doc["Modtagerbankswift"].InnerText));
                                }

                                else if (doc["Modtagerbanknummer"].InnerText != "")
                                {
                                    XmlElement docClearingSystemMemberIdTag = sepaXmlDoc.CreateElement("ClrSysMmbId");

                                    XmlElement docClearingSystemIdTag = sepaXmlDoc.CreateElement("ClrSysId");
                                    docClearingSystemIdTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", doc["Modtagerbankkode"].InnerText));

                                    docClearingSystemMemberIdTag.AppendChild(docClearingSystemIdTag);
                                    docClearingSystemMemberIdTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", doc["Modtagerbanknummer"].InnerText));

                                    docCreditorAgentInstitutionIdTag.AppendChild(docClearingSystemMemberIdTag);
                                }
                                //if the creditors country isn't domestic add post address with the country

                                if (paymentMethod != "TRFD" && doc["Modtagerbanklandekode"].InnerText != null && doc["Modtagerbanklandekode"].InnerText != "")
                                {
                                    // The creditor agent's country is added for every non-cheque
                                    // method except TRFD, whenever Modtagerbanklandekode has text.
                                    XmlElement docPostalAddressTagca = sepaXmlDoc.CreateElement("PstlAdr");
                                    docPostalAddressTagca.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", doc["Modtagerbanklandekode"].InnerText));

                                    docCreditorAgentInstitutionIdTag.AppendChild(docPostalAddressTagca);
                                }
                                docCreditorAgenttag.AppendChild(docCreditorAgentInstitutionIdTag);

                                docTransfer.AppendChild(docCreditorAgenttag);
                                #endregion
                            }
                            #endregion
                        }
                        catch (Exception ex7)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex7, xDocument);
                            throw ex7;
                        }
                        try
                        {
                            #region <Cdtr>
                            //<Cdtr>
                            XmlElement docCreditorTag = sepaXmlDoc.CreateElement("Cdtr");
                            // The creditor name is always written, but TRFD and TRFI creditors get
                            // no postal address.
                            docCreditorTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", doc["Modtagernavn"].InnerText));
                            if (paymentMethod != "TRFD" && paymentMethod != "TRFI")
                            {
                                XmlElement docPostalAddressTag = sepaXmlDoc.CreateElement("PstlAdr");
                                // Ctry needs non-empty text, but AdrLine is written whenever
                                // Modtageradresse exists, even if it is empty. With both absent,
                                // PstlAdr is appended empty.
                                if (doc["Modtagerlandekode"] != null && !string.IsNullOrEmpty(doc["Modtagerlandekode"].InnerText))
                                    docPostalAddressTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", doc["Modtagerlandekode"].InnerText));
                                if (doc["Modtageradresse"] != null)
                                    docPostalAddressTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", doc["Modtageradresse"].InnerText));
                                docCreditorTag.AppendChild(docPostalAddressTag);
                            }
                            docTransfer.AppendChild(docCreditorTag);

                            #endregion
                        }
                        catch (Exception ex8)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex8, xDocument);
                            throw ex8;
                        }
                        try
                        {
                            #region <CdtrAcct>
                            // The creditor account follows the same rule as the debtor account:
                            // IBAN when present, otherwise a BBAN from register plus account
                            // number. Unlike the debtor account, it carries no currency.
                            if (paymentMethod != "CHK")
                            {
                                XmlElement docCreditorAccountTag = sepaXmlDoc.CreateElement("CdtrAcct");

                                XmlElement docCreditorAccountIdTag = sepaXmlDoc.CreateElement("Id");
                                //If modtagerbankiban <> ""
                                if (doc["ModtagerbankIBAN"].InnerText != "")
                                {
                                    docCreditorAccountIdTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", doc["ModtagerbankIBAN"].InnerText));
                                }
                                else
                                {
                                    XmlElement docOtherTag = sepaXmlDoc.CreateElement("Othr");
                                    docOtherTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", doc["Modtagerbankregnr"].InnerText + doc["Modtagerbankkontonr"].InnerText));

                                    docCreditorAccountIdTag.AppendChild(docOtherTag);

                                    XmlElement docScemeNameTag = sepaXmlDoc.CreateElement("SchmeNm");
                                    docScemeNameTag.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                    docOtherTag.AppendChild(docScemeNameTag);
                                }

                                docCreditorAccountTag.AppendChild(docCreditorAccountIdTag);

                                docTransfer.AppendChild(docCreditorAccountTag);
                            }
                            #endregion
                        }
                        catch (Exception ex9)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex9, xDocument);
                            throw ex9;
                        }
                        try
                        {
                            #region <IF>
                            // A non-empty Modtagerreference is sent as a proprietary Purp code.
                            if (doc["Modtagerreference"].InnerText != "")
                            {
                                XmlElement docPurpose = sepaXmlDoc.CreateElement("Purp");
                                docPurpose.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", doc["Modtagerreference"].InnerText));
                                docTransfer.AppendChild(docPurpose);
                            }
                            #endregion

                            XmlElement docRemittance = sepaXmlDoc.CreateElement("RmtInf");
                            // Advisering must exist, and only its direct Tekst children are read;
                            // a missing Advisering throws here and is reported by the remittance
                            // handler.
                            docRemittances = doc["Advisering"].SelectNodes("Tekst");

                            #region <Ustrd>
                            if (docRemittances.Count > 0)
                            {
                                string unstructured = "";
                                // Lines are joined with no separator. For example, Tekst values
                                // "Inv 1" and "02" give Ustrd "Inv 102".
                                foreach (XmlNode docRemittance1 in docRemittances)
                                {
                                    unstructured += docRemittance1.InnerText;
                                }
                                docRemittance.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", unstructured));
                            }
                            #endregion

                            // RmtInf is appended only when it received Ustrd, so payments without
                            // Tekst lines carry no remittance element.
                            if (docRemittance.HasChildNodes)
                            {
                                docTransfer.AppendChild(docRemittance);
                            }
                            // The finished transaction closes this PmtInf, which is then appended
                            // after the earlier payments.
                            docPaymentInformation.AppendChild(docTransfer);
                            docInitiateCustomerCreditTransfer.AppendChild(docPaymentInformation);
                            // Appending the same CstmrCdtTrfInitn on every pass is harmless,
                            // because AppendChild first removes a node already in the tree, so
                            // root keeps one child.
                            root.AppendChild(docInitiateCustomerCreditTransfer);
                        }
                        catch (Exception ex10)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex10, xDocument);
                            throw ex10;
                        }
                        #endregion
                        #endregion

                        // End time for this payment's log entry.
                        lastQueryDate2 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");


                        // Adds this payment's entry with its Betaling node as data; it is recorded
                        // only after every section of the payment succeeded.
                        lastQuery = DBConnection.GenerateColumnValuesForTransactionLog(lastQuery, systemMessageId, EnumTransactionType.Main(TransactionType.Payment),
                            usedChannel, lastQueryDate, lastQueryDate2, xDocument);

                        // Both times are cleared so the next payment takes fresh values.
                        lastQueryDate2 = "";
                        lastQueryDate = "";

                    }
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // The header and payment entries run in one call, after every payment
                    // converted and the document was reloaded; a failure anywhere earlier leaves
                    // the log unwritten.
                    DBConnection.ExecuteTransactionFromString(lastQuery);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            // Returns true whether or not any payments were found; failures surface only as
            // exceptions.
            return true;
        }

        /// <summary>
        /// Loads a fixed version string into the caller's document, replacing its content;
        /// resultXml must already be an instance, since LoadXml is called on it.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }

        #endregion
    }
}
