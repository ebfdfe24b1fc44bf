/*
 * Builds an ISO 20022 pain.001.001.03 credit-transfer document in one XmlDocument, taking its
 * values from an input payment XML. createSepaXmlHeader makes the document and its Document root.
 * createGroupHeader adds GrpHdr under CstmrCdtTrfInitn, and each of the other methods reads one
 * payment node and appends elements to the PmtInf or CdtTrfTxInf element passed in. Every method
 * only appends, so output order follows call order; calling them in the order declared here gives
 * the pain.001 element sequence. createRemittanceInformation links the pieces together, so it must
 * come last for each payment.
 */
using System;
using System.Xml;

namespace QUAMEREN
{
    public static class ISO_BASIC20022_Helper
    {

        /// <summary>
        /// Replaces whatever document the caller's variable held with a new one, so that same
        /// variable must be passed to every later method. The returned Document element is the root
        /// argument those methods expect.
        /// </summary>
        public static XmlElement createSepaXmlHeader(ref XmlDocument sepaXmlDoc)
        { 
            sepaXmlDoc = new XmlDocument();
            // The declaration has to be the document's first child, so it is appended before the
            // root element. The empty standalone argument leaves standalone out of the
            // declaration.
            sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
            sepaXmlDoc.PreserveWhitespace = true;
            XmlElement root = sepaXmlDoc.CreateElement("Document");
            root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            root.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");

            // Appending the root makes it the document element. A document accepts only one, so
            // this runs once per new document.
            sepaXmlDoc.AppendChild(root);
            return root;
        }

        /// <summary>
        /// The input root must have GrpHdr and Betaling children. Only their children are
        /// null-checked, so if either parent is missing the indexer returns null and the access
        /// throws into the catch block. CstmrCdtTrfInitn is attached to root here, so this runs
        /// before any payment is linked in.
        /// </summary>
        public static void createGroupHeader(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, XmlNodeList objNodeList, XmlNode paymentXmlRoot, XmlElement root, XmlElement CstmrCdtTrfInitn, String channel, String insertString)
        {
            try
            {
                // Start time for the transaction log, paired with responseEndTime below; it is
                // read from the local clock with millisecond precision.
                String requestStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                XmlElement GrpHdr;
                XmlElement nm;
                GrpHdr = sepaXmlDoc.CreateElement("GrpHdr");
                // A present, non-empty MsgId is copied unchanged; otherwise CommonTools.GetMsgid
                // supplies the value written to the XML.
                if ((paymentXmlRoot["GrpHdr"]["MsgId"] != null) && (paymentXmlRoot["GrpHdr"]["MsgId"].InnerText != ""))
                {
                    GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", paymentXmlRoot["GrpHdr"]["MsgId"].InnerText));
                }
                else
                {
                    GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                }
                // CreDtTm comes from CommonTools.GetDateTime and is not read from the input.
                GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                // Authstn/Cd is added only when Betaling/Statusniveau has text; if it is missing
                // or empty, Authstn is left out entirely.
                if ((paymentXmlRoot["Betaling"]["Statusniveau"] != null) && (paymentXmlRoot["Betaling"]["Statusniveau"].InnerText != ""))
                {
                    XmlElement Authstn = sepaXmlDoc.CreateElement("Authstn");
                    Authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentXmlRoot["Betaling"]["Statusniveau"].InnerText));
                    GrpHdr.AppendChild(Authstn);
                }
                // NbOfTxs is the number of nodes in objNodeList. CtrlSum is copied from the input
                // through GetAmount and is not checked against the amounts.
                GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", objNodeList.Count.ToString()));
                // When GrpHdr/CtrlSum is missing or empty, the element is omitted rather than
                // computed.
                if ((paymentXmlRoot["GrpHdr"]["CtrlSum"] != null) && (paymentXmlRoot["GrpHdr"]["CtrlSum"].InnerText != ""))
                {
                    GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", CommonTools.GetAmount(paymentXmlRoot["GrpHdr"]["CtrlSum"].InnerText)));
                }
                // InitgPty is appended to GrpHdr whatever the input holds; with both InitgPtyNm
                // and InitgPtyId empty it stays an empty element.
                nm = sepaXmlDoc.CreateElement("InitgPty");
                if ((paymentXmlRoot["GrpHdr"]["InitgPtyNm"] != null) && (paymentXmlRoot["GrpHdr"]["InitgPtyNm"].InnerText != ""))
                {
                    nm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentXmlRoot["GrpHdr"]["InitgPtyNm"].InnerText));
                }
                // The initiating party id takes the form Id/OrgId/Othr/Id with SchmeNm/Cd BANK,
                // the same shape createDebitorInformation builds from Bankaftalenummer.
                if ((paymentXmlRoot["GrpHdr"]["InitgPtyId"] != null) && (paymentXmlRoot["GrpHdr"]["InitgPtyId"].InnerText != ""))
                {
                    XmlElement idInitPty = sepaXmlDoc.CreateElement("Id");
                    nm.AppendChild(idInitPty);

                    XmlElement orgIdInitPty = sepaXmlDoc.CreateElement("OrgId");
                    idInitPty.AppendChild(orgIdInitPty);

                    XmlElement BnkAvt = sepaXmlDoc.CreateElement("Othr");
                    BnkAvt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentXmlRoot["GrpHdr"]["InitgPtyId"].InnerText));
                    orgIdInitPty.AppendChild(BnkAvt);

                    XmlElement ptySchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    ptySchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                    BnkAvt.AppendChild(ptySchmeNm);
                }
                GrpHdr.AppendChild(nm);
                // GrpHdr has to be the first child of CstmrCdtTrfInitn, so it is attached before
                // createRemittanceInformation adds any PmtInf there.
                CstmrCdtTrfInitn.AppendChild(GrpHdr);
                XmlElement PmtInf = sepaXmlDoc.CreateElement("PmtInf");
                // Later appends of this same element in createRemittanceInformation move it within
                // root; they do not add a copy.
                root.AppendChild(CstmrCdtTrfInitn);

                // The log uses its own fallback: with no MsgId it records this fixed text, not the
                // id generated for the XML above.
                String MsgId = (paymentXmlRoot["GrpHdr"]["MsgId"] != null && paymentXmlRoot["GrpHdr"]["MsgId"].InnerText != "") ? paymentXmlRoot["GrpHdr"]["MsgId"].InnerText : "No message id available";
                String BetalingsMetode = (paymentXmlRoot["Betaling"]["Betalingsmetode"] != null && paymentXmlRoot["Betaling"]["Betalingsmetode"].InnerText != "") ? paymentXmlRoot["Betaling"]["Betalingsmetode"].InnerText : "";
                String responseEndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                // The log values combine the incoming insert string, the message id, the Header
                // transaction type, the channel, both timestamps and the whole input root.
                insertString = DBConnection.GenerateColumnValuesForTransactionLog(insertString, MsgId, EnumTransactionType.Main(TransactionType.Header),
                                                                                channel, requestStartTime, responseEndTime, paymentXmlRoot
                                                                                );
            }
            catch (Exception exception)
            {
                // After the handler runs, the same exception object is thrown on, so a failed
                // header build still reaches the caller.
                CustomExceptionHandler.ExceptionHandlerGroupHeader(channel, exception, paymentXmlRoot);
                throw exception;
            }
        }

        //DETAIL ELEMENTS
        public static void createPaymentMethod(XmlNode _objCurrNode, ref XmlDocument sepaXmlDoc, XmlElement root, XmlElement PmtInf, String channel)
        {
            // Writes PmtInfId, PmtMtd, PmtTpInf and ReqdExctnDt into PmtInf. The payment node must
            // contain Betalingsmetode, TekniskReference and Betalingsdato, and also Kanal for
            // SEPA, TRFI and TRFD; a missing one throws into the catch block.
            try
            {
                // Betalingsmetode drives every branch below. The comparisons are exact and
                // case-sensitive, so an unlisted value becomes TRF with an empty PmtTpInf.
                string strBetalingsMetode = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
                XmlNode objCurrentNode = _objCurrNode;
                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", objCurrentNode["TekniskReference"].InnerText));
                // Only CHK maps to PmtMtd CHK; every other value, including SEPA, TRFI and TRFD,
                // becomes TRF.
                if (strBetalingsMetode != "CHK")
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                }
                else
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                }
                XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                // Example: SEPA with Kanal URGP gives SvcLvl/Cd URGP; SEPA with any other Kanal
                // gives SEPA.
                if (strBetalingsMetode == "SEPA")
                {
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    if (objCurrentNode["Kanal"].InnerText != "URGP")
                    {
                        SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                    }
                    else
                    {
                        SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                    }
                    PmtTpInf.AppendChild(SvcLvl);
                }


                // Example: TRFI with Kanal URGP gives URGP, and any other Kanal gives NURG. Unlike
                // the SEPA branch, the non-urgent code here is NURG.
                if (strBetalingsMetode == "TRFI")
                {
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    if (objCurrentNode["Kanal"].InnerText == "URGP")
                    {
                        SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                    }
                    else
                    {
                        SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                    }
                    PmtTpInf.AppendChild(SvcLvl);
                }

                // TRFD always gets SvcLvl NURG, and Kanal selects the local instrument: URGP gives
                // LclInstrm/Cd SDCL, and any other value gives ONCL.
                if (strBetalingsMetode == "TRFD")
                {
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                    PmtTpInf.AppendChild(SvcLvl);
                    if (objCurrentNode["Kanal"].InnerText != null)
                    {
                        XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                        if (objCurrentNode["Kanal"].InnerText == "URGP")
                        {
                            LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                        }
                        else
                        {
                            LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                        }
                        PmtTpInf.AppendChild(LclInstrm);
                    }
                }

                // PmtTpInf is appended unconditionally, so for CHK or any method other than SEPA,
                // TRFI and TRFD it is written as an empty element.
                PmtInf.AppendChild(PmtTpInf);

                // Betalingsdato passes through CommonTools.FormatDate before it is written as
                // ReqdExctnDt.
                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(objCurrentNode["Betalingsdato"].InnerText)));
                // This places PmtInf directly under root for now. When createRemittanceInformation
                // later appends it to CstmrCdtTrfInitn, AppendChild moves it there, because a node
                // is first removed from its current parent.
                root.AppendChild(PmtInf);
            }
            catch (Exception exception)
            {
                CustomExceptionHandler.ExceptionHandlerPaymentMethod(channel, exception, _objCurrNode);
                throw exception;
            }
        }

        public static void createDebitorInformation(ref XmlDocument sepaXmlDoc, XmlElement PmtInf, XmlNode _objCurrNode, String channel)
        {
            // Appends Dbtr to PmtInf, so it follows ReqdExctnDt when called after
            // createPaymentMethod. Firmanavn, Afsenderlandekode and Bankaftalenummer must all
            // exist in the payment node.
            try
            {
                XmlNode objCurrentNode = _objCurrNode;
                XmlElement dbtr = sepaXmlDoc.CreateElement("Dbtr");
                dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrentNode["Firmanavn"].InnerText));
                XmlElement dbrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                dbrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrentNode["Afsenderlandekode"].InnerText));
                dbtr.AppendChild(dbrPstlAdr);
                // An empty Bankaftalenummer leaves out the whole Id branch; any text becomes
                // Id/OrgId/Othr/Id with SchmeNm/Cd BANK.
                if (objCurrentNode["Bankaftalenummer"].InnerText != "")
                {
                    XmlElement dbtrId = sepaXmlDoc.CreateElement("Id");
                    XmlElement dbtrOrgId = sepaXmlDoc.CreateElement("OrgId");
                    XmlElement dbtrOthr = sepaXmlDoc.CreateElement("Othr");
                    dbtrId.AppendChild(dbtrOrgId);
                    dbtrOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrentNode["Bankaftalenummer"].InnerText));
                    XmlElement dbtrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    dbtrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                    dbtrOthr.AppendChild(dbtrSchmeNm);
                    // These elements stay detached until dbtr is attached to PmtInf, so the order
                    // of nesting calls does not matter; only the order among siblings reaches the
                    // output.
                    dbtrOrgId.AppendChild(dbtrOthr);
                    dbtr.AppendChild(dbtrId);
                }
                PmtInf.AppendChild(dbtr);
            }
            catch (Exception exception)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorInformation(channel, exception, _objCurrNode);
                throw exception;
            }
        }

        public static void createDebitorAccountInformation(ref XmlDocument sepaXmlDoc , XmlNode _objCurrNode, XmlElement PmtInf, String channel)
        {
            // DbtrAcct holds either an IBAN or a BBAN, followed by the currency. Afsenderbankiban
            // and Afsenderbankvaluta must exist, and so must Afsenderbankregnr and
            // Afsenderbankkontonr when the IBAN is empty.
            try
            {
                XmlNode objCurrentNode = _objCurrNode;
                XmlElement dbtrAccount = sepaXmlDoc.CreateElement("DbtrAcct");
                XmlElement id_1 = sepaXmlDoc.CreateElement("Id");

                if (objCurrentNode["Afsenderbankiban"].InnerText == "")
                {
                    XmlElement dbtrOthr = sepaXmlDoc.CreateElement("Othr");
                    // The BBAN is the two fields joined with no separator. For example, regnr
                    // "1234" and kontonr "0001234567" give Othr/Id "12340001234567".
                    dbtrOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrentNode["Afsenderbankregnr"].InnerText + objCurrentNode["Afsenderbankkontonr"].InnerText));
                    XmlElement dbtrSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    dbtrSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                    dbtrOthr.AppendChild(dbtrSchmeNm);
                    id_1.AppendChild(dbtrOthr);
                }
                else
                {
                    // A non-empty IBAN takes precedence, and the regnr and kontonr fields are then
                    // not read at all.
                    id_1.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", objCurrentNode["Afsenderbankiban"].InnerText));
                }
                dbtrAccount.AppendChild(id_1);
                // Ccy is written even when Afsenderbankvaluta is empty, and it comes after Id as
                // the account sequence requires.
                dbtrAccount.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", objCurrentNode["Afsenderbankvaluta"].InnerText));
                PmtInf.AppendChild(dbtrAccount);
            }
            catch (Exception exception)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(channel, exception, _objCurrNode);
                throw exception;
            }
        }

        public static void createDebitorAgent(ref XmlDocument sepaXmlDoc, XmlNode _objCurrNode, XmlElement PmtInf, String channel)
        {
            // DbtrAgt/FinInstnId always holds PstlAdr/Ctry from Afsenderbanklandekode. BIC is
            // added in front of it only when Afsenderbankswift has text.
            try
            {
                XmlNode objCurrentNode = _objCurrNode;
                XmlElement dbtrAgent = sepaXmlDoc.CreateElement("DbtrAgt");
                XmlElement fii_3 = sepaXmlDoc.CreateElement("FinInstnId");
                if (!String.IsNullOrEmpty(objCurrentNode["Afsenderbankswift"].InnerText))
                {
                    // BIC must come before PstlAdr inside FinInstnId, which is why it is appended
                    // first.
                    fii_3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", objCurrentNode["Afsenderbankswift"].InnerText));
                }
                XmlElement dbtrAgentPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                dbtrAgentPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrentNode["Afsenderbanklandekode"].InnerText));
                fii_3.AppendChild(dbtrAgentPstlAdr);
                dbtrAgent.AppendChild(fii_3);
                PmtInf.AppendChild(dbtrAgent);
            }
            catch (Exception exception)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAgent(channel, exception, _objCurrNode);
                throw exception;
            }
        }

        public static void createTransactionInformation(ref XmlDocument sepaXmlDoc, XmlNode _objCurrNode, XmlElement PmtInf, XmlElement CdtTrfTxInf, String channel)
        {
            // Writes ChrgBr into PmtInf, and writes PmtId, Amt, an optional XchgRateInf and, for
            // cheques, ChqInstr into CdtTrfTxInf. ChrgBr is the only element here that goes into
            // PmtInf, so this call must follow createDebitorAgent for DbtrAgt to come before
            // ChrgBr.
            try
            {
                XmlNode objCurrentNode = _objCurrNode;
                string strBetalingsMetode = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
                // Omkostningskode1 is copied unchanged as the ChrgBr code; if it is empty, ChrgBr
                // is omitted.
                if (objCurrentNode["Omkostningskode1"].InnerText != "")
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", objCurrentNode["Omkostningskode1"].InnerText));
                }
                XmlElement pmtId = sepaXmlDoc.CreateElement("PmtId");
                // InstrId comes from Afsenderreference. EndToEndId reuses TekniskReference, the
                // same value createPaymentMethod writes as PmtInfId.
                pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", objCurrentNode["Afsenderreference"].InnerText));
                pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", objCurrentNode["TekniskReference"].InnerText));
                CdtTrfTxInf.AppendChild(pmtId);
                XmlElement amt = sepaXmlDoc.CreateElement("Amt");
                // An empty Modvaerdivalutakode gives Amt/InstdAmt; otherwise the result is
                // Amt/EqvtAmt. Example: Valutakode DKK with Modvaerdivalutakode EUR gives
                // EqvtAmt/Amt Ccy="DKK" followed by CcyOfTrf EUR.
                if (objCurrentNode["Modvaerdivalutakode"].InnerText == "")
                {
                    XmlElement instAmt = sepaXmlDoc.CreateElement("InstdAmt");
                    // Belob is formatted by CommonTools.GetAmount, and Valutakode goes into the
                    // Ccy attribute rather than a child element.
                    instAmt.InnerText = CommonTools.GetAmount(objCurrentNode["Belob"].InnerText);
                    instAmt.SetAttribute("Ccy", objCurrentNode["Valutakode"].InnerText);
                    amt.AppendChild(instAmt);
                    CdtTrfTxInf.AppendChild(amt);
                }
                else
                {
                    XmlElement eqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                    XmlElement eaAmount = sepaXmlDoc.CreateElement("Amt");
                    eaAmount.InnerText = CommonTools.GetAmount(objCurrentNode["Belob"].InnerText);
                    eaAmount.SetAttribute("Ccy", objCurrentNode["Valutakode"].InnerText);
                    eqvtAmt.AppendChild(eaAmount);
                    eqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", objCurrentNode["Modvaerdivalutakode"].InnerText));
                    amt.AppendChild(eqvtAmt);
                    CdtTrfTxInf.AppendChild(amt);
                }
                // XchgRateInf appears only when Kurstype has text, so inside this branch RateTp is
                // always written. CtrctId is added only if Kursaftalenummer also has text.
                if (objCurrentNode["Kurstype"].InnerText != "")
                {
                    XmlElement xchgRateInf = sepaXmlDoc.CreateElement("XchgRateInf");
                    if (objCurrentNode["Kurstype"].InnerText != "")
                    {
                        xchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", objCurrentNode["Kurstype"].InnerText));
                    }
                    if (objCurrentNode["Kursaftalenummer"].InnerText != "")
                    {
                        xchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", objCurrentNode["Kursaftalenummer"].InnerText));
                    }
                    CdtTrfTxInf.AppendChild(xchgRateInf);
                }
                // Cheques get ChqTp BCHQ. With Kanal CASH, ChqInstr holds only ChqTp; any other
                // Kanal value is written as DlvryMtd/Cd.
                if (strBetalingsMetode == "CHK")
                {
                    XmlElement chqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                    chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                    if (objCurrentNode["Kanal"].InnerText != "CASH")
                    {
                        XmlElement dlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                        dlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrentNode["Kanal"].InnerText));
                        chqInstr.AppendChild(dlvryMtd);
                        // For non-CASH cheques Kanal2 must exist; FrmsCd is written only when it
                        // has text.
                        if (objCurrentNode["Kanal2"].InnerText != "")
                        {
                            chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", objCurrentNode["Kanal2"].InnerText));
                        }
                        // Example: Kanal PUDB with Afsenderbanklandekode DK adds PrtLctn holding
                        // Afsenderbankregnr. PUDB with another country, or DK with another Kanal,
                        // adds nothing.
                        if ((objCurrentNode["Kanal"].InnerText == "PUDB") && (objCurrentNode["Afsenderbanklandekode"].InnerText == "DK"))
                        {
                            chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", objCurrentNode["Afsenderbankregnr"].InnerText));
                        }
                    }
                    CdtTrfTxInf.AppendChild(chqInstr);
                }
            }
            catch (Exception exception)
            {
                CustomExceptionHandler.ExceptionHandlerTransactionInformation(channel, exception, _objCurrNode);
                throw exception;
            }
        }

        public static void createCreditorAgent(ref XmlDocument sepaXmlDoc, XmlNode _objCurrNode, XmlElement CdtTrfTxInf, String channel)
        {

            try 
            { 
                // Cheques get no CdtrAgt. For other payments the agent is identified by BIC when
                // Modtagerbankswift has text. Otherwise, when Modtagerbanknummer has text, it is
                // identified by clearing-system member id, using Cd from Modtagerbankkode; if
                // neither has text, no id is written.
                XmlNode objCurrentNode = _objCurrNode;
                string strBetalingsMetode = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
                if (strBetalingsMetode != "CHK")
                {
                    XmlElement cdtrAgent = sepaXmlDoc.CreateElement("CdtrAgt");
                    XmlElement fii_5 = sepaXmlDoc.CreateElement("FinInstnId");
                    if (objCurrentNode["Modtagerbankswift"].InnerText != "")
                    {
                        fii_5.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", objCurrentNode["Modtagerbankswift"].InnerText));
                    }
                    else if (objCurrentNode["Modtagerbanknummer"].InnerText != "")
                    {
                        XmlElement clrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                        XmlElement clrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                        clrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrentNode["Modtagerbankkode"].InnerText));
                        clrSysMmbId.AppendChild(clrSysId);
                        clrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", objCurrentNode["Modtagerbanknummer"].InnerText));
                        fii_5.AppendChild(clrSysMmbId);
                    }
                    // For TRFD no agent address is written. For other methods, PstlAdr/Ctry comes
                    // from Modtagerbanklandekode when it has text.
                    if (strBetalingsMetode != "TRFD")
                    {
                        XmlElement pstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                        if (!String.IsNullOrEmpty(objCurrentNode["Modtagerbanklandekode"].InnerText))
                        {
                            pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrentNode["Modtagerbanklandekode"].InnerText));
                        }
                        if (pstlAdr.HasChildNodes) {
                            fii_5.AppendChild(pstlAdr);
                        }
                    }
                    // Empty containers are dropped from the inside out: an empty FinInstnId is not
                    // attached, which leaves CdtrAgt childless, so it is skipped too. Example:
                    // TRFD with an empty swift code and an empty bank number writes no CdtrAgt.
                    if (fii_5.HasChildNodes)
                    {
                        cdtrAgent.AppendChild(fii_5);
                    }
                    if (cdtrAgent.HasChildNodes)
                    {
                        CdtTrfTxInf.AppendChild(cdtrAgent);
                    }
                }
            }
            catch (Exception exception)
            {

                CustomExceptionHandler.ExceptionHandlerCreditorAgnet(channel, exception, _objCurrNode);
                throw exception;
            }

        }

        public static void createCreditorInformation(ref XmlDocument sepaXmlDoc, XmlNode _objCurrNode, XmlElement CdtTrfTxInf,String channel)
        {
            try
            {
                // Cdtr always gets Nm from Modtagernavn and a PstlAdr element that may stay empty.
                // The address layout depends on whether Betalingsmetode is TRFD.
                XmlNode objCurrentNode = _objCurrNode;
                string strBetalingsMetode = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
                XmlElement cdtr = sepaXmlDoc.CreateElement("Cdtr");
                cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrentNode["Modtagernavn"].InnerText));
                XmlElement creditorPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");


                // For TRFD the address is structured: SplitAddress fills street and building
                // number, and these are followed by an optional postcode and town. Postcode and
                // town are written only when Modtageradresse is non-empty. Ctry follows TwnNm, as
                // the pain.001 PstlAdr sequence places it.
                if (strBetalingsMetode == "TRFD")
                {
                    // StrtNm and BldgNb start empty and are passed by ref to SplitAddress.
                    // Whatever elements the two variables hold after the call are the ones
                    // appended.
                    if (objCurrentNode["Modtageradresse"] != null && !String.IsNullOrEmpty(objCurrentNode["Modtageradresse"].InnerText))
                    {
                        XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                        XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");

                        CommonTools.SplitAddress(objCurrentNode["Modtageradresse"].InnerText, ref StrtNm, ref BldgNb);

                        creditorPstlAdr.AppendChild(StrtNm);
                        creditorPstlAdr.AppendChild(BldgNb);



                        if (objCurrentNode["Modtagerpostnr"] != null && !String.IsNullOrEmpty(objCurrentNode["Modtagerpostnr"].InnerText))
                        {
                            creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrentNode["Modtagerpostnr"].InnerText));
                        }

                        if (objCurrentNode["Modtagerby"] != null && !String.IsNullOrEmpty(objCurrentNode["Modtagerby"].InnerText))
                        {
                            creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrentNode["Modtagerby"].InnerText));
                        }
                    }
                    // For TRFD, Ctry is added whenever Modtagerlandekode has text, even when there
                    // is no street address.
                    if (objCurrentNode["Modtagerlandekode"] != null && !String.IsNullOrEmpty(objCurrentNode["Modtagerlandekode"].InnerText))
                    {
                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrentNode["Modtagerlandekode"].InnerText));
                    }
                }
                else
                {
                    // Outside TRFD the address is unstructured: Ctry comes first, then a single
                    // AdrLine.
                    if (objCurrentNode["Modtagerlandekode"] != null && !String.IsNullOrEmpty(objCurrentNode["Modtagerlandekode"].InnerText))
                    {
                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrentNode["Modtagerlandekode"].InnerText));
                    }
                    // AdrLine needs only the Modtageradresse element to exist, so an empty address
                    // still produces an empty AdrLine; the TRFD branch, by contrast, checks for
                    // text.
                    if (objCurrentNode["Modtageradresse"] != null)
                    {
                        creditorPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrentNode["Modtageradresse"].InnerText));
                    }
                }

                // PstlAdr is appended even when no child was added to it.
                cdtr.AppendChild(creditorPstlAdr);
                CdtTrfTxInf.AppendChild(cdtr);
            }
            catch (Exception exception)
            {

                CustomExceptionHandler.ExceptionHandlerCreditorInformation(channel, exception, _objCurrNode);
                throw exception;
            }
        }

        public static void createCreditorAccount(ref XmlDocument sepaXmlDoc, XmlNode _objCurrNode, XmlElement CdtTrfTxInf, String channel)
        {
            // CHK payments get no CdtrAcct. For other payments ModtagerbankIBAN must exist: text
            // gives Id/IBAN, while an empty value gives Othr/Id from Modtagerbankregnr and
            // Modtagerbankkontonr joined directly, with SchmeNm/Cd BBAN. No Ccy is written here.
            try {
                XmlNode objCurrentNode = _objCurrNode;
                string strBetalingsMetode = _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
                if (strBetalingsMetode != "CHK")
                {
                    XmlElement creditorAccount = sepaXmlDoc.CreateElement("CdtrAcct");
                    XmlElement cd_7 = sepaXmlDoc.CreateElement("Id");
                    if (objCurrentNode["ModtagerbankIBAN"].InnerText != "")
                    {
                        cd_7.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", objCurrentNode["ModtagerbankIBAN"].InnerText));
                    }
                    else
                    {
                        XmlElement creditorOthr = sepaXmlDoc.CreateElement("Othr");
                        creditorOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrentNode["Modtagerbankregnr"].InnerText + objCurrentNode["Modtagerbankkontonr"].InnerText));
                        cd_7.AppendChild(creditorOthr);
                        XmlElement creditorSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                        creditorSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                        creditorOthr.AppendChild(creditorSchmeNm);
                    }
                    creditorAccount.AppendChild(cd_7);
                    CdtTrfTxInf.AppendChild(creditorAccount);
                }
            }
            catch (Exception exception)
            {

                CustomExceptionHandler.ExceptionHandlerCreditorAccount(channel, exception, _objCurrNode);
                throw exception;
            }
        }

        public static void createRemittanceInformation(ref XmlDocument sepaXmlDoc, XmlNode _objCurrNode, XmlElement CdtTrfTxInf, XmlElement PmtInf, XmlElement root, XmlElement CstmrCdtTrfInitn,String channel)
        {
            // The last step for one payment: it adds Purp and RmtInf, then links CdtTrfTxInf into
            // PmtInf, PmtInf into CstmrCdtTrfInitn and CstmrCdtTrfInitn into root. Until this
            // runs, the CdtTrfTxInf built by the earlier methods is not part of the document tree.
            try
            {
                XmlNode objCurrentNode = _objCurrNode;
                // Modtagerreference goes to Purp/Prtry, not into the remittance text.
                if (objCurrentNode["Modtagerreference"].InnerText != "")
                {
                    XmlElement purp = sepaXmlDoc.CreateElement("Purp");
                    purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", objCurrentNode["Modtagerreference"].InnerText));
                    CdtTrfTxInf.AppendChild(purp);
                }
                XmlElement rmtInf = sepaXmlDoc.CreateElement("RmtInf");
                // Advisering must exist. Its Tekst children, if any, go to
                // CommonTools.BuildAdviceLines together with the numbers 10 and 140 and the tag
                // Ustrd, and that call adds its results to rmtInf.
                XmlNodeList _objLinesList = objCurrentNode["Advisering"].SelectNodes("Tekst");
                if (_objLinesList.Count > 0)
                {
                    CommonTools.BuildAdviceLines(10, 140, "Ustrd", _objLinesList, ref rmtInf, ref sepaXmlDoc);
                }
                // RmtInf is attached only if it received children, so a payment with no Tekst
                // lines has no RmtInf.
                if (rmtInf.HasChildNodes)
                {
                    CdtTrfTxInf.AppendChild(rmtInf);
                }
                // PmtInf already sits under root from createPaymentMethod, so appending it to
                // CstmrCdtTrfInitn moves it out of root.
                PmtInf.AppendChild(CdtTrfTxInf);
                CstmrCdtTrfInitn.AppendChild(PmtInf);
                // CstmrCdtTrfInitn is already under root from createGroupHeader. Appending it
                // again moves it to the end of root's children rather than duplicating it.
                root.AppendChild(CstmrCdtTrfInitn);
            }
            catch (Exception exception)
            {
                // As in the other methods, the payment node goes to the handler and the same
                // exception is then thrown on to the caller.
                CustomExceptionHandler.ExceptionHandlerRemittanceInformation(channel, exception, _objCurrNode);
                throw exception;
            }
        }
    }
}
