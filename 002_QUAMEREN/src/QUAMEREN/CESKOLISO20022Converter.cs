/*
 * Converts a payment XML document whose root holds a GrpHdr and one or more Betaling elements into
 * an ISO 20022 pain.001.001.03 credit transfer document. ConvertPayment builds one group header
 * from the root. It then turns each Betaling into its own PmtInf block with a single CdtTrfTxInf.
 * Each build stage runs in its own try block, which reports failures to a stage-specific
 * CustomExceptionHandler method and rethrows. A transaction-log string is built up during the run
 * and executed only after the whole document has been built and re-parsed.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using System.Xml;

namespace QUAMEREN
{
  /// <summary>
  /// Exported through MEF as an IXmlConverter with Channel, Description and Bank metadata, so a
  /// composition container can discover it by contract without a direct type reference.
  /// </summary>
  [Export(typeof(IXmlConverter))]
  [ExportMetadata("Channel", "ISO-CESKOL")]
  [ExportMetadata("Description", "")]
  [ExportMetadata("Bank", "Ceskolovenska Obchodni Banka")]
  public class CESKOLISO20022Converter : IXmlConverter
  {


    public bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Returns true whenever it returns normally. If the input has no Betaling element, sepaXmlDoc
    /// is left exactly as the caller passed it. Any stage failure propagates to the caller, and in
    /// that case no log rows are executed.
    /// </summary>
    public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
    {
      XmlNodeList nodeListPayment;
      XmlNode xmlNode;
      // The root element is where the header fields are read from. The GrpHdr lookups below
      // dereference xmlNode2["GrpHdr"] directly, so the root must have a GrpHdr child.
      XmlNode xmlNode2 = paymentXml.DocumentElement;
      // GetElementsByTagName matches Betaling elements at any depth, not only direct children of
      // the root.
      nodeListPayment = paymentXml.GetElementsByTagName("Betaling");

      if (nodeListPayment.Count > 0)
      {
        // The caller's document is replaced only here, once at least one payment exists.
        sepaXmlDoc = new XmlDocument();
        sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
        sepaXmlDoc.PreserveWhitespace = true;
        XmlElement element2 = sepaXmlDoc.CreateElement("Document");
        element2.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
        element2.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
        sepaXmlDoc.AppendChild(element2);
        string transactionSqlString = "";
        string entryStartTime = "";
        string entryEndTime = "";
        // This id is used only for the transaction log. Unlike the header below, which falls back
        // to CommonTools.GetMsgid(), the log gets a fixed text when MsgId is empty.
        string MessageId = xmlNode2["GrpHdr"]["MsgId"] != null && xmlNode2["GrpHdr"]["MsgId"].InnerText != "" ? xmlNode2["GrpHdr"]["MsgId"].InnerText : "No message id available";

        XmlElement xmlElement = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
        try
        {
          try
          {
            // startTime and endTime bracket the header build, and both are passed to the header
            // log entry.
            string startTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            //Header
            XmlElement element3 = sepaXmlDoc.CreateElement("GrpHdr");
            if (xmlNode2["GrpHdr"]["MsgId"] != null && xmlNode2["GrpHdr"]["MsgId"].InnerText != "")
            {
              element3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", xmlNode2["GrpHdr"]["MsgId"].InnerText));
            }
            else
            {
              element3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
            }
            element3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
            // The header reads Statusniveau from the root's first direct Betaling child only. If
            // that child has an empty Statusniveau, Authstn is omitted.
            if (xmlNode2["Betaling"]["Statusniveau"] != null && xmlNode2["Betaling"]["Statusniveau"].InnerText != "")
            {
              XmlElement element4 = sepaXmlDoc.CreateElement("Authstn");
              element4.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", xmlNode2["Betaling"]["Statusniveau"].InnerText));
              element3.AppendChild(element4);
            }
            // Each Betaling produces exactly one PmtInf, so NbOfTxs equals the number of payment
            // blocks. For example, three Betaling elements give NbOfTxs 3.
            element3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", nodeListPayment.Count.ToString()));
            XmlElement element5 = sepaXmlDoc.CreateElement("InitgPty");
            if (xmlNode2["GrpHdr"]["InitgPtyNm"] != null && xmlNode2["GrpHdr"]["InitgPtyNm"].InnerText != "")
            {
              element5.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xmlNode2["GrpHdr"]["InitgPtyNm"].InnerText));
            }
            // The initiating party id is nested as Id/OrgId/Othr/Id with scheme code BANK. The
            // debtor's Bankaftalenummer is written in the same shape further down.
            if (xmlNode2["GrpHdr"]["InitgPtyId"] != null && xmlNode2["GrpHdr"]["InitgPtyId"].InnerText != "")
            {
              XmlElement element6 = sepaXmlDoc.CreateElement("Id");
              element5.AppendChild(element6);
              XmlElement element7 = sepaXmlDoc.CreateElement("OrgId");
              element6.AppendChild(element7);
              XmlElement element8 = sepaXmlDoc.CreateElement("Othr");
              element8.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlNode2["GrpHdr"]["InitgPtyId"].InnerText));
              element7.AppendChild(element8);
              XmlElement element9 = sepaXmlDoc.CreateElement("SchmeNm");
              element9.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
              element8.AppendChild(element9);
            }
            // GrpHdr children are appended as MsgId, CreDtTm, optional Authstn, NbOfTxs, InitgPty.
            // This follows the pain.001 sequence, so the order of these appends matters.
            element3.AppendChild(element5);
            xmlElement.AppendChild(element3);
            string endTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            if (xmlNode2["Betaling"]["Betalingsmetode"].InnerText != "" && xmlNode2["Betaling"]["Betalingsmetode"] != null)
            {
              string binaryPaymentMethod = xmlNode2["Betaling"]["Betalingsmetode"].InnerText;
            }
            // The running log string is passed in and the returned value is kept, so later calls
            // extend it. The header entry is added first, then one entry per payment.
            transactionSqlString = DBConnection.GenerateColumnValuesForTransactionLog(transactionSqlString, MessageId, EnumTransactionType.Main(TransactionType.Header), usedChannel, startTime, endTime, xmlNode2);
          }
          catch (Exception ex)
          {
            // Header failures are reported with the root node, then rethrown. This stops the whole
            // conversion before any payment is built.
            CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, xmlNode2);
            throw ex;
          }

          foreach (XmlNode node in nodeListPayment)
          {

            // Betalingsmetode is read relative to the current Betaling and drives most branches
            // below: CHK, SEPA, TRFI and TRFD each change which elements are written.
            string binaryPaymentMethod = node.SelectSingleNode("Betalingsmetode").InnerText;
            // xmlNode is the same node as node. Element reads go through xmlNode, while the
            // exception handlers receive node.
            xmlNode = node;
            XmlElement element10 = sepaXmlDoc.CreateElement("PmtInf");

            try
            {
              //creates Batchheader(info)
              element10.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", xmlNode["TekniskReference"].InnerText));
              // Only CHK yields PmtMtd CHK. Every other method, including SEPA, TRFI and TRFD,
              // yields TRF.
              if (binaryPaymentMethod != "CHK")
              {
                element10.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
              }
              else
              {
                element10.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
              }

              XmlElement element11 = sepaXmlDoc.CreateElement("PmtTpInf");

              // For SEPA, Kanal URGP gives service level URGP and any other Kanal gives SEPA.
              if (binaryPaymentMethod == "SEPA")
              {
                XmlElement element12 = sepaXmlDoc.CreateElement("SvcLvl");
                if (xmlNode["Kanal"].InnerText != "URGP")
                {
                  element12.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                }
                else
                {
                  element12.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                }
                element11.AppendChild(element12);
              }

              // For TRFI, Kanal URGP gives URGP and anything else gives NURG.
              if (binaryPaymentMethod == "TRFI")
              {
                XmlElement element13 = sepaXmlDoc.CreateElement("SvcLvl");
                if (xmlNode["Kanal"].InnerText == "URGP")
                {
                  element13.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                }
                else
                {
                  element13.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                }
                element11.AppendChild(element13);
              }

              // TRFD always gets service level NURG, plus a local instrument: SDCL when Kanal is
              // URGP, otherwise ONCL. For example, TRFD with Kanal "X" gives SvcLvl/Cd NURG and
              // LclInstrm/Cd ONCL.
              if (binaryPaymentMethod == "TRFD")
              {
                XmlElement element14 = sepaXmlDoc.CreateElement("SvcLvl");
                element14.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                element11.AppendChild(element14);
                if (xmlNode["Kanal"].InnerText != null)
                {
                  XmlElement element15 = sepaXmlDoc.CreateElement("LclInstrm");
                  if (xmlNode["Kanal"].InnerText == "URGP")
                  {
                    element15.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                  }
                  else
                  {
                    element15.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                  }
                  element11.AppendChild(element15);
                }
              }

              // For a method other than SEPA, TRFI or TRFD, PmtTpInf is still appended, with no
              // children.
              element10.AppendChild(element11);
              // ReqdExctnDt comes after PmtTpInf, as pain.001 orders it. Betalingsdato is passed
              // through CommonTools.FormatDate before being written.
              element10.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(xmlNode["Betalingsdato"].InnerText)));
            }

            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, node);
              throw ex;
            }

            try
            {
              XmlElement element16 = sepaXmlDoc.CreateElement("Dbtr");
              // The debtor block always has Nm and PstlAdr/Ctry. Id is added only when
              // Bankaftalenummer is non-empty.
              element16.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xmlNode["Firmanavn"].InnerText));

              XmlElement element17 = sepaXmlDoc.CreateElement("PstlAdr");
              element17.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xmlNode["Afsenderlandekode"].InnerText));
              element16.AppendChild(element17);

              if (xmlNode["Bankaftalenummer"].InnerText != "")
              {
                XmlElement element18 = sepaXmlDoc.CreateElement("Id");
                XmlElement element19 = sepaXmlDoc.CreateElement("OrgId");
                XmlElement element20 = sepaXmlDoc.CreateElement("Othr");

                element18.AppendChild(element19);
                element20.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlNode["Bankaftalenummer"].InnerText));

                XmlElement element21 = sepaXmlDoc.CreateElement("SchmeNm");
                element21.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));

                element20.AppendChild(element21);
                element19.AppendChild(element20);

                element16.AppendChild(element18);
              }

              element10.AppendChild(element16);
            }

            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, node);
              throw ex;
            }

            try
            {
              XmlElement element22 = sepaXmlDoc.CreateElement("DbtrAcct");

              XmlElement element23 = sepaXmlDoc.CreateElement("Id");
              // An empty sender IBAN falls back to a BBAN built by concatenating the sender
              // registration and account numbers. For example, "1234" and "5678901" give Othr/Id
              // "12345678901".
              if (xmlNode["Afsenderbankiban"].InnerText == "")
              {
                XmlElement element24 = sepaXmlDoc.CreateElement("Othr");
                element24.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlNode["Afsenderbankregnr"].InnerText + xmlNode["Afsenderbankkontonr"].InnerText));

                XmlElement element25 = sepaXmlDoc.CreateElement("SchmeNm");

                element25.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                element24.AppendChild(element25);

                element23.AppendChild(element24);
              }
              else
              {
                element23.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", xmlNode["Afsenderbankiban"].InnerText));
              }
              element22.AppendChild(element23);

              // The debtor account currency is taken from Afsenderbankvaluta, independently of the
              // instructed amount's Valutakode.
              element22.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", xmlNode["Afsenderbankvaluta"].InnerText));
              element10.AppendChild(element22);
            }

            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, node);
              throw ex;
            }

            try
            {
              XmlElement element26 = sepaXmlDoc.CreateElement("DbtrAgt");
              XmlElement element27 = sepaXmlDoc.CreateElement("FinInstnId");
              // BIC is optional, but PstlAdr is always added to FinInstnId, holding
              // Afsenderbanklandekode as an AdrLine.
              if (!String.IsNullOrEmpty(xmlNode["Afsenderbankswift"].InnerText))
              {
                element27.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", xmlNode["Afsenderbankswift"].InnerText));
              }

              XmlElement element28 = sepaXmlDoc.CreateElement("PstlAdr");
              element28.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", xmlNode["Afsenderbanklandekode"].InnerText));

              element27.AppendChild(element28);

              element26.AppendChild(element27);
              element10.AppendChild(element26);
            }

            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, node);
              throw ex;
            }

            // The transaction element is created outside the stage try blocks so each later stage
            // can add to it. It is attached to PmtInf only at the end of the remittance stage.
            XmlElement element29 = sepaXmlDoc.CreateElement("CdtTrfTxInf");

            //creates body

            try
            {

              // ChrgBr goes on PmtInf, after DbtrAgt and before CdtTrfTxInf is attached. This
              // keeps the pain.001 order within PmtInf.
              if (xmlNode["Omkostningskode1"].InnerText != "")
              {
                element10.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", xmlNode["Omkostningskode1"].InnerText));
              }

              XmlElement element30 = sepaXmlDoc.CreateElement("PmtId");
              // InstrId is the sender's own reference, while EndToEndId reuses TekniskReference.
              element30.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", xmlNode["Afsenderreference"].InnerText));
              element30.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", xmlNode["TekniskReference"].InnerText));

              element29.AppendChild(element30);

              XmlElement element31 = sepaXmlDoc.CreateElement("Amt");
              // With no Modvaerdivalutakode, the amount is an InstdAmt in Valutakode, e.g.
              // <InstdAmt Ccy="EUR">. With Modvaerdivalutakode "DKK", it becomes EqvtAmt: Amt with
              // Ccy EUR plus CcyOfTrf DKK.
              if (xmlNode["Modvaerdivalutakode"].InnerText == "")
              {
                XmlElement element32 = sepaXmlDoc.CreateElement("InstdAmt");
                element32.InnerText = CommonTools.GetAmount(xmlNode["Belob"].InnerText);
                element32.SetAttribute("Ccy", xmlNode["Valutakode"].InnerText);
                element31.AppendChild(element32);
                element29.AppendChild(element31);
              }

              else
              {
                XmlElement element33 = sepaXmlDoc.CreateElement("EqvtAmt");
                XmlElement element34 = sepaXmlDoc.CreateElement("Amt");

                element34.InnerText = CommonTools.GetAmount(xmlNode["Belob"].InnerText);
                element34.SetAttribute("Ccy", xmlNode["Valutakode"].InnerText);
                element33.AppendChild(element34);

                element33.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", xmlNode["Modvaerdivalutakode"].InnerText));

                element31.AppendChild(element33);

                element29.AppendChild(element31);
              }

              // XchgRateInf is written only when Kurstype is set. CtrctId is added inside it only
              // when Kursaftalenummer is also non-empty.
              if (xmlNode["Kurstype"].InnerText != "")
              {
                XmlElement element35 = sepaXmlDoc.CreateElement("XchgRateInf");
                if (xmlNode["Kurstype"].InnerText != "")
                {
                  element35.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", xmlNode["Kurstype"].InnerText));
                }
                if (xmlNode["Kursaftalenummer"].InnerText != "")
                {
                  element35.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", xmlNode["Kursaftalenummer"].InnerText));
                }

                element29.AppendChild(element35);
              }

              // Cheques always use cheque type BCHQ. For Kanal other than CASH, Kanal becomes the
              // delivery method code. PrtLctn is added only for Kanal PUDB when the sender bank
              // country is DK, and it carries Afsenderbankregnr.
              if (binaryPaymentMethod == "CHK")
              {
                XmlElement element36 = sepaXmlDoc.CreateElement("ChqInstr");
                element36.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                if (xmlNode["Kanal"].InnerText != "CASH")
                {
                  XmlElement element37 = sepaXmlDoc.CreateElement("DlvryMtd");
                  element37.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", xmlNode["Kanal"].InnerText));
                  element36.AppendChild(element37);

                  if (xmlNode["Kanal"].InnerText == "PUDB" && xmlNode["Afsenderbanklandekode"].InnerText == "DK")
                  {
                    element36.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", xmlNode["Afsenderbankregnr"].InnerText));
                  }
                }

                element29.AppendChild(element36);
              }
            }

            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, node);
              throw ex;
            }

            try
            {
              // The creditor agent is skipped for cheques. A BIC is preferred. Only when it is
              // empty and Modtagerbanknummer is set is a clearing-system member id written, with
              // Modtagerbankkode as its system code.
              if (binaryPaymentMethod != "CHK")
              {
                XmlElement element38 = sepaXmlDoc.CreateElement("CdtrAgt");
                XmlElement element39 = sepaXmlDoc.CreateElement("FinInstnId");
                if (xmlNode["Modtagerbankswift"].InnerText != "")
                {
                  element39.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", xmlNode["Modtagerbankswift"].InnerText));
                }
                else if (xmlNode["Modtagerbanknummer"].InnerText != "")
                {
                  XmlElement element40 = sepaXmlDoc.CreateElement("ClrSysMmbId");
                  XmlElement element41 = sepaXmlDoc.CreateElement("ClrSysId");
                  element41.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", xmlNode["Modtagerbankkode"].InnerText));
                  element40.AppendChild(element41);
                  element40.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", xmlNode["Modtagerbanknummer"].InnerText));
                  element39.AppendChild(element40);
                }

                // TRFD never gets an agent postal address. Other methods get one only if the
                // receiving bank country code is present.
                if (binaryPaymentMethod != "TRFD")
                {
                  XmlElement element42 = sepaXmlDoc.CreateElement("PstlAdr");
                  if (!String.IsNullOrEmpty(xmlNode["Modtagerbanklandekode"].InnerText))
                  {
                    element42.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xmlNode["Modtagerbanklandekode"].InnerText));
                  }

                  if (element42.HasChildNodes)
                  {
                    element39.AppendChild(element42);
                  }
                }

                // The HasChildNodes checks drop empty containers. With no BIC, bank number or
                // country, neither FinInstnId nor CdtrAgt is written.
                if (element39.HasChildNodes)
                {
                  element38.AppendChild(element39);
                }
                if (element38.HasChildNodes)
                {
                  element29.AppendChild(element38);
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
              // Nm is always written. Modtageradresse is added whenever the element exists, even
              // if its text is empty. Postnr and by are added only when non-empty. PstlAdr is
              // appended whether or not it gained children.
              XmlElement element43 = sepaXmlDoc.CreateElement("Cdtr");
              element43.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xmlNode["Modtagernavn"].InnerText));
              XmlElement element44 = sepaXmlDoc.CreateElement("PstlAdr");

              if (xmlNode["Modtagerlandekode"] != null && !String.IsNullOrEmpty(xmlNode["Modtagerlandekode"].InnerText))
              {
                element44.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", xmlNode["Modtagerlandekode"].InnerText));
              }
              if (xmlNode["Modtageradresse"] != null)
              {
                element44.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", xmlNode["Modtageradresse"].InnerText));
              }
              if (xmlNode["Modtagerpostnr"] != null && !String.IsNullOrEmpty(xmlNode["Modtagerpostnr"].InnerText))
              {
                element44.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", xmlNode["Modtagerpostnr"].InnerText));
              }
              if (xmlNode["Modtagerby"] != null && !String.IsNullOrEmpty(xmlNode["Modtagerby"].InnerText))
              {
                element44.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", xmlNode["Modtagerby"].InnerText));

              }
              element43.AppendChild(element44);
              element29.AppendChild(element43);
            }

            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, node);
              throw ex;
            }

            try
            {
              // Cheques have no creditor account. Otherwise an empty ModtagerbankIBAN falls back
              // to a BBAN of registration number plus account number, as on the debtor side.
              if (binaryPaymentMethod != "CHK")
              {
                XmlElement element45 = sepaXmlDoc.CreateElement("CdtrAcct");
                XmlElement element46 = sepaXmlDoc.CreateElement("Id");
                if (xmlNode["ModtagerbankIBAN"].InnerText != "")
                {
                  element46.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", xmlNode["ModtagerbankIBAN"].InnerText));
                }
                else
                {
                  XmlElement element47 = sepaXmlDoc.CreateElement("Othr");
                  element47.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xmlNode["Modtagerbankregnr"].InnerText + xmlNode["Modtagerbankkontonr"].InnerText));
                  element46.AppendChild(element47);
                  XmlElement element48 = sepaXmlDoc.CreateElement("SchmeNm");
                  element48.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                  element47.AppendChild(element48);

                }
                element45.AppendChild(element46);
                element29.AppendChild(element45);
              }
            }
            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, node);
              throw ex;
            }

            try
            {
              // A non-empty Modtagerreference becomes a proprietary purpose code.
              if (xmlNode["Modtagerreference"].InnerText != "")
              {
                XmlElement element49 = sepaXmlDoc.CreateElement("Purp");
                element49.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", xmlNode["Modtagerreference"].InnerText));

                element29.AppendChild(element49);
              }

              XmlElement element50 = sepaXmlDoc.CreateElement("RmtInf");

              // Every Tekst child of Advisering is handed to CommonTools.BuildAdviceLines, which
              // adds Ustrd elements to element50 through the ref parameter. The Advisering element
              // must exist, since its SelectNodes result is used directly.
              XmlNodeList list = xmlNode["Advisering"].SelectNodes("Tekst");
              if (list.Count > 0)
              {
                CommonTools.BuildAdviceLines(10, 140, "Ustrd", list, ref element50, ref sepaXmlDoc);
              }
              // RmtInf is attached only when advice lines were produced, so payments without Tekst
              // lines get no RmtInf.
              if (element50.HasChildNodes)
              {
                element29.AppendChild(element50);
              }
              element10.AppendChild(element29);
              xmlElement.AppendChild(element10);

              // AppendChild moves a node that is already in the tree. Repeating this for each
              // payment therefore keeps a single CstmrCdtTrfInitn under Document, with PmtInf
              // blocks accumulating inside it.
              element2.AppendChild(xmlElement);
            }

            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, node);
              throw ex;
            }

            //Creating insert sql for transaction log
            entryEndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // Each payment adds its own log entry with the same MessageId. The empty-string resets
            // below prepare the timing values for the next Betaling.
            transactionSqlString = DBConnection.GenerateColumnValuesForTransactionLog(transactionSqlString, MessageId, EnumTransactionType.Main(TransactionType.Payment), usedChannel, entryStartTime, entryEndTime, node);
            entryEndTime = "";
            entryStartTime = "";
          }
          // Read back, so every element is in the pain.001.001.03 namespace the root declares.
          sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

          // we execute the built sql string to those tables
          DBConnection.ExecuteTransactionFromString(transactionSqlString);
        }
        catch (Exception)
        {
          // Rethrows with the original stack, after any stage handler has already reported the
          // failure.
          throw;
        }
      }
      return true;
    }

    /// <summary>
    /// Overwrites the caller's resultXml with a fixed version document, so resultXml must already
    /// be an XmlDocument instance.
    /// </summary>
    public bool Version(ref XmlDocument resultXml)
    {
      resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");

      return true;
    }
  }
}
