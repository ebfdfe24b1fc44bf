/*
 * Converts a payment XML, with a GrpHdr and one or more Betaling elements, into an ISO 20022
 * pain.001.001.03 credit transfer document, and answers version queries through the IXmlConverter
 * contract. ConvertPayment first builds the group header from GrpHdr and from the first Betaling.
 * It then walks every Betaling in document order and appends one PmtInf block for each, in schema
 * element order. Each section has its own try/catch, which passes the failing input to a matching
 * CustomExceptionHandler method before rethrowing. Timing rows for the header and for each payment
 * are built up in one string through DBConnection, and that string is executed only once the whole
 * document has been built and reparsed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace QUAMEREN
{
    /// <summary>
    /// MEF exports this class as an IXmlConverter with Channel metadata "ISO-DEUBDE", so an
    /// importer that filters converters on that metadata key can pick it out by this channel value.
    /// </summary>
    [Export(typeof(IXmlConverter)), ExportMetadata("Channel", @"ISO-DEUBDE"), ExportMetadata("Description", @""), ExportMetadata("Bank", @"")]
    public class BasicDeutcheBankISO20022Converter : IXmlConverter
    {
        public bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a pain.001.001.03 document with one PmtInf block per Betaling element. When the
        /// input has no Betaling, sepaXmlDoc is left as passed in and true is returned. Each
        /// section rethrows after its section-specific handler has run, and the outer catch
        /// rethrows it too.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList paymentNodes;
            XmlNode node;
            // The root must have a GrpHdr child, because the header lookups below index into
            // paymentXmlRoot["GrpHdr"] without a null check.
            XmlNode paymentXmlRoot = paymentXml.DocumentElement;

            // GetElementsByTagName matches Betaling elements at any depth. The header code below
            // reads paymentXmlRoot["Betaling"], which is only the first direct child with that
            // name.
            paymentNodes = paymentXml.GetElementsByTagName("Betaling");
            if (paymentNodes.Count > 0)
            {
                // A new document replaces the caller's reference only when there is at least one
                // payment; otherwise the ref argument is untouched.
                sepaXmlDoc = new XmlDocument();

                // Create the main document node
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                // The setting stays on the document, so it also applies to the LoadXml reparse
                // near the end, where whitespace-only text nodes are kept rather than dropped.
                sepaXmlDoc.PreserveWhitespace = true;

                XmlElement mainDocument = sepaXmlDoc.CreateElement("Document");

                mainDocument.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // The default namespace is set only as an attribute string. Elements created later
                // with CreateElement(name) carry no namespace URI in the DOM until the finished
                // document is read back below.
                mainDocument.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");

                sepaXmlDoc.AppendChild(mainDocument);

                // logSqlInsertValues gathers the transaction-log values across the header and
                // every payment. It is passed into each GenerateColumnValuesForTransactionLog call
                // and replaced by that call's return value.
                string logSqlInsertValues = "";
                // Despite its name, payment_logSqlInsertValues holds the end timestamp of the
                // current payment, and payTimestamp holds its start timestamp.
                string payment_logSqlInsertValues = "";
                string payTimestamp = "";
                // headerGuid keys the log rows. When the input MsgId is empty, the log gets this
                // fixed text while the output MsgId comes from CommonTools.GetMsgid(), so the two
                // differ.
                string headerGuid = paymentXmlRoot["GrpHdr"]["MsgId"] != null && paymentXmlRoot["GrpHdr"]["MsgId"].InnerText != "" ? paymentXmlRoot["GrpHdr"]["MsgId"].InnerText : "No message id available";

                // CstmrCdtTrfInitn receives the group header first and then each PmtInf. It is
                // attached to Document inside the payment loop.
                XmlElement custmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                // Create group header
                try
                {
                    // Create the group header node
                    try
                    {
                        // before_timestamp and afterTimestamp bracket the header build and are
                        // passed to the header log row.
                        string before_timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"); // Timestamp
                        XmlElement group_header = sepaXmlDoc.CreateElement("GrpHdr");
                        // When the input supplies a non-empty MsgId, it is copied; otherwise a
                        // generated id is used.
                        if (paymentXmlRoot["GrpHdr"]["MsgId"] != null && paymentXmlRoot["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            group_header.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", paymentXmlRoot["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            group_header.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }

                        group_header.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                        // Statusniveau is read from the first Betaling only and becomes one
                        // Authstn code for the whole group.
                        if (paymentXmlRoot["Betaling"]["Statusniveau"] != null && paymentXmlRoot["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement authtn;
                            authtn = sepaXmlDoc.CreateElement("Authstn");
                            authtn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentXmlRoot["Betaling"]["Statusniveau"].InnerText));
                            group_header.AppendChild(authtn);
                        }
                        // NbOfTxs counts every Betaling. For example, 3 payments give "3" here and
                        // three PmtInf blocks with NbOfTxs 1 each.
                        group_header.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", paymentNodes.Count.ToString()));

                        if (paymentXmlRoot["GrpHdr"]["CtrlSum"] != null && paymentXmlRoot["GrpHdr"]["CtrlSum"].InnerText != "")
                        {
                            // CtrlSum comes from the input header through GetAmount and is not
                            // summed from the individual Belob values.
                            group_header.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", CommonTools.GetAmount(paymentXmlRoot["GrpHdr"]["CtrlSum"].InnerText)));
                        }

                        XmlElement initgpty;
                        // InitgPty is appended to the header even when neither a name nor an id is
                        // present, in which case it stays empty.
                        initgpty = sepaXmlDoc.CreateElement("InitgPty");

                        if (paymentXmlRoot["GrpHdr"]["InitgPtyNm"] != null && paymentXmlRoot["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            initgpty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentXmlRoot["GrpHdr"]["InitgPtyNm"].InnerText));
                        }

                        if (paymentXmlRoot["GrpHdr"]["InitgPtyId"] != null && paymentXmlRoot["GrpHdr"]["InitgPtyId"].InnerText != "")
                        {
                            XmlElement id;
                            id = sepaXmlDoc.CreateElement("Id");
                            initgpty.AppendChild(id);
                            XmlElement orgid;
                            orgid = sepaXmlDoc.CreateElement("OrgId");
                            id.AppendChild(orgid);
                            XmlElement othr;
                            othr = sepaXmlDoc.CreateElement("Othr");
                            othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentXmlRoot["GrpHdr"]["InitgPtyId"].InnerText));
                            orgid.AppendChild(othr);
                            // The BANK scheme name is added only when the first Betaling has a
                            // non-empty Betalingsmetode other than TRFI, such as SEPA, TRFD or
                            // CHK, and only inside the InitgPtyId branch.
                            if (paymentXmlRoot["Betaling"]["Betalingsmetode"] != null && paymentXmlRoot["Betaling"]["Betalingsmetode"].InnerText != "" && paymentXmlRoot["Betaling"]["Betalingsmetode"].InnerText != "TRFI")
                            {
                                XmlElement schmenm;
                                schmenm = sepaXmlDoc.CreateElement("SchmeNm");
                                schmenm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                                othr.AppendChild(schmenm);
                            }
                        }
                        group_header.AppendChild(initgpty);
                        custmrCdtTrfInitn.AppendChild(group_header);

                        string afterTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"); // Timestamp
                        if (paymentXmlRoot["Betaling"]["Betalingsmetode"].InnerText != "" && paymentXmlRoot["Betaling"]["Betalingsmetode"] != null)
                        {
                            string payment_method = paymentXmlRoot["Betaling"]["Betalingsmetode"].InnerText;
                        }

                        // Adds the header row to the accumulated log values. This string is
                        // executed only after all payments have been converted.
                        logSqlInsertValues = DBConnection.GenerateColumnValuesForTransactionLog(logSqlInsertValues, headerGuid, EnumTransactionType.Main(TransactionType.Header), usedChannel, before_timestamp, afterTimestamp, paymentXmlRoot);
                    }
                    catch (Exception ex)
                    {
                        // Group-header failures pass the whole input document to their handler,
                        // while the payment sections below pass only the failing Betaling node.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, paymentXml);
                        throw ex;
                    }
                    // Create the payment nodes
                    foreach (XmlNode rootPayment in paymentNodes)
                    {

                        // Each payment has its own Betalingsmetode, and that value drives every
                        // branch in this loop. A missing element throws here, outside any section
                        // try, so only the outer catch sees it.
                        string payment_method = rootPayment.SelectSingleNode("Betalingsmetode").InnerText;

                        node = rootPayment;
                        // Start time of this payment, used for its log row after the PmtInf is
                        // complete.
                        payTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"); // Timestamp
                        node = rootPayment;
                        // Children are appended to PmtInf in the order the pain.001 schema
                        // requires: identification, method, counts, type, date, debtor, debtor
                        // account, debtor agent, charge bearer and then the transaction. Moving a
                        // section changes the output order.
                        XmlElement prmInf = sepaXmlDoc.CreateElement("PmtInf");
                        XmlElement cdtTrfDetail;

                        try
                        {
                            // TekniskReference serves as PmtInfId and, further down, as
                            // EndToEndId, so both carry the same value.
                            prmInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", node["TekniskReference"].InnerText));


                            // Every method except CHK maps to TRF, including SEPA, TRFI, TRFD and
                            // any unrecognised value.
                            if (payment_method != "CHK")
                            {
                                prmInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                prmInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }
                            // Each PmtInf holds one transaction: its count is 1 and its CtrlSum
                            // is this payment's amount.
                            prmInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", "1"));

                            // PmtInf gets a CtrlSum only when the header has one. Its value is
                            // this payment's Belob, formatted through GetAmount.
                            if (paymentXmlRoot["GrpHdr"]["CtrlSum"] != null && !String.IsNullOrEmpty(paymentXmlRoot["GrpHdr"]["CtrlSum"].InnerText))
                            {
                                prmInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", CommonTools.GetAmount(node["Belob"].InnerText)));
                            }
                            // Only SEPA, TRFI and TRFD fill PmtTpInf. For CHK or any other method
                            // it is still appended, but with no children.
                            XmlElement pmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");

                            // SEPA
                            if (payment_method == "SEPA")
                            {
                                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                if (node["Kanal"].InnerText != "URGP")
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                }
                                else
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                pmtTpInf.AppendChild(svcLvl);
                            }
                            // TRFI (Foreign)
                            if (payment_method == "TRFI")
                            {
                                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                if (node["Kanal"].InnerText == "URGP")
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                else
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                }
                                pmtTpInf.AppendChild(svcLvl);
                            }
                            // TRFD (Domestic)
                            if (payment_method == "TRFD")
                            {
                                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                pmtTpInf.AppendChild(svcLvl);

                                if (node["Kanal"].InnerText != null)
                                {
                                    XmlElement lclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                    if (node["Kanal"].InnerText == "URGP")
                                    {
                                        lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                    }
                                    else
                                    {
                                        lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                    }
                                    pmtTpInf.AppendChild(lclInstrm);
                                }

                            }
                            prmInf.AppendChild(pmtTpInf);
                            // Betalingsdato goes through CommonTools.FormatDate before being
                            // written as the requested execution date.
                            prmInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(node["Betalingsdato"].InnerText)));
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, rootPayment);
                            throw ex;
                        }

                        try
                        {
                            XmlElement debitor;
                            // The debtor name comes from Firmanavn. Its Id/OrgId/Othr branch, with
                            // scheme code BANK, is added only when Bankaftalenummer is non-empty.
                            debitor = sepaXmlDoc.CreateElement("Dbtr");
                            debitor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Firmanavn"].InnerText));
                            if (node["Bankaftalenummer"].InnerText != "")
                            {

                                XmlElement dbtrId;
                                dbtrId = sepaXmlDoc.CreateElement("Id");
                                XmlElement dbtrOrgId;
                                dbtrOrgId = sepaXmlDoc.CreateElement("OrgId");
                                XmlElement dbtrOthr;
                                dbtrOthr = sepaXmlDoc.CreateElement("Othr");
                                // OrgId is linked into Id before it is filled. Because DOM nodes
                                // are references, the later appends still end up in the output.
                                dbtrId.AppendChild(dbtrOrgId);
                                dbtrOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Bankaftalenummer"].InnerText));

                                XmlElement dbtrSchemenm;
                                dbtrSchemenm = sepaXmlDoc.CreateElement("SchmeNm");
                                dbtrSchemenm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                                dbtrOthr.AppendChild(dbtrSchemenm);
                                dbtrOrgId.AppendChild(dbtrOthr);
                                debitor.AppendChild(dbtrId);
                            }

                            prmInf.AppendChild(debitor);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, rootPayment);
                            throw ex;
                        }

                        try
                        {
                            XmlElement debitorAccount;
                            debitorAccount = sepaXmlDoc.CreateElement("DbtrAcct");
                            XmlElement dbtrAcctId;
                            dbtrAcctId = sepaXmlDoc.CreateElement("Id");
                            // Without a sender IBAN, the account id is the register number
                            // followed by the account number. For example, "1234" and "5678901"
                            // give "12345678901" with scheme BBAN.
                            if (node["Afsenderbankiban"].InnerText == "")
                            {

                                XmlElement dbtrAcctOthr;
                                dbtrAcctOthr = sepaXmlDoc.CreateElement("Othr");
                                dbtrAcctOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Afsenderbankregnr"].InnerText + node["Afsenderbankkontonr"].InnerText));
                                XmlElement dbtrAcctOthrSchmeNm;
                                dbtrAcctOthrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                dbtrAcctOthrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                dbtrAcctOthr.AppendChild(dbtrAcctOthrSchmeNm);
                                dbtrAcctId.AppendChild(dbtrAcctOthr);
                            }
                            else
                            {
                                dbtrAcctId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["Afsenderbankiban"].InnerText));
                            }
                            debitorAccount.AppendChild(dbtrAcctId);
                            // The account currency comes from Afsenderbankvaluta no matter which
                            // id form is used.
                            debitorAccount.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", node["Afsenderbankvaluta"].InnerText));
                            prmInf.AppendChild(debitorAccount);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, rootPayment);
                            throw ex;
                        }

                        try
                        {
                            XmlElement dbtrAgent;
                            dbtrAgent = sepaXmlDoc.CreateElement("DbtrAgt");
                            XmlElement dbtrAgentFin;
                            // FinInstnId is always appended under DbtrAgt. It holds a BIC only
                            // when Afsenderbankswift is non-empty.
                            dbtrAgentFin = sepaXmlDoc.CreateElement("FinInstnId");
                            if (!String.IsNullOrEmpty(node["Afsenderbankswift"].InnerText))
                            {
                                dbtrAgentFin.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Afsenderbankswift"].InnerText));
                            }
                            dbtrAgent.AppendChild(dbtrAgentFin);
                            prmInf.AppendChild(dbtrAgent);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, rootPayment);
                            throw ex;
                        }

                        // CdtTrfTxInf is filled by the following sections and appended to PmtInf
                        // only at the end of the remittance section.
                        cdtTrfDetail = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        try
                        {
                            // ChrgBr goes onto PmtInf here, before CdtTrfTxInf is appended, so it
                            // comes before the transaction in the output.
                            if (node["Omkostningskode1"].InnerText != "")
                            {
                                prmInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", node["Omkostningskode1"].InnerText));
                            }
                            XmlElement pmtId;
                            pmtId = sepaXmlDoc.CreateElement("PmtId");
                            // InstrId takes the sender reference, and EndToEndId repeats the
                            // technical reference used as PmtInfId.
                            pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", node["Afsenderreference"].InnerText));
                            pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", node["TekniskReference"].InnerText));
                            cdtTrfDetail.AppendChild(pmtId);
                            XmlElement pmtAmt;
                            pmtAmt = sepaXmlDoc.CreateElement("Amt");
                            // With no counter-value currency, the amount is an InstdAmt in
                            // Valutakode. Otherwise it becomes an EqvtAmt. For example, Valutakode
                            // DKK and Modvaerdivalutakode EUR give Amt Ccy="DKK" plus CcyOfTrf
                            // EUR.
                            if (node["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement pmtAmtInstdAmt;
                                pmtAmtInstdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                                pmtAmtInstdAmt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
                                pmtAmtInstdAmt.SetAttribute("Ccy", node["Valutakode"].InnerText);
                                pmtAmt.AppendChild(pmtAmtInstdAmt);
                                cdtTrfDetail.AppendChild(pmtAmt);
                            }
                            else
                            {
                                XmlElement pmtAmtEqvtAmt;
                                pmtAmtEqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement pmtAmtEqvtAmtAmt;
                                pmtAmtEqvtAmtAmt = sepaXmlDoc.CreateElement("Amt");
                                pmtAmtEqvtAmtAmt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
                                pmtAmtEqvtAmtAmt.SetAttribute("Ccy", node["Valutakode"].InnerText);
                                pmtAmtEqvtAmt.AppendChild(pmtAmtEqvtAmtAmt);
                                pmtAmtEqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", node["Modvaerdivalutakode"].InnerText));
                                pmtAmt.AppendChild(pmtAmtEqvtAmt);
                                cdtTrfDetail.AppendChild(pmtAmt);
                            }

                            // XchgRateInf is written only when Kurstype is set, and CtrctId is
                            // added only when an agreement number is also present.
                            if (node["Kurstype"].InnerText != "")
                            {
                                XmlElement xchgRateInf;
                                xchgRateInf = sepaXmlDoc.CreateElement("XchgRateInf");
                                if (node["Kurstype"].InnerText != "")
                                {
                                    xchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", node["Kurstype"].InnerText));
                                }
                                if (node["Kursaftalenummer"].InnerText != "")
                                {
                                    xchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", node["Kursaftalenummer"].InnerText));
                                }
                                cdtTrfDetail.AppendChild(xchgRateInf);

                            }
                            // Cheques always get cheque type BCHQ. When Kanal is CASH, nothing
                            // else is added to ChqInstr.
                            if (payment_method == "CHK")
                            {
                                XmlElement chqInstr;
                                chqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                                chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                                // For other Kanal values, Kanal becomes the delivery method code
                                // and Kanal2, if present, the forms code. A print location taken
                                // from Afsenderbankregnr is added only for PUDB with sender
                                // country DK.
                                if (node["Kanal"].InnerText != "CASH")
                                {
                                    XmlElement dlvryMtd;
                                    dlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                                    dlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Kanal"].InnerText));
                                    chqInstr.AppendChild(dlvryMtd);
                                    if (node["Kanal2"].InnerText != "")
                                    {
                                        chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", node["Kanal2"].InnerText));
                                    }
                                    if (node["Kanal"].InnerText == "PUDB" && node["Afsenderbanklandekode"].InnerText == "DK")
                                    {
                                        chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", node["Afsenderbankregnr"].InnerText));
                                    }
                                }
                                cdtTrfDetail.AppendChild(chqInstr);
                            }

                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, rootPayment);
                            throw ex;
                        }

                        try
                        {
                            // Cheques get no creditor agent. For other methods a BIC is preferred,
                            // and otherwise a clearing-system member id made from Modtagerbankkode
                            // and Modtagerbanknummer is used.
                            if (payment_method != "CHK")
                            {
                                XmlElement cdtrAgent;
                                cdtrAgent = sepaXmlDoc.CreateElement("CdtrAgt");
                                XmlElement cdtrAgentFin;
                                cdtrAgentFin = sepaXmlDoc.CreateElement("FinInstnId");
                                if (node["Modtagerbankswift"].InnerText != "")
                                {
                                    cdtrAgentFin.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Modtagerbankswift"].InnerText));
                                }
                                else if (node["Modtagerbanknummer"].InnerText != "")
                                {
                                    XmlElement cdtrAgentFinClrSysMmbId;
                                    cdtrAgentFinClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                    XmlElement cdtrAgentFinClrSysId;
                                    cdtrAgentFinClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                    cdtrAgentFinClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Modtagerbankkode"].InnerText));

                                    cdtrAgentFinClrSysMmbId.AppendChild(cdtrAgentFinClrSysId);
                                    cdtrAgentFinClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", node["Modtagerbanknummer"].InnerText));
                                    cdtrAgentFin.AppendChild(cdtrAgentFinClrSysMmbId);
                                }
                                // A bank country address is added for every method except TRFD,
                                // and only when Modtagerbanklandekode is non-empty.
                                if (payment_method != "TRFD")
                                {
                                    XmlElement cdtrAgentFinnPstlAdr;
                                    cdtrAgentFinnPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                    if (!String.IsNullOrEmpty(node["Modtagerbanklandekode"].InnerText))
                                    {
                                        cdtrAgentFinnPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerbanklandekode"].InnerText));
                                    }

                                    if (cdtrAgentFinnPstlAdr.HasChildNodes)
                                    {
                                        cdtrAgentFin.AppendChild(cdtrAgentFinnPstlAdr);
                                    }
                                }

                                // The HasChildNodes checks keep empty elements out. With no BIC,
                                // no bank number, and either TRFD or no country, CdtrAgt is left
                                // out entirely.
                                if (cdtrAgentFin.HasChildNodes)
                                {
                                    cdtrAgent.AppendChild(cdtrAgentFin);
                                }
                                if (cdtrAgent.HasChildNodes)
                                {
                                    cdtTrfDetail.AppendChild(cdtrAgent);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, rootPayment);
                            throw ex;
                        }
                        try
                        {
                            XmlElement cdtr;
                            cdtr = sepaXmlDoc.CreateElement("Cdtr");
                            // The creditor name is always written. Modtagerlandekode is the only
                            // payment field here that is null-checked, so it may be missing from
                            // the input, and PstlAdr is added only when it has a value.
                            cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Modtagernavn"].InnerText));
                            XmlElement cdtrPstlAdr;
                            cdtrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            if (node["Modtagerlandekode"] != null && !String.IsNullOrEmpty(node["Modtagerlandekode"].InnerText))
                            {
                                cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
                                cdtr.AppendChild(cdtrPstlAdr);
                            }

                            cdtTrfDetail.AppendChild(cdtr);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, rootPayment);
                            throw ex;
                        }

                        try
                        {
                            // Cheques have no creditor account. Other methods use the IBAN when
                            // present, and otherwise the register number and account number joined
                            // under scheme BBAN.
                            if (payment_method != "CHK")
                            {
                                XmlElement cdtrAcct;
                                cdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                XmlElement cdtrAcctId;
                                cdtrAcctId = sepaXmlDoc.CreateElement("Id");
                                if (node["ModtagerbankIBAN"].InnerText != "")
                                {
                                    cdtrAcctId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["ModtagerbankIBAN"].InnerText));
                                }
                                else
                                {
                                    XmlElement cdtrAcctIdOthr;
                                    cdtrAcctIdOthr = sepaXmlDoc.CreateElement("Othr");
                                    cdtrAcctIdOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagerbankregnr"].InnerText + node["Modtagerbankkontonr"].InnerText));
                                    cdtrAcctId.AppendChild(cdtrAcctIdOthr);
                                    XmlElement cdtrAcctIdSchmeNm;
                                    cdtrAcctIdSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    cdtrAcctIdSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                    cdtrAcctIdOthr.AppendChild(cdtrAcctIdSchmeNm);
                                }
                                cdtrAcct.AppendChild(cdtrAcctId);
                                cdtTrfDetail.AppendChild(cdtrAcct);
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, rootPayment);
                            throw ex;
                        }

                        try
                        {
                            XmlElement pmtInst;
                            XmlNodeList textLines;
                            // Modtagerreference, when non-empty, becomes a proprietary purpose
                            // code rather than remittance text.
                            if (node["Modtagerreference"].InnerText != "")
                            {
                                XmlElement pmtInstPurp;
                                pmtInstPurp = sepaXmlDoc.CreateElement("Purp");
                                pmtInstPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", node["Modtagerreference"].InnerText));
                                cdtTrfDetail.AppendChild(pmtInstPurp);
                            }

                            pmtInst = sepaXmlDoc.CreateElement("RmtInf");
                            // The Tekst lines under Advisering are handed to
                            // CommonTools.BuildAdviceLines, which adds Ustrd children to pmtInst
                            // through the ref parameter.
                            textLines = node["Advisering"].SelectNodes("Tekst");
                            if (textLines.Count > 0)
                            {
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", textLines, ref pmtInst, ref sepaXmlDoc);
                            }

                            // RmtInf is attached only if BuildAdviceLines added something, so a
                            // payment without advice text has no RmtInf.
                            if (pmtInst.HasChildNodes)
                            {
                                cdtTrfDetail.AppendChild(pmtInst);
                            }
                            prmInf.AppendChild(cdtTrfDetail);
                            custmrCdtTrfInitn.AppendChild(prmInf);
                            // AppendChild on a node already in the tree moves it, so repeating
                            // this on every pass still leaves one CstmrCdtTrfInitn under Document,
                            // with all PmtInf blocks collected inside it.
                            mainDocument.AppendChild(custmrCdtTrfInitn);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, rootPayment);
                            throw ex;
                        }

                        payment_logSqlInsertValues = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"); // Timestamp
                        // Adds this payment's row to the accumulated log values, using the start
                        // and end timestamps. The two holders are then cleared for the next
                        // payment.
                        logSqlInsertValues = DBConnection.GenerateColumnValuesForTransactionLog(logSqlInsertValues, headerGuid, EnumTransactionType.Main(TransactionType.Payment), usedChannel, payTimestamp, payment_logSqlInsertValues, rootPayment);
                        payment_logSqlInsertValues = "";
                        payTimestamp = "";
                    }

                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // The log string is executed once, after every payment has been converted. An
                    // exception in any section ends the method before this call, so none of the
                    // collected rows are written.
                    DBConnection.ExecuteTransactionFromString(logSqlInsertValues);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            // No path returns false; failures leave the method only as exceptions.
            return true;

        }

        /// <summary>
        /// Writes a fixed version string into resultXml, which must already be an XmlDocument
        /// instance because LoadXml is called on it.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;

        }
    }
}
