/*
 * Converts a payment order, an XML tree with a GrpHdr element and one or more Betaling elements,
 * into an ISO 20022 pain.001.001.03 credit-transfer initiation document, and is exported through
 * MEF as an IXmlConverter. ConvertPayment builds one group header and then, for each Betaling, one
 * PmtInf holding a single CdtTrfTxInf. Each section of that PmtInf is built inside its own try
 * block, which passes the exception, the channel and the node to CustomExceptionHandler and
 * rethrows. Transaction-log values for the header and each payment are gathered into one string
 * through DBConnection and executed in a single call, only after the whole document has been built
 * and reparsed. Account statements are not converted, and Version fills the given document with a
 * fixed version string.
 */
using System;
using System.ComponentModel.Composition;
using System.Xml;
using System.Data;

namespace QUAMEREN
{
    /// <summary>
    /// MEF finds the class through these attributes: it is exported as an IXmlConverter together
    /// with Channel, Description and Bank metadata that an importer can read, and Description is
    /// empty.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "ISO-SPARLU")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "Spar Invest Luxembourg")]
    public class SparInvestLuxISO20022Converter : IXmlConverter
    {
        /// <summary>
        /// Account statements are not handled here: every call throws NotSupportedException, so
        /// resultXml is never changed.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This builds one pain.001.001.03 document from a payment order. It returns true, or
        /// passes a failure in building the document or writing the log on to the caller.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList paymentList;
            XmlNode node;
            XmlNode doc = paymentXml.DocumentElement;
            // GetElementsByTagName searches the whole input tree, so Betaling elements at any
            // depth are counted and converted, while the header code below reads doc["Betaling"],
            // which is only the first direct child of the root with that name.
            paymentList = paymentXml.GetElementsByTagName("Betaling");

            // With no Betaling element nothing is built, sepaXmlDoc is left as the caller passed
            // it, and the method still returns true.
            if (paymentList.Count > 0)
            {
                // XmlDocumentu inicializācija.
                sepaXmlDoc = new XmlDocument();
                // sepaXmlDoc was just reassigned through the ref parameter, so any document the
                // caller passed in is dropped as soon as there is at least one payment.
                XmlDeclaration xmldecl;
                // An empty standalone argument leaves the standalone attribute out of the
                // declaration.
                xmldecl = sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "");
                sepaXmlDoc.AppendChild(xmldecl);
                // The setting also applies to the LoadXml reparse at the end, so whitespace in the
                // serialized text is kept as nodes there.
                sepaXmlDoc.PreserveWhitespace = true;

                // Document is attached to sepaXmlDoc at once, but CstmrCdtTrfInitn, which holds
                // the group header, is attached to Document only inside the payment loop, after a
                // payment's remittance section succeeds.
                XmlElement document = sepaXmlDoc.CreateElement("Document");
                document.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                document.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(document);

                // sqlQuery starts empty and is passed into every
                // GenerateColumnValuesForTransactionLog call and replaced by its result, so it
                // gathers the header entry and then one entry per payment, in document order.
                string sqlQuery = "";
                string sqlPaymTime = "";
                string sqlSendTime = "";
                // doc["GrpHdr"] must exist, or the indexer returns null and this line throws
                // before any handler runs. When MsgId is missing or empty, the log uses the text
                // "No message id available", while the header below gets an id from
                // CommonTools.GetMsgid(), so the logged and sent ids then differ.
                string groupHeaderMessageId = (doc["GrpHdr"]["MsgId"] != null && doc["GrpHdr"]["MsgId"].InnerText != "") ? doc["GrpHdr"]["MsgId"].InnerText : "No message id available";
                XmlElement cstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                // Any exception from the header or from any payment ends up in the catch at the
                // bottom, which rethrows it. sepaXmlDoc is then left partly built.
                try
                {
                    // This inner block covers only the group header. Its failures go to
                    // ExceptionHandlerGroupHeader with the whole input document rather than a
                    // single payment node.
                    try
                    {
                        // Gruppas galvene
                        string paymTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        XmlElement grpHdr = sepaXmlDoc.CreateElement("GrpHdr");
                        // A non-empty MsgId in the input is copied as it is, and the generated id
                        // is used only when it is absent or empty.
                        if ((doc["GrpHdr"]["MsgId"] != null) && (doc["GrpHdr"]["MsgId"].InnerText != ""))
                            grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", doc["GrpHdr"]["MsgId"].InnerText));
                        else
                            grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        // Authstn/Cd comes from the first Betaling's Statusniveau and is written
                        // once for the whole message, so Statusniveau values on later Betaling
                        // elements are not used here. If the root has no Betaling child,
                        // doc["Betaling"] is null and this throws into the header handler.
                        if (doc["Betaling"]["Statusniveau"] != null && doc["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement authstn = sepaXmlDoc.CreateElement("Authstn");
                            authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", doc["Betaling"]["Statusniveau"].InnerText));
                            grpHdr.AppendChild(authstn);
                        }
                        // NbOfTxs is the number of Betaling elements found. Since each one yields
                        // one PmtInf with one CdtTrfTxInf, three Betaling elements give "3",
                        // matching both the PmtInf and the transaction count.
                        grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", paymentList.Count.ToString()));
                        XmlElement initgPty = sepaXmlDoc.CreateElement("InitgPty");
                        // Name and id are each optional. If both are missing or empty, an empty
                        // InitgPty element is still appended below.
                        if (doc["GrpHdr"]["InitgPtyNm"] != null && doc["GrpHdr"]["InitgPtyNm"].InnerText != "")
                            initgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", doc["GrpHdr"]["InitgPtyNm"].InnerText));
                        // The id is written as Id/OrgId/Othr/Id with SchmeNm/Cd set to BANK, the
                        // same shape used later for the debtor's Bankaftalenummer.
                        if (doc["GrpHdr"]["InitgPtyId"] != null && doc["GrpHdr"]["InitgPtyId"].InnerText != "")
                        {
                            XmlElement id = sepaXmlDoc.CreateElement("Id");
                            initgPty.AppendChild(id);
                            XmlElement orgId = sepaXmlDoc.CreateElement("OrgId");
                            id.AppendChild(orgId);
                            XmlElement other = sepaXmlDoc.CreateElement("Othr");
                            other.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", doc["GrpHdr"]["InitgPtyId"].InnerText));
                            orgId.AppendChild(other);
                            XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                            other.AppendChild(schmeNm);
                        }
                        grpHdr.AppendChild(initgPty);
                        cstmrCdtTrfInitn.AppendChild(grpHdr);
                        string sendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        if ((doc["Betaling"]["Betalingsmetode"].InnerText != "") && (doc["Betaling"]["Betalingsmetode"] != null))
                        {
                            string betalingsmetode = doc["Betaling"]["Betalingsmetode"].InnerText;
                        }
                        // The header log entry uses the whole input root, the header transaction
                        // type, and two timestamps with millisecond precision taken before and
                        // after the header was built.
                        sqlQuery = DBConnection.GenerateColumnValuesForTransactionLog(sqlQuery, groupHeaderMessageId, EnumTransactionType.Main(TransactionType.Header), usedChannel, paymTime, sendTime, doc);
                    }
                    catch (Exception e)
                    {
                        // The handler receives the channel, the exception and the full input
                        // document. The same exception object then reaches the outer catch, so no
                        // payment is built.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, e, paymentXml);
                        throw e;
                    }

                    // Sections are appended to pmtInf and cdtTrfTxInf in the sequence the
                    // pain.001.001.03 schema requires (PmtInfId, PmtMtd, PmtTpInf, ReqdExctnDt,
                    // Dbtr, DbtrAcct, DbtrAgt, ChrgBr, then CdtTrfTxInf), so moving a block
                    // changes the element order in the output.
                    foreach (XmlNode xmlNode in paymentList)
                    {
                        // Every Betaling must have a Betalingsmetode child, or this throws outside
                        // any per-section handler, straight to the outer catch.
                        string betalingsmetode = xmlNode.SelectSingleNode("Betalingsmetode").InnerText;

                        node = xmlNode;
                        XmlElement pmtInf = sepaXmlDoc.CreateElement("PmtInf");
                        // The payment start time for the log entry is taken before any section is
                        // built. It is reset after each entry is generated.
                        sqlPaymTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        #region Maksājuma galvene

                        try
                        {
                            // TekniskReference is used both here and as EndToEndId below. A
                            // missing child element makes the indexer return null, and the
                            // resulting exception goes to the payment method handler.
                            pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", node["TekniskReference"].InnerText));
                            // Every Betalingsmetode other than CHK, including SEPA, TRFI, TRFD and
                            // any unknown code, gives PmtMtd TRF.
                            if (betalingsmetode != "CHK")
                                pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            else
                                pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            // PmtTpInf is appended even when no branch below fills it. For
                            // example, CHK or an unknown method produces an empty PmtTpInf
                            // element.
                            XmlElement pmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                            // For SEPA, Kanal URGP gives service level URGP, and any other Kanal
                            // value, including empty, gives SEPA.
                            if (betalingsmetode == "SEPA")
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
                            // For TRFI the default flips: only Kanal URGP gives URGP, and
                            // everything else gives NURG.
                            if (betalingsmetode == "TRFI")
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
                            // TRFD always gets service level NURG, and its urgency is carried by
                            // the local instrument code instead.
                            if (betalingsmetode == "TRFD")
                            {
                                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                pmtTpInf.AppendChild(svcLvl);
                                if (node["Kanal"].InnerText != null)
                                {
                                    XmlElement lclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                    // Kanal URGP gives SDCL, and any other value, empty included,
                                    // gives ONCL.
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
                            pmtInf.AppendChild(pmtTpInf);
                            // The execution date comes from Betalingsdato, reformatted by
                            // CommonTools.FormatDate.
                            pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(node["Betalingsdato"].InnerText)));
                        }
                        catch (Exception e)
                        {
                            // From here on each handler gets the single Betaling node that failed,
                            // not the whole input.
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, e, xmlNode);
                            throw e;
                        }

                        #endregion

                        #region Debitora informācija

                        /*
                         * Debitora informācija
                           To iesniedz šādā formātā:
                            Dbtr
                            DbtrAcct
                            DbtrAgt
                         * */

                        try
                        {
                            // Nm and PstlAdr/Ctry are always written, even with empty text, so
                            // Firmanavn and Afsenderlandekode must exist as child elements.
                            XmlElement dbtr = sepaXmlDoc.CreateElement("Dbtr");
                            dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Firmanavn"].InnerText));
                            XmlElement pstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Afsenderlandekode"].InnerText));
                            dbtr.AppendChild(pstlAdr);
                            // An empty Bankaftalenummer leaves out Dbtr/Id entirely. Otherwise Id
                            // is appended after PstlAdr, keeping the schema's Nm, PstlAdr, Id
                            // order.
                            if (node["Bankaftalenummer"].InnerText != "")
                            {
                                XmlElement id = sepaXmlDoc.CreateElement("Id");
                                XmlElement orgID = sepaXmlDoc.CreateElement("OrgId");
                                XmlElement othr = sepaXmlDoc.CreateElement("Othr");
                                id.AppendChild(orgID);
                                othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Bankaftalenummer"].InnerText));
                                XmlElement shme = sepaXmlDoc.CreateElement("SchmeNm");
                                shme.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                                othr.AppendChild(shme);
                                orgID.AppendChild(othr);
                                dbtr.AppendChild(id);
                            }
                            pmtInf.AppendChild(dbtr);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, e, xmlNode);
                            throw e;
                        }

                        /*
                          DbtrAcct
                         */
                        try
                        {
                            XmlElement dbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
                            XmlElement id = sepaXmlDoc.CreateElement("Id");
                            // An empty IBAN switches to a BBAN built by plain concatenation. For
                            // example, registration number 1234 and account 5678901 give Othr/Id
                            // 12345678901 with SchmeNm/Cd BBAN.
                            if (node["Afsenderbankiban"].InnerText == "")
                            {
                                XmlElement othr = sepaXmlDoc.CreateElement("Othr");
                                othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Afsenderbankregnr"].InnerText + node["Afsenderbankkontonr"].InnerText));
                                XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                othr.AppendChild(schmeNm);
                                id.AppendChild(othr);
                            }
                            else
                            {
                                id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["Afsenderbankiban"].InnerText));
                            }
                            dbtrAcct.AppendChild(id);
                            // Ccy follows Id, as the account type requires, and is written even
                            // when Afsenderbankvaluta is empty.
                            dbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", node["Afsenderbankvaluta"].InnerText));
                            pmtInf.AppendChild(dbtrAcct);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, e, xmlNode);
                            throw e;
                        }

                        /*
                         * DbtrAgt
                         */
                        try
                        {
                            XmlElement dbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
                            XmlElement finInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                            // BIC is optional. The sender bank's country code is placed in an
                            // AdrLine, not in Ctry as for the debtor, and it is written even when
                            // empty.
                            if (!string.IsNullOrEmpty(node["Afsenderbankswift"].InnerText))
                            {
                                finInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Afsenderbankswift"].InnerText));
                            }
                            XmlElement pstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Afsenderbanklandekode"].InnerText));
                            finInstnId.AppendChild(pstlAdr);
                            dbtrAgt.AppendChild(finInstnId);
                            pmtInf.AppendChild(dbtrAgt);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, e, xmlNode);
                            throw e;
                        }
                        #endregion

                        /*
                         * CreditTransferTransactionDetails
                         */
                        XmlElement cdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        #region Transakcijas informācija

                        try
                        {
                            // ChrgBr goes on pmtInf, not on the transaction. Appending it here,
                            // after DbtrAgt and before cdtTrfTxInf joins pmtInf, puts it in its
                            // schema position.
                            if (node["Omkostningskode1"].InnerText != "")
                            {
                                pmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", node["Omkostningskode1"].InnerText));
                            }
                            XmlElement pmtId = sepaXmlDoc.CreateElement("PmtId");
                            // InstrId comes from Afsenderreference, while EndToEndId repeats
                            // TekniskReference, so PmtInfId and EndToEndId are always equal.
                            pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", node["Afsenderreference"].InnerText));
                            pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", node["TekniskReference"].InnerText));
                            cdtTrfTxInf.AppendChild(pmtId);
                            XmlElement amt = sepaXmlDoc.CreateElement("Amt");
                            // With no Modvaerdivalutakode the amount is an InstdAmt in Valutakode.
                            // Otherwise it becomes EqvtAmt: for example, Valutakode EUR and
                            // Modvaerdivalutakode DKK give Amt with Ccy EUR and CcyOfTrf DKK. In
                            // both cases the amount text is produced by CommonTools.GetAmount from
                            // Belob.
                            if (node["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement instdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                                instdAmt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
                                instdAmt.SetAttribute("Ccy", node["Valutakode"].InnerText);
                                amt.AppendChild(instdAmt);
                                cdtTrfTxInf.AppendChild(amt);
                            }
                            else
                            {
                                XmlElement eqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement Amt = sepaXmlDoc.CreateElement("Amt");
                                Amt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
                                Amt.SetAttribute("Ccy", node["Valutakode"].InnerText);
                                eqvtAmt.AppendChild(Amt);
                                eqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", node["Modvaerdivalutakode"].InnerText));
                                amt.AppendChild(eqvtAmt);
                                cdtTrfTxInf.AppendChild(amt);
                            }
                            // Exchange rate info appears only when Kurstype is set, and the
                            // contract id is added only when Kursaftalenummer is also non-empty.
                            if (node["Kurstype"].InnerText != "")
                            {
                                XmlElement xchgRateInf = sepaXmlDoc.CreateElement("XchgRateInf");
                                if (node["Kurstype"].InnerText != "")
                                {
                                    xchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", node["Kurstype"].InnerText));
                                }
                                if (node["Kursaftalenummer"].InnerText != "")
                                {
                                    xchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", node["Kursaftalenummer"].InnerText));
                                }
                                cdtTrfTxInf.AppendChild(xchgRateInf);
                            }
                            // Cheques always get cheque type BCHQ. With Kanal CASH, that is the
                            // only child of ChqInstr. Any other Kanal value is copied as the
                            // delivery method code.
                            if (betalingsmetode == "CHK")
                            {
                                XmlElement chqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                                chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                                if (node["Kanal"].InnerText != "CASH")
                                {
                                    XmlElement dlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                                    dlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Kanal"].InnerText));

                                    chqInstr.AppendChild(dlvryMtd);
                                    // A print location, taken from Afsenderbankregnr, is added
                                    // only for delivery method PUDB when the sender bank's country
                                    // code is DK.
                                    if (node["Kanal"].InnerText == "PUDB" && node["Afsenderbanklandekode"].InnerText == "DK")
                                    {
                                        chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", node["Afsenderbankregnr"].InnerText));
                                    }
                                }
                                cdtTrfTxInf.AppendChild(chqInstr);
                            }
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, e, xmlNode);
                            throw e;
                        }

                        #endregion

                        #region Kreditora bankas informācija
                        /*
                         * Kreditora bankas informācija
                         */
                        try
                        {
                            // Cheques get no creditor agent. For other methods, a BIC is
                            // preferred, then a clearing-system member id built from
                            // Modtagerbankkode and Modtagerbanknummer, and if neither is set
                            // FinInstnId gets no identifier.
                            if (betalingsmetode != "CHK") //6.
                            {
                                //7.
                                XmlElement cdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                                //8.
                                XmlElement finInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                                //9.
                                if (node["Modtagerbankswift"].InnerText != "") //KBIC
                                {
                                    finInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Modtagerbankswift"].InnerText));
                                }
                                else if (node["Modtagerbanknummer"].InnerText != "")//Other
                                {
                                    XmlElement clrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                    XmlElement clrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                    clrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Modtagerbankkode"].InnerText));
                                    clrSysMmbId.AppendChild(clrSysId);
                                    clrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", node["Modtagerbanknummer"].InnerText));
                                    finInstnId.AppendChild(clrSysMmbId);
                                }

                                // TRFD never gets a creditor agent address. Other methods get
                                // PstlAdr only when Modtagerbanklandekode is set.
                                if (betalingsmetode != "TRFD")
                                {
                                    //10.
                                    XmlElement pstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                    //11.
                                    if (!string.IsNullOrEmpty(node["Modtagerbanklandekode"].InnerText))
                                    {
                                        pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerbanklandekode"].InnerText));
                                    }

                                    if (pstlAdr.HasChildNodes)
                                    {
                                        finInstnId.AppendChild(pstlAdr);
                                    }
                                }
                                // Empty containers are dropped upward: for TRFD with no BIC and no
                                // bank number, FinInstnId stays empty, so neither it nor CdtrAgt
                                // appears.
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
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, e, xmlNode);
                            throw e;
                        }
                        #endregion


                        #region Kreditora informācija

                        try
                        {
                            /*
                         * Kreditora informācija
                         */
                            XmlElement cdtr = sepaXmlDoc.CreateElement("Cdtr");
                            // Modtagernavn is the only creditor field read without a null check,
                            // so it must exist. The address fields below may be missing entirely.
                            cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Modtagernavn"].InnerText));
                            XmlElement pstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            // Ctry comes first, then up to three AdrLine entries in the order
                            // address, postal code, city. For example, all three set give three
                            // AdrLine elements, and PstlAdr is dropped when none is set.
                            if (node["Modtagerlandekode"]!=null&&!string.IsNullOrEmpty(node["Modtagerlandekode"].InnerText))
                            {
                                pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
                            }
                            if (node["Modtageradresse"] != null && node["Modtageradresse"].InnerText != "")
                            {
                                pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtageradresse"].InnerText));
                            }
                            if (node["Modtagerpostnr"] != null && !string.IsNullOrEmpty(node["Modtagerpostnr"].InnerText))
                            {
                                pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtagerpostnr"].InnerText));
                            }
                            if (node["Modtagerby"] != null && !string.IsNullOrEmpty(node["Modtagerby"].InnerText))
                            {
                                pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtagerby"].InnerText));
                            }
                            if (pstlAdr.HasChildNodes)
                            {
                                cdtr.AppendChild(pstlAdr);
                            }
                            // Cdtr is appended for every method, cheques included.
                            cdtTrfTxInf.AppendChild(cdtr);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, e, xmlNode);
                            throw e;
                        }
                        #endregion


                        #region Kreditora konta informācija

                        try
                        {
                            // Cheques get no creditor account. For other methods, IBAN is
                            // preferred, and otherwise a BBAN is built by concatenation as for the
                            // debtor account.
                            if (betalingsmetode != "CHK")
                            {
                                XmlElement cdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                XmlElement id = sepaXmlDoc.CreateElement("Id");
                                if (node["ModtagerbankIBAN"].InnerText != "")
                                {
                                    id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["ModtagerbankIBAN"].InnerText));
                                }
                                else
                                {
                                    XmlElement othr = sepaXmlDoc.CreateElement("Othr");
                                    othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagerbankregnr"].InnerText + node["Modtagerbankkontonr"].InnerText));
                                    id.AppendChild(othr);
                                    XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                    othr.AppendChild(schmeNm);
                                }
                                cdtrAcct.AppendChild(id);
                                cdtTrfTxInf.AppendChild(cdtrAcct);
                            }
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, e, xmlNode);
                            throw e;
                        }
                        #endregion

                        /*
                         * RemittanceInformation
                         * 
                         */
                        try
                        {
                            // A non-empty Modtagerreference becomes Purp/Prtry, appended before
                            // RmtInf as the schema order requires.
                            if (node["Modtagerreference"].InnerText != "")
                            {
                                XmlElement purp = sepaXmlDoc.CreateElement("Purp");
                                purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", node["Modtagerreference"].InnerText));
                                cdtTrfTxInf.AppendChild(purp);
                            }
                            XmlElement rmtInf = sepaXmlDoc.CreateElement("RmtInf");
                            // Advisering must exist as a child element, or this throws into the
                            // remittance handler; Tekst children are optional.
                            XmlNodeList advisingList = node["Advisering"].SelectNodes("Tekst");
                            if (advisingList.Count > 0)
                            {
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", advisingList, ref rmtInf, ref sepaXmlDoc);
                            }
                            // rmtInf is filled only by CommonTools.BuildAdviceLines, and it is
                            // added only if that produced children.
                            if (rmtInf.HasChildNodes)
                            {
                                cdtTrfTxInf.AppendChild(rmtInf);
                            }

                            // The transaction, the PmtInf and the link of CstmrCdtTrfInitn to
                            // Document all happen inside this block, so a remittance failure
                            // leaves this payment out of the tree.
                            pmtInf.AppendChild(cdtTrfTxInf);
                            cstmrCdtTrfInitn.AppendChild(pmtInf);
                            // This runs on every payment. Since CstmrCdtTrfInitn is already
                            // Document's only child after the first time, AppendChild just moves
                            // it to the same place and the tree is unchanged.
                            document.AppendChild(cstmrCdtTrfInitn);
                        }
                        catch (Exception e)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, e, xmlNode);
                            throw e;
                        }

                        if ((xmlNode.SelectSingleNode("Betalingsmetode").InnerText != "") && (xmlNode.SelectSingleNode("Betalingsmetode") != null))
                        {
                            _ = xmlNode.SelectSingleNode("Betalingsmetode").InnerText;
                        }
                        // The payment log entry is built from the Betaling node itself, with the
                        // times taken before and after its sections. Both times are then cleared
                        // for the next payment.
                        sqlSendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        sqlQuery = DBConnection.GenerateColumnValuesForTransactionLog(sqlQuery, groupHeaderMessageId, EnumTransactionType.Main(TransactionType.Payment), usedChannel, sqlPaymTime, sqlSendTime, xmlNode);
                        sqlSendTime = "";
                        sqlPaymTime = "";
                    }
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // The log rows for the header and every payment are only sent to the database
                    // here, after all payments were built. If any payment fails, the catch below
                    // rethrows and nothing is logged, not even the header.
                    DBConnection.ExecuteTransactionFromString(sqlQuery);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // Reached only when conversion and logging completed, or when there was no Betaling at
            // all.
            return true;
        }

        /// <summary>
        /// Replaces whatever resultXml held with a result/version document containing a fixed
        /// version string. The caller must pass an existing XmlDocument, since LoadXml is called on
        /// it.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml(@"<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }
    }
}
