/*
 * Builds an ISO 20022 pain.001.001.03 customer credit transfer document for the C-SUISSE channel
 * from an input XML whose root holds a GrpHdr and one or more Betaling payment elements, and is
 * exported through MEF as an IXmlConverter tagged with channel and bank metadata. ConvertPayment
 * writes one GrpHdr, then for each Betaling builds a PmtInf block holding exactly one CdtTrfTxInf,
 * picking sub-elements from the payment method (Betalingsmetode) and the Kanal fields. Each
 * mapping section runs in its own try, where a CustomExceptionHandler method reports the failing
 * section before the exception is rethrown. Transaction-log values are gathered in one string and
 * written through DBConnection only after every payment has converted.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel.Composition;

using QUAMEREN;
using System.Data;
using static QUAMEREN.EnumTransactionType;

namespace QUAMEREN
{
    //C-SUISSE EBICS/ISO20022 Channel
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "C-SUISSE")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "Credit Suisse")]
    public class CreditSuisseISO20022Converter : IXmlConverter
    {
        public bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            throw new NotImplementedException();
        }

        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList paymentList;
            XmlNode paymentNode;
            // The root element is the source of the group header: its GrpHdr child feeds MsgId,
            // CtrlSum and InitgPtyNm, and its first direct Betaling child feeds the authorisation
            // code and booking key, so header-level values come from the first payment only.
            XmlNode gruppeHoved = paymentXml.DocumentElement;

            // GetElementsByTagName searches the whole document, so every Betaling element counts,
            // even if it is not a direct child of the root.
            paymentList = paymentXml.GetElementsByTagName("Betaling");
            #region Iteration af de enkelte betalinger i UBIXML
            // With no Betaling elements nothing is built, the caller's sepaXmlDoc is left as
            // passed in, and the method still returns true.
            if (paymentList.Count > 0)
            {
                // Def af sepaXml
                sepaXmlDoc = new XmlDocument();
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                // Whitespace is preserved so the later reparse of OuterXml keeps the document
                // exactly as serialised.
                sepaXmlDoc.PreserveWhitespace = true;
                XmlElement sepahoved = sepaXmlDoc.CreateElement("Document");
                sepahoved.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // The default namespace is only set as an attribute here; the elements themselves
                // are created without a namespace, which is why the document is reparsed after the
                // loop.
                sepahoved.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");

                sepaXmlDoc.AppendChild(sepahoved);
                // Accumulates the transaction-log column values for the header and every payment;
                // each GenerateColumnValuesForTransactionLog call receives the current string and
                // its result replaces it.
                string sqlInsertTxts = "";
                string transStart = "";
                string transEnd = "";
                // This value keys the log rows. When the input has no MsgId the log uses the fixed
                // text here, while the emitted header gets a generated id instead, so the two
                // differ in that case. A missing GrpHdr makes the indexer return null and this
                // line throw before any handler runs.
                string orgMsgId = gruppeHoved["GrpHdr"]["MsgId"] != null && gruppeHoved["GrpHdr"]["MsgId"].InnerText != "" ? gruppeHoved["GrpHdr"]["MsgId"].InnerText : "No message id available";

                // One CstmrCdtTrfInitn element is shared by the whole run: the header goes in
                // first and every PmtInf is appended after it, in input order.
                XmlElement customerCreditTransferInitiation = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                try
                {
                    #region GrupperHoved håndtering
                    try
                    {

                        // Start and end timestamps bracket the header build and are passed to the
                        // transaction log.
                        string transHeaderStart = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // Def af Document 
                        XmlElement groupHeader = sepaXmlDoc.CreateElement("GrpHdr");

                        if (gruppeHoved["GrpHdr"]["MsgId"] != null && gruppeHoved["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", gruppeHoved["GrpHdr"]["MsgId"].InnerText));
                        }
                        else {
                            // Without an input MsgId a new one comes from CommonTools.GetMsgid, so
                            // the output header always has a MsgId.
                            groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }

                        groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        // Authstn is written only when the first payment carries a Statusniveau,
                        // and its text goes unchanged into Cd.
                        if (gruppeHoved["Betaling"]["Statusniveau"] != null && gruppeHoved["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement authenticationNode = sepaXmlDoc.CreateElement("Authstn");
                            authenticationNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", gruppeHoved["Betaling"]["Statusniveau"].InnerText));
                            groupHeader.AppendChild(authenticationNode);
                        }
                        // NbOfTxs is the number of Betaling elements found, since each produces
                        // exactly one transaction; three payments give "3".
                        groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", paymentList.Count.ToString()));
                        if (gruppeHoved["GrpHdr"]["CtrlSum"] != null && gruppeHoved["GrpHdr"]["CtrlSum"].InnerText != "")
                        {
                            // CtrlSum is optional and only copied when present, passed through
                            // CommonTools.GetAmount like the payment amounts.
                            groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", CommonTools.GetAmount(gruppeHoved["GrpHdr"]["CtrlSum"].InnerText)));
                        }

                        // Initgparty block.
                        XmlElement initiatingParty = sepaXmlDoc.CreateElement("InitgPty");

                        if (gruppeHoved["GrpHdr"]["InitgPtyNm"] != null && gruppeHoved["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            initiatingParty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", gruppeHoved["GrpHdr"]["InitgPtyNm"].InnerText));
                        }
                        // InitgPty is always appended, even when no InitgPtyNm exists and it stays
                        // empty.
                        groupHeader.AppendChild(initiatingParty);
                        customerCreditTransferInitiation.AppendChild(groupHeader);

                        #region Gruppehoved til tekstfil
                        string transHeaderEnd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        string bookingKey = gruppeHoved["Betaling"]["Betalingsmetode"].InnerText;

                        if (gruppeHoved["Betaling"]["Betalingsmetode"].InnerText != "" && gruppeHoved["Betaling"]["Betalingsmetode"] != null)
                            bookingKey = gruppeHoved["Betaling"]["Betalingsmetode"].InnerText;

                        // Logs the header as a Header transaction with the root element as its
                        // source, ahead of the per-payment rows.
                        sqlInsertTxts = DBConnection.GenerateColumnValuesForTransactionLog(sqlInsertTxts, orgMsgId, EnumTransactionType.Main(TransactionType.Header), usedChannel, transHeaderStart, transHeaderEnd, gruppeHoved);
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // The handler gets the whole input document, because a header failure is
                        // not tied to one payment; the rethrow then stops the whole conversion.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, paymentXml);
                        throw ex;
                    }
                    #endregion
                    // Evaluering af hver payment node " for hver betaling "
                    foreach (XmlNode payment in paymentList)
                    {
                        // Variable
                        string bookingKeyBetaling = payment.SelectSingleNode("Betalingsmetode").InnerText;
                        // Every payment lookup below uses the payment's direct child elements; a
                        // required child such as TekniskReference, Kanal or Betalingsmetode that
                        // is missing makes the indexer return null and the section's handler
                        // fires.
                        paymentNode = payment;

                        // Marks when this payment's conversion starts, for its transaction-log
                        // row.
                        transStart = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        #region Betaling 
                        // Betalingsinformation block
                        // DEFn af contaninernode/betalingsnode
                        XmlElement paymentInfo = sepaXmlDoc.CreateElement("PmtInf");
                        try
                        {
                            // TekniskReference serves as PmtInfId here and again as EndToEndId in
                            // PmtId, so both carry the same value.
                            paymentInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", paymentNode["TekniskReference"].InnerText));
                            // Cheque payments (CHK) get PmtMtd CHK; every other method is sent as
                            // a transfer, TRF.
                            if (bookingKeyBetaling != "CHK")
                            {
                                paymentInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                paymentInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }
                            // Each PmtInf carries a single transaction, and BtchBookg false asks
                            // for it to be booked on its own.
                            paymentInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "false"));

                            // Configurerer elementerne efter "kanal" i payloaden.
                            if (paymentNode["Kanal"].InnerText == "01" || paymentNode["Kanal"].InnerText == "042")
                            {
                                if (paymentNode["Kanal"].InnerText == "01")
                                {
                                    XmlElement paymentTypeInfo = sepaXmlDoc.CreateElement("PmtTpInf");
                                    XmlElement localInstrument = sepaXmlDoc.CreateElement("LclInstrm");
                                    localInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "CH01"));
                                    paymentTypeInfo.AppendChild(localInstrument);
                                    paymentInfo.AppendChild(paymentTypeInfo);
                                }
                            }
                            else if (!(bookingKeyBetaling == "TRFD" && payment["Kanal"].InnerText == "" && payment["Kanal2"].InnerText == ""))
                            {
                                XmlElement paymentTypeInfo = sepaXmlDoc.CreateElement("PmtTpInf");
                                // SEPA payments get service level SEPA, or URGP when Kanal is
                                // "URGP".
                                if (bookingKeyBetaling == "SEPA")
                                {
                                    XmlElement serviceLevel = sepaXmlDoc.CreateElement("SvcLvl");
                                    if (paymentNode["Kanal"].InnerText != "URGP")
                                    {
                                        serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                    }
                                    else
                                    {
                                        serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                    }
                                    paymentTypeInfo.AppendChild(serviceLevel);
                                }
                                // TRFI payments map Kanal "URGP" to service level URGP; any other
                                // Kanal, including empty, gives NURG.
                                if (bookingKeyBetaling == "TRFI")
                                {
                                    XmlElement serviceLevel = sepaXmlDoc.CreateElement("SvcLvl");

                                    if (paymentNode["Kanal"].InnerText == "URGP")
                                        serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                    else
                                        serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

                                    paymentTypeInfo.AppendChild(serviceLevel);
                                }
                                // TRFD payments always get service level NURG plus a local
                                // instrument: Kanal "URGP" gives SDCL, any other value gives ONCL.
                                if (bookingKeyBetaling == "TRFD")
                                {
                                    XmlElement serviceLevel = sepaXmlDoc.CreateElement("SvcLvl");
                                    serviceLevel.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                    paymentTypeInfo.AppendChild(serviceLevel);
                                    if (paymentNode["Kanal"].InnerText != null)
                                    {
                                        XmlElement localInstrument = sepaXmlDoc.CreateElement("LclInstrm");
                                        if (paymentNode["Kanal"].InnerText == "URGP")
                                            localInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                        else
                                            localInstrument.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));

                                        paymentTypeInfo.AppendChild(localInstrument);
                                    }
                                }
                                // For a method matching none of the three branches, such as CHK,
                                // PmtTpInf is appended with no children.
                                paymentInfo.AppendChild(paymentTypeInfo);
                            }
                            // The execution date comes from Betalingsdato after
                            // CommonTools.FormatDate.
                            paymentInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(paymentNode["Betalingsdato"].InnerText)));
                        } catch (Exception exception4)
                        {
                            // Each section's handler receives the single payment node, so the
                            // report points at the payment that failed.
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, exception4, payment);
                            throw exception4;
                        }
                        #endregion

                        #region Sender
                        // Afsender/debitorinformation
                        try
                        {
                            XmlElement debtor = sepaXmlDoc.CreateElement("Dbtr");
                            // The debtor name is the company name (Firmanavn), which must exist on
                            // every payment.
                            debtor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentNode["Firmanavn"].InnerText));

                            XmlElement postAdress = sepaXmlDoc.CreateElement("PstlAdr");
                            // The street line in Afsender3 is split by CommonTools.SplitAddress
                            // into the StrtNm and BldgNb nodes passed by ref; postcode and town
                            // are only written when this street line exists.
                            if (paymentNode["Afsender3"] != null && paymentNode["Afsender3"].InnerText != "")
                            {

                                XmlElement sAdr = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                XmlElement bAdr = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                CommonTools.SplitAddress(paymentNode["Afsender3"].InnerText, ref sAdr, ref bAdr);
                                postAdress.AppendChild(sAdr);
                                postAdress.AppendChild(bAdr);

                                if (paymentNode["Afsenderpostnr"] != null && !String.IsNullOrEmpty(paymentNode["Afsenderpostnr"].InnerText))
                                {
                                    postAdress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", paymentNode["Afsenderpostnr"].InnerText));
                                }

                                if (paymentNode["Afsenderby"] != null && !String.IsNullOrEmpty(paymentNode["Afsenderby"].InnerText))
                                {
                                    postAdress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", paymentNode["Afsenderby"].InnerText));

                                }

                            }
                            // Ctry is always written for the debtor, even when no street address
                            // is given.
                            postAdress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Afsenderlandekode"].InnerText));

                            debtor.AppendChild(postAdress);
                            // The bank agreement number becomes the debtor's organisation Id with
                            // scheme BANK, except for TRFD, where the same number is used as the
                            // debtor agent's clearing member id instead.
                            if (paymentNode["Bankaftalenummer"].InnerText != "" && bookingKeyBetaling != "TRFD")
                            {
                                XmlElement debitorInformation = sepaXmlDoc.CreateElement("Id");
                                XmlElement orgId = sepaXmlDoc.CreateElement("OrgId");
                                XmlElement Othr = sepaXmlDoc.CreateElement("Othr");

                                debitorInformation.AppendChild(orgId);
                                Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Bankaftalenummer"].InnerText));

                                XmlElement schmeName = sepaXmlDoc.CreateElement("SchmeNm");
                                schmeName.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                                Othr.AppendChild(schmeName);

                                orgId.AppendChild(Othr);
                                debtor.AppendChild(debitorInformation);

                            }
                            paymentInfo.AppendChild(debtor);
                        }
                        catch (Exception exception5)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, exception5, payment);
                            throw exception5;
                        }
                        #endregion


                        // Bankrelationer /Debtor account (accountnode)
                        XmlElement debtorAccount = sepaXmlDoc.CreateElement("DbtrAcct");
                        try
                        {
                            XmlElement debtorInfo = sepaXmlDoc.CreateElement("Id");

                            // With no sender IBAN, the account is given as BBAN: registration
                            // number and account number joined with no separator, so "1234" and
                            // "5678901" give "12345678901".
                            if (paymentNode["Afsenderbankiban"].InnerText == "")
                            {

                                XmlElement OtherId = sepaXmlDoc.CreateElement("Othr");

                                OtherId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Afsenderbankregnr"].InnerText + paymentNode["Afsenderbankkontonr"].InnerText));

                                XmlElement schmeName = sepaXmlDoc.CreateElement("SchmeNm");
                                schmeName.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                OtherId.AppendChild(schmeName);

                                debtorInfo.AppendChild(OtherId);
                            }
                            else
                            {
                                debtorInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentNode["Afsenderbankiban"].InnerText));

                            }

                            debtorAccount.AppendChild(debtorInfo);
                            paymentInfo.AppendChild(debtorAccount);
                        }
                        catch (Exception exception6)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, exception6, payment);
                            throw exception6;
                        }

                        // PmtInf children must follow the pain.001 sequence: Dbtr, DbtrAcct,
                        // DbtrAgt, then ChrgBr and the transaction.
                        try
                        {
                            if (bookingKeyBetaling == "TRFD")
                            {
                                // IBAN af den sendende bank  
                                paymentInfo.AppendChild(debtorAccount);

                                XmlElement debtorBank = sepaXmlDoc.CreateElement("DbtrAgt");
                                XmlElement financialInstitutionId = sepaXmlDoc.CreateElement("FinInstnId");

                                // For TRFD the debtor bank is named by clearing-system membership
                                // instead of BIC: ClrSysId with code CHBCC, then MmbId with the
                                // bank agreement number, in that order inside ClrSysMmbId.
                                XmlElement clrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                XmlElement clrSysId = sepaXmlDoc.CreateElement("ClrSysId");
 
                                financialInstitutionId.AppendChild(clrSysMmbId);
                                clrSysMmbId.AppendChild(clrSysId);

                                clrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CHBCC"));
                                clrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", paymentNode["Bankaftalenummer"].InnerText));

                                debtorBank.AppendChild(financialInstitutionId);
                                paymentInfo.AppendChild(debtorBank);

                            }
                            else
                            {
                                paymentInfo.AppendChild(debtorAccount);

                                XmlElement debtorBank = sepaXmlDoc.CreateElement("DbtrAgt");
                                XmlElement financialInstitutionId = sepaXmlDoc.CreateElement("FinInstnId");


                                // Outside TRFD the BIC is optional, while the bank's PstlAdr with
                                // Ctry is always written.
                                if (!string.IsNullOrEmpty(paymentNode["Afsenderbankswift"].InnerText))
                                {
                                    financialInstitutionId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentNode["Afsenderbankswift"].InnerText));
                                }

                                XmlElement postadress = sepaXmlDoc.CreateElement("PstlAdr");
                                postadress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Afsenderbanklandekode"].InnerText));

                                financialInstitutionId.AppendChild(postadress);
                                debtorBank.AppendChild(financialInstitutionId);
                                paymentInfo.AppendChild(debtorBank);
                            }
                        }
                        catch (Exception exception7)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, exception7, payment);
                            throw exception7;
                        }


                        // One CdtTrfTxInf is built per payment and appended to PmtInf only at the
                        // end, so ChrgBr added below still comes before it.
                        XmlElement cretitTransferInformation = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        #region Transaktionsinformation
                        try
                        {
                            // The charge bearer code is copied unchanged into PmtInf and skipped
                            // when empty.
                            if (paymentNode["Omkostningskode1"].InnerText != "")
                            {
                                paymentInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", paymentNode["Omkostningskode1"].InnerText));
                            }
                            XmlElement payId = sepaXmlDoc.CreateElement("PmtId");
                            // InstrId carries the sender's own reference, while EndToEndId repeats
                            // the technical reference used for PmtInfId.
                            payId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", paymentNode["Afsenderreference"].InnerText));
                            payId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", paymentNode["TekniskReference"].InnerText));
                            cretitTransferInformation.AppendChild(payId);


                            XmlElement amount = sepaXmlDoc.CreateElement("Amt");

                            // Without a counter-value currency the amount is sent as InstdAmt in
                            // Valutakode; with one it becomes EqvtAmt, where the amount stays in
                            // Valutakode and CcyOfTrf names the currency to transfer, for example
                            // an amount in EUR with Modvaerdivalutakode CHF.
                            if (paymentNode["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement instdAmt = sepaXmlDoc.CreateElement("InstdAmt");

                                instdAmt.InnerText = CommonTools.GetAmount(paymentNode["Belob"].InnerText);
                                instdAmt.SetAttribute("Ccy", paymentNode["Valutakode"].InnerText);

                                amount.AppendChild(instdAmt);
                                cretitTransferInformation.AppendChild(amount);
                            }
                            else
                            {
                                XmlElement eqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement amt = sepaXmlDoc.CreateElement("Amt");
                                amt.InnerText = CommonTools.GetAmount(paymentNode["Belob"].InnerText);
                                amt.SetAttribute("Ccy", paymentNode["Valutakode"].InnerText);
                                eqvtAmt.AppendChild(amt);
                                eqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", paymentNode["Modvaerdivalutakode"].InnerText));
                                amount.AppendChild(eqvtAmt);
                                cretitTransferInformation.AppendChild(amount);
                            }
                            // Exchange-rate information is only written when a rate type
                            // (Kurstype) exists; the contract id is added only when
                            // Kursaftalenummer is also set.
                            if (paymentNode["Kurstype"].InnerText != "")
                            {
                                XmlElement exchangeRateInformation = sepaXmlDoc.CreateElement("XchgRateInf");
                                if (paymentNode["Kurstype"].InnerText != "")
                                {
                                    exchangeRateInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", paymentNode["Kurstype"].InnerText));
                                }
                                if (paymentNode["Kursaftalenummer"].InnerText != "")
                                {
                                    exchangeRateInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", paymentNode["Kursaftalenummer"].InnerText));
                                }
                                cretitTransferInformation.AppendChild(exchangeRateInformation);
                            }

                            // Check Information
                            if (bookingKeyBetaling == "CHK")
                            {
                                XmlElement checkInstruction = sepaXmlDoc.CreateElement("ChqInstr");
                                checkInstruction.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                                if (paymentNode["Kanal"].InnerText != "CASH")
                                {
                                    XmlElement deliveryMethod = sepaXmlDoc.CreateElement("DlvryMtd");
                                    // For other cheques Kanal is sent as the delivery method code,
                                    // and Kanal2, when set, as the forms code.
                                    deliveryMethod.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentNode["Kanal"].InnerText));
                                    checkInstruction.AppendChild(deliveryMethod);

                                    if (paymentNode["Kanal2"].InnerText != "")
                                    {
                                        checkInstruction.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", paymentNode["Kanal2"].InnerText));
                                    }
                                    // A print location is added only for PUDB delivery with a
                                    // Danish sender bank, and it takes the sender bank's
                                    // registration number.
                                    if (paymentNode["Kanal"].InnerText == "PUDB" && paymentNode["Afsenderbanklandekode"].InnerText == "DK")
                                        checkInstruction.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", paymentNode["Afsenderbankregnr"].InnerText));
                                }

                                cretitTransferInformation.AppendChild(checkInstruction);

                            }
                        }
                        catch (Exception exception8)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, exception8, payment);
                            throw exception8;
                        }
                        #endregion

                        #region Kreditor
                        try
                        {
                            //Läser information för kreditorbanken.
                            if (bookingKeyBetaling != "CHK")
                            {
                                XmlElement creditorAgent = sepaXmlDoc.CreateElement("CdtrAgt");
                                XmlElement creditorBankInformation = sepaXmlDoc.CreateElement("FinInstnId");

                                // A receiver BIC is preferred; only when it is empty is a clearing
                                // member id built from Modtagerbankkode and Modtagerbanknummer,
                                // and with neither the FinInstnId stays empty.
                                if (paymentNode["Modtagerbankswift"].InnerText != "")
                                {
                                    creditorBankInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentNode["Modtagerbankswift"].InnerText));
                                }
                                else if (paymentNode["Modtagerbanknummer"].InnerText != "")
                                {
                                    XmlElement ClearingSystemCode = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                    XmlElement ClearingSystemMemberId = sepaXmlDoc.CreateElement("ClrSysId");
                                    ClearingSystemMemberId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentNode["Modtagerbankkode"].InnerText));
                                    ClearingSystemCode.AppendChild(ClearingSystemMemberId);
                                    ClearingSystemCode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", paymentNode["Modtagerbanknummer"].InnerText));

                                    creditorBankInformation.AppendChild(ClearingSystemCode);
                                }
                                // TRFD payments never get the receiver bank's country; other
                                // methods get it only when Modtagerbanklandekode is set.
                                if (bookingKeyBetaling != "TRFD")
                                {
                                    XmlElement branchInformation = sepaXmlDoc.CreateElement("PstlAdr");
                                    if (paymentNode["Modtagerbanklandekode"].InnerText != "")
                                    {
                                        branchInformation.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerbanklandekode"].InnerText));
                                    }
                                    if (branchInformation.HasChildNodes)
                                    {
                                        creditorBankInformation.AppendChild(branchInformation);
                                    }

                                }

                                // Empty FinInstnId and CdtrAgt elements are left out, so a payment
                                // with no receiver bank data emits no CdtrAgt.
                                if (creditorBankInformation.HasChildNodes)
                                {
                                    creditorAgent.AppendChild(creditorBankInformation);
                                }
                                if (creditorAgent.HasChildNodes)
                                {
                                    cretitTransferInformation.AppendChild(creditorAgent);
                                }
                            }
                        }
                        catch (Exception exception11)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, exception11, payment);
                            throw exception11;
                        }
                        #endregion

                        #region Modtager
                        // 3.18 Creditor
                        try
                        {
                            XmlElement creditor = sepaXmlDoc.CreateElement("Cdtr");
                            // The creditor name is always written from Modtagernavn, which must
                            // exist.
                            creditor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentNode["Modtagernavn"].InnerText));

                            // 3.19 Creditor postal address (add.info.)
                            XmlElement postAdress = sepaXmlDoc.CreateElement("PstlAdr");
                            // TRFD gets a structured address split into street, building number,
                            // postcode and town, followed by country.
                            if (bookingKeyBetaling == "TRFD")
                            {
                                if (paymentNode["Modtageradresse"] != null && !string.IsNullOrEmpty(paymentNode["Modtageradresse"].InnerText))
                                {

                                    XmlElement sAdr = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                    XmlElement bAdr = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                    CommonTools.SplitAddress(paymentNode["Modtageradresse"].InnerText, ref sAdr, ref bAdr);
                                    postAdress.AppendChild(sAdr);
                                    postAdress.AppendChild(bAdr);

                                    if (paymentNode["Modtagerpostnr"] != null && !string.IsNullOrEmpty(paymentNode["Modtagerpostnr"].InnerText))
                                    {
                                        postAdress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", paymentNode["Modtagerpostnr"].InnerText));
                                    }
                                    if (paymentNode["Modtagerby"] != null && !string.IsNullOrEmpty(paymentNode["Modtagerby"].InnerText))
                                    {
                                        postAdress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", paymentNode["Modtagerby"].InnerText));
                                    }

                                }
                                if (paymentNode["Modtagerlandekode"] != null && !string.IsNullOrEmpty(paymentNode["Modtagerlandekode"].InnerText))
                                {
                                    postAdress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerlandekode"].InnerText));
                                }
                            }

                            else
                            {
                                // Other methods get the country first and then the whole
                                // Modtageradresse as one AdrLine, written whenever that element
                                // exists, even with empty text.
                                if (paymentNode["Modtagerlandekode"] != null && !String.IsNullOrEmpty(paymentNode["Modtagerlandekode"].InnerText))
                                {
                                    postAdress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerlandekode"].InnerText));
                                }
                                if (paymentNode["Modtageradresse"] != null)
                                {
                                    postAdress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentNode["Modtageradresse"].InnerText));
                                }
                            }
                            // PstlAdr is only attached when it got at least one child, so a
                            // creditor with no address data carries just a name.
                            if (postAdress.HasChildNodes)
                            {
                                creditor.AppendChild(postAdress);
                            }
                            cretitTransferInformation.AppendChild(creditor);
                        }
                        catch (Exception exception13)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, exception13, payment);
                            throw exception13;
                        }
                        #endregion

                        #region Modtagerkonto
                        try
                        {
                            if (bookingKeyBetaling != "CHK")
                            {
                                // Kanal "01" or "042" identifies the creditor account by
                                // Kreditornummer under Othr, without a scheme name.
                                if (paymentNode["Kanal"].InnerText == "01" || paymentNode["Kanal"].InnerText == "042")
                                {

                                    XmlElement accountElement = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement idNode = sepaXmlDoc.CreateElement("Id");

                                    XmlElement otherID = sepaXmlDoc.CreateElement("Othr");
                                    otherID.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Kreditornummer"].InnerText));
                                    idNode.AppendChild(otherID);
                                    accountElement.AppendChild(idNode);
                                    cretitTransferInformation.AppendChild(accountElement);

                                }
                                else
                                {
                                    XmlElement accountElement = sepaXmlDoc.CreateElement("CdtrAcct");
                                    XmlElement idNode = sepaXmlDoc.CreateElement("Id");
                                    // Otherwise an IBAN is used when given; if not, registration
                                    // and account numbers are joined into a BBAN, as for the
                                    // debtor account.
                                    if (paymentNode["ModtagerbankIBAN"].InnerText != "")
                                    {
                                        idNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentNode["ModtagerbankIBAN"].InnerText));
                                    }
                                    else
                                    {
                                        XmlElement othrId = sepaXmlDoc.CreateElement("Othr");
                                        othrId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Modtagerbankregnr"].InnerText + paymentNode["Modtagerbankkontonr"].InnerText));

                                        idNode.AppendChild(othrId);

                                        XmlElement schementId = sepaXmlDoc.CreateElement("SchmeNm");
                                        schementId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                        othrId.AppendChild(schementId);
                                    }
                                    accountElement.AppendChild(idNode);
                                    cretitTransferInformation.AppendChild(accountElement);
                                }
                            }
                        }
                        catch (Exception exception15)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, exception15, payment);
                            throw exception15;
                        }
                        #endregion

                        #region Modtageradvisering
                        try
                        {
                            // The receiver reference is sent as a proprietary purpose code and
                            // skipped when empty.
                            if (paymentNode["Modtagerreference"].InnerText != "")
                            {
                                XmlElement purpose = sepaXmlDoc.CreateElement("Purp");
                                purpose.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", paymentNode["Modtagerreference"].InnerText));
                                cretitTransferInformation.AppendChild(purpose);
                            }

                            // Advisering til modtager..
                            XmlElement remittanceInformation = sepaXmlDoc.CreateElement("RmtInf");

                            // Tekst til Modtager informationerne kommer fra adviseringsnoden ude i "feltet"
                            XmlNodeList advList = paymentNode["Advisering"].SelectNodes("Tekst");

                            // Advice text lines under Advisering are passed to
                            // CommonTools.BuildAdviceLines, which fills RmtInf with Ustrd
                            // elements; an Advisering element must exist, or SelectNodes is called
                            // on null and the handler fires.
                            if (advList.Count > 0)
                            {
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", advList, ref remittanceInformation, ref sepaXmlDoc);
                            }
                            else if (paymentNode["Kanal"].InnerText == "01" || paymentNode["Kanal"].InnerText == "042")
                            {
                                XmlElement strd = sepaXmlDoc.CreateElement("Strd");

                                XmlElement cdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");

                                cdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", paymentNode["Debitoridentifikation"].InnerText));
                                strd.AppendChild(cdtrRefInf);

                                remittanceInformation.AppendChild(strd);
                            }

                            // RmtInf is dropped when neither advice text nor a structured
                            // reference was added.
                            if (remittanceInformation.HasChildNodes)
                            {
                                cretitTransferInformation.AppendChild(remittanceInformation);
                            }

                            paymentInfo.AppendChild(cretitTransferInformation);
                            customerCreditTransferInitiation.AppendChild(paymentInfo);
                            // On later passes this appends the same CstmrCdtTrfInitn node again,
                            // which moves it rather than copying it, so Document keeps a single
                            // child holding every PmtInf.
                            sepaXmlDoc.DocumentElement.AppendChild(customerCreditTransferInitiation);
                        }
                        catch (Exception exception16)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, exception16, payment);
                            throw exception16;
                        }
                        #endregion

                        #region transaktionslog
                        // The payment's end timestamp closes the interval logged for this payment
                        // as a Payment transaction, with the payment node as its source.
                        transEnd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        sqlInsertTxts = DBConnection.GenerateColumnValuesForTransactionLog(sqlInsertTxts, orgMsgId, EnumTransactionType.Main(TransactionType.Payment), usedChannel, transStart, transEnd, payment);
                        #endregion

                        // Both timestamps are cleared so the next payment starts from empty
                        // values.
                        transEnd = "";
                        transStart = "";

                    }
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // The log is written once, after all payments converted; if any payment
                    // throws, the rethrow skips this line and no log rows are stored for the run.
                    DBConnection.ExecuteTransactionFromString(sqlInsertTxts);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            #endregion
            
            // True is returned both after a conversion and when no payments were found; failures
            // reach the caller as exceptions, not as false.
            return true;

        }

        public bool Version(ref XmlDocument resultXml)
        {
            // The caller must pass an existing XmlDocument; its content is replaced by a fixed
            // result element holding the converter's version text.
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");

            return true;
        }
    }
}
