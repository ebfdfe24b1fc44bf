/*
 * Turns an internal payment XML, whose root holds a GrpHdr element and Betaling payment elements,
 * into an ISO 20022 pain.001.001.03 credit transfer document, and is exported through MEF as an
 * IXmlConverter for the "ISO-OPFI" channel. ConvertPayment first builds the group header from the
 * root's GrpHdr and its first Betaling child. It then builds one PmtInf per Betaling in a fixed
 * sequence of steps: payment type, debtor, debtor account, debtor agent, transaction details,
 * creditor agent, creditor, creditor account and remittance. Each step has its own try/catch that
 * reports the failing payment through a matching CustomExceptionHandler method and then rethrows,
 * so one bad payment aborts the whole file. Transaction-log rows for the header and for each
 * payment build up in one string, which DBConnection runs only after every payment has converted
 * and the document has been reparsed. Version returns a fixed version document, and
 * ConvertAccountStatement always throws NotSupportedException.
 */
using QUAMEREN;
using System;
using System.Data;
using System.Xml;
using System.ComponentModel.Composition;
using System.Security.Cryptography.X509Certificates;
using System.Net.Mail;
using System.Data.Common;
using System.Data.SqlClient;

namespace QUAMEREN
{
    // The MEF Export attribute lets a composition container find this class as an IXmlConverter,
    // and the "Channel" metadata value "ISO-OPFI" lets a host pick this converter out from others.
    // Description and Bank metadata entries are also attached.
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "ISO-OPFI")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]

    #region Class: SEPAConverter
    public class OPFinancialISO20022Converter : IXmlConverter
    {
        #region Method: Version
        /// <summary>
        /// Version
        /// </summary>
        /// <returns></returns>
        public bool Version(ref XmlDocument resultXml)
        {

            // LoadXml replaces the content of the document the caller passed in, so resultXml must
            // already be an XmlDocument instance; a null argument throws before anything is
            // written.
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            // The only failure path is LoadXml throwing, so callers always see true when the
            // method returns.
            return true;
        }
        #endregion

        #region Method: ConvertPayment
        /// <summary>
        /// Convert Payment
        /// </summary>
        /// <param name="paymentXml"></param>
        /// <param name="sepaXmlDoc"></param>
        /// <returns></returns>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            // Holds every Betaling element found anywhere under the input root, in document order;
            // its count becomes NbOfTxs and each entry produces one PmtInf block.
            XmlNodeList batchNodes;
            XmlNode paymentNode;
            // The group header and the first Betaling are read as direct children of this element
            // through the indexer, so GrpHdr must sit directly under the root or the header step
            // throws a NullReferenceException.
            XmlNode rootNode = paymentXml.DocumentElement;


            // GetElementsByTagName searches all descendants, not only direct children of the root.
            batchNodes = paymentXml.GetElementsByTagName("Betaling");

            // When there are no Betaling elements, sepaXmlDoc keeps whatever the caller passed in,
            // nothing is logged, and the method still returns true.
            if (batchNodes.Count > 0)
            {
                // A new document replaces the caller's reference, so the caller's variable points
                // to this object once the method returns.
                sepaXmlDoc = new XmlDocument();
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                // This also governs the LoadXml reparse at the end and any later Save, so the text
                // is kept as built and not reformatted.
                sepaXmlDoc.PreserveWhitespace = true;
                // The root is created without a namespace, and xmlns is set as a plain attribute.
                // Until the reparse at the end, every element built here is in no namespace in
                // memory, even though the serialized text declares pain.001.001.03.
                XmlElement root = sepaXmlDoc.CreateElement("Document");
                root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                root.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(root);

                // Accumulates transaction-log column values. Each call to
                // GenerateColumnValuesForTransactionLog receives the current string and returns
                // the extended one, which is sent to the database once at the end.
                string InsertString = "";
                
                // Despite its name, this is stamped when each payment starts and is passed as that
                // payment's start time to the log call after the loop body.
                string EndTime = "";
                string quamerenIdHeader = "";
                // Used only as the log key. If MsgId is missing or empty, the log gets a fixed
                // placeholder text, while the output MsgId instead falls back to a generated id.
                string xmlMsgId = rootNode["GrpHdr"]["MsgId"] != null && rootNode["GrpHdr"]["MsgId"].InnerText != "" ? rootNode["GrpHdr"]["MsgId"].InnerText : "No message id available";



                // A single CstmrCdtTrfInitn element holds the group header followed by every
                // PmtInf block.
                XmlElement cstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                try
                {
                    // If any header step fails, the group-header handler receives the whole input
                    // document and the exception is rethrown, so no payment is processed.
                    try
                    {
                        // Logging to database, header level
                        string StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        XmlElement grpHdr = sepaXmlDoc.CreateElement("GrpHdr");
                        // Copies the input MsgId when it is present and non-empty; otherwise
                        // CommonTools.GetMsgid supplies one, so the output always has a MsgId.
                        if (rootNode["GrpHdr"]["MsgId"] != null && rootNode["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", rootNode["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        // CreDtTm is the conversion time from CommonTools.GetDateTime, not a time
                        // taken from the input.
                        grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        // The authorisation code is taken only from the first Betaling and applies
                        // to the whole file. If the root has no direct Betaling child, this line
                        // throws and the group-header handler reports it.
                        if (rootNode["Betaling"]["Statusniveau"] != null && rootNode["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement authstn = sepaXmlDoc.CreateElement("Authstn");
                            authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", rootNode["Betaling"]["Statusniveau"].InnerText));
                            grpHdr.AppendChild(authstn);
                        }
                        // One transaction per Betaling, so an input with 3 Betaling elements gives
                        // NbOfTxs "3".
                        grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", batchNodes.Count.ToString()));
                        // InitgPty is always appended, even when neither a name nor an id is
                        // supplied.
                        XmlElement initgPty = sepaXmlDoc.CreateElement("InitgPty");
                        if (rootNode["GrpHdr"]["InitgPtyNm"] != null && rootNode["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            initgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", rootNode["GrpHdr"]["InitgPtyNm"].InnerText));
                        }
                        // Builds the initiating party id as Id/OrgId/Othr with the value in
                        // Othr/Id and scheme code BANK.
                        if (rootNode["GrpHdr"]["InitgPtyId"] != null && rootNode["GrpHdr"]["InitgPtyId"].InnerText != "")
                        {
                            XmlElement id = sepaXmlDoc.CreateElement("Id");
                            initgPty.AppendChild(id);
                            XmlElement orgId = sepaXmlDoc.CreateElement("OrgId");
                            id.AppendChild(orgId);
                            XmlElement initgPtyOthr = sepaXmlDoc.CreateElement("Othr");
                            initgPtyOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", rootNode["GrpHdr"]["InitgPtyId"].InnerText));
                            orgId.AppendChild(initgPtyOthr);
                            XmlElement initgPtySchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            initgPtySchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                            initgPtyOthr.AppendChild(initgPtySchmeNm);
                        }
                        grpHdr.AppendChild(initgPty);
                        cstmrCdtTrfInitn.AppendChild(grpHdr);

                        // Logging to database, header level
                        string EndTime1 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // Copies the first payment's Betalingsmetode into quamerenIdHeader when it
                        // is non-empty.
                        if (rootNode["Betaling"]["Betalingsmetode"].InnerText != "" && rootNode["Betaling"]["Betalingsmetode"] != null)
                        {
                            quamerenIdHeader = rootNode["Betaling"]["Betalingsmetode"].InnerText;
                        }

                        // Adds the header log row, using the header's start and end timestamps and
                        // the whole root node as its source.
                        InsertString = DBConnection.GenerateColumnValuesForTransactionLog(InsertString, xmlMsgId, EnumTransactionType.Main(TransactionType.Header), usedChannel, StartTime, EndTime1, rootNode);

                    }

                    catch (Exception ex)
                    {
                        // Exception handler
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, paymentXml);
                        throw ex;
                    }

                    // Each Betaling yields exactly one PmtInf containing one CdtTrfTxInf, so
                    // PmtInf and transaction counts always match.
                    foreach (XmlNode batchNode in batchNodes)
                    {

                        // Read outside every step's try block. A Betaling without a
                        // Betalingsmetode child throws here and reaches the outer catch without
                        // passing through any step handler. The value then drives the PmtMtd,
                        // service level, cheque, creditor agent and creditor account branches.
                        string paymentMethod = batchNode.SelectSingleNode("Betalingsmetode").InnerText;

                        paymentNode = batchNode;

                        // Logging to database, payment level
                        EndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        XmlElement pmtInf = sepaXmlDoc.CreateElement("PmtInf");
                        try
                        {
                            // TekniskReference is used both as PmtInfId and as the EndToEndId.
                            pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", paymentNode["TekniskReference"].InnerText));
                            // Only "CHK" gives PmtMtd CHK. Every other value, including SEPA,
                            // TRFI, TRFD and unrecognised methods, gives TRF.
                            if (paymentMethod != "CHK")
                            {
                                pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }
                            // PmtTpInf is appended even when empty, for example for CHK or any
                            // method other than SEPA, TRFI or TRFD.
                            XmlElement pmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                            // For SEPA, Kanal "URGP" gives service level URGP and any other Kanal
                            // gives SEPA.
                            if (paymentMethod == "SEPA")
                            {
                                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                if (paymentNode["Kanal"].InnerText != "URGP")
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                }
                                else
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                pmtTpInf.AppendChild(svcLvl);
                            }
                            // For TRFI, Kanal "URGP" gives URGP and anything else gives NURG.
                            if (paymentMethod == "TRFI")
                            {
                                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                if (paymentNode["Kanal"].InnerText == "URGP")
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                else
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                pmtTpInf.AppendChild(svcLvl);
                            }
                            // For TRFD, the service level is always NURG, and the urgency moves
                            // into the local instrument instead.
                            if (paymentMethod == "TRFD")
                            {
                                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                pmtTpInf.AppendChild(svcLvl);
                                if (paymentNode["Kanal"].InnerText != null)
                                {
                                    XmlElement lclInstr = sepaXmlDoc.CreateElement("LclInstrm");
                                    // Kanal "URGP" maps to local instrument SDCL and any other
                                    // value to ONCL; for example, a TRFD payment with Kanal "URGP"
                                    // gets SvcLvl NURG plus LclInstrm SDCL.
                                    if (paymentNode["Kanal"].InnerText == "URGP")
                                        lclInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                    else
                                        lclInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                    pmtTpInf.AppendChild(lclInstr);
                                }
                            }
                            pmtInf.AppendChild(pmtTpInf);
                            // Betalingsdato is reformatted by CommonTools.FormatDate into the
                            // execution date. A missing element throws and is reported by the
                            // payment-method handler.
                            pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(paymentNode["Betalingsdato"].InnerText)));
                        }
                        catch (Exception ex)
                        {
                            // Exception handler
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, batchNode);
                            throw ex;
                        }

                        #region Step: Debtor
                        // Every Betaling child read in this and the following steps must exist,
                        // because reading InnerText on a missing element throws. The step's
                        // handler then reports it against this Betaling.
                        try
                        {
                            XmlElement debtor = sepaXmlDoc.CreateElement("Dbtr");
                            // The debtor name comes from Firmanavn, and the postal address carries
                            // only the sender country code.
                            debtor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentNode["Firmanavn"].InnerText));
                            XmlElement debtorAddress = sepaXmlDoc.CreateElement("PstlAdr");
                            debtorAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Afsenderlandekode"].InnerText));
                            debtor.AppendChild(debtorAddress);
                            // Dbtr/Id is appended after PstlAdr because pain.001 fixes the party
                            // element order as Nm, PstlAdr, Id; appending it earlier would fail
                            // schema validation.
                            if (paymentNode["Bankaftalenummer"].InnerText != "")
                            {
                                XmlElement id = sepaXmlDoc.CreateElement("Id");
                                XmlElement orgId = sepaXmlDoc.CreateElement("OrgId");
                                XmlElement othr = sepaXmlDoc.CreateElement("Othr");
                                id.AppendChild(orgId);
                                othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Bankaftalenummer"].InnerText));
                                XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                                othr.AppendChild(schmeNm);
                                orgId.AppendChild(othr);
                                debtor.AppendChild(id);
                            }

                            pmtInf.AppendChild(debtor);
                        }
                        catch (Exception ex)
                        {

                            // Exception handler
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, batchNode);
                            throw ex;
                        }

                        #endregion

                        #region Step: DebtorAccount

                        try
                        {
                            XmlElement debtorAccount = sepaXmlDoc.CreateElement("DbtrAcct");
                            XmlElement debtorAccountId = sepaXmlDoc.CreateElement("Id");
                            // Without a sender IBAN, the account is sent as a BBAN built by
                            // joining the registration number and account number; for example,
                            // "1234" and "0001234567" give "12340001234567".
                            if (paymentNode["Afsenderbankiban"].InnerText == "")
                            {
                                XmlElement debtorAccountDk = sepaXmlDoc.CreateElement("Othr");
                                debtorAccountDk.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Afsenderbankregnr"].InnerText + paymentNode["Afsenderbankkontonr"].InnerText));
                                XmlElement iTypeDk = sepaXmlDoc.CreateElement("SchmeNm");
                                iTypeDk.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                debtorAccountDk.AppendChild(iTypeDk);
                                debtorAccountId.AppendChild(debtorAccountDk);
                            }
                            else
                            {
                                debtorAccountId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentNode["Afsenderbankiban"].InnerText));
                            }
                            debtorAccount.AppendChild(debtorAccountId);
                            // The account currency follows Id, as the DbtrAcct sequence requires.
                            debtorAccount.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", paymentNode["Afsenderbankvaluta"].InnerText));
                            pmtInf.AppendChild(debtorAccount);
                        }
                        catch (Exception ex)
                        {
                            // Exception handler
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, batchNode);
                            throw ex;
                        }

                        #endregion

                        #region Step: DebtorAgent
                        try
                        {
                            XmlElement debtorAgent = sepaXmlDoc.CreateElement("DbtrAgt");
                            XmlElement debtorFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                            // The BIC is added only when the sender bank SWIFT code is non-empty.
                            if (!string.IsNullOrEmpty(paymentNode["Afsenderbankswift"].InnerText))
                            {
                                debtorFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentNode["Afsenderbankswift"].InnerText));
                            }

                            XmlElement debtorAgentAddress = sepaXmlDoc.CreateElement("PstlAdr");

                            // The debtor bank's country code is written as an AdrLine rather than
                            // a Ctry element. PstlAdr is always added, so FinInstnId is never
                            // empty.
                            debtorAgentAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentNode["Afsenderbanklandekode"].InnerText));
                            debtorFinInstnId.AppendChild(debtorAgentAddress);
                            debtorAgent.AppendChild(debtorFinInstnId);
                            pmtInf.AppendChild(debtorAgent);
                            
                        }
                        catch (Exception ex)
                        {
                            // Exception handler
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, batchNode);
                            throw ex;
                        }

                        #endregion

                        #region Step: CreditTransferTransactionInformation

                        // Created before the try block so that the later steps can keep appending
                        // to the same transaction element.
                        XmlElement cdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        try
                        {
                            // ChrgBr is appended to PmtInf at this point, after DbtrAgt and before
                            // CdtTrfTxInf is attached, which is where pain.001 places the
                            // payment-level charge bearer.
                            if (paymentNode["Omkostningskode1"].InnerText != "")
                            {
                                pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", paymentNode["Omkostningskode1"].InnerText));

                            }

                            XmlElement paymentIdentification = sepaXmlDoc.CreateElement("PmtId");
                            // The sender reference becomes InstrId, and the technical reference is
                            // repeated as EndToEndId.
                            paymentIdentification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", paymentNode["Afsenderreference"].InnerText));
                            paymentIdentification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", paymentNode["TekniskReference"].InnerText));

                            cdtTrfTxInf.AppendChild(paymentIdentification);

                            XmlElement amount = sepaXmlDoc.CreateElement("Amt");

                            // Without a counter-value currency, the amount is an InstdAmt in
                            // Valutakode. Otherwise it becomes an EqvtAmt: for example, Valutakode
                            // DKK with Modvaerdivalutakode EUR gives Amt Ccy="DKK" with CcyOfTrf
                            // EUR. Amounts are formatted by CommonTools.GetAmount in both cases.
                            if (paymentNode["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement amountInstructed = sepaXmlDoc.CreateElement("InstdAmt");
                                amountInstructed.InnerText = CommonTools.GetAmount(paymentNode["Belob"].InnerText);
                                amountInstructed.SetAttribute("Ccy", paymentNode["Valutakode"].InnerText);
                                amount.AppendChild(amountInstructed);
                                cdtTrfTxInf.AppendChild(amount);
                            }
                            else
                            {
                                XmlElement amountEquivalent = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement amountRow1 = sepaXmlDoc.CreateElement("Amt");
                                amountRow1.InnerText = CommonTools.GetAmount(paymentNode["Belob"].InnerText);
                                amountRow1.SetAttribute("Ccy", paymentNode["Valutakode"].InnerText);
                                amountEquivalent.AppendChild(amountRow1);
                                amountEquivalent.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", paymentNode["Modvaerdivalutakode"].InnerText));
                                amount.AppendChild(amountEquivalent);
                                cdtTrfTxInf.AppendChild(amount);
                            }
                            // Exchange rate information is added only when a rate type is given.
                            // The contract id is included only when a rate agreement number is
                            // also present.
                            if (paymentNode["Kurstype"].InnerText != "")
                            {
                                XmlElement chrg = sepaXmlDoc.CreateElement("XchgRateInf");

                                if (paymentNode["Kurstype"].InnerText != "")
                                {
                                    chrg.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", paymentNode["Kurstype"].InnerText));
                                }
                                if (paymentNode["Kursaftalenummer"].InnerText != "")
                                {

                                    chrg.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", paymentNode["Kursaftalenummer"].InnerText));
                                }


                                cdtTrfTxInf.AppendChild(chrg);
                            }

                            // Cheques get ChqInstr with type BCHQ. Kanal "CASH" adds no delivery
                            // method, and any other Kanal value is used directly as the DlvryMtd
                            // code.
                            if (paymentMethod == "CHK")
                            {
                                XmlElement chq = sepaXmlDoc.CreateElement("ChqInstr");
                                chq.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                                if (paymentNode["Kanal"].InnerText != "CASH")
                                {
                                    XmlElement delivery = sepaXmlDoc.CreateElement("DlvryMtd");
                                    delivery.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentNode["Kanal"].InnerText));
                                    chq.AppendChild(delivery);

                                    // A print location is added only for PUDB delivery when the
                                    // debtor bank country is "DK", and it is filled with the
                                    // sender bank registration number.
                                    if (paymentNode["Kanal"].InnerText == "PUDB" && paymentNode["Afsenderbanklandekode"].InnerText == "DK")

                                    {
                                        chq.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", paymentNode["Afsenderbankregnr"].InnerText));
                                    }
                                }
                                cdtTrfTxInf.AppendChild(chq);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exception handler
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, batchNode);
                            throw ex;
                        }

                        

                        #region Step: CreditOrganisationAgent
                        // Cheque payments get no creditor agent, because cheques are not routed to
                        // a receiving bank account.
                        try
                        {
                            if (paymentMethod != "CHK")
                            {
                                XmlElement creditorAgent = sepaXmlDoc.CreateElement("CdtrAgt");
                                XmlElement creditorFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                                // A BIC takes precedence. Without one, a clearing-system member id
                                // is built from Modtagerbankkode and Modtagerbanknummer. With
                                // neither, FinInstnId stays empty.
                                if (paymentNode["Modtagerbankswift"].InnerText != "")
                                {
                                    creditorFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentNode["Modtagerbankswift"].InnerText));
                                }
                                else if (paymentNode["Modtagerbanknummer"].InnerText != "")
                                {
                                    XmlElement FIClearingSystemMemberIdentification = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                    XmlElement FIClearingSystemIdentification = sepaXmlDoc.CreateElement("ClrSysId");
                                    FIClearingSystemIdentification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentNode["Modtagerbankkode"].InnerText));
                                    FIClearingSystemMemberIdentification.AppendChild(FIClearingSystemIdentification);
                                    FIClearingSystemMemberIdentification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", paymentNode["Modtagerbanknummer"].InnerText));
                                    creditorFinInstnId.AppendChild(FIClearingSystemMemberIdentification);
                                }
                                // TRFD: no Ctry element on the creditor agent address.
                                if (paymentMethod != "TRFD")
                                {
                                    // The address is attached only when it received a Ctry
                                    // element, so an empty PstlAdr is never written.
                                    XmlElement creditorAgentAddress = sepaXmlDoc.CreateElement("PstlAdr");
                                    if (!string.IsNullOrEmpty(paymentNode["Modtagerbanklandekode"].InnerText))
                                    {
                                        creditorAgentAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerbanklandekode"].InnerText));
                                    }

                                    if (creditorAgentAddress.HasChildNodes)
                                    {
                                        creditorFinInstnId.AppendChild(creditorAgentAddress);
                                    }
                                }
                                // Empty wrappers are dropped. For example, a TRFD payment with no
                                // BIC and no bank number produces no CdtrAgt at all.
                                if (creditorFinInstnId.HasChildNodes)
                                {
                                    creditorAgent.AppendChild(creditorFinInstnId);
                                }
                                if (creditorAgent.HasChildNodes)
                                {
                                    cdtTrfTxInf.AppendChild(creditorAgent);
                                }
                            }
                                
                        }
                        catch (Exception ex)
                        {
                            // Exception handler
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, batchNode);
                            throw ex;
                        }
                        #endregion

                        #region Step: CreditOrganisation
                        // The creditor is written for every payment method, cheques included.
                        try
                        {
                            XmlElement creditor = sepaXmlDoc.CreateElement("Cdtr");
                            creditor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentNode["Modtagernavn"].InnerText));
                            XmlElement creditorAddress = sepaXmlDoc.CreateElement("PstlAdr");

                            // Country should always be added as it is required when printing the cheque.
                            if (paymentNode["Modtagerlandekode"] != null && !string.IsNullOrEmpty(paymentNode["Modtagerlandekode"].InnerText))
                            {
                                creditorAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerlandekode"].InnerText));
                            }

                            // The street line is added whenever the Modtageradresse element
                            // exists, even if empty, while postcode and city are added only when
                            // non-empty. This gives up to three AdrLine elements after Ctry, and
                            // PstlAdr is always attached.
                            if (paymentNode["Modtageradresse"] != null)
                            {
                                creditorAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentNode["Modtageradresse"].InnerText));
                            }
                            if (paymentNode["Modtagerpostnr"] != null && !string.IsNullOrEmpty(paymentNode["Modtagerpostnr"].InnerText))
                            {
                                creditorAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentNode["Modtagerpostnr"].InnerText));
                            }
                            if (paymentNode["Modtagerby"] != null && !string.IsNullOrEmpty(paymentNode["Modtagerby"].InnerText))
                            {
                                creditorAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentNode["Modtagerby"].InnerText));
                            }

                            creditor.AppendChild(creditorAddress);                           
                            cdtTrfTxInf.AppendChild(creditor);
                        }
                        catch (Exception ex)
                        {
                            // Exception handler
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, batchNode);
                            throw ex;
                        }
                        #endregion

                        #region Step: CreditorAccount
                        // Cheques carry no creditor account. Other methods use the IBAN when
                        // present and otherwise a BBAN joined from registration and account
                        // number, as on the debtor side.
                        try
                        {
                            if (paymentMethod != "CHK")
                            {
                                XmlElement creditorAccount = sepaXmlDoc.CreateElement("CdtrAcct");
                                XmlElement creditorAccountID = sepaXmlDoc.CreateElement("Id");
                                if (paymentNode["ModtagerbankIBAN"].InnerText != "")
                                {
                                    creditorAccountID.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentNode["ModtagerbankIBAN"].InnerText));
                                }
                                else
                                {
                                    XmlElement altId = sepaXmlDoc.CreateElement("Othr");
                                    altId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Modtagerbankregnr"].InnerText + paymentNode["Modtagerbankkontonr"].InnerText));
                                    creditorAccountID.AppendChild(altId);
                                    XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                    altId.AppendChild(schmeNm);

                                }
                                creditorAccount.AppendChild(creditorAccountID);
                                cdtTrfTxInf.AppendChild(creditorAccount);
                            }

                        }
                        catch (Exception ex)
                        {
                            // Exception handler
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, batchNode);
                            throw ex;
                        }
                        #endregion

                        #region Step: RemittanceInformation
                        try
                        {

                            // The receiver reference goes into Purp/Prtry, placed before RmtInf as
                            // the CdtTrfTxInf sequence requires.
                            if (paymentNode["Modtagerreference"].InnerText != "")
                            {
                                XmlElement creditorReference = sepaXmlDoc.CreateElement("Purp");
                                creditorReference.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", paymentNode["Modtagerreference"].InnerText));
                                cdtTrfTxInf.AppendChild(creditorReference);
                            }
                            XmlElement remInfo = sepaXmlDoc.CreateElement("RmtInf");
                            // Advisering must exist on every Betaling, or this line throws. Its
                            // Tekst children are passed with the values 10 and 140 to
                            // CommonTools.BuildAdviceLines, which writes Ustrd elements into
                            // remInfo.
                            XmlNodeList advNodes = paymentNode["Advisering"].SelectNodes("Tekst");
                            if (advNodes.Count > 0)
                            {
                                CommonTools.BuildAdviceLines(10,140, "Ustrd", advNodes, ref remInfo, ref sepaXmlDoc);
                            }
                            // RmtInf is attached only if BuildAdviceLines produced at least one
                            // line.
                            if (remInfo.HasChildNodes)
                            {
                                cdtTrfTxInf.AppendChild(remInfo);
                            }
                            // Attaches the finished transaction and PmtInf. AppendChild on a node
                            // already in the tree moves it, so cstmrCdtTrfInitn stays the root's
                            // single child across iterations.
                            pmtInf.AppendChild(cdtTrfTxInf);
                            cstmrCdtTrfInitn.AppendChild(pmtInf);
                            root.AppendChild(cstmrCdtTrfInitn);
                        }
                        catch (Exception ex)
                        {
                            // Exception handler
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, batchNode);
                            throw ex;
                        }

                        #endregion
                        #endregion
                        // Logging to database, payment level
                        if (batchNode.SelectSingleNode("Betalingsmetode").InnerText != "" && batchNode.SelectSingleNode("Betalingsmetode") != null)
                        {
                            paymentMethod = batchNode.SelectSingleNode("Betalingsmetode").InnerText;
                        }

                        // Adds this payment's log row, timed from the stamp taken at the start of
                        // the payment to now, with the Betaling node as its source.
                        string EndTime1 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        InsertString = DBConnection.GenerateColumnValuesForTransactionLog(InsertString, xmlMsgId, EnumTransactionType.Main(TransactionType.Payment), usedChannel, EndTime, EndTime1, batchNode);
                        // Both stamps are cleared so the next payment starts with fresh timing.
                        EndTime1 = "";
                        EndTime = "";
                    }

                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // All log rows are written in one call, and only after every payment has
                    // converted. Any earlier exception means no rows are logged for the file.
                    DBConnection.ExecuteTransactionFromString(InsertString);
                }
                catch (Exception)
                {
                    // A bare throw keeps the original stack trace, and callers receive the
                    // exception rather than a false result.
                    throw;
                }
            }

            // Every non-throwing path returns true, including an input with no Betaling, so
            // failure is signalled only by exceptions.
            return true;
        }


        #endregion

        #region Method: ConvertAccountStatement
        /// <summary>
        /// Convert Account Statement
        /// </summary>
        /// <param name="accountStatement"></param>
        /// <param name="resultXml"></param>
        /// <returns></returns>
        public bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            // Account statements are not handled by this converter, and every call throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        #endregion
    }
    #endregion


}
