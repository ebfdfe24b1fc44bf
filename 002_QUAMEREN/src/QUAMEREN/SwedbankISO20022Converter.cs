/*
 * Builds an ISO 20022 pain.001.001.03 credit-transfer initiation document from an input payment
 * XML whose document element holds a GrpHdr and one or more Betaling elements, and is exported
 * through MEF as an IXmlConverter for the ISO-SWED channel. ConvertPayment writes the group
 * header, then hands each payment, or in batch mode each group of payments sharing due date and
 * debit account, to CreatePayment. CreatePayment builds one PmtInf and calls CreateCdtTrfTxInf
 * once per transaction in it. The same XmlDocument, Document root and CstmrCdtTrfInitn element are
 * passed by ref down that chain and filled in place. Each section's failure goes through a
 * CustomExceptionHandler method and is rethrown, and a transaction-log string begun for the header
 * is passed with each PmtInf's details to the log builder and executed once per PmtInf.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using QUAMEREN.Models;

namespace QUAMEREN
{
    /// <summary>Convertor to Swedbank ISO20022. </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "ISO-SWED")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public class SwedbankISO20022Converter : IXmlConverter
    {
        #region IXmlConverter Members

        /// <summary>
        /// Converts the account statement.
        /// </summary>
        /// <param name="accountStatement">The account statement.</param>
        /// <param name="resultXml">The result XML.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public Boolean ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            // Account statements are not handled by this converter; every call throws, whatever
            // the input.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Converts the payment XML.
        /// </summary>
        /// <param name="paymentXml">The payment XML.</param>
        /// <param name="sepaXmlDoc">The resulting ISO20022 document.</param>
        /// <param name="usedChannel">The used channel.</param>
        /// <param name="batch"></param>
        /// <returns></returns>
        public Boolean ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, Boolean batch = false)
        {
            // The document element is the context for all group-level reads below: it must have a
            // GrpHdr child, and the indexer lookups of GrpHdr and Betaling only see direct
            // children.
            XmlNode objCurrNode = paymentXml.DocumentElement;
            // GetElementsByTagName finds Betaling elements at any depth; its count drives NbOfTxs,
            // and when it is zero the method leaves sepaXmlDoc untouched.
            XmlNodeList xnList = paymentXml.GetElementsByTagName("Betaling");
            if (xnList.Count > 0)
            {

                // The ref parameter is replaced by a new document, so whatever the caller passed
                // in is discarded; the declaration is appended before the root so it stays the
                // first node.
                sepaXmlDoc = new XmlDocument();
                XmlDeclaration sepaXmlDeclaration = sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "");
                sepaXmlDoc.AppendChild(sepaXmlDeclaration);
                // XmlDocument.PreserveWhitespace also governs how whitespace is kept when the
                // document is reloaded at the end.
                sepaXmlDoc.PreserveWhitespace = true;
                XmlElement root = sepaXmlDoc.CreateElement("Document");
                root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // Elements below are created without a namespace; this xmlns attribute only takes
                // effect for them after the reload at the end.
                root.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(root);
                // Holds the transaction-log text; header values are added once, and every
                // CreatePayment call receives that header-only string as its starting point.
                string insertString = ""; //sql statement
                // Used only for logging: when GrpHdr/MsgId is absent or empty the log gets this
                // fixed text, while the XML MsgId falls back to a generated id, so the two differ.
                // A missing GrpHdr makes this line throw before any section handler runs.
                string message_id = (objCurrNode["GrpHdr"]["MsgId"] != null && objCurrNode["GrpHdr"]["MsgId"].InnerText != "") ? objCurrNode["GrpHdr"]["MsgId"].InnerText : "No message id available";
                // Shared container for the group header and every PmtInf; it is attached to root
                // inside CreateCdtTrfTxInf, not here.
                XmlElement CstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                // The outer catch rethrows. A failure in any payment, after its section handler
                // has run and rethrown, ends processing of the remaining payments and reaches the
                // caller, and the document may hold only the payments built before the failure.
                try
                {
                    // This inner block covers only the group header, so its handler is specific to
                    // that stage; payment-level failures are handled inside CreatePayment and
                    // CreateCdtTrfTxInf.
                    try
                    {
                        // Timestamp passed to the header log entry; CreDtTm in the XML comes from
                        // CommonTools.GetDateTime instead.
                        string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        XmlElement GrpHdrElement = sepaXmlDoc.CreateElement("GrpHdr");

                        if (objCurrNode["GrpHdr"]["MsgId"] != null && objCurrNode["GrpHdr"]["MsgId"].InnerText != "")
                        {

                            GrpHdrElement.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", objCurrNode["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {

                            // The generated id is used only in the XML and is not fed back into
                            // message_id.
                            GrpHdrElement.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        GrpHdrElement.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        // Authstn is read from the first Betaling directly under the document
                        // element and written only when its Statusniveau is non-empty, with the
                        // value copied as the code.
                        if (objCurrNode["Betaling"]["Statusniveau"] != null && objCurrNode["Betaling"]["Statusniveau"].InnerText != "")
                        {

                            XmlElement AuthstnElement = sepaXmlDoc.CreateElement("Authstn");
                            AuthstnElement.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Betaling"]["Statusniveau"].InnerText));
                            GrpHdrElement.AppendChild(AuthstnElement);
                        }
                        // NbOfTxs counts every Betaling in the input, in batch mode too, so it
                        // equals the sum of the PmtInf NbOfTxs values. Example: three payments
                        // grouped into two PmtInf still give 3 here.
                        GrpHdrElement.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", Convert.ToString(xnList.Count)));

                        if (objCurrNode["GrpHdr"]["CtrlSum"] != null && objCurrNode["GrpHdr"]["CtrlSum"].InnerText != "")
                        {
                            // CtrlSum is copied from the input after formatting by
                            // CommonTools.GetAmount; it is not recomputed from the payments'
                            // amounts.
                            GrpHdrElement.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", CommonTools.GetAmount(objCurrNode["GrpHdr"]["CtrlSum"].InnerText)));
                        }

                        // InitgPty is always appended to GrpHdr, even when neither a name nor a
                        // bank identification is present and it stays empty.
                        XmlElement orElement = sepaXmlDoc.CreateElement("InitgPty");
                        // The name prefers GrpHdr/InitgPtyNm and falls back to Firmanavn of the
                        // first Betaling.
                        if ((objCurrNode["GrpHdr"]["InitgPtyNm"] != null && objCurrNode["GrpHdr"]["InitgPtyNm"].InnerText != "") || (objCurrNode["Betaling"]["Firmanavn"] != null && objCurrNode["Betaling"]["Firmanavn"].InnerText != ""))
                        {
                            if (objCurrNode["GrpHdr"]["InitgPtyNm"] != null && objCurrNode["GrpHdr"]["InitgPtyNm"].InnerText != "")
                            {
                                orElement.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["GrpHdr"]["InitgPtyNm"].InnerText));
                            }
                            else
                            {
                                orElement.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Betaling"]["Firmanavn"].InnerText));
                            }
                        }
                        // Builds InitgPty/Id/OrgId/Othr holding the identification value with
                        // scheme code BANK, nested in the order the schema expects.
                        if (objCurrNode["GrpHdr"]["BankIdentifikation"] != null && objCurrNode["GrpHdr"]["BankIdentifikation"].InnerText != "")
                        {

                            //CodeBankId is used for file identification:
                            XmlElement orIdElement = sepaXmlDoc.CreateElement("Id");
                            orElement.AppendChild(orIdElement);

                            XmlElement orElementOrgId = sepaXmlDoc.CreateElement("OrgId");
                            orIdElement.AppendChild(orElementOrgId);

                            XmlElement orgIdOthrEle = sepaXmlDoc.CreateElement("Othr");
                            orgIdOthrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["GrpHdr"]["BankIdentifikation"].InnerText));
                            orElementOrgId.AppendChild(orgIdOthrEle);

                            XmlElement orIdSchmeEle = sepaXmlDoc.CreateElement("SchmeNm");
                            orIdSchmeEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                            orgIdOthrEle.AppendChild(orIdSchmeEle);

                        }
                        // GrpHdr is completed and appended to CstmrCdtTrfInitn before any PmtInf
                        // is added, since the schema requires it as the first child.
                        GrpHdrElement.AppendChild(orElement);

                        CstmrCdtTrfInitn.AppendChild(GrpHdrElement);

                        // Second timestamp for the header log entry, taken from the clock just
                        // after the first.
                        string BETALINGSDATO = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (objCurrNode["Betaling"]["Betalingsmetode"].InnerText != "" && objCurrNode["Betaling"]["Betalingsmetode"] != null)
                        {

                            string strBetalingsmetode = objCurrNode["Betaling"]["Betalingsmetode"].InnerText;

                        }

                        // Builds the header log columns from the document element; the resulting
                        // string is handed unchanged to every CreatePayment call below.
                        insertString = DBConnection.GenerateColumnValuesForTransactionLog(insertString, message_id, EnumTransactionType.Main(TransactionType.Header), usedChannel, date, BETALINGSDATO, objCurrNode);
                    }
                    catch (Exception exhep)
                    {
                        // The handler receives the whole input document for the group-header stage
                        // before the exception propagates.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, exhep, paymentXml);
                        throw exhep;
                    }

                    // Batch mode writes one PmtInf per distinct combination of due date, debit
                    // IBAN, registration number, account number and currency, instead of one
                    // PmtInf per payment.
                    if (batch)
                    {
                        // Each Betaling must have all five child elements, otherwise
                        // SelectSingleNode returns null and reading InnerText throws. Which
                        // projections count as equal is decided by DistinctModelEqualityComparer;
                        // Distinct keeps first-occurrence order.
                        var DistinctItems = xnList.Cast<XmlNode>().Select(x => new DistinctModel
                        {
                            DueDate = x.SelectSingleNode("Betalingsdato").InnerText,
                            DebitIBAN = x.SelectSingleNode("Afsenderbankiban").InnerText,
                            DebitRegNo = x.SelectSingleNode("Afsenderbankregnr").InnerText,
                            DebitAccount = x.SelectSingleNode("Afsenderbankkontonr").InnerText,
                            Currency = x.SelectSingleNode("Afsenderbankvaluta").InnerText
                        }).Distinct(new DistinctModelEqualityComparer()).ToList();
                        foreach (DistinctModel distinct in DistinctItems)
                        {
                            // Group members are picked by exact, case-sensitive string equality on
                            // the same five values, in input order. Example: payments A, B, C
                            // where A and C share due date and debit account give groups [A, C]
                            // and [B].
                            List<XmlNode> list = xnList.Cast<XmlNode>().Where(x => x.SelectSingleNode("Betalingsdato").InnerText == distinct.DueDate &&
                                                                x.SelectSingleNode("Afsenderbankiban").InnerText == distinct.DebitIBAN &&
                                                                x.SelectSingleNode("Afsenderbankregnr").InnerText == distinct.DebitRegNo &&
                                                                x.SelectSingleNode("Afsenderbankkontonr").InnerText == distinct.DebitAccount &&
                                                                x.SelectSingleNode("Afsenderbankvaluta").InnerText == distinct.Currency).ToList();

                            // The first member supplies every PmtInf-level value (PmtInfId,
                            // method, debtor, debtor agent), so those are taken from it for the
                            // whole group.
                            XmlNode objNode = list.First();
                            CreatePayment(ref objNode, ref sepaXmlDoc, usedChannel, message_id, insertString, ref root, ref CstmrCdtTrfInitn, batch, list);
                        }
                    }
                    else
                    {
                        // Non-batch mode: each Betaling becomes its own PmtInf with NbOfTxs 1, in
                        // input order.
                        foreach (XmlNode objNode in xnList)
                        {
                            // A foreach iteration variable cannot be passed by ref, hence the
                            // copy.
                            XmlNode paymentNode = objNode;
                            CreatePayment(ref paymentNode, ref sepaXmlDoc, usedChannel, message_id, insertString, ref root, ref CstmrCdtTrfInitn, batch, null);
                        }
                    }
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // True is returned both when a document was built and when the input held no Betaling;
            // failures surface only as exceptions.
            return true;
        }


        /// <summary>
        /// Creates the payment.
        /// </summary>
        /// <param name="_objCurrNode">The _obj curr node.</param>
        /// <param name="sepaXmlDoc">The sepa XML doc.</param>
        /// <param name="usedChannel">The used channel.</param>
        /// <param name="message_id">The message_id.</param>
        /// <param name="insertString">The insert string.</param>
        /// <param name="root">The root.</param>
        /// <param name="CstmrCdtTrfInitn">The CSTMR CDT TRF initn.</param>
        /// <param name="batch">if set to <c>true</c> [batch].</param>
        /// <param name="nodes">The nodes.</param>
        private void CreatePayment(ref XmlNode _objCurrNode, ref XmlDocument sepaXmlDoc, string usedChannel, string message_id, string insertString, ref XmlElement root, ref XmlElement CstmrCdtTrfInitn, Boolean batch,
            List<XmlNode> nodes)
        {
            // The method of this node, which is the group's first node in batch mode, selects
            // PmtMtd and PmtTpInf here and later the CHK, TRFD and SEPA branches for every
            // transaction in the PmtInf. A missing Betalingsmetode element throws here, outside
            // any section handler.
            string strBetalingsmetode = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
            XmlNode objCurrNode = _objCurrNode;
            // Kanal and Kanal2 are optional; absent elements become empty strings, which match
            // none of the codes tested below.
            string channelFonden1 = objCurrNode["Kanal"] != null ? objCurrNode["Kanal"].InnerText : string.Empty;
            string channelFonden2 = objCurrNode["Kanal2"] != null ? objCurrNode["Kanal2"].InnerText : string.Empty;

            // Timestamp for this payment's log entry.
            string BETALINGSDATO = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            // NodeElement across Payments
            XmlElement PmtInf = sepaXmlDoc.CreateElement("PmtInf");

            // Flags set from the Kanal codes below and passed to CreateCdtTrfTxInf; in batch mode
            // they are recomputed for each transaction.
            Boolean strHasDanishInpayment = false;
            Boolean strOCRreference = false;

            try
            {

                // PmtInfId is this node's TekniskReference, the same value later written as
                // EndToEndId of its own transaction.
                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", objCurrNode["TekniskReference"].InnerText));

                // Only method CHK yields PmtMtd CHK; every other value, including an empty one,
                // yields TRF.
                if (strBetalingsmetode != "CHK")
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                }
                else
                {

                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));

                }

                // Membership test of Kanal against seven fixed codes, ordinal and
                // case-insensitive; any other value leaves the flag false.
                if ((channelFonden1.Equals("01", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFonden1.Equals("04", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFonden1.Equals("15", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFonden1.Equals("41", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFonden1.Equals("71", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFonden1.Equals("73", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFonden1.Equals("75", System.StringComparison.OrdinalIgnoreCase)))
                {

                    strHasDanishInpayment = true;

                }

                // Case-insensitive, so a Kanal of pocr also sets this flag.
                if ((channelFonden1.Equals("POCR", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFonden1.Equals("BOCR", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFonden1.Equals("BANK", System.StringComparison.OrdinalIgnoreCase)))
                {

                    strOCRreference = true;

                }

                // In batch mode the PmtInf totals cover all group members: NbOfTxs is the group
                // size and CtrlSum the sum of their Belob values.
                if (batch)
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "true"));
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", Convert.ToString(nodes.Count)));
                    // Each amount passes through GetAmountFixedLength and then Convert.ToDecimal,
                    // which parses with the current culture; the sum is written with the invariant
                    // culture, so a dot is the decimal separator. Example: values parsed as 100.50
                    // and 20.00 give CtrlSum 120.50.
                    decimal result = nodes.Cast<XmlNode>().Select(x => Convert.ToDecimal(CommonTools.GetAmountFixedLength(x.SelectSingleNode("Belob").InnerText))).Sum();
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", result.ToString(CultureInfo.InvariantCulture)));
                }
                else
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "false"));

                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", "1"));
                    // Single payment: CtrlSum is this node's own amount, parsed and written the
                    // same way as in batch mode.
                    decimal cntrlsum = Convert.ToDecimal(CommonTools.GetAmountFixedLength(objCurrNode.SelectSingleNode("Belob").InnerText));
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", cntrlsum.ToString(CultureInfo.InvariantCulture)));
                }

                // TransactionInfo Element
                XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");

                // PmtTpInf content depends on the method; SEPA writes service level URGP when
                // Kanal is URGP and SEPA otherwise.
                if (strBetalingsmetode == "SEPA")
                {
                    XmlElement sepaSvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    if (!(channelFonden1.Equals("URGP", System.StringComparison.OrdinalIgnoreCase)))
                    {
                        sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                    }
                    else
                    {
                        sepaSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                    }
                    PmtTpInf.AppendChild(sepaSvcLvl);
                }

                // TRFI: service level URGP for Kanal URGP, otherwise NURG.
                if (strBetalingsmetode == "TRFI")
                {
                    XmlElement trfSvcLvl = sepaXmlDoc.CreateElement("SvcLvl");

                    if (channelFonden1.Equals("URGP", System.StringComparison.OrdinalIgnoreCase))
                    {
                        trfSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                    }
                    else
                    {
                        trfSvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                    }
                    PmtTpInf.AppendChild(trfSvcLvl);

                }
                // TRFD: service level SEPA when Kanal2 is EST, else NURG; a local instrument
                // follows unless Kanal is OCR, SDCL for URGP and ONCL otherwise. Example: Kanal
                // URGP with empty Kanal2 gives SvcLvl NURG and LclInstrm SDCL.
                if (strBetalingsmetode == "TRFD")
                {

                    XmlElement SvcLvlEle = sepaXmlDoc.CreateElement("SvcLvl");

                    if (channelFonden2.Equals("EST", System.StringComparison.OrdinalIgnoreCase))
                    {
                        SvcLvlEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                    }
                    else
                    {
                        SvcLvlEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                    }
                    PmtTpInf.AppendChild(SvcLvlEle);

                    if (!(channelFonden1.Equals("OCR", System.StringComparison.OrdinalIgnoreCase)))
                    {

                        XmlElement LclInstrmEle = sepaXmlDoc.CreateElement("LclInstrm");
                        if (channelFonden1.Equals("URGP", System.StringComparison.OrdinalIgnoreCase))
                        {
                            LclInstrmEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                        }
                        else
                        {
                            LclInstrmEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                        }
                        PmtTpInf.AppendChild(LclInstrmEle);
                    }
                }

                // PmtTpInf is appended even for methods that add nothing to it, such as CHK, and
                // then stays empty.
                PmtInf.AppendChild(PmtTpInf);

                // ReqdExctnDt comes from Betalingsdato via CommonTools.FormatDate; in batch mode
                // every member shares this date, since it is one of the grouping keys.
                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(objCurrNode["Betalingsdato"].InnerText)));
            }
            catch (Exception exhepTransactionParams)
            {
                // The handler receives the node the PmtInf is built from.
                CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, exhepTransactionParams, _objCurrNode);
                throw exhepTransactionParams;
            }

            //-----------------------------------------------------------------------------------------------------//
            // DebitorInformation
            //-----------------------------------------------------------------------------------------------------//

            try
            {

                // Debtor block; Firmanavn, Afsenderlandekode and Bankaftalenummer must exist as
                // children, otherwise the indexer yields null, reading InnerText throws and the
                // section handler runs.
                XmlElement DbtrEle = sepaXmlDoc.CreateElement("Dbtr");

                // The debtor name is the Firmanavn of the PmtInf's source node, so in batch mode
                // it is the first member's name.
                DbtrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Firmanavn"].InnerText));

                XmlElement DbtrPstlAdrEle = sepaXmlDoc.CreateElement("PstlAdr");
                DbtrPstlAdrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Afsenderlandekode"].InnerText));
                DbtrEle.AppendChild(DbtrPstlAdrEle);

                // The organisation Id is written only for a non-empty Bankaftalenummer; with
                // Kanal2 EST its SchmeNm with code BANK is left out.
                if (objCurrNode["Bankaftalenummer"].InnerText != "")
                {
                    XmlElement DbtrIdEle = sepaXmlDoc.CreateElement("Id");
                    XmlElement DbtrOrgId = sepaXmlDoc.CreateElement("OrgId");
                    XmlElement Dbtr_OrgIdSubEle = sepaXmlDoc.CreateElement("Othr");

                    DbtrIdEle.AppendChild(DbtrOrgId);
                    Dbtr_OrgIdSubEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Bankaftalenummer"].InnerText));
                    if (!channelFonden2.Equals("EST", System.StringComparison.OrdinalIgnoreCase))
                    {
                        XmlElement DbtrOtherSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                        DbtrOtherSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                        Dbtr_OrgIdSubEle.AppendChild(DbtrOtherSchmeNm);
                    }
                    DbtrOrgId.AppendChild(Dbtr_OrgIdSubEle);
                    DbtrEle.AppendChild(DbtrIdEle);
                }

                PmtInf.AppendChild(DbtrEle);
            }
            catch (Exception exhepDebitorInfo)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, exhepDebitorInfo, _objCurrNode);
                throw exhepDebitorInfo;
            }

            //-----------------------------------------------------------------------------------------------------//
            // DebitorAccountInformation
            //-----------------------------------------------------------------------------------------------------//
            try
            {

                XmlElement DbtrAcctEle = sepaXmlDoc.CreateElement("DbtrAcct");

                XmlElement DbtrAcctIdEle = sepaXmlDoc.CreateElement("Id");
                // Without a debit IBAN the account is identified by registration number and
                // account number joined with no separator, under proprietary scheme BGNR. Example:
                // 1234 and 5678901 give Id 12345678901.
                if (objCurrNode["Afsenderbankiban"].InnerText == "")
                {
                    XmlElement DAIdSubEle = sepaXmlDoc.CreateElement("Othr");
                    DAIdSubEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Afsenderbankregnr"].InnerText + objCurrNode["Afsenderbankkontonr"].InnerText));

                    XmlElement DAOtherSchemNm = sepaXmlDoc.CreateElement("SchmeNm");
                    DAOtherSchemNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));

                    DAIdSubEle.AppendChild(DAOtherSchemNm);
                    DbtrAcctIdEle.AppendChild(DAIdSubEle);
                }
                else
                {
                    // A non-empty IBAN is written as given, with no scheme name.
                    DbtrAcctIdEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", objCurrNode["Afsenderbankiban"].InnerText));
                }

                DbtrAcctEle.AppendChild(DbtrAcctIdEle);

                // Ccy is Afsenderbankvaluta as given, which is also one of the batch grouping
                // keys.
                DbtrAcctEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", objCurrNode["Afsenderbankvaluta"].InnerText));

                PmtInf.AppendChild(DbtrAcctEle);

            }
            catch (Exception exhepDebitorAccountInfo)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, exhepDebitorAccountInfo, _objCurrNode);
                throw exhepDebitorAccountInfo;
            }
            //-----------------------------------------------------------------------------------------------------//
            // DebitorAgent
            //-----------------------------------------------------------------------------------------------------//

            try
            {

                XmlElement DbtrAgtEle = sepaXmlDoc.CreateElement("DbtrAgt");
                XmlElement FinInstnIdEle = sepaXmlDoc.CreateElement("FinInstnId");

                // BIC is optional, but FinInstnId and DbtrAgt are always appended, possibly empty.
                if (!string.IsNullOrEmpty(objCurrNode["Afsenderbankswift"].InnerText))
                {
                    FinInstnIdEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", objCurrNode["Afsenderbankswift"].InnerText));
                }
                DbtrAgtEle.AppendChild(FinInstnIdEle);
                PmtInf.AppendChild(DbtrAgtEle);

                // ChrgBr is copied verbatim when Omkostningskode1 is non-empty, after DbtrAgt as
                // the schema sequence requires.
                if (objCurrNode["Omkostningskode1"].InnerText != "")
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", objCurrNode["Omkostningskode1"].InnerText));
                }

            }
            catch (Exception exhepDebitorAgent)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, exhepDebitorAgent, _objCurrNode);
                throw exhepDebitorAgent;
            }


            // Batch mode adds one CdtTrfTxInf per group member, in group order, all into the same
            // PmtInf.
            if (batch)
            {
                foreach (XmlNode node in nodes)
                {
                    // objCurrNode now points at the member, while _objCurrNode stays the group's
                    // first node and is what the handlers and the log receive.
                    objCurrNode = node;
                    string channelFondenBatch = objCurrNode["Kanal"] != null ? objCurrNode["Kanal"].InnerText : string.Empty;
                    // Flags are reset so one member's Kanal never carries over to the next.
                    strHasDanishInpayment = false;
                    strOCRreference = false;

                    if ((channelFondenBatch.Equals("01", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFondenBatch.Equals("04", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFondenBatch.Equals("15", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFondenBatch.Equals("41", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFondenBatch.Equals("71", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFondenBatch.Equals("73", System.StringComparison.OrdinalIgnoreCase)) ||
                    (channelFondenBatch.Equals("75", System.StringComparison.OrdinalIgnoreCase)))
                    {
                        strHasDanishInpayment = true;

                    }

                    if ((channelFondenBatch.Equals("POCR", System.StringComparison.OrdinalIgnoreCase)) ||
                        (channelFondenBatch.Equals("BOCR", System.StringComparison.OrdinalIgnoreCase)) ||
                        (channelFondenBatch.Equals("BANK", System.StringComparison.OrdinalIgnoreCase)))
                    {

                        strOCRreference = true;

                    }

                    //-----------------------------------------------------------------------------------------------------//
                    //CdtTrfTxInf - Node to transaction information:
                    //-----------------------------------------------------------------------------------------------------//
                    XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                    // Each call appends PmtInf and CstmrCdtTrfInitn again; AppendChild on a node
                    // already in the tree moves it, so the document still holds one copy of each.
                    CreateCdtTrfTxInf(ref objCurrNode, ref sepaXmlDoc, ref CdtTrfTxInf, strBetalingsmetode, strHasDanishInpayment, usedChannel, ref _objCurrNode, ref nodes, strOCRreference, ref root, ref PmtInf, ref CstmrCdtTrfInitn);
                }
            }
            else
            {
                //-----------------------------------------------------------------------------------------------------//
                //CdtTrfTxInf - Node to transaction information:
                //-----------------------------------------------------------------------------------------------------//
                XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                // Single payment: the transaction is built from the same node as the PmtInf.
                CreateCdtTrfTxInf(ref objCurrNode, ref sepaXmlDoc, ref CdtTrfTxInf, strBetalingsmetode, strHasDanishInpayment, usedChannel, ref _objCurrNode, ref nodes, strOCRreference, ref root, ref PmtInf, ref CstmrCdtTrfInitn);
            }



            if (_objCurrNode.SelectSingleNode("Betalingsmetode").InnerText != "" && _objCurrNode.SelectSingleNode("Betalingsmetode") != null)
            {

                strBetalingsmetode = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;

            }

            string datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // The log entry starts from the header-only string received from ConvertPayment and
            // uses the PmtInf's source node, so in batch mode one call is made per group, with the
            // first member's data.
            insertString = DBConnection.GenerateColumnValuesForTransactionLog(insertString, message_id, EnumTransactionType.Main(TransactionType.Payment), usedChannel, BETALINGSDATO, datetime, _objCurrNode);
            datetime = "";
            BETALINGSDATO = "";
            // The statement runs after this PmtInf is already attached; a failure in a later
            // payment leaves the entries of earlier payments already executed.
            DBConnection.ExecuteTransactionFromString(insertString);
        }

        /// <summary>
        /// Creates the CDT TRF tx inf.
        /// </summary>
        /// <param name="objCurrNode">The obj curr node.</param>
        /// <param name="sepaXmlDoc">The sepa XML doc.</param>
        /// <param name="CdtTrfTxInf">The CDT TRF tx inf.</param>
        /// <param name="strBetalingsmetode">The string betalingsmetode.</param>
        /// <param name="danishInpaymentForm">if set to <c>true</c> [danish inpayment form].</param>
        /// <param name="usedChannel">The used channel.</param>
        /// <param name="_objCurrNode">The _obj curr node.</param>
        /// <param name="nodes">The nodes.</param>
        /// <param name="OCRreference"></param>
        /// <param name="PmtInf">The PMT inf.</param>
        private void CreateCdtTrfTxInf(ref XmlNode objCurrNode, ref XmlDocument sepaXmlDoc, ref XmlElement CdtTrfTxInf, string strBetalingsmetode, Boolean danishInpaymentForm, string usedChannel, ref XmlNode _objCurrNode, ref List<XmlNode> nodes, Boolean OCRreference, ref XmlElement root,
            ref XmlElement PmtInf, ref XmlElement CstmrCdtTrfInitn)
        {
            // Kanal values are read from the transaction's own node, whereas strBetalingsmetode
            // comes from the PmtInf's source node; in batch mode these can be different payments.
            var channelFonden1 = string.Empty;
            string channelFonden2 = string.Empty;
            try
            {
                channelFonden1 = objCurrNode["Kanal"] != null ? objCurrNode["Kanal"].InnerText : string.Empty;
                channelFonden2 = objCurrNode["Kanal2"] != null ? objCurrNode["Kanal2"].InnerText : string.Empty;
                XmlElement PmtIdEle = sepaXmlDoc.CreateElement("PmtId");
                // Afsenderreference and TekniskReference are required; because TekniskReference is
                // also the PmtInfId, a single payment's PmtInfId and EndToEndId are equal.
                PmtIdEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", objCurrNode["Afsenderreference"].InnerText));
                PmtIdEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", objCurrNode["TekniskReference"].InnerText));
                CdtTrfTxInf.AppendChild(PmtIdEle);

                //---------------------------------------------------------------------------------//
                //Amt Ele
                //---------------------------------------------------------------------------------//

                XmlElement amountEle = sepaXmlDoc.CreateElement("Amt");

                // Without a Modvaerdivalutakode the amount is the instructed amount in Valutakode;
                // otherwise it becomes an equivalent amount with the transfer currency in
                // CcyOfTrf. Example: Valutakode EUR and Modvaerdivalutakode DKK give EqvtAmt/Amt
                // with Ccy EUR followed by CcyOfTrf DKK.
                if (objCurrNode["Modvaerdivalutakode"].InnerText == "") //SwedBank
                {

                    XmlElement instdAmountEle = sepaXmlDoc.CreateElement("InstdAmt");
                    // CommonTools.GetAmount formats Belob as the element text, and the currency
                    // goes into the Ccy attribute of the same element.
                    instdAmountEle.InnerText = CommonTools.GetAmount(objCurrNode["Belob"].InnerText);
                    instdAmountEle.SetAttribute("Ccy", objCurrNode["Valutakode"].InnerText);
                    amountEle.AppendChild(instdAmountEle);
                    CdtTrfTxInf.AppendChild(amountEle);

                }
                else //We have a convertion:
                {
                    XmlElement EqvtAmtEle = sepaXmlDoc.CreateElement("EqvtAmt");
                    XmlElement EqAmountEle = sepaXmlDoc.CreateElement("Amt");
                    // The same Belob and Valutakode feed both amount forms; only the wrapping
                    // element differs.
                    EqAmountEle.InnerText = CommonTools.GetAmount(objCurrNode["Belob"].InnerText);
                    EqAmountEle.SetAttribute("Ccy", objCurrNode["Valutakode"].InnerText);
                    EqvtAmtEle.AppendChild(EqAmountEle);
                    EqvtAmtEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", objCurrNode["Modvaerdivalutakode"].InnerText));
                    amountEle.AppendChild(EqvtAmtEle);
                    CdtTrfTxInf.AppendChild(amountEle);
                }
                // Exchange rate information is written only when Kurstype is non-empty; the
                // contract id inside it is optional.
                if (objCurrNode["Kurstype"].InnerText != "")
                {
                    XmlElement EqvtAmtEle3 = sepaXmlDoc.CreateElement("XchgRateInf");
                    if (objCurrNode["Kurstype"].InnerText != "")
                    {
                        EqvtAmtEle3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", objCurrNode["Kurstype"].InnerText));
                    }
                    if (objCurrNode["Kursaftalenummer"].InnerText != "")
                    {
                        EqvtAmtEle3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", objCurrNode["Kursaftalenummer"].InnerText));
                    }

                    CdtTrfTxInf.AppendChild(EqvtAmtEle3);
                }

                //---------------------------------------------------------------------------------//
                //Check
                //---------------------------------------------------------------------------------//
                if (strBetalingsmetode == "CHK")
                {
                    XmlElement ChqInstrEle = sepaXmlDoc.CreateElement("ChqInstr");
                    ChqInstrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                    if (!(channelFonden1.Equals("CASH", System.StringComparison.OrdinalIgnoreCase)))
                    {

                        XmlElement DlvryMtdEle = sepaXmlDoc.CreateElement("DlvryMtd");
                        DlvryMtdEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", channelFonden1));
                        ChqInstrEle.AppendChild(DlvryMtdEle);
                        if (!String.IsNullOrEmpty(channelFonden2))
                        {

                            ChqInstrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", channelFonden2));

                        }
                        // The print location is the debit registration number, only for Kanal PUDB
                        // with debit bank country DK. Example: Kanal PUDB, country DK and regnr
                        // 1234 give DlvryMtd/Cd PUDB and PrtLctn 1234.
                        if ((channelFonden1.Equals("PUDB", System.StringComparison.OrdinalIgnoreCase)) && (objCurrNode["Afsenderbanklandekode"].InnerText == "DK"))
                        {

                            ChqInstrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", objCurrNode["Afsenderbankregnr"].InnerText));

                        }
                    }

                    CdtTrfTxInf.AppendChild(ChqInstrEle);

                }
                //-----------------------------------------------------------------------------------------------------//
                //Transaction Information END
                //-----------------------------------------------------------------------------------------------------//
            }
            catch (Exception exhepTransactionParams)
            {
                CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, exhepTransactionParams, _objCurrNode);
                throw exhepTransactionParams;
            }

            //-----------------------------------------------------------------------------------------------------//
            //CreditorAgent - Skal ikke med ved SEPA til udland.
            //-----------------------------------------------------------------------------------------------------//
            try
            {
                // CdtrAgt is skipped for cheques and for Kanal2 EST.
                if ((strBetalingsmetode != "CHK") && (!channelFonden2.Equals("EST", System.StringComparison.OrdinalIgnoreCase)))
                {
                    XmlElement CdtrAgtEle = sepaXmlDoc.CreateElement("CdtrAgt");
                    XmlElement FinInstnIdEle = sepaXmlDoc.CreateElement("FinInstnId");
                    // BIC is preferred; only without it is the clearing-system member id used, and
                    // with neither FinInstnId holds at most the address below.
                    if (objCurrNode["Modtagerbankswift"].InnerText != "")
                    {
                        FinInstnIdEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", objCurrNode["Modtagerbankswift"].InnerText));
                    }
                    else if (objCurrNode["Modtagerbanknummer"].InnerText != "")
                    {
                        XmlElement ClrSysMmbIdEle = sepaXmlDoc.CreateElement("ClrSysMmbId");
                        XmlElement ClrSysIdEle = sepaXmlDoc.CreateElement("ClrSysId");

                        // Modtagerbankkode becomes the clearing system code and Modtagerbanknummer
                        // the member id, nested as ClrSysId then MmbId.
                        ClrSysIdEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Modtagerbankkode"].InnerText));
                        ClrSysMmbIdEle.AppendChild(ClrSysIdEle);
                        ClrSysMmbIdEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", objCurrNode["Modtagerbanknummer"].InnerText));
                        FinInstnIdEle.AppendChild(ClrSysMmbIdEle);

                    }
                    //Mantis:22070 - Added address info om TRFD The end 
                    if ((strBetalingsmetode != "TRFD") && (objCurrNode["Modtagerbanklandekode"].InnerText != null) && (objCurrNode["Modtagerbanklandekode"].InnerText != ""))
                    {

                        // Creditor bank country is added for every method except TRFD, and only
                        // when Modtagerbanklandekode is non-empty.
                        XmlElement FinInstnPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                        FinInstnPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerbanklandekode"].InnerText));
                        FinInstnIdEle.AppendChild(FinInstnPstlAdr);

                    }
                    CdtrAgtEle.AppendChild(FinInstnIdEle);

                    CdtTrfTxInf.AppendChild(CdtrAgtEle);
                }

            }
            catch (Exception exhepCreditorAgent)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, exhepCreditorAgent, _objCurrNode);
                throw exhepCreditorAgent;
            }


            //-----------------------------------------------------------------------------------------------------//
            //Creditor information START:
            //-----------------------------------------------------------------------------------------------------//
            try
            {

                // Modtagernavn is required for every method; the address and id parts depend on
                // the method below.
                XmlElement CreditorElement = sepaXmlDoc.CreateElement("Cdtr");
                CreditorElement.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Modtagernavn"].InnerText));
                XmlElement CreditorPstlAdrEle = sepaXmlDoc.CreateElement("PstlAdr");
                //Mantis:22070 - Added address info om TRFD
                switch (strBetalingsmetode)
                {
                    // TRFD writes address and id only with Kanal2 EST: Ctry, one AdrLine joining
                    // address and city with a comma, and OrgId/Othr/Id from Modtagernummer.
                    // Example: address X and city Y give AdrLine X, Y. Without EST, Cdtr holds
                    // only the name.
                    case "TRFD":
                        if (channelFonden2.Equals("EST", System.StringComparison.OrdinalIgnoreCase))
                        {
                            CreditorElement.AppendChild(CreditorPstlAdrEle);
                            CreditorPstlAdrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                            CreditorPstlAdrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtageradresse"].InnerText + ", " + objCurrNode["Modtagerby"].InnerText));

                            XmlElement CreditorId = sepaXmlDoc.CreateElement("Id");

                            CreditorElement.AppendChild(CreditorId);
                            XmlElement CreditorPrvtId = sepaXmlDoc.CreateElement("OrgId");
                            CreditorId.AppendChild(CreditorPrvtId);

                            XmlElement CreditorOtherId = sepaXmlDoc.CreateElement("Othr");
                            CreditorOtherId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Modtagernummer"].InnerText));
                            CreditorPrvtId.AppendChild(CreditorOtherId);
                        }
                        break;
                    // TRFI keeps Cdtr to the name alone.
                    case "TRFI":
                        break;
                    // Every other method gets a PstlAdr with optional Ctry and AdrLine, appended
                    // even when both are missing and it stays empty.
                    default:
                            if (objCurrNode["Modtagerlandekode"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerlandekode"].InnerText))
                                    { CreditorPstlAdrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText)); }
                            if (objCurrNode["Modtageradresse"] != null)
                                    { CreditorPstlAdrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtageradresse"].InnerText)); }
                        CreditorElement.AppendChild(CreditorPstlAdrEle);
                        break;
                }
                CdtTrfTxInf.AppendChild(CreditorElement);
                //-----------------------------------------------------------------------------------------------------//
                //Creditor information END
                //-----------------------------------------------------------------------------------------------------//

            }
            catch (Exception exhepCreditorInformation)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, exhepCreditorInformation, _objCurrNode);
                throw exhepCreditorInformation;
            }
            //-----------------------------------------------------------------------------------------------------//
            //CreditorAcount Information START:
            //-----------------------------------------------------------------------------------------------------//
            try
            {
                // No creditor account for cheques; regulatory reporting is also written only
                // inside this branch.
                if (strBetalingsmetode != "CHK")
                {
                    XmlElement CreditorAcctEle = sepaXmlDoc.CreateElement("CdtrAcct");
                    XmlElement CreditorIdEle = sepaXmlDoc.CreateElement("Id");

                    //Here we should also deside about danish creditor, if that is not the case, we have to use IBAN instead
                    if (objCurrNode["ModtagerbankIBAN"].InnerText != "")
                    {

                        // An IBAN, when given, is used as is and no scheme name is written.
                        CreditorIdEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", objCurrNode["ModtagerbankIBAN"].InnerText));

                    }
                    else
                    {
                        //This leftis an option for the other group of subelemnt in the id element
                        XmlElement othrEle = sepaXmlDoc.CreateElement("Othr");
                        // Otherwise the Othr Id is registration number plus account number when
                        // both are non-empty, else Kreditornummer.
                        if (objCurrNode["Modtagerbankregnr"].InnerText != "" && objCurrNode["Modtagerbankkontonr"].InnerText != "")
                        {
                            othrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Modtagerbankregnr"].InnerText + objCurrNode["Modtagerbankkontonr"].InnerText));
                        }
                        else
                        {
                            othrEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Kreditornummer"].InnerText));
                        }
                        //This is used to determine the validation rules and especially the byte length of the required element "Id"

                        //The problem is that we allways will use a BBAN here when working with the danish payments
                        //We do not support the use of GIROACCOUNTS (Giro)

                        CreditorIdEle.AppendChild(othrEle);
                        XmlElement CreditorSchmeEle = sepaXmlDoc.CreateElement("SchmeNm");
                        // This switch is case-sensitive, unlike the OrdinalIgnoreCase checks
                        // elsewhere: PLUS and POCR give Cd BBAN, BANK and BOCR give Prtry BGNR,
                        // and anything else, including empty or lower-case values, gives Prtry
                        // OCR.
                        switch (channelFonden1)
                        {
                            case "PLUS":
                            case "POCR":
                                CreditorSchmeEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                break;
                            case "BANK":
                            case "BOCR":
                                CreditorSchmeEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                                break;
                            default:
                                CreditorSchmeEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                break;
                        }
                        othrEle.AppendChild(CreditorSchmeEle);
                    }
                    CreditorAcctEle.AppendChild(CreditorIdEle);
                    CdtTrfTxInf.AppendChild(CreditorAcctEle);

                    //----- Rules and reports - This goes on -  Only allowed if its  Only allwed on CdtTrfTxInf -----//
                    if (!string.IsNullOrEmpty(objCurrNode["Kategorikode"].InnerText) && strBetalingsmetode == "SEPA")
                    {
                        //Category is sent on CNTR Count purpose thats right

                        XmlElement RegulatoryReporting = sepaXmlDoc.CreateElement("RgltryRptg");
                        XmlElement RegulatoryReportingDtls = sepaXmlDoc.CreateElement("Dtls");

                        if (objCurrNode["Modtagerbanklandekode"].InnerText != "" && objCurrNode["Modtagerbanklandekode"] != null)
                        {
                            RegulatoryReportingDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerbanklandekode"].InnerText));
                        }

                        RegulatoryReportingDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Kategorikode"].InnerText));
                        if (objCurrNode["Kategoribeskrivelse"] != null && objCurrNode["Kategoribeskrivelse"].InnerText != "")
                        {
                            // Inf keeps at most the first 35 characters. Example: a 50-character
                            // description is cut to its first 35, one of 20 is written whole.
                            RegulatoryReportingDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", objCurrNode["Kategoribeskrivelse"].InnerText.Length <= 35 ? objCurrNode["Kategoribeskrivelse"].InnerText.Substring(0, objCurrNode["Kategoribeskrivelse"].InnerText.Length) : objCurrNode["Kategoribeskrivelse"].InnerText.Substring(0, 35)));
                        }


                        RegulatoryReporting.AppendChild(RegulatoryReportingDtls);

                        CdtTrfTxInf.AppendChild(RegulatoryReporting);
                    }
                }
                //-----------------------------------------------------------------------------------------------------//
                //Creditor Account Information END:
                //-----------------------------------------------------------------------------------------------------//
            }
            catch (Exception exhepCreditorAccount)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, exhepCreditorAccount, _objCurrNode);
                throw exhepCreditorAccount;
            }
            //-----------------------------------------------------------------------------------------------------//
            //Debitor information START:
            //-----------------------------------------------------------------------------------------------------//
            try
            {
                //The Payment ID is mapped to code Debitoridentifikation(8) situated at char:366-402
                //We use on SEPA to foreign countries
                //We use on OCR:
                if (channelFonden2.Equals("EST", System.StringComparison.OrdinalIgnoreCase))
                {
                    // With Kanal2 EST, remittance information is either a plain Ustrd line or a
                    // structured SCOR creditor reference.
                    XmlElement RemittanceInformationEle = sepaXmlDoc.CreateElement("RmtInf");
                    //When ther is noo Debitor identification, we simply print a normal line.
                    if (objCurrNode["Debitoridentifikation"] != null && string.IsNullOrEmpty(objCurrNode["Debitoridentifikation"].InnerText))
                    {

                        // Taken when Debitoridentifikation exists but is empty; the Ustrd holds
                        // Modtagerreference, or an empty string when that element is absent.
                        RemittanceInformationEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", objCurrNode["Modtagerreference"] != null ? objCurrNode["Modtagerreference"].InnerText : string.Empty)); //CaCredRef - DKK

                        if (RemittanceInformationEle.HasChildNodes)
                            CdtTrfTxInf.AppendChild(RemittanceInformationEle);

                    }
                    else
                    {
                        // Reached when Debitoridentifikation is absent or non-empty; a Ustrd line
                        // is added only for a non-empty Modtagerreference, ahead of the structured
                        // part.
                        if (objCurrNode["Modtagerreference"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerreference"].InnerText))
                        {
                            RemittanceInformationEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", objCurrNode["Modtagerreference"] != null ? objCurrNode["Modtagerreference"].InnerText : string.Empty)); //CaCredRef - DKK
                        }
                        XmlElement RmtInStrdEle = sepaXmlDoc.CreateElement("Strd");
                        RemittanceInformationEle.AppendChild(RmtInStrdEle);

                        XmlElement strdCdtrRefInfEle = sepaXmlDoc.CreateElement("CdtrRefInf");
                        RmtInStrdEle.AppendChild(strdCdtrRefInfEle);

                        XmlElement CdtrRefInfTypeEle = sepaXmlDoc.CreateElement("Tp");
                        strdCdtrRefInfEle.AppendChild(CdtrRefInfTypeEle);

                        XmlElement CdtrRefInfTypeCdOrPrtryEle = sepaXmlDoc.CreateElement("CdOrPrtry");
                        CdtrRefInfTypeEle.AppendChild(CdtrRefInfTypeCdOrPrtryEle);

                        // Reference type code SCOR, with Debitoridentifikation written as the Ref
                        // value below.
                        CdtrRefInfTypeCdOrPrtryEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));

                        //Is OCR or Electronic debtor
                        if (channelFonden1.Equals("OCR", System.StringComparison.OrdinalIgnoreCase))
                        {
                            strdCdtrRefInfEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", objCurrNode["Debitoridentifikation"].InnerText)); //Debitoridentifikation - the betalings ID
                        }
                        else
                        {
                            strdCdtrRefInfEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", objCurrNode["Debitoridentifikation"].InnerText)); //Debitoridentifikation - the betalings ID
                        }

                        if (RemittanceInformationEle.HasChildNodes)
                            CdtTrfTxInf.AppendChild(RemittanceInformationEle);

                    }

                }
                else
                {
                    //The code for interface 169 is: PT1
                    if (objCurrNode["Modtagerreference"].InnerText != "")
                    {
                        // Outside the EST case a non-empty Modtagerreference is sent as a
                        // proprietary purpose code.
                        XmlElement PurpReferenceEle = sepaXmlDoc.CreateElement("Purp");
                        PurpReferenceEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", objCurrNode["Modtagerreference"].InnerText));
                        CdtTrfTxInf.AppendChild(PurpReferenceEle);
                    }

                    //The code for interface 169 is: PT1
                    XmlElement RemittanceInformationEle = sepaXmlDoc.CreateElement("RmtInf");
                    // Advisering must exist; all its Tekst children are joined with no separator
                    // into one Ustrd. Example: texts AB and CD give ABCD. Without Tekst children
                    // RmtInf is not appended.
                    XmlNodeList textList = objCurrNode["Advisering"].SelectNodes("Tekst");
                    if (textList.Count > 0)
                    {
                        string remittanceInfo = "";
                        foreach (XmlNode textNode in textList)
                        {
                            remittanceInfo += textNode.InnerText;
                        }
                        RemittanceInformationEle.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", remittanceInfo));
                    }

	                if (RemittanceInformationEle.HasChildNodes)
                        CdtTrfTxInf.AppendChild(RemittanceInformationEle);
                }



                //-----------------------------------------------------------------------------------------------------//
                //Debitor information END:
                //-----------------------------------------------------------------------------------------------------//
                PmtInf.AppendChild(CdtTrfTxInf);
                // Attaching happens only after every section of this transaction succeeded, so a
                // failing transaction leaves no partial CdtTrfTxInf in the document; repeated
                // appends of PmtInf and CstmrCdtTrfInitn only move nodes already attached.
                CstmrCdtTrfInitn.AppendChild(PmtInf);
                root.AppendChild(CstmrCdtTrfInitn);

            }
            catch (Exception exhepRemittanceInformation)
            {
                // The handler receives the PmtInf's source node, which in batch mode need not be
                // the node of the failing transaction.
                CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, exhepRemittanceInformation, _objCurrNode);
                throw exhepRemittanceInformation;
            }
        }

        /// <summary>
        /// Versions the specified result XML.
        /// </summary>
        /// <param name="resultXml">The result XML.</param>
        /// <returns></returns>
        public Boolean Version(ref XmlDocument resultXml)
        {
            // Replaces the content of the caller's document with a fixed version string; the
            // document passed in must not be null.
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");

            return true;
        }
        #endregion IXmlConverter Members
    }
}
