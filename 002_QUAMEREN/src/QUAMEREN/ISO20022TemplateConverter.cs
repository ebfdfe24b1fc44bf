/*
 * Builds an ISO 20022 pain.001.001.03 credit transfer document from an in-house payment XML whose
 * root holds a GrpHdr element and one or more Betaling elements. It is exported through MEF as an
 * IXmlConverter for the TEMPLATE channel. ConvertPayment writes one group header, then one PmtInf
 * with a single CdtTrfTxInf for every Betaling, appending sections in the order they appear in the
 * output. Each section runs in its own try block that hands the failing node to a section-specific
 * CustomExceptionHandler method and rethrows. A transaction log string gains one header row and
 * one row per payment, and it is sent to DBConnection only after every payment has converted.
 */
using System;
using System.ComponentModel.Composition;
using System.Xml;

namespace QUAMEREN
{
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "TEMPLATE")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]//Navnet på den bank som settes opp
    public partial class ISO20022TemplateConverter : QUAMEREN.IXmlConverter
    {
        /// <summary>
        /// Account statements are not handled by this converter; any call throws
        /// NotSupportedException.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns true on every path that does not throw, including when the input has no Betaling
        /// element; in that case sepaXmlDoc is left as the caller passed it.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList nodes;
            XmlNode individual;
            XmlNode header = paymentXml.DocumentElement;
            // GetElementsByTagName searches the whole tree, so Betaling elements at any depth are
            // converted. NbOfTxs below is this count.
            nodes = paymentXml.GetElementsByTagName("Betaling");
            if (nodes.Count > 0)
            {
                try
                {
                    // The ref target is replaced here, so from this point the caller's variable
                    // holds the new document, and it keeps the partly built one if an exception
                    // follows.
                    sepaXmlDoc = new XmlDocument();
                    // An empty standalone argument leaves the standalone attribute out of the
                    // declaration.
                    sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                    sepaXmlDoc.PreserveWhitespace = true;
                    XmlElement rootNode = sepaXmlDoc.CreateElement("Document");

                    rootNode.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    // The default namespace is set as a plain attribute. Elements made with
                    // CreateElement without a namespace have an empty NamespaceURI in the DOM
                    // until the finished document is read back below.
                    rootNode.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                    sepaXmlDoc.AppendChild(rootNode);

                    string transactionLog = string.Empty;
                    string endTimeForTable = string.Empty;
                    string GroupHeaderEndTime = string.Empty;

                    // This is the key for every transaction log row of this run: the input MsgId,
                    // or a fixed text when MsgId is missing or empty. The root must have a GrpHdr
                    // child, because header["GrpHdr"] returns null otherwise and the member access
                    // throws.
                    string DalrodexIndividual = header["GrpHdr"]["MsgId"] != null && header["GrpHdr"]["MsgId"].InnerText != string.Empty ? header["GrpHdr"]["MsgId"].InnerText : "No message id available";

                    // This wrapper takes the group header and every PmtInf, and it is attached to
                    // the root inside the payment loop.
                    XmlElement paymentInformation = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

                    // Først Group Header
                    try
                    {
                        // Start time of the header log row, in the same millisecond format as
                        // every other log timestamp.
                        string startTimeForTable = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        XmlElement groupHeader = sepaXmlDoc.CreateElement("GrpHdr");

                        if (header["GrpHdr"]["MsgId"] != null && header["GrpHdr"]["MsgId"].InnerText != string.Empty)
                        {
                            groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", header["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            // Without an input MsgId, a fresh id comes from CommonTools.GetMsgid.
                            // The log key above keeps its fixed fallback text, so in that case the
                            // log rows and the output MsgId differ.
                            groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }

                        groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                        // header["Betaling"] is the first Betaling child of the root, so its
                        // Statusniveau sets the authorisation code for the whole message. Authstn
                        // is left out when that value is missing or empty.
                        if (header["Betaling"]["Statusniveau"] != null && header["Betaling"]["Statusniveau"].InnerText != string.Empty)
                        {
                            XmlElement authNode = sepaXmlDoc.CreateElement("Authstn");
                            authNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", header["Betaling"]["Statusniveau"].InnerText));
                            groupHeader.AppendChild(authNode);
                        }

                        // Each Betaling becomes exactly one transaction, so this count matches the
                        // transactions written.
                        groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", nodes.Count.ToString()));
                        // CtrlSum is copied through GetAmount and not recomputed, so it is only
                        // correct if the input's sum agrees with the individual Belob values.
                        if (header["GrpHdr"]["CtrlSum"] != null && header["GrpHdr"]["CtrlSum"].InnerText != string.Empty)
                        {
                            groupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", CommonTools.GetAmount(header["GrpHdr"]["CtrlSum"].InnerText)));
                        }
                        // InitgPty is always appended, even when neither name nor id is present,
                        // so it can be written empty.
                        XmlElement initiatingParty = sepaXmlDoc.CreateElement("InitgPty");

                        if (header["GrpHdr"]["InitgPtyNm"] != null && header["GrpHdr"]["InitgPtyNm"].InnerText != string.Empty)
                        {
                            initiatingParty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", header["GrpHdr"]["InitgPtyNm"].InnerText));
                        }

                        if (header["GrpHdr"]["InitgPtyId"] != null && header["GrpHdr"]["InitgPtyId"].InnerText != string.Empty)
                        {
                            // The initiating party id is nested as Id/OrgId/Othr/Id with scheme
                            // code BANK, the same shape the debtor id uses further down.
                            XmlElement schmeNode = sepaXmlDoc.CreateElement("Id");
                            initiatingParty.AppendChild(schmeNode);

                            XmlElement OrgIdNode = sepaXmlDoc.CreateElement("OrgId");
                            schmeNode.AppendChild(OrgIdNode);

                            XmlElement OthrNode = sepaXmlDoc.CreateElement("Othr");
                            OthrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", header["GrpHdr"]["InitgPtyId"].InnerText));
                            OrgIdNode.AppendChild(OthrNode);

                            XmlElement SchmeNmNode = sepaXmlDoc.CreateElement("SchmeNm");
                            SchmeNmNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                            OthrNode.AppendChild(SchmeNmNode);
                        }

                        groupHeader.AppendChild(initiatingParty);

                        // The group header has to be the first child of CstmrCdtTrfInitn, so it is
                        // added before any PmtInf.
                        paymentInformation.AppendChild(groupHeader);

                        // Dernæst Payment Information.
                        XmlElement paymentNode = sepaXmlDoc.CreateElement("PmtInf");

                        string paymentType = string.Empty;
                        if (header["Betaling"]["Betalingsmetode"].InnerText != string.Empty && header["Betaling"]["Betalingsmetode"] != null)
                            paymentType = header["Betaling"]["Betalingsmetode"].InnerText;

                        // The end time is taken after the header is built and just before its row
                        // is logged.
                        GroupHeaderEndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // The accumulated log string goes in and the returned string replaces it,
                        // so every later row builds on this one.
                        transactionLog = DBConnection.GenerateColumnValuesForTransactionLog(transactionLog,
                                                                                            DalrodexIndividual,
                                                                                            EnumTransactionType.Main(TransactionType.Header),
                                                                                            usedChannel,
                                                                                            startTimeForTable,
                                                                                            GroupHeaderEndTime,
                                                                                            header);
                    }
                    catch (Exception ex)
                    {
                        // This handler receives the whole input root rather than a single payment.
                        // The exception is then rethrown and the conversion stops.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, header);
                        throw ex;
                    }
                    //end group header



                    foreach (XmlNode node in nodes)
                    {
                        // Despite its name, this is the start time of this payment's log row,
                        // passed as the start argument of the payment log call.
                        endTimeForTable = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // This is read outside the section try blocks. A Betaling without a
                        // Betalingsmetode child therefore throws a NullReferenceException that
                        // reaches the outer catch without going through any section handler.
                        string paymentType = node.SelectSingleNode("Betalingsmetode").InnerText;
                        individual = node;
                        // Each Betaling gets its own PmtInf, holding exactly one CdtTrfTxInf.
                        XmlElement paymentNode = sepaXmlDoc.CreateElement("PmtInf");
                        try
                        {

                            // TekniskReference is used both as PmtInfId here and as EndToEndId
                            // further down.
                            paymentNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", individual["TekniskReference"].InnerText));

                            // Only CHK keeps its own method; every other Betalingsmetode,
                            // including SEPA, TRFI and TRFD, is sent as TRF.
                            if (paymentType != "CHK")
                                paymentNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            else
                                paymentNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));

                            //Begin PaymentTypeInformation - PaymentInformationIdentification
                            XmlElement paymentInformationNode = sepaXmlDoc.CreateElement("PmtTpInf");

                            // Service level depends on Betalingsmetode and Kanal. SEPA gives Cd
                            // SEPA, or URGP when Kanal is URGP. TRFI gives URGP when Kanal is
                            // URGP, else NURG. TRFD always gives NURG plus a local instrument; for
                            // example, TRFD with Kanal URGP yields SvcLvl/Cd NURG and LclInstrm/Cd
                            // SDCL.
                            if (paymentType == "SEPA")
                            {
                                XmlElement svcLvlNode = sepaXmlDoc.CreateElement("SvcLvl");
                                if (individual["Kanal"].InnerText != "URGP")
                                    svcLvlNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                else
                                    svcLvlNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                paymentInformationNode.AppendChild(svcLvlNode);
                            }


                            if (paymentType == "TRFI")
                            {
                                XmlElement svcLvlNode = sepaXmlDoc.CreateElement("SvcLvl");
                                if (individual["Kanal"].InnerText == "URGP")
                                    svcLvlNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                else
                                    svcLvlNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

                                paymentInformationNode.AppendChild(svcLvlNode);
                            }

                            if (paymentType == "TRFD")
                            {
                                XmlElement svcLvlNode = sepaXmlDoc.CreateElement("SvcLvl");
                                svcLvlNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                paymentInformationNode.AppendChild(svcLvlNode);
                                if (individual["Kanal"].InnerText != null)
                                {
                                    // Kanal URGP picks SDCL for the local instrument; any other
                                    // Kanal value picks ONCL.
                                    XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                    if (individual["Kanal"].InnerText == "URGP")
                                        LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                    else
                                        LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                    paymentInformationNode.AppendChild(LclInstrm);
                                }
                            }

                            // PmtTpInf is appended even when no branch above added anything, so
                            // for CHK and any other method it is written empty.
                            paymentNode.AppendChild(paymentInformationNode);

                            // ReqdExctnDt must follow PmtTpInf and come before Dbtr inside PmtInf,
                            // and this append order gives that.
                            paymentNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(individual["Betalingsdato"].InnerText)));
                        }
                        catch (Exception ex)
                        {
                            // Each section handler gets the current Betaling node, and the
                            // exception is rethrown, so one failing payment stops the whole
                            // conversion.
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, node);
                            throw ex;
                        }

                        try
                        {
                            //Nu har vi defineret metoden af betalingen: PmtInf. Nu skal vi definere betaleren: 
                            XmlElement debitorNode = sepaXmlDoc.CreateElement("Dbtr");
                            // Firmanavn and Afsenderlandekode are required children. A missing one
                            // makes the indexer return null and the access throw into the debtor
                            // handler.
                            debitorNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", individual["Firmanavn"].InnerText));
                            XmlElement debitorPost = sepaXmlDoc.CreateElement("PstlAdr");
                            debitorPost.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", individual["Afsenderlandekode"].InnerText));
                            debitorNode.AppendChild(debitorPost);

                            // The debtor id block is added only when Bankaftalenummer is
                            // non-empty.
                            if (individual["Bankaftalenummer"].InnerText != string.Empty)
                            {
                                XmlElement DbtrId = sepaXmlDoc.CreateElement("Id");

                                XmlElement OrgId = sepaXmlDoc.CreateElement("OrgId");

                                XmlElement Othr = sepaXmlDoc.CreateElement("Othr");

                                DbtrId.AppendChild(OrgId);

                                Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", individual["Bankaftalenummer"].InnerText));

                                XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                                Othr.AppendChild(SchmeNm);
                                OrgId.AppendChild(Othr);
                                debitorNode.AppendChild(DbtrId);
                            }
                            paymentNode.AppendChild(debitorNode);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, node);
                            throw ex;
                        }

                        try
                        {
                            //Debitor Account
                            XmlElement debitorAccountNode = sepaXmlDoc.CreateElement("DbtrAcct");
                            XmlElement debtorAccountId = sepaXmlDoc.CreateElement("Id");

                            // Without a sender IBAN, the account is written as a BBAN made by
                            // joining registration and account number with no separator. For
                            // example, Afsenderbankregnr 1234 and Afsenderbankkontonr 0001234567
                            // give Id 12340001234567.
                            if (individual["Afsenderbankiban"].InnerText == string.Empty)
                            {
                                XmlElement accno = sepaXmlDoc.CreateElement("Othr");
                                accno.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", individual["Afsenderbankregnr"].InnerText + individual["Afsenderbankkontonr"].InnerText));
                                XmlElement schmeName = sepaXmlDoc.CreateElement("SchmeNm");
                                schmeName.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                accno.AppendChild(schmeName);
                                debtorAccountId.AppendChild(accno);
                            }
                            else
                            {
                                debtorAccountId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", individual["Afsenderbankiban"].InnerText));
                            }

                            debitorAccountNode.AppendChild(debtorAccountId);
                            // Ccy is added after Id, so DbtrAcct holds Id first and then Ccy.
                            debitorAccountNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", individual["Afsenderbankvaluta"].InnerText));
                            paymentNode.AppendChild(debitorAccountNode);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, node);
                            throw ex;
                        }

                        try
                        {
                            //Debitor Agent
                            XmlElement debitorAgentNode = sepaXmlDoc.CreateElement("DbtrAgt");
                            XmlElement debitorAgentFinInstInc = sepaXmlDoc.CreateElement("FinInstnId");
                            //If no bic, just use the country
                            if (!string.IsNullOrEmpty(individual["Afsenderbankswift"].InnerText))
                            {
                                debitorAgentFinInstInc.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", individual["Afsenderbankswift"].InnerText));
                            }
                            // PstlAdr is added in every case, so FinInstnId always carries at
                            // least the country, even without a BIC.
                            XmlElement debitorAgentFinInstPost = sepaXmlDoc.CreateElement("PstlAdr");
                            debitorAgentFinInstPost.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", individual["Afsenderbanklandekode"].InnerText));
                            debitorAgentFinInstInc.AppendChild(debitorAgentFinInstPost);
                            debitorAgentNode.AppendChild(debitorAgentFinInstInc);
                            paymentNode.AppendChild(debitorAgentNode);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, node);
                            throw ex;
                        }
                        // This is created outside the try blocks because the transaction,
                        // exchange, cheque, agent, creditor, account and remittance sections all
                        // add to it before it is attached at the end.
                        XmlElement creditTransactionInfo = sepaXmlDoc.CreateElement("CdtTrfTxInf");

                        try
                        {
                            // ChrgBr belongs to PmtInf, not to the transaction. Appending it here,
                            // after DbtrAgt and before CdtTrfTxInf is attached, keeps the PmtInf
                            // element order.
                            if (individual["Omkostningskode1"].InnerText != string.Empty)
                                paymentNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", individual["Omkostningskode1"].InnerText));



                            XmlElement paymentID = sepaXmlDoc.CreateElement("PmtId");
                            // InstrId comes from Afsenderreference, and EndToEndId repeats
                            // TekniskReference, the same value used as PmtInfId.
                            paymentID.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", individual["Afsenderreference"].InnerText));
                            paymentID.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", individual["TekniskReference"].InnerText));
                            creditTransactionInfo.AppendChild(paymentID);

                            //Involved Equivalent currency
                            XmlElement amount = sepaXmlDoc.CreateElement("Amt");

                            // With no Modvaerdivalutakode, the amount is an InstdAmt in
                            // Valutakode. Otherwise it becomes an EqvtAmt holding Belob in
                            // Valutakode plus CcyOfTrf; for example, Valutakode EUR and
                            // Modvaerdivalutakode DKK give EqvtAmt/Amt with Ccy EUR and CcyOfTrf
                            // DKK.
                            if (individual["Modvaerdivalutakode"].InnerText == string.Empty)
                            {
                                XmlElement instructedAmount = sepaXmlDoc.CreateElement("InstdAmt");
                                instructedAmount.InnerText = CommonTools.GetAmount(individual["Belob"].InnerText);
                                instructedAmount.SetAttribute("Ccy", individual["Valutakode"].InnerText);
                                amount.AppendChild(instructedAmount);
                                creditTransactionInfo.AppendChild(amount);
                            }
                            else
                            {
                                XmlElement equivalentAmount = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement amountNode = sepaXmlDoc.CreateElement("Amt");
                                amountNode.InnerText = CommonTools.GetAmount(individual["Belob"].InnerText);
                                amountNode.SetAttribute("Ccy", individual["Valutakode"].InnerText);
                                equivalentAmount.AppendChild(amountNode);
                                equivalentAmount.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", individual["Modvaerdivalutakode"].InnerText));
                                amount.AppendChild(equivalentAmount);
                                creditTransactionInfo.AppendChild(amount);
                            }


                            //EXchange rate
                            if (individual["Kurstype"].InnerText != string.Empty)
                            {
                                // XchgRateInf is added only when Kurstype is set, and CtrctId is
                                // added inside it when Kursaftalenummer is also set.
                                XmlElement exchangeRateNode = sepaXmlDoc.CreateElement("XchgRateInf");

                                if (individual["Kurstype"].InnerText != string.Empty)
                                    exchangeRateNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", individual["Kurstype"].InnerText));
                                if (individual["Kursaftalenummer"].InnerText != string.Empty)
                                    exchangeRateNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", individual["Kursaftalenummer"].InnerText));
                                creditTransactionInfo.AppendChild(exchangeRateNode);
                            }

                            //Check, the delivery of the check
                            if (paymentType == "CHK")
                            {
                                // Cheque payments always get cheque type BCHQ.
                                XmlElement chequeInstructionNode = sepaXmlDoc.CreateElement("ChqInstr");

                                chequeInstructionNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                                // Kanal CASH skips all delivery details. Any other Kanal value is
                                // written as the delivery method code, with Kanal2 added as forms
                                // code when present.
                                if (individual["Kanal"].InnerText != "CASH")
                                {
                                    XmlElement deliveriMethode = sepaXmlDoc.CreateElement("DlvryMtd");

                                    deliveriMethode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", individual["Kanal"].InnerText));
                                    chequeInstructionNode.AppendChild(deliveriMethode);

                                    if (individual["Kanal2"].InnerText != string.Empty)
                                        chequeInstructionNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", individual["Kanal2"].InnerText));

                                    // Print location is set only for Kanal PUDB with a sender bank
                                    // in DK, and it uses the sender bank registration number.
                                    if (individual["Kanal"].InnerText == "PUDB" && individual["Afsenderbanklandekode"].InnerText == "DK")
                                        chequeInstructionNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", individual["Afsenderbankregnr"].InnerText));
                                }

                                creditTransactionInfo.AppendChild(chequeInstructionNode);
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, node);
                            throw ex;
                        }

                        // definere modtagerbanken

                        try
                        {
                            // Cheques carry no creditor agent and no creditor account; both
                            // sections are skipped for CHK.
                            if (paymentType != "CHK")
                            {
                                XmlElement creditorAgentNode = sepaXmlDoc.CreateElement("CdtrAgt");
                                XmlElement creditorAgentFinInst = sepaXmlDoc.CreateElement("FinInstnId");
                                //Involved in defining the creditor bank

                                if (individual["Modtagerbankswift"].InnerText != string.Empty)
                                {
                                    // A BIC takes precedence over a clearing-system member id. The
                                    // member id, with Modtagerbankkode as the system code, is used
                                    // only when there is no BIC but Modtagerbanknummer is set.
                                    creditorAgentFinInst.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", individual["Modtagerbankswift"].InnerText));
                                }
                                else if (individual["Modtagerbanknummer"].InnerText != string.Empty)
                                {
                                    XmlElement ClrSysMmbIdNode = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                    XmlElement ClrSysIdNode = sepaXmlDoc.CreateElement("ClrSysId");
                                    ClrSysIdNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", individual["Modtagerbankkode"].InnerText));
                                    ClrSysMmbIdNode.AppendChild(ClrSysIdNode);
                                    ClrSysMmbIdNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", individual["Modtagerbanknummer"].InnerText));
                                    creditorAgentFinInst.AppendChild(ClrSysMmbIdNode);
                                }

                                // TRFD payments get no creditor agent address; for the other
                                // methods, the country is added only when present.
                                if (paymentType != "TRFD")
                                {
                                    XmlElement contisCreditorPost = sepaXmlDoc.CreateElement("PstlAdr");
                                    if (!string.IsNullOrEmpty(individual["Modtagerbanklandekode"].InnerText))
                                    {
                                        contisCreditorPost.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", individual["Modtagerbanklandekode"].InnerText));
                                    }

                                    if (contisCreditorPost.HasChildNodes)
                                    {
                                        creditorAgentFinInst.AppendChild(contisCreditorPost);
                                    }
                                }

                                // Empty wrappers are dropped. With no BIC, no member id and no
                                // country, FinInstnId and then CdtrAgt are left out entirely.
                                if (creditorAgentFinInst.HasChildNodes)
                                {
                                    creditorAgentNode.AppendChild(creditorAgentFinInst);
                                }

                                if (creditorAgentNode.HasChildNodes)
                                {
                                    creditTransactionInfo.AppendChild(creditorAgentNode);
                                }
                            }
                        }

                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, node);
                            throw ex;
                        }

                        try
                        {
                            // Cdtr is appended after CdtrAgt, which matches the element order
                            // inside CdtTrfTxInf.
                            XmlElement creditor = sepaXmlDoc.CreateElement("Cdtr");
                            creditor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", individual["Modtagernavn"].InnerText));
                            XmlElement creditorPost = sepaXmlDoc.CreateElement("PstlAdr");
                            // TRFD uses a structured address; every other method uses a country
                            // plus one free-text AdrLine.
                            if (paymentType == "TRFD")
                            {
                                if (individual["Modtageradresse"] != null && !string.IsNullOrEmpty(individual["Modtageradresse"].InnerText))
                                {
                                    // Both elements start with empty text and are passed by ref to
                                    // SplitAddress, which works from the single address string.
                                    // They are appended with whatever it leaves in them.
                                    XmlElement streetName = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                    XmlElement buildingNumber = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                    CommonTools.SplitAddress(individual["Modtageradresse"].InnerText, ref streetName, ref buildingNumber);
                                    creditorPost.AppendChild(streetName);
                                    creditorPost.AppendChild(buildingNumber);
                                    // Postcode and town are read only when a street address is
                                    // present.
                                    if (individual["Modtagerpostnr"] != null && !string.IsNullOrEmpty(individual["Modtagerpostnr"].InnerText))
                                    {
                                        creditorPost.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", individual["Modtagerpostnr"].InnerText));
                                    }
                                    if (individual["Modtagerby"] != null && !string.IsNullOrEmpty(individual["Modtagerby"].InnerText))
                                    {
                                        creditorPost.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", individual["Modtagerby"].InnerText));
                                    }
                                }
                                // For TRFD, the country is added even when there is no street
                                // address.
                                if (individual["Modtagerlandekode"] != null && !string.IsNullOrEmpty(individual["Modtagerlandekode"].InnerText))
                                {
                                    creditorPost.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", individual["Modtagerlandekode"].InnerText));
                                }
                            }
                            else
                            {
                                if (individual["Modtagerlandekode"] != null && !string.IsNullOrEmpty(individual["Modtagerlandekode"].InnerText))
                                {
                                    creditorPost.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", individual["Modtagerlandekode"].InnerText));
                                }
                                // AdrLine is written whenever the Modtageradresse element exists,
                                // even if its text is empty.
                                if (individual["Modtageradresse"] != null)
                                {
                                    creditorPost.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", individual["Modtageradresse"].InnerText));
                                }
                            }

                            // PstlAdr is appended even when nothing was added to it.
                            creditor.AppendChild(creditorPost);
                            creditTransactionInfo.AppendChild(creditor);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, node);
                            throw ex;
                        }

                        //Definere modtagerbankens konto
                        try
                        {
                            if (paymentType != "CHK")
                            {
                                XmlElement CreditorAccountNode = sepaXmlDoc.CreateElement("CdtrAcct");
                                XmlElement creditorAccountId = sepaXmlDoc.CreateElement("Id");
                                // This follows the same rule as the debtor account: IBAN when
                                // given, otherwise registration number joined to account number
                                // under scheme BBAN.
                                if (individual["ModtagerbankIBAN"].InnerText != string.Empty)
                                {
                                    creditorAccountId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", individual["ModtagerbankIBAN"].InnerText));
                                }
                                else
                                {
                                    XmlElement othr = sepaXmlDoc.CreateElement("Othr");
                                    othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", individual["Modtagerbankregnr"].InnerText + individual["Modtagerbankkontonr"].InnerText));
                                    creditorAccountId.AppendChild(othr);
                                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                    othr.AppendChild(SchmeNm);
                                }
                                CreditorAccountNode.AppendChild(creditorAccountId);
                                creditTransactionInfo.AppendChild(CreditorAccountNode);
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, node);
                            throw ex;
                        }
                        try
                        {
                            // Modtagerreference, when present, is sent as a proprietary purpose
                            // code.
                            if (individual["Modtagerreference"].InnerText != string.Empty)
                            {
                                XmlElement purpse = sepaXmlDoc.CreateElement("Purp");
                                purpse.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", individual["Modtagerreference"].InnerText));
                                creditTransactionInfo.AppendChild(purpse);
                            }

                            XmlElement RemittanceInformation = sepaXmlDoc.CreateElement("RmtInf");
                            // Every payment must have an Advisering element. Its Tekst children
                            // are passed to BuildAdviceLines, which fills RmtInf with Ustrd lines.
                            XmlNodeList adviseLines = individual["Advisering"].SelectNodes("Tekst");
                            if (adviseLines.Count > 0)
                            {
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", adviseLines, ref RemittanceInformation, ref sepaXmlDoc);
                            }

                            // RmtInf is attached only if the helper added at least one line.
                            if (RemittanceInformation.HasChildNodes)
                            {
                                creditTransactionInfo.AppendChild(RemittanceInformation);
                            }

                            // CdtTrfTxInf is attached last, after ChrgBr, so it closes the PmtInf.
                            paymentNode.AppendChild(creditTransactionInfo); // Vi appender til vores payment node

                            paymentInformation.AppendChild(paymentNode);

                            //Instert last so the root.lastchild is correct
                            rootNode.AppendChild(paymentInformation);

                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, node);
                            throw ex;
                        }
                        //Log the individual payment transactions

                        if (node.SelectSingleNode("Betalingsmetode").InnerText != string.Empty && node.SelectSingleNode("Betalingsmetode") != null)
                            paymentType = node.SelectSingleNode("Betalingsmetode").InnerText;

                        // The shared end-time variable is reused here, so this payment's row spans
                        // from the time taken at the top of the loop until now.
                        GroupHeaderEndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // Payment rows pass the current Betaling node, while the header row passed
                        // the input root.
                        transactionLog = DBConnection.GenerateColumnValuesForTransactionLog(transactionLog,
                                                                                            DalrodexIndividual,
                                                                                            EnumTransactionType.Main(TransactionType.Payment),
                                                                                            usedChannel,
                                                                                            endTimeForTable,
                                                                                            GroupHeaderEndTime,
                                                                                            node);
                        // Both times are cleared so no value carries over into the next payment.
                        GroupHeaderEndTime = string.Empty; endTimeForTable = string.Empty;
                    }

                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // The whole log is written in one call. It is reached only when every payment
                    // has converted, and an exception anywhere above skips it.
                    DBConnection.ExecuteTransactionFromString(transactionLog);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return true;
        }
        public bool Version(ref XmlDocument resultXml)
        {
            // Writes a fixed version string into resultXml, which must already be a document
            // instance because LoadXml is called on it.
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }
    }
}
