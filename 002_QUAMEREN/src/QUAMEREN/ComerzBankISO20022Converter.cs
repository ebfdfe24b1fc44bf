/*
 * Converts an XML document of Betaling records into an ISO 20022 pain.001.001.03 credit transfer
 * initiation and hands it back through the ref parameter. ConvertPayment first builds one group
 * header from the root's GrpHdr and its first direct Betaling child. It then adds one PmtInf
 * block, holding a single CdtTrfTxInf, for every Betaling found anywhere in the input. Each
 * section of the build sits in its own try block, which reports the failure through a matching
 * CustomExceptionHandler method and then rethrows. Transaction-log values pile up in one SQL
 * string that DBConnection runs only after every payment has converted. Version writes a fixed
 * name-and-version string into the document it is given.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using System.Xml;

using System.Runtime.CompilerServices;
namespace QUAMEREN
{
    /// <summary>
    /// MEF exports this class under the IXmlConverter contract with three metadata entries. A
    /// composition container can therefore discover it and read its Channel, Description and Bank
    /// values through metadata views without creating an instance.
    /// </summary>
    [Export(typeof(IXmlConverter)), ExportMetadata("Channel", "ISO-COMERZ"), ExportMetadata("Description", ""), ExportMetadata("Bank", "")]
    public class ComerzBankISO20022Converter : IXmlConverter
    {
        public bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The result is always true, both when conversion succeeds and when no Betaling exists;
        /// every failure surfaces as an exception, never as false. sepaXmlDoc is replaced only when
        /// at least one Betaling is found, so otherwise the caller's reference is left unchanged.
        /// usedChannel goes into every log row and every exception handler call.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList betalinger;
            XmlNode root = paymentXml.DocumentElement;

            // GetElementsByTagName matches Betaling elements at any depth, and this count later
            // becomes NbOfTxs. The header code, by contrast, reads root["Betaling"], which is only
            // the first direct child of the root.
            betalinger = paymentXml.GetElementsByTagName("Betaling");

            if (betalinger.Count > 0)
            {
                // A new document is created here, so whatever the caller passed in is discarded
                // rather than extended.
                sepaXmlDoc = new XmlDocument();
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                // The flag matters for the LoadXml round trip at the end: with it set,
                // whitespace-only text inside elements survives the reparse instead of being
                // dropped.
                sepaXmlDoc.PreserveWhitespace = true;
                XmlElement document = sepaXmlDoc.CreateElement("Document");
                document.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // Because these are ordinary attributes, the CreateElement calls below still
                // produce nodes with no namespace. Namespace-aware lookups on sepaXmlDoc would
                // therefore not match until the reparse after the loop.
                document.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(document);

                string sqlStr = "";
                string initTransactionLogTime = "";
                string finalDurationLogTime = "";

                // The root must have a GrpHdr child; otherwise root["GrpHdr"] is null and this
                // line throws before any section handler can report the failure. The value only
                // keys transaction-log rows. When MsgId is missing, the log gets this fixed text,
                // while the output header gets a separately generated id, so the two do not match.
                string dalrodexMessageId = 
                    (root["GrpHdr"]["MsgId"] != null 
                    && root["GrpHdr"]["MsgId"].InnerText != "") 
                    ? root["GrpHdr"]["MsgId"].InnerText 
                    : "No message id available";

                // Created outside every try block so that the header and each payment's PmtInf all
                // append into this same element.
                XmlElement CstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                
                // The outer try wraps the header, the loop and the database call together, so any
                // failure in any of them skips the log execution at the end.
                try
                {
                try
                {


                    string startHeaderTransationTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                    XmlElement GrpHdr = sepaXmlDoc.CreateElement("GrpHdr");
                    if (root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "")
                    { GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", root["GrpHdr"]["MsgId"].InnerText)); }
                    else
                    { GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid())); }
                    
                    GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                    // Statusniveau is taken from the first direct Betaling child only and applies
                    // to the whole file as Authstn/Cd. If the root has no direct Betaling child,
                    // root["Betaling"] is null and this throws into the group header handler.
                    if (root["Betaling"]["Statusniveau"] != null && root["Betaling"]["Statusniveau"].InnerText != "")
                    {
                        XmlElement Authstn = sepaXmlDoc.CreateElement("Authstn");
                        Authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", root["Betaling"]["Statusniveau"].InnerText));
                        GrpHdr.AppendChild(Authstn);
                    }
                    // Each Betaling yields exactly one CdtTrfTxInf, so this matches the number of
                    // transactions written. For example, three Betaling elements give "3" and
                    // three PmtInf blocks.
                    GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", betalinger.Count.ToString()));

                    XmlElement InitgPty = sepaXmlDoc.CreateElement("InitgPty");
                    if (root["GrpHdr"]["InitgPtyNm"] != null && root["GrpHdr"]["InitgPtyNm"].InnerText != "")
                    {
                        InitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", root["GrpHdr"]["InitgPtyNm"].InnerText));
                    }

                    if (root["GrpHdr"]["InitgPtyId"] != null && root["GrpHdr"]["InitgPtyId"].InnerText != "")
                    {
                        // The chain Id/OrgId/Othr is attached to its parents before it is filled.
                        // This works because DOM nodes stay live after AppendChild, so later
                        // children still land inside the tree.
                        XmlElement Id = sepaXmlDoc.CreateElement("Id");
                        InitgPty.AppendChild(Id);
                        XmlElement orig = sepaXmlDoc.CreateElement("OrgId");
                        Id.AppendChild(orig);
                        XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                        Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", root["GrpHdr"]["InitgPtyId"].InnerText));
                        orig.AppendChild(Othr);
                        XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                        SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                        Othr.AppendChild(SchmeNm);
                    }

                    GrpHdr.AppendChild(InitgPty);
                    CstmrCdtTrfInitn.AppendChild(GrpHdr);

                    string endHeaderTransationTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    string headerType = root["Betaling"]["Betalingsmetode"] != null && root["Betaling"]["Betalingsmetode"].InnerText != "" ? root["Betaling"]["Betalingsmetode"].InnerText : "";

                    sqlStr = DBConnection.GenerateColumnValuesForTransactionLog(
                         sqlStr,
                         dalrodexMessageId,
                         EnumTransactionType.Main(TransactionType.Header),
                         usedChannel,
                         startHeaderTransationTime,
                         endHeaderTransationTime,
                         root
                    );
                }
                catch (Exception ex)
                {
                    // This handler receives the whole input document, and the rethrow ends the
                    // conversion before any payment is processed or any log row is executed.
                    CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, paymentXml);
                    throw ex;
                }
                    // Payments are converted in document order. Each one runs through seven
                    // guarded sections: payment method, debtor, debtor account, debtor agent,
                    // transaction, creditor agent, creditor, creditor account and remittance. The
                    // handler that fires identifies the failing section and receives the failing
                    // Betaling node.
                    foreach (XmlNode node in betalinger)
                    {

                        initTransactionLogTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // A missing Betalingsmetode child makes this line throw outside every
                        // section handler, so only the outer rethrow sees it. The value chosen
                        // here steers PmtMtd, PmtTpInf, the cheque block, the creditor agent and
                        // the creditor account.
                        string paymentType = node.SelectSingleNode("Betalingsmetode").InnerText;
                        XmlNode record = node;
                        XmlElement PmtInf = sepaXmlDoc.CreateElement("PmtInf");
                        try
                        {
                         
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", record["TekniskReference"].InnerText));

                            // Only the exact text "CHK" maps to CHK; every other value, including
                            // unknown ones, becomes TRF.
                            if (paymentType != "CHK")
                            { PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF")); }
                            else
                            { PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK")); }

                            // PmtTpInf is appended even when none of SEPA, TRFI or TRFD matches.
                            // For example, a CHK payment gets an empty PmtTpInf element.
                            XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");

                            // For SEPA, Kanal URGP gives URGP and any other Kanal gives SEPA.
                            // SEPA, TRFI and TRFD payments all need a Kanal element, or the
                            // payment method handler fires.
                            if (paymentType == "SEPA")
                            {
                                XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                if (record["Kanal"].InnerText != "URGP")
                                { SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA")); }
                                else
                                { SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP")); }
                                PmtTpInf.AppendChild(SvcLvl);
                            }

                            // For TRFI the fallback is NURG rather than SEPA. Kanal URGP still
                            // gives URGP.
                            if (paymentType == "TRFI")
                            {
                                XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                if (record["Kanal"].InnerText == "URGP")
                                { SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP")); }
                                else
                                { SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG")); }
                                PmtTpInf.AppendChild(SvcLvl);
                            }


                            // For TRFD the service level is always NURG, and Kanal selects only
                            // the local instrument. For example, TRFD with Kanal URGP yields
                            // SvcLvl/Cd NURG plus LclInstrm/Cd SDCL, and any other Kanal yields
                            // ONCL.
                            if (paymentType == "TRFD")
                            {
                                XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                PmtTpInf.AppendChild(SvcLvl);

                                if (record["Kanal"].InnerText != null)
                                {
                                    XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                    if (record["Kanal"].InnerText == "URGP")
                                    { LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL")); }
                                    else
                                    { LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL")); }
                                    PmtTpInf.AppendChild(LclInstrm);
                                }
                            }

                            PmtInf.AppendChild(PmtTpInf);

                            // The date comes from CommonTools.FormatDate on Betalingsdato.
                            // Elements appear in the output in append order, so ReqdExctnDt
                            // follows PmtTpInf.
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(record["Betalingsdato"].InnerText)));
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, node);
                            throw ex;
                        }
                        try
                        {
                           
                        // Firmanavn, Afsenderlandekode and Bankaftalenummer must all exist as
                        // elements. Empty text is accepted, but only a non-empty Bankaftalenummer
                        // adds the optional Id.
                        XmlElement Dbtr = sepaXmlDoc.CreateElement("Dbtr");
                        Dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", record["Firmanavn"].InnerText));
                        XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", record["Afsenderlandekode"].InnerText));

                        Dbtr.AppendChild(PstlAdr);

                        if (record["Bankaftalenummer"].InnerText != "")
                        {
                            //String ID part (not nessscarry but agreed)
                            XmlElement Id = sepaXmlDoc.CreateElement("Id");
                            // This is the same Id/OrgId/Othr shape with SchmeNm/Cd BANK that the
                            // initiating party uses in the header.
                            XmlElement OrgId = sepaXmlDoc.CreateElement("OrgId");
                            XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                            Id.AppendChild(OrgId);
                            Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", record["Bankaftalenummer"].InnerText));
                            XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                            Othr.AppendChild(SchmeNm);
                            OrgId.AppendChild(Othr);
                            Dbtr.AppendChild(Id);
                        }
                        PmtInf.AppendChild(Dbtr);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, node);
                            throw ex;
                        }
                        try
                        {
                        XmlElement DbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
                        XmlElement accountDbtr = sepaXmlDoc.CreateElement("Id");
                        // Without an IBAN, the account is the two register fields concatenated
                        // with no separator, marked BBAN. For example, "1234" and "567890" give
                        // Othr/Id "1234567890". Both elements must exist even when an IBAN is
                        // present, because only the fallback path reads them.
                        if (record["Afsenderbankiban"].InnerText == "")
                        {
                            XmlElement OtherDbtr = sepaXmlDoc.CreateElement("Othr");
                            OtherDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", record["Afsenderbankregnr"].InnerText + record["Afsenderbankkontonr"].InnerText));

                            XmlElement SchmeNmDbtr = sepaXmlDoc.CreateElement("SchmeNm");
                            SchmeNmDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                            OtherDbtr.AppendChild(SchmeNmDbtr);

                            accountDbtr.AppendChild(OtherDbtr);
                        }
                        else
                        { accountDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", record["Afsenderbankiban"].InnerText)); }

                        DbtrAcct.AppendChild(accountDbtr);

                        // Ccy follows Id inside DbtrAcct, taken from Afsenderbankvaluta.
                        DbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", record["Afsenderbankvaluta"].InnerText));

                        PmtInf.AppendChild(DbtrAcct);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, node);
                            throw ex;
                        }
                        try
                        {
                           
                        XmlElement DbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
                        XmlElement FinInstnIdDbtr = sepaXmlDoc.CreateElement("FinInstnId");
                        // Check if node empty
                        if (!String.IsNullOrEmpty(record["Afsenderbankswift"].InnerText))
                        {
                            FinInstnIdDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", record["Afsenderbankswift"].InnerText));
                        }
                        // The AdrLine is written even when Afsenderbanklandekode is empty. DbtrAgt
                        // is therefore always present, unlike CdtrAgt, which is dropped when it
                        // would be empty.
                        XmlElement PstlAdrDbtr = sepaXmlDoc.CreateElement("PstlAdr");
                        PstlAdrDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", record["Afsenderbanklandekode"].InnerText));

                        FinInstnIdDbtr.AppendChild(PstlAdrDbtr);
                        DbtrAgt.AppendChild(FinInstnIdDbtr);
                        PmtInf.AppendChild(DbtrAgt);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, node);
                            throw ex;
                        }
                        // Created before the try so that the later creditor and remittance
                        // sections append to this same element.
                        XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        try
                        {
                            
                        if (record["Omkostningskode1"].InnerText != "")
                        {
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", record["Omkostningskode1"].InnerText));
                        }

                        XmlElement PmtId = sepaXmlDoc.CreateElement("PmtId");
                        PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", record["Afsenderreference"].InnerText));
                        PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", record["TekniskReference"].InnerText));

                        CdtTrfTxInf.AppendChild(PmtId);



                        XmlElement Amt = sepaXmlDoc.CreateElement("Amt");
                        // With no Modvaerdivalutakode, the amount is an InstdAmt in Valutakode.
                        // Otherwise it becomes an EqvtAmt. For example, Valutakode EUR with
                        // Modvaerdivalutakode DKK gives EqvtAmt/Amt Ccy="EUR" plus CcyOfTrf DKK.
                        // In both branches the text is CommonTools.GetAmount applied to Belob.
                        if (record["Modvaerdivalutakode"].InnerText == "")
                        {
                            XmlElement InstdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                            InstdAmt.InnerText = CommonTools.GetAmount(record["Belob"].InnerText);
                            InstdAmt.SetAttribute("Ccy", record["Valutakode"].InnerText);
                            Amt.AppendChild(InstdAmt);
                            CdtTrfTxInf.AppendChild(Amt);
                        }
                        else
                        {
                            XmlElement EqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                            XmlElement AmtEqvtAmt = sepaXmlDoc.CreateElement("Amt");
                            AmtEqvtAmt.InnerText = CommonTools.GetAmount(record["Belob"].InnerText);
                            AmtEqvtAmt.SetAttribute("Ccy", record["Valutakode"].InnerText);
                            EqvtAmt.AppendChild(AmtEqvtAmt);
                            EqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", record["Modvaerdivalutakode"].InnerText));
                            Amt.AppendChild(EqvtAmt);
                            CdtTrfTxInf.AppendChild(Amt);
                        }

                        // XchgRateInf appears only when Kurstype is non-empty, and CtrctId is
                        // added only when Kursaftalenummer is non-empty.
                        if (record["Kurstype"].InnerText != "")
                        {
                            XmlElement XchgRateInf = sepaXmlDoc.CreateElement("XchgRateInf");
                            if (record["Kurstype"].InnerText != "")
                            { XchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", record["Kurstype"].InnerText)); }
                            if (record["Kursaftalenummer"].InnerText != "")
                            { XchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", record["Kursaftalenummer"].InnerText)); }
                            CdtTrfTxInf.AppendChild(XchgRateInf);
                        }

                        // A cheque always gets ChqTp BCHQ. Kanal CASH adds nothing more, and any
                        // other Kanal is copied into DlvryMtd/Cd. Only PUDB combined with
                        // Afsenderbanklandekode "DK" adds a PrtLctn taken from Afsenderbankregnr.
                        if (paymentType == "CHK")
                        {
                            XmlElement ChqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                            ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                            if (record["Kanal"].InnerText != "CASH")
                            {
                                XmlElement DlvrtMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                                DlvrtMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", record["Kanal"].InnerText));
                                ChqInstr.AppendChild(DlvrtMtd);
                                if (record["Kanal"].InnerText == "PUDB" && record["Afsenderbanklandekode"].InnerText == "DK")
                                {
                                    ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", record["Afsenderbankregnr"].InnerText));
                                }
                            }
                            CdtTrfTxInf.AppendChild(ChqInstr);
                        }
                        }catch(Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, node);
                            throw ex;
                        }
                        try
                        {
                        // CHK payments skip both CdtrAgt and CdtrAcct, but they still receive the
                        // Cdtr block below.
                        if (paymentType != "CHK")
                        {
                            XmlElement CdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                            XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                            // A BIC is preferred. Without one, a non-empty Modtagerbanknummer
                            // gives ClrSysMmbId, with Modtagerbankkode as the clearing system
                            // code. With neither, FinInstnId may end up empty.
                            if (record["Modtagerbankswift"].InnerText != "")
                            { FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", record["Modtagerbankswift"].InnerText)); }
                            else if (record["Modtagerbanknummer"].InnerText != "")
                            {
                                XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                XmlElement ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", record["Modtagerbankkode"].InnerText));
                                ClrSysMmbId.AppendChild(ClrSysId);
                                ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", record["Modtagerbanknummer"].InnerText));
                                FinInstnId.AppendChild(ClrSysMmbId);
                            }

                            // Skip country for danish payments as "UKENDT" is set in some payments,
                            // making bank reject
                            if (paymentType != "TRFD")
                            {
                                XmlElement PstlAdrCdtrAgt = sepaXmlDoc.CreateElement("PstlAdr");
                                // Do not add this node if it is empty
                                if (!String.IsNullOrEmpty(record["Modtagerbanklandekode"].InnerText))
                                {
                                    PstlAdrCdtrAgt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", record["Modtagerbanklandekode"].InnerText));
                                }

                                // Only add node if it has a child node
                                if (PstlAdrCdtrAgt.HasChildNodes)
                                {
                                    FinInstnId.AppendChild(PstlAdrCdtrAgt);
                                }
                            }

                            // Only add node if it has a child node
                            if (FinInstnId.HasChildNodes)
                            {
                                CdtrAgt.AppendChild(FinInstnId);
                            }

                            // Only add node if it has a child node
                            if (CdtrAgt.HasChildNodes)
                            {
                                // These checks cascade. For example, a TRFD payment with no swift
                                // and no bank number leaves FinInstnId empty, so CdtrAgt stays
                                // empty and is omitted from the transaction entirely.
                                CdtTrfTxInf.AppendChild(CdtrAgt);
                            }
                        }
                        }catch(Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, node);
                            throw ex;
                        }
                        try
                        {
                        // Unlike other sections, the address fields here are checked for null, so
                        // missing elements are tolerated; Modtagernavn is still required.
                        // Modtageradresse is written whenever the element exists, even when empty.
                        // Up to three AdrLine elements follow in the order address, postal code,
                        // city, and PstlAdr is appended even with no children.
                        XmlElement CdtrInfo = sepaXmlDoc.CreateElement("Cdtr");
                        CdtrInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", record["Modtagernavn"].InnerText));
                        XmlElement PstlAdrCdtr = sepaXmlDoc.CreateElement("PstlAdr");
                        //Country
                        if (record["Modtagerlandekode"] != null && !String.IsNullOrEmpty(record["Modtagerlandekode"].InnerText))
                            PstlAdrCdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", record["Modtagerlandekode"].InnerText));

                        //Address
                        if (record["Modtageradresse"] != null)
                        { PstlAdrCdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", record["Modtageradresse"].InnerText)); }

                        //Zip
                        if (record["Modtagerpostnr"] != null && !String.IsNullOrEmpty(record["Modtagerpostnr"].InnerText))
                            PstlAdrCdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", record["Modtagerpostnr"].InnerText));

                        //City
                        if (record["Modtagerby"] != null && !String.IsNullOrEmpty(record["Modtagerby"].InnerText))
                            PstlAdrCdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", record["Modtagerby"].InnerText));

                        CdtrInfo.AppendChild(PstlAdrCdtr);
                        CdtTrfTxInf.AppendChild(CdtrInfo);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, node);
                            throw ex;
                        }
                        try
                        {
                        if (paymentType != "CHK")
                        {
                            // This mirrors the debtor account but prefers the IBAN. The fallback
                            // concatenates Modtagerbankregnr and Modtagerbankkontonr, marked BBAN.
                            XmlElement CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                            XmlElement AccountDbt = sepaXmlDoc.CreateElement("Id");
                            if (record["ModtagerbankIBAN"].InnerText != "")
                            { AccountDbt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", record["ModtagerbankIBAN"].InnerText)); }
                            else
                            {
                                XmlElement OtherDbt = sepaXmlDoc.CreateElement("Othr");
                                OtherDbt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", record["Modtagerbankregnr"].InnerText + record["Modtagerbankkontonr"].InnerText));

                                AccountDbt.AppendChild(OtherDbt);

                                XmlElement SchmeNmDbt = sepaXmlDoc.CreateElement("SchmeNm");
                                SchmeNmDbt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                OtherDbt.AppendChild(SchmeNmDbt);

                            }
                            CdtrAcct.AppendChild(AccountDbt);
                            CdtTrfTxInf.AppendChild(CdtrAcct);
                        }
                        }catch(Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, node);
                            throw ex;
                        }
                        try
                        {
                        // Purp/Prtry is written only when Modtagerreference is non-empty.
                        if (record["Modtagerreference"].InnerText != "")
                        {
                            XmlElement Purp = sepaXmlDoc.CreateElement("Purp");
                            Purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", record["Modtagerreference"].InnerText));
                            CdtTrfTxInf.AppendChild(Purp);
                        }

                        XmlElement RmtInf = sepaXmlDoc.CreateElement("RmtInf");
                        // An Advisering element must exist, or this throws into the remittance
                        // handler. SelectNodes("Tekst") takes only its direct Tekst children.
                        XmlNodeList Advisering = record["Advisering"].SelectNodes("Tekst");
                        if (Advisering.Count > 0)
                        {
                            // CommonTools.BuildAdviceLines fills RmtInf through the ref parameter
                            // with Ustrd elements built from the Tekst nodes and the fixed
                            // arguments. Whether anything was added is checked just below.
                            CommonTools.BuildAdviceLines(10, 140, "Ustrd", Advisering, ref RmtInf, ref sepaXmlDoc);
                        }

                        // Only append node if it has a child node
                        if (RmtInf.HasChildNodes)
                        {
                            CdtTrfTxInf.AppendChild(RmtInf);
                        }

                        // The transaction is attached only after all of its children are built, so
                        // it follows ChrgBr and the other PmtInf elements.
                        PmtInf.AppendChild(CdtTrfTxInf);

                        //End of PmtInf
                        CstmrCdtTrfInitn.AppendChild(PmtInf);
                        // This append runs on every pass. AppendChild first detaches a node
                        // already in the tree, so CstmrCdtTrfInitn stays the root's only child and
                        // simply holds one more PmtInf each time.
                        document.AppendChild(CstmrCdtTrfInitn);

                        }catch(Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, node);
                            throw ex;
                        }


                        string paymentMethodType = node.SelectSingleNode("Betalingsmetode") != null 
                            && 
                            node.SelectSingleNode("Betalingsmetode").InnerText != "" 
                            ? node.SelectSingleNode("Betalingsmetode").InnerText 
                            : "";

                        finalDurationLogTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // One row is added per payment, after its XML is complete, and it is keyed
                        // by the same message id as the header row.
                        sqlStr = DBConnection.GenerateColumnValuesForTransactionLog(
                            sqlStr,
                            dalrodexMessageId,
                            EnumTransactionType.Main(TransactionType.Payment),
                            usedChannel,
                            initTransactionLogTime,
                            finalDurationLogTime,
                            node
                        );

                        // Both times are cleared after each row and are set afresh at the top of
                        // the next pass before being used.
                        finalDurationLogTime = "";
                        initTransactionLogTime = "";

                    }

                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // All accumulated rows run in one call, after the full document is built and
                    // reparsed. Any exception above skips this call, so a partial conversion logs
                    // nothing. If this call itself throws, sepaXmlDoc has already been replaced
                    // for the caller.
                    DBConnection.ExecuteTransactionFromString(sqlStr);

                }catch (Exception)
                {
                    // Passes the exception on to the caller unchanged; the section handlers above
                    // have already reported it.
                    throw;
                }

            }
            // This is reached both after a full conversion and when no Betaling was found.
            return true;
        }

        /// <summary>
        /// Overwrites the contents of resultXml with a fixed result/version string. The caller must
        /// pass an existing document, because LoadXml is called on it rather than creating a new
        /// one.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            //Generate version
            resultXml.LoadXml("<result><version>" + "Dalrodex ISO20022 Converter 1.00.20 (ISO20022)" + "</version></result>");
            return true;
        }
    }
}
