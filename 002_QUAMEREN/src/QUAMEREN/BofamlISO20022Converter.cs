/*
 * Builds an ISO 20022 pain.001.001.03 credit transfer document from an input XML in which each
 * Betaling element describes one payment. The class is exported through MEF as an IXmlConverter
 * for the channel ISO-BOFAML. ConvertPayment first builds a group header from the input's GrpHdr
 * and its first Betaling. It then builds one PmtInf per Betaling, each holding a single
 * CdtTrfTxInf, and appends the sections in a fixed order. Each section runs in its own try block,
 * so a failure is passed with the offending node to a section-specific CustomExceptionHandler
 * method and then rethrown. Transaction-log values pile up in a string, one entry for the header
 * and one per payment, and reach DBConnection only after the whole document is built and reloaded.
 */
using System;
using System.Xml;
using System.Linq;
using System.ComponentModel.Composition;
using System.Data.SqlClient;

namespace QUAMEREN
{
    /// <summary>
    /// This converter can convert payment to ISO20022 format according to the specification provided by Bank of America Merrill Lynch.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "ISO-BOFAML")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "Bank of America Merrill Lynch")]
    public class BofamlISO20022Converter : IXmlConverter
    {
        /// <summary>
        /// Always throws NotSupportedException, because this converter handles payments only;
        /// resultXml is never touched.
        /// </summary>
        public Boolean ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns true; a failed conversion is rethrown. When the input holds no "Betaling" element,
        /// sepaXmlDoc is left exactly as the caller passed it.
        /// </summary>
        public Boolean ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, String usedChannel, Boolean batch = false)
        {
            XmlNodeList batchNodeList, transactionsNodeList;
            XmlNode currentTransactionNode;

            // The input's root element. Its indexer returns the first direct child element with
            // the given name, or null. So the header fields below come from the GrpHdr child and
            // from the first Betaling that is a direct child of the root.
            var payment = paymentXml.DocumentElement;
            // GetElementsByTagName searches the whole tree, so every Betaling at any depth is
            // converted, in document order. The count also becomes NbOfTxs.
            transactionsNodeList = paymentXml.GetElementsByTagName("Betaling");

            // When there is no Betaling, nothing is logged to the database either.
            if (transactionsNodeList.Count > 0)
            {
                // The caller's document is replaced, not edited, and the ref parameter carries the
                // new one back. The PreserveWhitespace setting below also applies when the
                // finished text is reloaded near the end.
                sepaXmlDoc = new XmlDocument();
                // An empty standalone argument leaves the standalone attribute out of the
                // declaration.
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                sepaXmlDoc.PreserveWhitespace = true;


                var root = sepaXmlDoc.CreateElement("Document");
                // Declares the xsi prefix only; no element or attribute built below uses it.
                root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // Sets the default namespace as a plain attribute. Elements created later with
                // CreateElement(name) carry no namespace URI of their own, so the finished document
                // is read back to put them in the pain.001.001.03 namespace.
                root.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(root);

                string dbInsertTransactionLogValues = "";
                // Used only as the key for the database log. When MsgId is missing or empty, the
                // log gets this fixed text while the document gets a generated id from
                // CommonTools.GetMsgid, so the two then differ.
                string clientMsgid = (payment["GrpHdr"]["MsgId"] != null && payment["GrpHdr"]["MsgId"].InnerText != "") ? payment["GrpHdr"]["MsgId"].InnerText : "No message id available";

                // Created once and shared by every loop iteration; each PmtInf is appended to it
                // inside the loop.
                var cstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

                try
                {
                    // GroupHeader
                    try
                    {
                        // Local time with milliseconds, taken before the header is built, so the
                        // logged header duration covers the building.
                        string batchDbLogStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        var grpHdr = sepaXmlDoc.CreateElement("GrpHdr");

                        // MsgId
                        if (payment["GrpHdr"]["MsgId"] != null && payment["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            // Copied straight from the input when it is present and non-empty;
                            // otherwise the else branch asks CommonTools.GetMsgid for one.
                            grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", payment["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            // Draf id
                            grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }

                        // CreDtTm
                        grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                        // Autorisation
                        if (payment["Betaling"]["Statusniveau"] != null && payment["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            // The authorisation code comes from the first direct Betaling only and
                            // is added only when Statusniveau exists and is non-empty. Later
                            // payments' Statusniveau values are not read here.
                            var authstn = sepaXmlDoc.CreateElement("Authstn");
                            authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", payment["Betaling"]["Statusniveau"].InnerText));
                            grpHdr.AppendChild(authstn);
                        }

                        // Nb of TXs
                        grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", transactionsNodeList.Count.ToString()));

                        // Initt
                        var initg = sepaXmlDoc.CreateElement("InitgPty");

                        // The name is optional. InitgPty is appended even when it ends up with no
                        // children.
                        if (payment["GrpHdr"]["InitgPtyNm"] != null && payment["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            initg.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", payment["GrpHdr"]["InitgPtyNm"].InnerText));
                        }

                        // The chain Id/OrgId/Othr/Id carries the bank agreement number of the
                        // first direct Betaling. It is added only when that text is non-empty.
                        if (payment["Betaling"]["Bankaftalenummer"].InnerText != "")
                        {
                            var id = sepaXmlDoc.CreateElement("Id");
                            initg.AppendChild(id);

                            var orgId = sepaXmlDoc.CreateElement("OrgId");
                            id.AppendChild(orgId);

                            var othr = sepaXmlDoc.CreateElement("Othr");
                            othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", payment["Betaling"]["Bankaftalenummer"].InnerText));

                            orgId.AppendChild(othr);
                        }

                        // GrpHdr has to be in place before any PmtInf, because the loop appends
                        // its PmtInf blocks to the same CstmrCdtTrfInitn after it.
                        grpHdr.AppendChild(initg);
                        cstmrCdtTrfInitn.AppendChild(grpHdr);

                        // GroupHeader: DatabaseLogging
                        string dbInsertTransactionLogFinishTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        string paymentMethodCode = (payment["Betaling"]["Betalingsmetode"].InnerText != "" && payment["Betaling"]["Betalingsmetode"] != null) ? payment["Betaling"]["Betalingsmetode"].InnerText : "";
                        // Starts the log string with the header entry. Each payment later adds its
                        // own entry to the returned string, and nothing reaches the database until
                        // the single call after the loop.
                        dbInsertTransactionLogValues = DBConnection.GenerateColumnValuesForTransactionLog(dbInsertTransactionLogValues, clientMsgid, EnumTransactionType.Main(TransactionType.Header), usedChannel, batchDbLogStartTime, dbInsertTransactionLogFinishTime, payment);
                    }
                    catch (Exception e)
                    {
                        // This handler gets the whole input root, while the section handlers below
                        // get the current Betaling. The exception then leaves the method, and the
                        // caller's reference already points to the partly built document.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, e, payment);
                        throw e;
                    }

                    // Each Betaling becomes one PmtInf holding exactly one CdtTrfTxInf. Each
                    // section has its own try block, so the handler that runs identifies which
                    // part failed.
                    foreach (XmlNode transaction in transactionsNodeList)
                    {
                        // The per-payment log start time, in the same format as the header's.
                        string dbLogStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        XmlNode transactionNode = transaction;

                        currentTransactionNode = transaction;

                        // A relative XPath that selects the child Betalingsmetode. This code
                        // decides PmtMtd and the service level, whether cheque instructions are
                        // written, and whether creditor agent and creditor account are skipped.
                        string paymentMethodCode = transaction.SelectSingleNode("Betalingsmetode").InnerText;

                        var pmtInf = sepaXmlDoc.CreateElement("PmtInf");

                        // PmtInfId
                        try
                        {
                            // The technical reference is used as PmtInfId here and again as
                            // EndToEndId in PmtId below.
                            pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", transactionNode["TekniskReference"].InnerText));

                            // Payment Information: PmtMtd
                            if (paymentMethodCode != "CHK")
                            {
                                // Every code other than CHK, including an empty one, maps to TRF.
                                pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                //Denmark - check -> "CHK"
                                pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }

                            // Payment Information: PmtTpInf
                            var pmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");

                            // Payment Information: PmtTpInf: SvcLvl: SEPA
                            if (paymentMethodCode == "SEPA")
                            {
                                // For SEPA, Kanal URGP gives service level URGP; any other Kanal
                                // gives SEPA.
                                var svcLvl = sepaXmlDoc.CreateElement("SvcLvl");

                                if (transaction["Kanal"].InnerText != "URGP")
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                }
                                else
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                pmtTpInf.AppendChild(svcLvl);
                            }

                            // Payment Information: PmtTpInf: SvcLvl: TRFI
                            if (paymentMethodCode == "TRFI")
                            {
                                // TRFI maps Kanal URGP to URGP and every other Kanal to NURG.
                                var svcLvl = sepaXmlDoc.CreateElement("SvcLvl");

                                //Denmark - Priority transfers -> "URGP"
                                if (transaction["Kanal"].InnerText == "URGP")
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                else
                                {
                                    //Denmark - normal urgency transfers -> "NURG"
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                }
                                pmtTpInf.AppendChild(svcLvl);
                            }

                            // Payment Information: PmtTpInf: SvcLvl: TRFD
                            if (paymentMethodCode == "TRFD")
                            {
                                // TRFD always gets service level NURG plus a local instrument:
                                // SDCL when Kanal is URGP, otherwise ONCL.
                                var svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                pmtTpInf.AppendChild(svcLvl);

                                if (transaction["Kanal"].InnerText != null)
                                {
                                    var lclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                    if (transaction["Kanal"].InnerText == "URGP")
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

                            // Appended whatever the code is. For CHK, or any code other than SEPA,
                            // TRFI and TRFD, this is an empty PmtTpInf.
                            pmtInf.AppendChild(pmtTpInf);

                            // The payment date text goes through CommonTools.FormatDate before it
                            // is written.
                            pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(transaction["Betalingsdato"].InnerText)));
                        }
                        catch (Exception exeption)
                        {
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, exeption, transaction);
                            throw exeption;
                        }

                        // Debitor Information
                        try
                        {
                            // The debtor section holds the name from Firmanavn and a postal
                            // address with only the sender country.
                            var dbtr = sepaXmlDoc.CreateElement("Dbtr");
                            dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", transactionNode["Firmanavn"].InnerText));

                            //Address tag is only requited when transferring funds from EU to outside EU (cross boarder)
                            var pstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            // Written for every payment, even when Afsenderlandekode is empty, so
                            // an empty Ctry element can appear.
                            pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", transactionNode["Afsenderlandekode"].InnerText));
                            dbtr.AppendChild(pstlAdr);
                            string bankAgreementNumber = transactionNode["Bankaftalenummer"].InnerText;

                            pmtInf.AppendChild(dbtr);
                        }
                        catch (Exception exeption)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, exeption, transaction);
                            throw exeption;
                        }

                        // Debitor Account Information
                        try
                        {
                            var dbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");

                            var id = sepaXmlDoc.CreateElement("Id");
                            // An empty IBAN falls back to a BBAN made by joining registration
                            // number and account number with no separator; for example, "1234" and
                            // "5678901" give "12345678901". Otherwise only the IBAN is written.
                            if (transactionNode["Afsenderbankiban"].InnerText == "")
                            {
                                var othr = sepaXmlDoc.CreateElement("Othr");
                                othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", transactionNode["Afsenderbankregnr"].InnerText + transactionNode["Afsenderbankkontonr"].InnerText));

                                var schemeName = sepaXmlDoc.CreateElement("SchmeNm");
                                schemeName.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                othr.AppendChild(schemeName);

                                id.AppendChild(othr);
                            }
                            else
                            {
                                id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", transactionNode["Afsenderbankiban"].InnerText));
                            }
                            dbtrAcct.AppendChild(id);

                            // The debtor account currency is always written, unlike the creditor
                            // account below, which carries none.
                            dbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", transactionNode["Afsenderbankvaluta"].InnerText));

                            pmtInf.AppendChild(dbtrAcct);
                        }
                        catch (Exception exeption)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, exeption, transaction);
                            throw exeption;
                        }

                        // Debitor Agent Information
                        try
                        {
                            var dbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");

                            var finInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                            // The BIC is added only when present. The country address is added
                            // either way, so FinInstnId always has at least one child.
                            if (!String.IsNullOrEmpty(transactionNode["Afsenderbankswift"].InnerText))
                            {
                                finInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", transactionNode["Afsenderbankswift"].InnerText));
                            }

                            //Address tag is only requited when transferring funds from EU to outside EU (cross boarder)
                            var pstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", transactionNode["Afsenderbanklandekode"].InnerText));
                            finInstnId.AppendChild(pstlAdr);
                            dbtrAgt.AppendChild(finInstnId);

                            pmtInf.AppendChild(dbtrAgt);
                        }
                        catch (Exception exeption)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, exeption, transaction);
                            throw exeption;
                        }

                        // Created outside the try blocks because the transaction, creditor agent,
                        // creditor, creditor account and remittance sections all add to it before
                        // it is appended to pmtInf.
                        var cdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");

                        // Transaction Infromation
                        try
                        {
                            // ChrgBr goes into PmtInf, not into the transaction. It is appended
                            // now so it lands after DbtrAgt and before CdtTrfTxInf, which is
                            // appended last.
                            if (transactionNode["Omkostningskode1"].InnerText != "")
                            {
                                pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", transactionNode["Omkostningskode1"].InnerText));
                            }

                            //Ref - Identyfikation card
                            var pmtId = sepaXmlDoc.CreateElement("PmtId");
                            // The sender reference becomes InstrId, and the technical reference
                            // becomes EndToEndId.
                            pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", transactionNode["Afsenderreference"].InnerText));
                            pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", transactionNode["TekniskReference"].InnerText));

                            cdtTrfTxInf.AppendChild(pmtId);

                            //Payment ammount
                            var paymentElement = sepaXmlDoc.CreateElement("Amt");

                            // An empty counter-value currency means the amount is instructed in
                            // its own currency; otherwise it is written as an equivalent amount.
                            // For example, Valutakode DKK with Modvaerdivalutakode USD gives
                            // EqvtAmt containing Amt Ccy="DKK" and CcyOfTrf USD. Both branches
                            // take the amount text from CommonTools.GetAmount.
                            if (transactionNode["Modvaerdivalutakode"].InnerText == "")
                            {
                                //Payment in the instructed currency
                                XmlElement paymentAmount = sepaXmlDoc.CreateElement("InstdAmt");
                                paymentAmount.InnerText = CommonTools.GetAmount(transactionNode["Belob"].InnerText);
                                paymentAmount.SetAttribute("Ccy", transactionNode["Valutakode"].InnerText);
                                paymentElement.AppendChild(paymentAmount);

                                cdtTrfTxInf.AppendChild(paymentElement);
                            }
                            else
                            {
                                //Payment in foreign currency (UDENLANDSK VALUTA)

                                var equivalenceElement = sepaXmlDoc.CreateElement("EqvtAmt");

                                var paymentAmount = sepaXmlDoc.CreateElement("Amt");
                                paymentAmount.InnerText = CommonTools.GetAmount(transactionNode["Belob"].InnerText);
                                paymentAmount.SetAttribute("Ccy", transactionNode["Valutakode"].InnerText);
                                equivalenceElement.AppendChild(paymentAmount);

                                equivalenceElement.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", transactionNode["Modvaerdivalutakode"].InnerText));
                                paymentElement.AppendChild(equivalenceElement);

                                cdtTrfTxInf.AppendChild(paymentElement);
                            }

                            //XchgRateInf
                            if (transactionNode["Kurstype"].InnerText != "")
                            {
                                var xchgRateInf = sepaXmlDoc.CreateElement("XchgRateInf");

                                if (transactionNode["Kurstype"].InnerText != "")
                                {
                                    xchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", transactionNode["Kurstype"].InnerText));
                                }

                                if (transactionNode["Kursaftalenummer"].InnerText != "")
                                {
                                    xchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", transactionNode["Kursaftalenummer"].InnerText));
                                }

                                cdtTrfTxInf.AppendChild(xchgRateInf);
                            }

                            // For cheques, the cheque type is always BCHQ. With Kanal CASH no
                            // delivery method is set. Any other Kanal is copied as the delivery
                            // code, and Kanal2 becomes FrmsCd when it is non-empty. For PUDB from
                            // a sender bank with country DK, the sender's registration number is
                            // added as PrtLctn.
                            if (paymentMethodCode == "CHK")
                            {
                                var chqInstr = sepaXmlDoc.CreateElement("ChqInstr");

                                chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                                if (transactionNode["Kanal"].InnerText != "CASH")
                                {
                                    var dlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                                    dlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", transactionNode["Kanal"].InnerText));
                                    chqInstr.AppendChild(dlvryMtd);

                                    if (transactionNode["Kanal2"].InnerText != "")
                                    {
                                        chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", transactionNode["Kanal2"].InnerText));
                                    }

                                    if (transactionNode["Kanal"].InnerText == "PUDB" && transactionNode["Afsenderbanklandekode"].InnerText == "DK")
                                    {
                                        //The InnerNode is set to be the senders regnr here to support selectively sending check to the senders branche
                                        //This is used in cases where a sender wants their check received and serviced at a particular branche of theirs
                                        chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", transactionNode["Afsenderbankregnr"].InnerText));
                                    }
                                }
                                cdtTrfTxInf.AppendChild(chqInstr);
                            }
                        }
                        catch (Exception exeption)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, exeption, transaction);
                            throw exeption;
                        }

                        // Creditor Agent
                        try
                        {
                            // Cheques carry no creditor agent. Otherwise the BIC takes precedence,
                            // and a clearing-system member id is used only when there is no BIC,
                            // with Modtagerbankkode as system code and Modtagerbanknummer as
                            // member id. The HasChildNodes checks below keep empty FinInstnId and
                            // CdtrAgt elements out.
                            if (paymentMethodCode != "CHK")
                            {
                                var cdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                                var finInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                                if (transactionNode["Modtagerbankswift"].InnerText != "")
                                {
                                    //If the BIC is specified then set only the BIC
                                    finInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", transactionNode["Modtagerbankswift"].InnerText));
                                }
                                else if (transactionNode["Modtagerbanknummer"].InnerText != "")
                                {
                                    //Only use other ID elements when BIC is not available
                                    var clrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");

                                    var clrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                    clrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", transactionNode["Modtagerbankkode"].InnerText));
                                    clrSysMmbId.AppendChild(clrSysId);

                                    clrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", transactionNode["Modtagerbanknummer"].InnerText));
                                    finInstnId.AppendChild(clrSysMmbId);
                                }

                                // TRFD payments never get a creditor agent address. For other
                                // codes, the country is added only when it is non-empty.
                                if (paymentMethodCode != "TRFD")
                                {
                                    var pstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

                                    if (!String.IsNullOrEmpty(transactionNode["Modtagerbanklandekode"].InnerText))
                                    {
                                        pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", transactionNode["Modtagerbanklandekode"].InnerText));
                                    }

                                    if (pstlAdr.HasChildNodes)
                                    {
                                        finInstnId.AppendChild(pstlAdr);
                                    }
                                }

                                if (finInstnId.HasChildNodes)
                                {
                                    cdtrAgt.AppendChild(finInstnId);
                                }

                                if (cdtrAgt.HasChildNodes)
                                {
                                    cdtTrfTxInf.AppendChild(cdtrAgt);
                                }
                            }
                        }
                        catch (Exception exeption)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, exeption, transaction);
                            throw exeption;
                        }

                        // Creditor Information
                        try
                        {
                            // The creditor name is always written. Each address part is added only
                            // when its element exists and is non-empty, in the order PstCd, TwnNm,
                            // Ctry, AdrLine. PstlAdr is appended even when it has no children.
                            var cdtr = sepaXmlDoc.CreateElement("Cdtr");
                            cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", transactionNode["Modtagernavn"].InnerText));

                            var pstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            if ((transactionNode["Modtagerpostnr"] != null) && !String.IsNullOrEmpty(transactionNode["Modtagerpostnr"].InnerText))
                                pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", transactionNode["Modtagerpostnr"].InnerText));

                            if ((transactionNode["Modtagerby"] != null) && !String.IsNullOrEmpty(transactionNode["Modtagerby"].InnerText))
                                pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", transactionNode["Modtagerby"].InnerText));

                            if ((transactionNode["Modtagerlandekode"] != null) && !String.IsNullOrEmpty(transactionNode["Modtagerlandekode"].InnerText))
                                pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", transactionNode["Modtagerlandekode"].InnerText));

                            if ((transactionNode["Modtageradresse"] != null) && !String.IsNullOrEmpty(transactionNode["Modtageradresse"].InnerText))
                                pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", transactionNode["Modtageradresse"].InnerText));

                            cdtr.AppendChild(pstlAdr);
                            cdtTrfTxInf.AppendChild(cdtr);
                        }
                        catch (Exception exeption)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, exeption, transaction);
                            throw exeption;
                        }

                        // Creditor Accout Information
                        try
                        {
                            // Skipped for cheques. The account uses the IBAN when given; otherwise
                            // it uses a BBAN made by joining registration number and account
                            // number, as for the debtor.
                            if (paymentMethodCode != "CHK")
                            {
                                var cdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");

                                var id = sepaXmlDoc.CreateElement("Id");
                                if (transactionNode["ModtagerbankIBAN"].InnerText != "")
                                {
                                    id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", transactionNode["ModtagerbankIBAN"].InnerText));
                                }
                                else
                                {
                                    var othr = sepaXmlDoc.CreateElement("Othr");
                                    othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", transactionNode["Modtagerbankregnr"].InnerText + transactionNode["Modtagerbankkontonr"].InnerText));
                                    id.AppendChild(othr);

                                    var schemeName = sepaXmlDoc.CreateElement("SchmeNm");
                                    schemeName.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                    othr.AppendChild(schemeName);
                                }
                                cdtrAcct.AppendChild(id);
                                cdtTrfTxInf.AppendChild(cdtrAcct);
                            }
                        }
                        catch (Exception exeption)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, exeption, transaction);
                            throw exeption;
                        }

                        // Remittance Information
                        try
                        {
                            //Transaction Information: Payment Details

                            if (transactionNode["Modtagerreference"].InnerText != "")
                            {
                                // The recipient reference is written as a proprietary purpose
                                // code, not as remittance text.
                                var purp = sepaXmlDoc.CreateElement("Purp");
                                purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", transactionNode["Modtagerreference"].InnerText));
                                cdtTrfTxInf.AppendChild(purp);
                            }

                            var rmtInf = sepaXmlDoc.CreateElement("RmtInf");
                            // The Tekst lines under Advisering are passed to
                            // CommonTools.BuildAdviceLines, which fills rmtInf with Ustrd
                            // elements. RmtInf is attached only if that produced children.
                            XmlNodeList adviceLines = transactionNode["Advisering"].SelectNodes("Tekst");
                            if (adviceLines.Count > 0)
                            {
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", adviceLines, ref rmtInf, ref sepaXmlDoc);
                            }
                            if (rmtInf.HasChildNodes)
                            {
                                cdtTrfTxInf.AppendChild(rmtInf);
                            }

                            // The transaction is appended last, so it follows ChrgBr and the
                            // debtor sections inside PmtInf.
                            pmtInf.AppendChild(cdtTrfTxInf);
                            cstmrCdtTrfInitn.AppendChild(pmtInf);
                            // root is appended on every iteration, but AppendChild first removes a
                            // node from its current place. So root ends with a single
                            // CstmrCdtTrfInitn that holds every PmtInf.
                            root.AppendChild(cstmrCdtTrfInitn);
                        }
                        catch (Exception exeption)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, exeption, transaction);
                            throw exeption;
                        }

                        if (transaction.SelectSingleNode("Betalingsmetode").InnerText != "" && transaction.SelectSingleNode("Betalingsmetode") != null)
                        {
                            string paymentCode = transaction.SelectSingleNode("Betalingsmetode").InnerText;
                        }

                        // Taken after the payment's elements are built. The payment's log entry,
                        // with its start and finish times, is then added to the accumulated
                        // string.
                        string dbLogFinishTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // Columns
                        dbInsertTransactionLogValues = DBConnection.GenerateColumnValuesForTransactionLog(dbInsertTransactionLogValues, clientMsgid, EnumTransactionType.Main(TransactionType.Payment),
                            usedChannel, dbLogStartTime, dbLogFinishTime, transaction);
                        dbLogFinishTime = "";
                        dbLogStartTime = "";
                    }

                    // After this reload, earlier references such as root point to nodes outside
                    // the loaded document, so nothing should be appended to them after this line.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // Runs once, with the header entry and one entry per payment. Because it comes
                    // after the reload, the log is written only when every payment converted.
                    DBConnection.ExecuteTransactionFromString(dbInsertTransactionLogValues);
                }
                catch (Exception)
                {
                    // Rethrows unchanged; the section handlers above have already reported the
                    // failure.
                    throw;
                }
            }
            // Returns true whether or not any Betaling was found.
            return true;
        }

        public Boolean Version(ref XmlDocument resultXml)
        {
            // Replaces the whole content of the caller's document with a fixed version text. The
            // document passed in must already exist.
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }
    }
}
