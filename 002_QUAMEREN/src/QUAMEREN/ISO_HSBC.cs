/*
 * Turns a payment batch XML, with a GrpHdr element on the root and one Betaling element per
 * payment, into an ISO 20022 pain.001.001.03 credit transfer initiation, and is offered through
 * MEF as an IXmlConverter for the ISO-HSBC channel. ConvertPayment builds the group header from
 * GrpHdr and the first Betaling. It then builds, for each Betaling, one PmtInf holding one
 * CdtTrfTxInf, section by section, and each section passes a failure to its own
 * CustomExceptionHandler method and rethrows it. Alongside the XML it grows one transaction log
 * statement through DBConnection, with an entry for the header and one per payment, and runs that
 * statement once at the end. Account statement conversion is not supported, and Version reports a
 * fixed version string.
 */
using System;
using System.ComponentModel.Composition;
using System.Xml;


namespace QUAMEREN
{
    /// <summary>
    /// MEF exports this class under the IXmlConverter contract, and the Channel metadata value
    /// "ISO-HSBC" is what a host can match against to pick this converter; the Description and Bank
    /// metadata values are empty strings.
    /// </summary>
    [Export(typeof(IXmlConverter))]

    [ExportMetadata("Channel", "ISO-HSBC")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public class ISO_HSBC : IXmlConverter
    {
        /// <summary>
        /// Always throws NotSupportedException, so a host must only send payments through this
        /// channel and never account statements.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a pain.001.001.03 Document from every "Betaling" element in paymentXml and hands
        /// it back through sepaXmlDoc. The return value is true when the batch was empty or converted;
        /// a failed section throws.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList paymentNodes;
            XmlNode paymentNode; //Payment node
            string transactionDateTimeFrom = null;
            string transactionDateTimeTo = null;
            
            // Root element of the input; the GrpHdr lookups and the header's first-payment lookups
            // below use this element's direct children.
            XmlNode xmlDocRoot = paymentXml.DocumentElement;
            // GetElementsByTagName matches Betaling elements at any depth, in document order,
            // while xmlDocRoot["Betaling"] below only sees direct children of the root, so the
            // header reads fields from the first direct-child Betaling.
            paymentNodes = paymentXml.GetElementsByTagName("Betaling");
            // Log statement accumulator: each GenerateColumnValuesForTransactionLog call receives
            // the current text and its return value replaces it, so the header and payment entries
            // build on one another until the single execute at the end.
            string sqlstatement = "";

            // With zero Betaling elements nothing is built or logged, the caller's sepaXmlDoc is
            // left untouched, and the method still returns true.
            if (paymentNodes.Count > 0)
            {
                // The caller's ref variable now points at this new document, so if a later section
                // throws, the caller is left holding the partly built document.
                sepaXmlDoc = new XmlDocument();
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));

                // Kept on, so whitespace nodes survive when the document is reloaded from its own
                // OuterXml after all payments are added.
                sepaXmlDoc.PreserveWhitespace = true;

                XmlElement embKompDocumentNode = sepaXmlDoc.CreateElement("Document");

                embKompDocumentNode.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // The default namespace is written as a plain attribute, and child elements are
                // created without a namespace URI. They gain the namespace when the finished
                // document is read back below.
                embKompDocumentNode.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");

                sepaXmlDoc.AppendChild(embKompDocumentNode);
                // Identifier used only for the transaction log. If the root has no GrpHdr child
                // the indexer returns null and this line throws before any try block, so no
                // section handler is called. The fallback text differs from the generated MsgId
                // used in the XML header, so an input without MsgId logs under the fallback text.
                string batchImportbatchId = (xmlDocRoot["GrpHdr"]["MsgId"] != null && xmlDocRoot["GrpHdr"]["MsgId"].InnerText != "") ? xmlDocRoot["GrpHdr"]["MsgId"].InnerText : "No message id available";

                //Groupheaderinformation
                XmlElement cstmrCdtTrfInitnNode = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                // The outer try covers the header, every payment and the final log write. An
                // exception from any section ends up in the catch at the bottom, which rethrows
                // it.
                try
                {
                    // Header section: a failure here is reported together with the whole input
                    // document, not a single payment.
                    try
                    {
                        // Format is year-month-day with a 24-hour clock and milliseconds; this
                        // start time and the end time below bracket the header work for its log
                        // entry.
                        transactionDateTimeFrom = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        XmlElement grpHdrNode = sepaXmlDoc.CreateElement("GrpHdr");

                        // MsgId from the input is used when present and non-empty; otherwise
                        // CommonTools.GetMsgid supplies one.
                        if (xmlDocRoot["GrpHdr"]["MsgId"] != null && xmlDocRoot["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            grpHdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", xmlDocRoot["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            grpHdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        grpHdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                        // Authstn/Cd is filled from the first payment's Statusniveau and added
                        // only when that element exists and has text.
                        if (xmlDocRoot["Betaling"]["Statusniveau"] != null && xmlDocRoot["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement authNode = sepaXmlDoc.CreateElement("Authstn");
                            authNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", xmlDocRoot["Betaling"]["Statusniveau"].InnerText));
                            grpHdrNode.AppendChild(authNode);
                        }

                        // One PmtInf with one CdtTrfTxInf is written per Betaling, so the count of
                        // Betaling elements is the transaction count; for example three Betaling
                        // elements give NbOfTxs "3".
                        grpHdrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", paymentNodes.Count.ToString()));

                        // InitgPty is appended even when neither Nm nor Id is added, giving an
                        // empty element.
                        XmlElement initgPtyNode = sepaXmlDoc.CreateElement("InitgPty");
                        if (xmlDocRoot["GrpHdr"]["InitgPtyNm"] != null && xmlDocRoot["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            initgPtyNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xmlDocRoot["GrpHdr"]["InitgPtyNm"].InnerText));
                        }
                        // The condition tests InitgPtyId, but the Othr/Id value written inside is
                        // the first payment's Bankaftalenummer.
                        if (xmlDocRoot["GrpHdr"]["InitgPtyId"] != null && xmlDocRoot["GrpHdr"]["InitgPtyId"].InnerText != "")
                        {
                            XmlElement initPartyIdNode = sepaXmlDoc.CreateElement("Id");
                            initgPtyNode.AppendChild(initPartyIdNode);

                            XmlElement orgIdNode = sepaXmlDoc.CreateElement("OrgId");
                            initPartyIdNode.AppendChild(orgIdNode);

                            XmlElement othrNode = sepaXmlDoc.CreateElement("Othr");
                            othrNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlDocRoot["Betaling"]["Bankaftalenummer"].InnerText));
                            orgIdNode.AppendChild(othrNode);
                        }
                        grpHdrNode.AppendChild(initgPtyNode);

                        cstmrCdtTrfInitnNode.AppendChild(grpHdrNode);

                        transactionDateTimeTo = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (xmlDocRoot["Betaling"]["Betalingsmetode"].InnerText != "" && xmlDocRoot["Betaling"]["Betalingsmetode"] != null)
                        {
                        }

                        // Header log entry; it is passed the root element, whereas payment entries
                        // are passed their own Betaling node.
                        sqlstatement = DBConnection.GenerateColumnValuesForTransactionLog(sqlstatement, batchImportbatchId, EnumTransactionType.Main(TransactionType.Header), usedChannel, transactionDateTimeFrom, transactionDateTimeTo, xmlDocRoot);
                    }
                    catch (Exception headerXmlCreationExecption)
                    {
                        // The handler records the failure first; the rethrown exception then
                        // passes through the outer catch, which rethrows it again to the caller.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, headerXmlCreationExecption, paymentXml);
                        throw headerXmlCreationExecption;
                    }

                    //Transactioninformation
                    foreach (XmlNode paymentNodeList in paymentNodes)
                    {
                        // Read before any section try block, so a Betaling without a
                        // Betalingsmetode child throws a NullReferenceException that no section
                        // handler sees.
                        string paymentMethod = paymentNodeList.SelectSingleNode("Betalingsmetode").InnerText;
                        // Alias of the loop variable; the sections below read fields through
                        // paymentNode but pass paymentNodeList to the handlers, and both refer to
                        // the same node.
                        paymentNode = paymentNodeList; //saving variable for less editing in code

                        transactionDateTimeFrom = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        paymentNode = paymentNodeList; //saving variable for less editing in code

                        //Payment Node
                        XmlElement pmtInfNode = sepaXmlDoc.CreateElement("PmtInf");
                        try
                        {
                            // PmtInfId and, further down, EndToEndId both take TekniskReference,
                            // so each payment's block and its single transaction share that
                            // reference.
                            pmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", paymentNode["TekniskReference"].InnerText));
                            // Only "CHK" yields PmtMtd CHK; every other value, including SEPA,
                            // TRFI, TRFD and any unrecognised method, yields TRF.
                            if ((paymentMethod != "CHK"))
                            {
                                pmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                pmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }

                            // PmtTpInf is appended at the end of this section whatever the method,
                            // so for CHK or an unrecognised method it stays empty.
                            XmlElement pmtInfPMtInfoNode = sepaXmlDoc.CreateElement("PmtTpInf");
                            // SEPA method: service level is URGP when Kanal is "URGP", otherwise
                            // SEPA.
                            if ((paymentMethod == "SEPA"))
                            {
                                XmlElement instPrtyNode = sepaXmlDoc.CreateElement("SvcLvl");
                                if (paymentNode["Kanal"].InnerText != "URGP")
                                {
                                    instPrtyNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                }
                                else
                                {
                                    instPrtyNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                pmtInfPMtInfoNode.AppendChild(instPrtyNode);
                            }
                            // TRFI method: service level is URGP when Kanal is "URGP", otherwise
                            // NURG.
                            if ((paymentMethod == "TRFI"))
                            {
                                XmlElement instPrtyNode = sepaXmlDoc.CreateElement("SvcLvl");
                                if (paymentNode["Kanal"].InnerText == "URGP")
                                {
                                    instPrtyNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                else
                                {
                                    instPrtyNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                }
                                pmtInfPMtInfoNode.AppendChild(instPrtyNode);
                            }
                            // TRFD method: service level is always NURG, and a local instrument is
                            // added as well, SDCL when Kanal is "URGP" and ONCL for any other
                            // value.
                            if ((paymentMethod == "TRFD"))
                            {
                                XmlElement instPrtyNode = sepaXmlDoc.CreateElement("SvcLvl");
                                instPrtyNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                pmtInfPMtInfoNode.AppendChild(instPrtyNode);
                                if (paymentNode["Kanal"].InnerText != null)
                                {
                                    XmlElement instPrtyNode2 = sepaXmlDoc.CreateElement("LclInstrm");
                                    if (paymentNode["Kanal"].InnerText == "URGP")
                                    {
                                        instPrtyNode2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                    }
                                    else
                                    {
                                        instPrtyNode2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                    }
                                    pmtInfPMtInfoNode.AppendChild(instPrtyNode2);
                                }
                            }
                            pmtInfNode.AppendChild(pmtInfPMtInfoNode);

                            // Execution date comes from Betalingsdato passed through
                            // CommonTools.FormatDate; this closes the payment method section, so
                            // PmtInfId, PmtMtd, PmtTpInf and ReqdExctnDt appear in that order.
                            pmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(paymentNode["Betalingsdato"].InnerText)));
                        }
                        catch (Exception paymentMethodXmPartException)
                        {
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, paymentMethodXmPartException, paymentNodeList);
                            throw paymentMethodXmPartException;
                        }

                        //Payment Debtor
                        try
                        {
                            // Debtor name comes from Firmanavn and its country from
                            // Afsenderlandekode; the same country code is reused for the debtor
                            // agent's address below.
                            XmlElement mainParty = sepaXmlDoc.CreateElement("Dbtr");
                            mainParty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentNode["Firmanavn"].InnerText));
                            XmlElement addressNode = sepaXmlDoc.CreateElement("PstlAdr");
                            addressNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Afsenderlandekode"].InnerText));
                            mainParty.AppendChild(addressNode);
                            pmtInfNode.AppendChild(mainParty);
                        }
                        catch (Exception debitorXmlPArtException)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, debitorXmlPArtException, paymentNodeList);
                            throw debitorXmlPArtException;
                        }

                        //Payment Debtor Bank
                        try
                        {
                            XmlElement debitorAccountNode = sepaXmlDoc.CreateElement("DbtrAcct");
                            XmlElement accountIDNode = sepaXmlDoc.CreateElement("Id");
                            // An empty sender IBAN switches to an Othr identifier made by joining
                            // registration number and account number with nothing between them,
                            // tagged with scheme code BBAN; for example regnr "1234" and kontonr
                            // "5678901" give Id "12345678901".
                            if (paymentNode["Afsenderbankiban"].InnerText == "")
                            {
                                XmlElement accountIDNode2 = sepaXmlDoc.CreateElement("Othr");
                                accountIDNode2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Afsenderbankregnr"].InnerText + paymentNode["Afsenderbankkontonr"].InnerText));
                                XmlElement tpNode = sepaXmlDoc.CreateElement("SchmeNm");
                                tpNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                accountIDNode2.AppendChild(tpNode);
                                accountIDNode.AppendChild(accountIDNode2);
                            }
                            else
                            {
                                accountIDNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentNode["Afsenderbankiban"].InnerText));
                            }

                            debitorAccountNode.AppendChild(accountIDNode);
                            // Account currency comes from Afsenderbankvaluta, which can differ
                            // from the instructed amount's currency in Valutakode.
                            debitorAccountNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", paymentNode["Afsenderbankvaluta"].InnerText));
                            pmtInfNode.AppendChild(debitorAccountNode);
                        }
                        catch (Exception debitorAccountXmlPartException)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, debitorAccountXmlPartException, paymentNodeList);
                            throw debitorAccountXmlPartException;
                        }

                        //Payment Debtor Agent
                        try
                        {
                            XmlElement dbtrAgtNode = sepaXmlDoc.CreateElement("DbtrAgt");
                            XmlElement finInsNode = sepaXmlDoc.CreateElement("FinInstnId");
                            // BIC is written only when Afsenderbankswift has text, but the postal
                            // address with the country is always added, so FinInstnId is never
                            // empty.
                            if (!string.IsNullOrEmpty(paymentNode["Afsenderbankswift"].InnerText))
                                finInsNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentNode["Afsenderbankswift"].InnerText));

                            //Country code
                            XmlElement debitorAddressNode = sepaXmlDoc.CreateElement("PstlAdr");
                            debitorAddressNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Afsenderlandekode"].InnerText));
                            finInsNode.AppendChild(debitorAddressNode);
                            dbtrAgtNode.AppendChild(finInsNode);

                            pmtInfNode.AppendChild(dbtrAgtNode);
                        }
                        catch (Exception debitorAgentXmlPartException)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, debitorAgentXmlPartException, paymentNodeList);
                            throw debitorAgentXmlPartException;
                        }

                        // Created outside the try blocks because the transaction information,
                        // creditor agent, creditor, creditor account and remittance sections all
                        // add to this one element before it is attached to its PmtInf.
                        XmlElement prtrNode = sepaXmlDoc.CreateElement("CdtTrfTxInf");

                        //Transaction Information
                        try
                        {
                            // ChrgBr goes on the payment block, not the transaction, and is placed
                            // after DbtrAgt because this section runs after the debtor agent
                            // section.
                            if (paymentNode["Omkostningskode1"].InnerText != "")
                            {
                                pmtInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", paymentNode["Omkostningskode1"].InnerText));
                            }

                            XmlElement prtrNode_cdtTrfTxInfNode = sepaXmlDoc.CreateElement("PmtId");
                            prtrNode_cdtTrfTxInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", paymentNode["Afsenderreference"].InnerText));
                            prtrNode_cdtTrfTxInfNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", paymentNode["TekniskReference"].InnerText));
                            prtrNode.AppendChild(prtrNode_cdtTrfTxInfNode);

                            XmlElement prtr_cdtTrfTxInf_cur_ActeAndExchangeRateInfNode = sepaXmlDoc.CreateElement("Amt");

                            // Without a countervalue currency the amount is InstdAmt in
                            // Valutakode; with one, it becomes EqvtAmt holding the Belob amount in
                            // Valutakode plus CcyOfTrf set to Modvaerdivalutakode.
                            if (paymentNode["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement tpNode = sepaXmlDoc.CreateElement("InstdAmt");
                                tpNode.InnerText = CommonTools.GetAmount(paymentNode["Belob"].InnerText);
                                tpNode.SetAttribute("Ccy", paymentNode["Valutakode"].InnerText);
                                prtr_cdtTrfTxInf_cur_ActeAndExchangeRateInfNode.AppendChild(tpNode);
                                prtrNode.AppendChild(prtr_cdtTrfTxInf_cur_ActeAndExchangeRateInfNode);
                            }
                            else
                            {
                                XmlElement tpNode = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement tp2Node = sepaXmlDoc.CreateElement("Amt");
                                tp2Node.InnerText = CommonTools.GetAmount(paymentNode["Belob"].InnerText);
                                tp2Node.SetAttribute("Ccy", paymentNode["Valutakode"].InnerText);
                                tpNode.AppendChild(tp2Node);
                                tpNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", paymentNode["Modvaerdivalutakode"].InnerText));
                                prtr_cdtTrfTxInf_cur_ActeAndExchangeRateInfNode.AppendChild(tpNode);
                                prtrNode.AppendChild(prtr_cdtTrfTxInf_cur_ActeAndExchangeRateInfNode);
                            }

                            // XchgRateInf is added only when Kurstype has text; CtrctId inside it
                            // is optional and taken from Kursaftalenummer.
                            if (paymentNode["Kurstype"].InnerText != "")
                            {
                                XmlElement creditorCountryNode = sepaXmlDoc.CreateElement("XchgRateInf");
                                if (paymentNode["Kurstype"].InnerText != "")
                                {
                                    creditorCountryNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", paymentNode["Kurstype"].InnerText));
                                }

                                if (paymentNode["Kursaftalenummer"].InnerText != "")
                                {
                                    creditorCountryNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", paymentNode["Kursaftalenummer"].InnerText));
                                }

                                prtrNode.AppendChild(creditorCountryNode);
                            }

                            // Cheque payments get ChqInstr with type BCHQ. Unless Kanal is "CASH",
                            // Kanal becomes the delivery method code, Kanal2 adds FrmsCd when
                            // non-empty, and a Kanal of "PUDB" with sender bank country "DK" adds
                            // PrtLctn from the sender bank registration number.
                            if (paymentMethod == "CHK")
                            {
                                XmlElement chkNode = sepaXmlDoc.CreateElement("ChqInstr");
                                chkNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                                if (paymentNode["Kanal"].InnerText != "CASH")
                                {
                                    XmlElement chkNode2 = sepaXmlDoc.CreateElement("DlvryMtd");
                                    chkNode2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentNode["Kanal"].InnerText));
                                    chkNode.AppendChild(chkNode2);
                                    if (paymentNode["Kanal2"].InnerText != "")
                                    {
                                        chkNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", paymentNode["Kanal2"].InnerText));
                                    }
                                    if (paymentNode["Kanal"].InnerText == "PUDB" && paymentNode["Afsenderbanklandekode"].InnerText == "DK")
                                    {
                                        chkNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", paymentNode["Afsenderbankregnr"].InnerText));
                                    }
                                }
                                prtrNode.AppendChild(chkNode);
                            }
                        }
                        catch (Exception transactionInformationXmlPartException)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, transactionInformationXmlPartException, paymentNodeList);
                            throw transactionInformationXmlPartException;
                        }

                        //Payment Creditor Bank
                        try
                        {
                            // Cheques carry no creditor agent. For other methods a BIC is
                            // preferred; without one the clearing system member id pair
                            // Modtagerbankkode and Modtagerbanknummer is used, and with neither no
                            // identifier is written.
                            if (paymentMethod != "CHK")
                            {
                                XmlElement cdtrAgtNode = sepaXmlDoc.CreateElement("CdtrAgt");
                                XmlElement prtrNode_cdtTrfTxInf_creditorBankNode = sepaXmlDoc.CreateElement("FinInstnId");

                                if (paymentNode["Modtagerbankswift"].InnerText != "")
                                {
                                    prtrNode_cdtTrfTxInf_creditorBankNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentNode["Modtagerbankswift"].InnerText));
                                }
                                else if (paymentNode["Modtagerbanknummer"].InnerText != "")
                                {
                                    XmlElement creditorAgentNode2 = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                    prtrNode_cdtTrfTxInf_creditorBankNode.AppendChild(creditorAgentNode2);

                                    XmlElement prtrNode_cdtTrfTxInf_creditorBank_identification = sepaXmlDoc.CreateElement("ClrSysId");
                                    prtrNode_cdtTrfTxInf_creditorBank_identification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentNode["Modtagerbankkode"].InnerText));
                                    creditorAgentNode2.AppendChild(prtrNode_cdtTrfTxInf_creditorBank_identification);

                                    creditorAgentNode2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", paymentNode["Modtagerbanknummer"].InnerText));
                                }
                                // TRFD transfers never get a creditor bank address; other methods
                                // get one only when Modtagerbanklandekode has text.
                                if (paymentMethod != "TRFD")
                                {
                                    XmlElement prtrNode_cdtTrfTxInf_creditorBank_creditorAddressNode = sepaXmlDoc.CreateElement("PstlAdr");
                                    if (!string.IsNullOrEmpty(paymentNode["Modtagerbanklandekode"].InnerText))
                                    {
                                        prtrNode_cdtTrfTxInf_creditorBank_creditorAddressNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerbanklandekode"].InnerText));
                                    }
                                    if (prtrNode_cdtTrfTxInf_creditorBank_creditorAddressNode.HasChildNodes)
                                    {
                                        prtrNode_cdtTrfTxInf_creditorBankNode.AppendChild(prtrNode_cdtTrfTxInf_creditorBank_creditorAddressNode);
                                    }
                                }

                                // The HasChildNodes checks keep empty elements out: for example a
                                // TRFD payment with no SWIFT code and no bank number leaves
                                // FinInstnId empty, so neither it nor CdtrAgt is written.
                                if (prtrNode_cdtTrfTxInf_creditorBankNode.HasChildNodes)
                                    cdtrAgtNode.AppendChild(prtrNode_cdtTrfTxInf_creditorBankNode);
                                if (cdtrAgtNode.HasChildNodes)//CreditorBank
                                    prtrNode.AppendChild(cdtrAgtNode);
                            }
                        }
                        catch (Exception creditorAgentXmlPartException)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, creditorAgentXmlPartException, paymentNodeList);
                            throw creditorAgentXmlPartException;
                        }


                        //Payment Creditor
                        try
                        {
                            XmlElement prtrNode_CreditorInfo = sepaXmlDoc.CreateElement("Cdtr");
                            // Cdtr is always written with the name, even when no address follows.
                            prtrNode_CreditorInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentNode["Modtagernavn"].InnerText));

                            XmlElement prtrNode_cdtTrfTxInfNode_creditorAddressNode = sepaXmlDoc.CreateElement("PstlAdr");

                            // Street, postcode, town and country are written together only when
                            // Modtagerlandekode exists and has text; this is the only field
                            // checked for absence, and the other three must then be present or the
                            // lookup throws.
                            if ((paymentNode["Modtagerlandekode"] != null) && (!string.IsNullOrEmpty(paymentNode["Modtagerlandekode"].InnerText)))
                            {
                                prtrNode_cdtTrfTxInfNode_creditorAddressNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "StrtNm", paymentNode["Modtageradresse"].InnerText));
                                prtrNode_cdtTrfTxInfNode_creditorAddressNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", paymentNode["Modtagerpostnr"].InnerText));
                                prtrNode_cdtTrfTxInfNode_creditorAddressNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", paymentNode["Modtagerby"].InnerText));
                                prtrNode_cdtTrfTxInfNode_creditorAddressNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentNode["Modtagerlandekode"].InnerText));
                                prtrNode_CreditorInfo.AppendChild(prtrNode_cdtTrfTxInfNode_creditorAddressNode);
                            }
                            prtrNode.AppendChild(prtrNode_CreditorInfo);
                        }
                        catch (Exception creditorXmlPartException)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, creditorXmlPartException, paymentNodeList);
                            throw creditorXmlPartException;
                        }

                        //Creditor Bank
                        try
                        {
                            if (paymentMethod != "CHK")
                            {
                                // Cheques carry no creditor account. An IBAN is used when present;
                                // otherwise Othr/Id joins registration and account numbers, and
                                // unlike the debtor account no SchmeNm code is added.
                                XmlElement prtrNode_cdtTrfTxInf_CreditorBankInfoNode = sepaXmlDoc.CreateElement("CdtrAcct");

                                XmlElement prtrNode_cdtTrfTxInf_creditorAccountNode_identification = sepaXmlDoc.CreateElement("Id");

                                if (paymentNode["ModtagerbankIBAN"].InnerText != "")
                                {
                                    prtrNode_cdtTrfTxInf_creditorAccountNode_identification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentNode["ModtagerbankIBAN"].InnerText));
                                }
                                else
                                {
                                    XmlElement prtrNode_cdtTrfTxInf_creditorAccountNode_identification_othr = sepaXmlDoc.CreateElement("Othr");
                                    prtrNode_cdtTrfTxInf_creditorAccountNode_identification_othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentNode["Modtagerbankregnr"].InnerText + paymentNode["Modtagerbankkontonr"].InnerText));
                                    prtrNode_cdtTrfTxInf_creditorAccountNode_identification.AppendChild(prtrNode_cdtTrfTxInf_creditorAccountNode_identification_othr);
                                }

                                prtrNode_cdtTrfTxInf_CreditorBankInfoNode.AppendChild(prtrNode_cdtTrfTxInf_creditorAccountNode_identification);
                                prtrNode.AppendChild(prtrNode_cdtTrfTxInf_CreditorBankInfoNode);
                            }
                        }
                        catch (Exception creditorAccountXmlPartException)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, creditorAccountXmlPartException, paymentNodeList);
                            throw creditorAccountXmlPartException;
                        }

                        //Remittance info
                        try
                        {
                            // A non-empty Modtagerreference is written as a proprietary purpose
                            // code, not as remittance text.
                            if (paymentNode["Modtagerreference"].InnerText != "")
                            {
                                XmlElement purposeSeparatorNode = sepaXmlDoc.CreateElement("Purp");
                                purposeSeparatorNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", paymentNode["Modtagerreference"].InnerText));
                                prtrNode.AppendChild(purposeSeparatorNode);
                            }

                            XmlElement remittanceInfoNode = sepaXmlDoc.CreateElement("RmtInf");

                            //Remittance information
                            XmlNodeList addendumLine = paymentNode["Advisering"].SelectNodes("Tekst");
                            if (addendumLine.Count > 0)
                            {
                                // CommonTools.BuildAdviceLines receives the lines, fixed numeric
                                // arguments and the element name "Ustrd", and adds its output to
                                // remittanceInfoNode through the ref parameter.
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", addendumLine, ref remittanceInfoNode, ref sepaXmlDoc);
                            }
                            // RmtInf is written only if the advice lines produced at least one
                            // child.
                            if (remittanceInfoNode.HasChildNodes)
                            {
                                prtrNode.AppendChild(remittanceInfoNode);
                            }

                            // Attachment order: transaction into its PmtInf, PmtInf into
                            // CstmrCdtTrfInitn, then CstmrCdtTrfInitn into Document.
                            pmtInfNode.AppendChild(prtrNode);
                            cstmrCdtTrfInitnNode.AppendChild(pmtInfNode);

                            // Runs on every payment, but appending a node that is already a child
                            // moves it to the end instead of copying it, so Document keeps a
                            // single CstmrCdtTrfInitn holding the header and every PmtInf.
                            embKompDocumentNode.AppendChild(cstmrCdtTrfInitnNode);
                        }
                        catch (Exception remittanceInformationXmlPartException)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, remittanceInformationXmlPartException, paymentNodeList);
                            throw remittanceInformationXmlPartException;
                        }

                        //Transactionlog
                        transactionDateTimeTo = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");


                        // Per-payment log entry covering the time from the start of this payment's
                        // method section to the end of its remittance section.
                        sqlstatement = DBConnection.GenerateColumnValuesForTransactionLog(sqlstatement, batchImportbatchId, EnumTransactionType.Main(TransactionType.Payment), usedChannel, transactionDateTimeFrom, transactionDateTimeTo, paymentNodeList);


                        // Cleared so no payment's timestamps carry into the next; the next
                        // iteration sets a fresh start time.
                        transactionDateTimeFrom = transactionDateTimeTo = "";
                    }

                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // The accumulated log statement is executed once, only after the header and
                    // every payment converted, so a failure in any section leaves nothing from
                    // this call in the transaction log.
                    DBConnection.ExecuteTransactionFromString(sqlstatement);
                }
                catch (Exception)
                {
                    // A bare throw rethrows the exception unchanged, so a section failure reaches
                    // the caller after its handler has run.
                    throw;
                }


            }
            // Reached only after success or when there were no payments.
            return true;
        }

        /// <summary>
        /// Ignores whatever resultXml held and replaces its content with a fixed result element
        /// containing a version element; resultXml must already refer to a document, since LoadXml
        /// is called on it.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }
    }


}
