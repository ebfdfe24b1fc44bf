/*
 * Converts a payment XML document into an ISO 20022 pain.001.001.03 customer credit transfer
 * initiation, exported through MEF as an IXmlConverter under the channel key ISO20022.
 * ConvertPayment builds one group header from the input's GrpHdr and first Betaling element, then
 * walks every Betaling element and emits one PmtInf holding a single CdtTrfTxInf per payment. For
 * each payment it also appends a transaction log row to an accumulated string, which DBConnection
 * executes once, only after every payment has converted. Each block of a payment has its own try,
 * so a failure is reported to a CustomExceptionHandler method for that block and then rethrown,
 * which ends the whole conversion.
 */
using System.ComponentModel.Composition;
using System;
using System.Xml;

namespace QUAMEREN
{
    /// <summary>
    /// The MEF export makes this class discoverable as an IXmlConverter, and the metadata records
    /// the channel key "ISO20022" alongside it, with empty description and bank entries.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "ISO20022")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public class ISO20022SepaConverter : IXmlConverter
    {
        /// <summary>
        /// Account statements are not handled by this converter. Any call throws
        /// NotSupportedException and leaves resultXml untouched.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds sepaXmlDoc in place through the ref parameter and returns true whenever no
        /// exception escapes. If the input has no Betaling elements, sepaXmlDoc is left as the
        /// caller passed it and true is still returned. The channel name is only passed on to the
        /// exception handlers and the transaction log. Because sepaXmlDoc is reassigned through ref
        /// before conversion starts, a failure partway leaves the caller holding the partly built
        /// document.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {


            XmlNodeList PaymentLines;
            XmlNode childElement;
            // The input's root element is the source for the header fields, which are read through
            // indexers such as node["GrpHdr"]["MsgId"]. Those indexers return only direct child
            // elements.
            XmlNode node = paymentXml.DocumentElement;
            // GetElementsByTagName searches the whole document at any depth, so every Betaling
            // element becomes one PmtInf, and the count also fills NbOfTxs.
            PaymentLines = paymentXml.GetElementsByTagName("Betaling");
            if (PaymentLines.Count > 0)
            {
                // Reassigning the ref parameter replaces whatever document the caller passed in,
                // so no earlier content survives into the output.
                sepaXmlDoc = new XmlDocument();
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                sepaXmlDoc.PreserveWhitespace = true;
                // Document is the pain.001 root; all payment blocks hang below a single
                // CstmrCdtTrfInitn child of it.
                XmlElement root = sepaXmlDoc.CreateElement("Document");
                root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // The default namespace is set as an attribute on Document, and child elements are
                // created without a namespace until the finished document is read back below.
                root.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(root);
                // Accumulates transaction log values across the header and every payment. The
                // string is passed into GenerateColumnValuesForTransactionLog and replaced by its
                // return value each time, and it is executed once at the end.
                string tranactionLog = "";
                string tranactionLogStartDateTimeForPayment;
                string tranactionLogEndDateTimeForPayment;
                tranactionLogStartDateTimeForPayment = "";
                tranactionLogEndDateTimeForPayment = "";
                // Used only as the batch key in the transaction log. When the input has no MsgId,
                // the log gets this fixed text, while the header below gets a value from
                // CommonTools.GetMsgid(), so the two then differ. A missing GrpHdr element on the
                // root throws a NullReferenceException here, before any section handler runs.
                string batchIdentification = (node["GrpHdr"]["MsgId"] != null && node["GrpHdr"]["MsgId"].InnerText != "") ? node["GrpHdr"]["MsgId"].InnerText : "No message id available";

                // Created outside the loop so every PmtInf lands under this single element.
                XmlElement CstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                try
                {
                    try
                    {
                        // The header's start and end stamps, with millisecond precision, bracket
                        // the header building and go into the header's log row.
                        string tranactionLogStartDateForHeader = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        XmlElement GrpHdr = sepaXmlDoc.CreateElement("GrpHdr");
                        // An input MsgId is copied through unchanged; otherwise a new identifier
                        // is generated, so the output header always carries a MsgId.
                        if (node["GrpHdr"]["MsgId"] != null && node["GrpHdr"]["MsgId"].InnerText != "")
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", node["GrpHdr"]["MsgId"].InnerText));
                        else
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));

                        // CreDtTm is the conversion time taken from CommonTools, not a value from
                        // the input.
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                        // node["Betaling"] is the first direct Betaling child of the root, so
                        // Statusniveau is read from that payment alone and becomes the
                        // authorisation code for the whole message. If the root has no direct
                        // Betaling child, the access throws and the header handler is called.
                        if (node["Betaling"]["Statusniveau"] != null && node["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement Authstn = sepaXmlDoc.CreateElement("Authstn");
                            Authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Betaling"]["Statusniveau"].InnerText));
                            GrpHdr.AppendChild(Authstn);
                        }
                        // Each input payment becomes exactly one transaction, so NbOfTxs is the
                        // Betaling count; for example, three Betaling elements give "3".
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", (PaymentLines.Count).ToString()));

                        // InitgPty is appended even when both optional fields are empty, in which
                        // case it stays an empty element.
                        XmlElement InitgPty = sepaXmlDoc.CreateElement("InitgPty");

                        if (node["GrpHdr"]["InitgPtyNm"] != null && node["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            InitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["GrpHdr"]["InitgPtyNm"].InnerText));
                        }

                        // The initiating party ID is wrapped as Id/OrgId/Othr/Id, with no scheme
                        // name.
                        if (node["GrpHdr"]["InitgPtyId"] != null && node["GrpHdr"]["InitgPtyId"].InnerText != "")
                        {
                            XmlElement Id = sepaXmlDoc.CreateElement("Id");
                            InitgPty.AppendChild(Id);

                            XmlElement moOrgId = sepaXmlDoc.CreateElement("OrgId");
                            Id.AppendChild(moOrgId);

                            XmlElement moOther = sepaXmlDoc.CreateElement("Othr");
                            moOther.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["GrpHdr"]["InitgPtyId"].InnerText));
                            moOrgId.AppendChild(moOther);


                        }

                        GrpHdr.AppendChild(InitgPty);
                        CstmrCdtTrfInitn.AppendChild(GrpHdr);
                        string tranactionLogEndDateTimeForHeader = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        var payType = node["Betaling"]["Betalingsmetode"].InnerText;
                        if (node["Betaling"]["Betalingsmetode"].InnerText != "" && node["Betaling"]["Betalingsmetode"] != null)
                        {
                            payType = node["Betaling"]["Betalingsmetode"].InnerText;
                        }

                        // Adds the header row to the log first, with the Header transaction type
                        // and the input root as its source node.
                        tranactionLog = DBConnection.GenerateColumnValuesForTransactionLog(tranactionLog, batchIdentification, EnumTransactionType.Main(TransactionType.Header), usedChannel, tranactionLogStartDateForHeader, tranactionLogEndDateTimeForHeader, node);
                    }
                    catch (Exception headerException)
                    {
                        // The header handler gets the whole input document, while the per-payment
                        // handlers below get only the current Betaling node.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, headerException, paymentXml);
                        // Rethrowing stops conversion, so no payment is processed and the
                        // transaction log is never executed.
                        throw headerException;

                    }

                    foreach (XmlNode payDoc in PaymentLines)
                    {
                        // The payment method is read per payment, and the branches below depend on
                        // it: "TRF" adds creditor agent and account blocks, "CHK" adds cheque
                        // instructions and country-specific addresses. A payment without
                        // Betalingsmetode throws here, outside every section handler, and only the
                        // outer catch rethrows it.
                        var pmtMtd = payDoc.SelectSingleNode("Betalingsmetode").InnerText;

                        childElement = payDoc;


                        XmlElement PmtInf = sepaXmlDoc.CreateElement("PmtInf");
                        // Marks the start of this payment's log row; the end stamp is taken after
                        // all its blocks are built.
                        tranactionLogStartDateTimeForPayment = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // PmtInf children are appended in the pain.001 sequence: PmtInfId, PmtMtd,
                        // BtchBookg, PmtTpInf, ReqdExctnDt, then Dbtr, DbtrAcct, DbtrAgt, ChrgBr
                        // and finally CdtTrfTxInf. Moving a block breaks schema order.
                        try
                        {

                            // TekniskReference serves twice, as PmtInfId here and as EndToEndId in
                            // the transaction below.
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", childElement["TekniskReference"].InnerText));
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", pmtMtd));

                            // Kanal2 "BOA" switches on batch booking; any other value leaves
                            // BtchBookg out.
                            if (childElement["Kanal2"].InnerText == "BOA")
                                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "TRUE"));

                            // PmtTpInf children are added in schema order: InstrPrty, SvcLvl,
                            // LclInstrm, CtgyPurp. For example, TRF with Kanal "HIGH" yields
                            // InstrPrty HIGH plus SvcLvl NURG, and CHK with Kanal "PUDB" yields no
                            // SvcLvl but LclInstrm Cll.
                            XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");

                            if (childElement["Kanal"].InnerText == "HIGH")
                                PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "HIGH"));

                            if (childElement["Kanal"].InnerText == "SEPA")
                            {
                                XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                PmtTpInf.AppendChild(SvcLvl);
                            }
                            else
                            {
                                // A service level is given to every non-cheque payment and to cash
                                // cheques. Kanal "URGP" selects urgent, and every other value
                                // falls back to NURG.
                                if (pmtMtd != "CHK" || childElement["Kanal"].InnerText == "CASH")
                                {
                                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                    if (childElement["Kanal"].InnerText == "URGP")
                                        SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                    else
                                        SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

                                    PmtTpInf.AppendChild(SvcLvl);
                                }
                            }

                            // This is the exact complement of the service level condition above
                            // for non-SEPA channels, so a cheque not paid in cash carries the
                            // proprietary local instrument Cll in place of a service level.
                            if (pmtMtd == "CHK" && childElement["Kanal"].InnerText != "CASH")
                            {
                                XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "Cll"));
                                PmtTpInf.AppendChild(LclInstrm);
                            }

                            // Kanal "INTC" adds a category purpose, so a single Kanal value can
                            // add both this and a service level.
                            if (childElement["Kanal"].InnerText == "INTC")
                            {
                                XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                                CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                                PmtTpInf.AppendChild(CtgyPurp);
                            }

                            PmtInf.AppendChild(PmtTpInf);
                            // The execution date is the input Betalingsdato passed through
                            // CommonTools.FormatDate.
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(childElement["Betalingsdato"].InnerText)));
                        }
                        catch (Exception pmtMdExp)
                        {
                            // Any failure in the PmtInf head or payment type block is reported
                            // with this payment node and ends the whole conversion.
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, pmtMdExp, payDoc);
                            throw pmtMdExp;
                        }

                        try
                        {
                            XmlElement Dbtr = sepaXmlDoc.CreateElement("Dbtr");
                            {
                                Dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", childElement["Firmanavn"].InnerText));

                                XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", childElement["Afsenderlandekode"].InnerText));
                                Dbtr.AppendChild(PstlAdr);

                                // The debtor organisation ID is added only when Bankaftalenummer
                                // is non-empty, with scheme code BANK; a missing Bankaftalenummer
                                // element throws and reaches the debtor handler.
                                if (childElement["Bankaftalenummer"].InnerText != "")
                                {
                                    XmlElement Id = sepaXmlDoc.CreateElement("Id");
                                    XmlElement OrgId = sepaXmlDoc.CreateElement("OrgId");
                                    XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                    Id.AppendChild(OrgId);
                                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", childElement["Bankaftalenummer"].InnerText));
                                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                                    Othr.AppendChild(SchmeNm);
                                    OrgId.AppendChild(Othr);
                                    Dbtr.AppendChild(Id);
                                }
                            }
                            PmtInf.AppendChild(Dbtr);
                        }
                        catch (Exception debitorInfoExp)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, debitorInfoExp, payDoc);
                            throw debitorInfoExp;
                        }

                        try
                        {
                            XmlElement DbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
                            XmlElement idComp = sepaXmlDoc.CreateElement("Id");
                            // An empty sender IBAN falls back to a BBAN built by joining the
                            // registration and account numbers with no separator; for example,
                            // "1234" and "5678901" give "12345678901".
                            if (childElement["Afsenderbankiban"].InnerText == "")
                            {
                                XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", childElement["Afsenderbankregnr"].InnerText + childElement["Afsenderbankkontonr"].InnerText));
                                XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                Othr.AppendChild(SchmeNm);
                                idComp.AppendChild(Othr);
                            }
                            else
                            {
                                idComp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", childElement["Afsenderbankiban"].InnerText));
                            }

                            DbtrAcct.AppendChild(idComp);
                            // Ccy follows the account Id inside DbtrAcct, as the schema requires.
                            DbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", childElement["Afsenderbankvaluta"].InnerText));
                            PmtInf.AppendChild(DbtrAcct);
                        }
                        catch (Exception debitorAccntInfoExp)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, debitorAccntInfoExp, payDoc);
                            throw debitorAccntInfoExp;
                        }


                        try
                        {
                            XmlElement DbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
                            XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                            // The debtor agent is identified by BIC plus a postal country, both
                            // taken from the sender bank fields.
                            FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", childElement["Afsenderbankswift"].InnerText));
                            XmlElement DbtrAgtPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            DbtrAgtPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", childElement["Afsenderbanklandekode"].InnerText));
                            FinInstnId.AppendChild(DbtrAgtPstlAdr);
                            DbtrAgt.AppendChild(FinInstnId);
                            PmtInf.AppendChild(DbtrAgt);
                        }
                        catch (Exception debitorAgntExp)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, debitorAgntExp, payDoc);
                            throw debitorAgntExp;
                        }
                        // Created before the transaction blocks so each later try block can add to
                        // the same transaction element.
                        XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");

                        try
                        {
                            // ChrgBr belongs to PmtInf, after DbtrAgt and before CdtTrfTxInf, so
                            // it must be appended here, before the transaction element is attached
                            // at the end of the loop.
                            if (childElement["Omkostningskode1"].InnerText != "")
                            {
                                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", childElement["Omkostningskode1"].InnerText));
                            }
                            XmlElement PmtId = sepaXmlDoc.CreateElement("PmtId");
                            // InstrId comes from Afsenderreference and EndToEndId from
                            // TekniskReference.
                            PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", childElement["Afsenderreference"].InnerText));
                            PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", childElement["TekniskReference"].InnerText));
                            CdtTrfTxInf.AppendChild(PmtId);
                            //Amount
                            XmlElement Amt = sepaXmlDoc.CreateElement("Amt");
                            // An empty Modvaerdivalutakode means a plain instructed amount in
                            // Valutakode. Otherwise the amount is sent as an equivalent amount,
                            // with Belob in Valutakode and the transfer currency in CcyOfTrf; for
                            // example, an amount in DKK with Modvaerdivalutakode EUR is
                            // transferred in EUR.
                            if (childElement["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement InstdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                                InstdAmt.InnerText = CommonTools.GetAmount(childElement["Belob"].InnerText);
                                InstdAmt.SetAttribute("Ccy", childElement["Valutakode"].InnerText);
                                Amt.AppendChild(InstdAmt);
                                CdtTrfTxInf.AppendChild(Amt);
                            }
                            else
                            {
                                XmlElement EqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement AmtEA = sepaXmlDoc.CreateElement("Amt");
                                AmtEA.InnerText = CommonTools.GetAmount(childElement["Belob"].InnerText);
                                AmtEA.SetAttribute("Ccy", childElement["Valutakode"].InnerText);
                                EqvtAmt.AppendChild(AmtEA);
                                EqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", childElement["Modvaerdivalutakode"].InnerText));
                                Amt.AppendChild(EqvtAmt);
                                CdtTrfTxInf.AppendChild(Amt);
                            }
                            //Exchange Rates
                            if (childElement["Kurstype"].InnerText != "")
                            {
                                // Exchange rate info is emitted only with a rate type; the
                                // contract ID is added when Kursaftalenummer is also non-empty.
                                XmlElement XchgRateInf = sepaXmlDoc.CreateElement("XchgRateInf");
                                if (childElement["Kurstype"].InnerText != "")
                                    XchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", childElement["Kurstype"].InnerText));
                                if (childElement["Kursaftalenummer"].InnerText != "")
                                    XchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", childElement["Kursaftalenummer"].InnerText));

                                CdtTrfTxInf.AppendChild(XchgRateInf);
                            }



                            //Payment type transaction information
                            if (pmtMtd == "CHK")
                            {
                                // Every cheque gets ChqTp BCHQ. For non-cash cheques the Kanal
                                // value itself becomes the delivery method code, and a non-empty
                                // Kanal2 becomes the forms code.
                                XmlElement ChqInstr = sepaXmlDoc.CreateElement("ChqInstr");

                                ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                                if (childElement["Kanal"].InnerText != "CASH")
                                {
                                    XmlElement DlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                                    DlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", childElement["Kanal"].InnerText));
                                    ChqInstr.AppendChild(DlvryMtd);
                                    if (childElement["Kanal2"].InnerText != "")
                                        ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", childElement["Kanal2"].InnerText));
                                    // A print location is added only for Kanal "PUDB" when the
                                    // sender bank country is DK, and it reuses the sender bank
                                    // registration number.
                                    if (childElement["Kanal"].InnerText == "PUDB")
                                        if (childElement["Afsenderbanklandekode"].InnerText == "DK")
                                            ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", childElement["Afsenderbankregnr"].InnerText));
                                }

                                CdtTrfTxInf.AppendChild(ChqInstr);
                            }
                        }
                        catch (Exception transInfoExp)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, transInfoExp, payDoc);
                            throw transInfoExp;
                        }


                        // Creditor agent information
                        try
                        {
                            // Only transfers carry a creditor agent; the BIC and country come from
                            // the Modtagerbank fields.
                            if (pmtMtd == "TRF")
                            {
                                XmlElement CdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                                XmlElement CdtrAgtFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                                CdtrAgtFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", childElement["Modtagerbankswift"].InnerText));
                                XmlElement CdtrAgtPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                CdtrAgtPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", childElement["Modtagerbanklandekode"].InnerText));
                                CdtrAgtFinInstnId.AppendChild(CdtrAgtPstlAdr);
                                CdtrAgt.AppendChild(CdtrAgtFinInstnId);
                                CdtTrfTxInf.AppendChild(CdtrAgt);
                            }
                        }
                        catch (Exception creAgntExp)
                        {
                            // The creditor agent handler is called with this payment node, and the
                            // exception is rethrown so the conversion stops.
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, creAgntExp, payDoc);
                            throw creAgntExp;
                        }




                        // Creditor information
                        try
                        {
                            XmlElement Cdtr = sepaXmlDoc.CreateElement("Cdtr");
                            Cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", childElement["Modtagernavn"].InnerText));
                            XmlElement CdtrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

                            // The creditor address shape depends on the method. A TRF with Kanal2
                            // "ADR" gets a structured address and otherwise an empty PstlAdr. A
                            // CHK gets a form chosen by recipient country. Any other method gets a
                            // structured address for Kanal "BGNR" and otherwise only the country.
                            switch (pmtMtd)
                            {
                                case "TRF":
                                    if (childElement["Kanal2"].InnerText == "ADR")
                                    {
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", childElement["Modtagerpostnr"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", childElement["Modtagerby"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", childElement["Modtagerlandekode"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", childElement["Modtageradresse"].InnerText));
                                    }
                                    break;
                                case "CHK":
                                    // For Danish cheque recipients, CommonTools.SplitAddress fills
                                    // the two empty StrtNm and BldgNb elements from
                                    // Modtageradresse through ref before they are appended.
                                    if (childElement["Modtagerlandekode"].InnerText == "DK")
                                    {
                                        XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                                        XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                                        CommonTools.SplitAddress(childElement["Modtageradresse"].InnerText, ref StrtNm, ref BldgNb);
                                        CdtrPstlAdr.AppendChild(StrtNm);
                                        CdtrPstlAdr.AppendChild(BldgNb);
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", childElement["Modtagerpostnr"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", childElement["Modtagerby"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", childElement["Modtagerlandekode"].InnerText));
                                    }
                                    else if (childElement["Modtagerlandekode"].InnerText == "NO")
                                    {
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", childElement["Modtagerpostnr"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", childElement["Modtagerby"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", childElement["Modtagerlandekode"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", childElement["Modtageradresse"].InnerText));

                                    }
                                    else
                                    {
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", childElement["Modtagerlandekode"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", childElement["Modtageradresse"].InnerText));
                                        // For cheque recipients outside DK and NO, the postcode
                                        // and town are joined with a single space into a second
                                        // AdrLine, for example "8000" and "Aarhus" give "8000
                                        // Aarhus".
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", childElement["Modtagerpostnr"].InnerText + " " + childElement["Modtagerby"].InnerText));
                                    }
                                    break;
                                default:
                                    if (childElement["Kanal"].InnerText == "BGNR")
                                    {
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", childElement["Modtagerpostnr"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", childElement["Modtagerby"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", childElement["Modtagerlandekode"].InnerText));
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", childElement["Modtageradresse"].InnerText));
                                    }
                                    else
                                    {
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", childElement["Modtagerlandekode"].InnerText));
                                    }
                                    // In this branch AdrLine is appended whenever the
                                    // Modtageradresse element exists, after the branch-specific
                                    // fields above.
                                    if (childElement["Modtageradresse"] != null)
                                        CdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", childElement["Modtageradresse"].InnerText));
                                    break;
                            }
                            // PstlAdr is attached to Cdtr in every branch, even when nothing was
                            // added to it.
                            Cdtr.AppendChild(CdtrPstlAdr);
                            CdtTrfTxInf.AppendChild(Cdtr);
                        }
                        catch (Exception creInfoExp)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, creInfoExp, payDoc);
                            throw creInfoExp;
                        }

                        // Creditor account information
                        try
                        {
                            // Only transfers get a creditor account. A non-empty ModtagerbankIBAN
                            // is used directly; otherwise an Othr identifier is built.
                            if (pmtMtd == "TRF")
                            {
                                XmlElement CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                XmlElement creAcntId = sepaXmlDoc.CreateElement("Id");
                                if (childElement["ModtagerbankIBAN"].InnerText != "")
                                {
                                    creAcntId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", childElement["ModtagerbankIBAN"].InnerText));
                                }
                                else
                                {
                                    XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                    // For Kanal "BGNR" and "PGNR", Kreditornummer is the account
                                    // ID, with scheme Prtry BGNR or Cd BBAN respectively.
                                    if (childElement["Kanal"].InnerText == "BGNR" || childElement["Kanal"].InnerText == "PGNR")
                                    {
                                        Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", childElement["Kreditornummer"].InnerText));
                                        creAcntId.AppendChild(Othr);
                                        XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                        if (childElement["Kanal"].InnerText == "PGNR")
                                            SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                        if (childElement["Kanal"].InnerText == "BGNR")
                                            SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));

                                        Othr.AppendChild(SchmeNm);
                                    }
                                    else
                                    {
                                        // Any other channel builds a BBAN from the recipient
                                        // registration and account numbers joined with no
                                        // separator, as on the debtor side.
                                        Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", childElement["Modtagerbankregnr"].InnerText + childElement["Modtagerbankkontonr"].InnerText));
                                        creAcntId.AppendChild(Othr);
                                        XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                        SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                        Othr.AppendChild(SchmeNm);
                                    }
                                }

                                CdtrAcct.AppendChild(creAcntId);
                                CdtTrfTxInf.AppendChild(CdtrAcct);
                            }
                        }
                        catch (Exception creAcntInfExp)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, creAcntInfExp, payDoc);
                            throw creAcntInfExp;
                        }

                        // Remittance information
                        try
                        {
                            XmlElement RmtInf = sepaXmlDoc.CreateElement("RmtInf");
                            // A non-empty Modtagerreference goes into Purp under CdtTrfTxInf; it
                            // is not part of RmtInf. Appending it here keeps Purp before RmtInf,
                            // as the schema orders them.
                            if (childElement["Modtagerreference"].InnerText != "")
                            {
                                XmlElement Purp = sepaXmlDoc.CreateElement("Purp");
                                Purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", childElement["Modtagerreference"].InnerText));
                                CdtTrfTxInf.AppendChild(Purp);
                            }

                            // Requires an Advisering child on every payment; its absence throws
                            // and is reported by the remittance handler. An Advisering with no
                            // Tekst children simply adds no Ustrd.
                            XmlNodeList lines = childElement["Advisering"].SelectNodes("Tekst");
                            if (lines.Count > 0)
                            {
                                string creditAdvText = "";
                                foreach (XmlNode line in lines)
                                {
                                    // Tekst lines are joined with no separator; for example,
                                    // "Invoice " and "42" give "Invoice 42".
                                    creditAdvText += line.InnerText;
                                }
                                RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", creditAdvText));

                            }

                            // Kanal2 "SCOR" adds a structured creditor reference of type SCOR,
                            // whose Ref is the Debitoridentifikation value.
                            if (childElement["Kanal2"].InnerText == "SCOR")
                            {
                                XmlElement strd = sepaXmlDoc.CreateElement("Strd");
                                XmlElement CdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");
                                XmlElement Tp = sepaXmlDoc.CreateElement("Tp");
                                XmlElement CdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                                CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                                Tp.AppendChild(CdOrPrtry);
                                CdtrRefInf.AppendChild(Tp);

                                if (childElement["Kanal2"].InnerText == "SCOR")
                                    CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", childElement["Debitoridentifikation"].InnerText));
                                else
                                    CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", childElement["Kanal"].InnerText + "/" + childElement["Debitoridentifikation"].InnerText));

                                strd.AppendChild(CdtrRefInf);
                                RmtInf.AppendChild(strd);
                            }
                            // RmtInf is attached only when it got Ustrd or Strd, so payments with
                            // neither carry no empty remittance block.
                            if (RmtInf.HasChildNodes)
                                CdtTrfTxInf.AppendChild(RmtInf);

                            // The finished transaction is attached last, after ChrgBr, so PmtInf
                            // keeps schema order.
                            PmtInf.AppendChild(CdtTrfTxInf);
                            CstmrCdtTrfInitn.AppendChild(PmtInf);


                            // Runs for every payment, but AppendChild moves a node that is already
                            // in the tree, so root still holds exactly one CstmrCdtTrfInitn.
                            root.AppendChild(CstmrCdtTrfInitn);

                        }
                        catch (Exception remInfoExp)
                        {
                            // Failures in the remittance block, including a missing Advisering
                            // element, are reported with this payment node and then rethrown.
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, remInfoExp, payDoc);
                            throw remInfoExp;
                        }

                        var payment_type = payDoc.SelectSingleNode("Betalingsmetode").InnerText;

                        if (pmtMtd != "" && payDoc.SelectSingleNode("Betalingsmetode").InnerText != null)
                        {
                            payment_type = payDoc.SelectSingleNode("Betalingsmetode").InnerText;
                        }
                        // Set the Transactionlog dates
                        tranactionLogEndDateTimeForPayment = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        //Query for transactionlog
                        tranactionLog = DBConnection.GenerateColumnValuesForTransactionLog(tranactionLog, batchIdentification, EnumTransactionType.Main(TransactionType.Payment), usedChannel, tranactionLogStartDateTimeForPayment, tranactionLogEndDateTimeForPayment, payDoc);
                        // Both stamps are cleared so the next payment starts its own timing.
                        tranactionLogEndDateTimeForPayment = "";
                        tranactionLogStartDateTimeForPayment = "";
                    }

                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // The accumulated log runs only once the header and all payments have
                    // converted, so a failed conversion writes no log rows.
                    DBConnection.ExecuteTransactionFromString(tranactionLog);
                }
                catch (Exception)
                {
                    // The bare rethrow passes on exceptions from the inner handlers, and from the
                    // unguarded payment method reads, with their stack trace intact.
                    throw;
                }


            }


            return true;
        }

        /// <summary>
        /// Replaces the contents of the caller's existing document with a fixed result element
        /// holding the converter's version text. resultXml must already be an XmlDocument instance,
        /// since LoadXml is called on it directly.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }

    }
}
