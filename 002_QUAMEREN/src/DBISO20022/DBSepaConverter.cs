/*
 * Converts bank XML in two directions and reports an identification string, all through
 * IXmlConverter. ConvertAccountStatement reads a camt.053.001.02 document and writes a flat result
 * tree with one Kontoudtog per Stmt and one Postering per Ntry. Every output field is emitted,
 * even when it stays empty. ConvertPayment reads Betaling elements and builds a pain.001.001.03
 * Document with one group header and one PmtInf/CdtTrfTxInf pair per payment. It adds one
 * transaction-log row for the header and one per payment through DBConnection, and runs the
 * collected log only after the whole document is built. Both converters write into a
 * caller-supplied XmlDocument passed by ref and lean on CommonTools for dates, amounts, addresses
 * and advice lines.
 */
namespace DBISO20022
{
  using QUAMEREN;
  using System;
  using System.ComponentModel.Composition;
  using System.Xml;

  /// <summary>
  /// The export makes the class discoverable through MEF as an IXmlConverter, with Channel metadata
  /// equal to the namespace name so a host can tell this converter apart from other exports.
  /// </summary>
  [Export(typeof(IXmlConverter))]
  [ExportMetadata("Channel", "DBISO20022")]
  [ExportMetadata("Description", "")]
  [ExportMetadata("Bank", "")]
  public class DBSepaConverter : IXmlConverter
  {
    /// <summary>
    /// Fills resultXml from accXml and returns true whenever it returns; problems surface as
    /// exceptions. resultXml must be an existing document because its content is replaced through
    /// LoadXml. Elements the code reads without a null check (CreDtTm, the CLBD balance, Acct,
    /// BookgDt/Dt, Amt with its Ccy attribute, the entry CdtDbtInd) must be present, otherwise the
    /// dereference throws.
    /// </summary>
    public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
    {
      // The root namespace must match this exact camt.053.001.02 string, so a camt.053 of any
      // other version is rejected with the namespace quoted in the message.
      if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
      {
        throw new Exception(string.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));
      }

      // The input elements live in the camt namespace, and XPath 1.0 only matches namespaced names
      // through a prefix, so every query below uses "x:" bound to that namespace.
      XmlNamespaceManager nsmgr = new XmlNamespaceManager(accXml.NameTable);
      nsmgr.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");

      // Resets the caller's document to a bare result root, so earlier content is discarded and
      // each call produces a fresh tree.
      resultXml.LoadXml("<result></result>");

      // Output elements are created with an empty namespace URI, so the result tree is
      // unqualified, unlike the input.
      string noNameSpace = "";

      XmlNode accountStatementNode, statementNode;

      // The descendant search takes the first MsgId in document order. That value is copied into
      // MessageId of every statement, and it stays empty when no MsgId exists.
      XmlNode statementMsgIdNode = accXml.SelectSingleNode(".//x:MsgId", nsmgr);
      string statementMsgId = string.Empty;
      if (statementMsgIdNode != null)
      {
        statementMsgId = statementMsgIdNode.InnerText;
      }

      // GetElementsByTagName matches on the qualified name "Stmt", so statements are found only
      // when the input writes them without a prefix; each match becomes one Kontoudtog.
      XmlNodeList Stmts = accXml.GetElementsByTagName("Stmt");
      foreach (XmlNode Stmt in Stmts)
      {

        // Each statement starts from the result root, appends its Kontoudtog, and then repoints
        // accountStatementNode at it so all header fields and Postering elements land inside that
        // statement.
        accountStatementNode = resultXml.DocumentElement;
        statementNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", noNameSpace);
        accountStatementNode.AppendChild(statementNode);
        accountStatementNode = statementNode;

        // The ID element is appended even when Stmt has no Id, keeping the same header layout for
        // every statement.
        statementNode = resultXml.CreateNode(XmlNodeType.Element, "ID", noNameSpace);

        if (Stmt.SelectSingleNode("x:Id", nsmgr) != null)
        {
          statementNode.InnerText = Stmt.SelectSingleNode("x:Id", nsmgr).InnerText;
        }
        accountStatementNode.AppendChild(statementNode);

        statementNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", noNameSpace);
        // CreDtTm is read without a null check and reformatted by CommonTools.FormatAccDate before
        // being stored.
        statementNode.InnerText = CommonTools.FormatAccDate(Stmt.SelectSingleNode("x:CreDtTm", nsmgr).InnerText);
        accountStatementNode.AppendChild(statementNode);

        // Regnummer is emitted empty; only the IBAN form of the account is read for Kontonummer
        // below.
        statementNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", noNameSpace);
        accountStatementNode.AppendChild(statementNode);

        statementNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", noNameSpace);
        if (Stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr) != null)
        {
          statementNode.InnerText = Stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr).InnerText;
        }
        accountStatementNode.AppendChild(statementNode);

        statementNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", noNameSpace);
        if (Stmt.SelectSingleNode("x:Acct/x:Ccy", nsmgr) != null)
        {
          statementNode.InnerText = Stmt.SelectSingleNode("x:Acct/x:Ccy", nsmgr).InnerText;
        }
        accountStatementNode.AppendChild(statementNode);

        statementNode = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", noNameSpace);
        statementNode.InnerText = "CLBD"; // hardcoded to balance closed as cannot be expected that all banks support both types
        accountStatementNode.AppendChild(statementNode);

        statementNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", noNameSpace);
        // The existence test looks for any balance typed OPBD; the value is then taken from the
        // first Bal whose type code is OPBD. A CRDT indicator gives "+" and any other indicator
        // gives "-", with the decimal point turned into a comma, e.g. Amt 1234.50 with DBIT
        // becomes "-1234,50". Without an OPBD balance, Startsaldo stays empty.
        if (Stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", nsmgr) != null)
        {
          if (Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
          {
            statementNode.InnerText = "+" + Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
          }
          else
          {
            statementNode.InnerText = "-" + Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
          }
        }
        accountStatementNode.AppendChild(statementNode);

        statementNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", noNameSpace);
        // Same derivation as Startsaldo, but for the CLBD balance; for example CRDT with Amt 80.00
        // gives "+80,00".
        if (Stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", nsmgr) != null)
        {
          if (Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
          {
            statementNode.InnerText = "+" + Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
          }
          else
          {
            statementNode.InnerText = "-" + Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
          }
        }
        accountStatementNode.AppendChild(statementNode);

        statementNode = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", noNameSpace);
        // Unlike Slutsaldo this read has no existence check, so every statement must carry a CLBD
        // balance with a CdtDbtInd or the dereference throws.
        statementNode.InnerText = Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText; // On header, this value is the value of closed balance. To retain this value, CLBD or OPBD type must be hardcoded
        accountStatementNode.AppendChild(statementNode);

        statementNode = resultXml.CreateNode(XmlNodeType.Element, "MessageId", noNameSpace);
        // Every statement written in this call gets the same MessageId, taken once before the
        // loop.
        statementNode.InnerText = statementMsgId;
        accountStatementNode.AppendChild(statementNode);

        statementNode = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", noNameSpace);
        // Acct must exist because its result is dereferenced directly. Othr/Id is preferred and
        // IBAN is the fallback, so HeaderIBAN can hold a non-IBAN identifier; it stays empty when
        // neither is present.
        XmlNode tempNode = Stmt.SelectSingleNode("x:Acct", nsmgr);
        tempNode = tempNode.SelectSingleNode("x:Id/x:Othr/x:Id", nsmgr);
        if (tempNode != null)
        {
          statementNode.InnerText = tempNode.InnerText;
        }
        else
        {
          tempNode = Stmt.SelectSingleNode("x:Acct", nsmgr);
          tempNode = tempNode.SelectSingleNode("x:Id/x:IBAN", nsmgr);
          if (tempNode != null)
          {
            statementNode.InnerText = tempNode.InnerText;
          }
        }
        accountStatementNode.AppendChild(statementNode);

        // Only direct Ntry children of this Stmt are taken, and each produces one Postering
        // appended after the statement header fields.
        XmlNodeList Ntrys = Stmt.SelectNodes("x:Ntry", nsmgr);
        foreach (XmlNode Ntry in Ntrys)
        {
          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", noNameSpace);
          accountStatementNode.AppendChild(statementNode);
          XmlNode postingNode = statementNode;

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", noNameSpace);
          postingNode.AppendChild(statementNode);
          // The three bank transaction code parts are joined without a separator in domain,
          // family, sub-family order, e.g. PMNT + RCDT + ESCT gives "PMNTRCDTESCT"; any missing
          // part is simply skipped.
          string bkTxCd = "";
          if (Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr) != null)
          {
            bkTxCd += Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr).InnerText;
          }
          if (Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr) != null)
          {
            bkTxCd += Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr).InnerText;
          }
          if (Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr) != null)
          {
            bkTxCd += Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr).InnerText;
          }
          statementNode.InnerText = bkTxCd;

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", noNameSpace);
          // Only the BookgDt/Dt form is read, and without a null check, so each entry must carry a
          // plain booking date.
          statementNode.InnerText = CommonTools.FormatAccDate(Ntry.SelectSingleNode("x:BookgDt/x:Dt", nsmgr).InnerText);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", noNameSpace);
          // The value date is optional; when ValDt/Dt is absent, Rentedato stays empty.
          if (Ntry.SelectSingleNode("x:ValDt/x:Dt", nsmgr) != null)
          {
            statementNode.InnerText = CommonTools.FormatAccDate(Ntry.SelectSingleNode("x:ValDt/x:Dt", nsmgr).InnerText);
          }
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", noNameSpace);
          // The posting currency comes from the Ccy attribute of the entry's Amt, so both the
          // element and the attribute must exist.
          statementNode.InnerText = Ntry.SelectSingleNode("x:Amt", nsmgr).Attributes.GetNamedItem("Ccy").InnerText;
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", noNameSpace);
          // The sign comes from the entry's own CdtDbtInd: CRDT gives "+", anything else "-", and
          // the decimal point becomes a comma, as in the balances.
          if (Ntry.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
          {
            statementNode.InnerText = "+" + Ntry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
          }
          else
          {
            statementNode.InnerText = "-" + Ntry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
          }
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", noNameSpace);
          // Posteringstekst carries the proprietary bank transaction code, when present.
          if (Ntry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr) != null)
          {
            statementNode.InnerText = Ntry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr).InnerText;
          }
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", noNameSpace);
          // The first EndToEndId found under the entry's transaction details fills Egenreference;
          // later transactions of a batched entry are not read here.
          if (Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr) != null)
          {
            statementNode.InnerText = Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr).InnerText;
          }
          postingNode.AppendChild(statementNode);

          // This element and the other empty ones below (Saldo, Kontonavn, Tilbageforsel, the
          // Indbetaler and Ref fields) are appended with no text, so each Postering has the same
          // element set in the same order.
          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", noNameSpace);
          // Bankreference is taken from AddtlInfInd/MsgNmId of the entry, when present.
          if (Ntry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr) != null)
          {
            statementNode.InnerText = Ntry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr).InnerText;
          }
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "IBAN", noNameSpace);
          // The IBAN comes from the creditor account in related parties, whichever direction the
          // entry has; it stays empty when that path is missing.
          if (Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr) != null)
          {
            statementNode.InnerText = Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr).InnerText;
          }
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", noNameSpace);
          // Debitorident takes the structured creditor reference of the first matching transaction
          // detail.
          if (Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr) != null)
          {
            statementNode.InnerText = Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr).InnerText;
          }
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", noNameSpace);
          postingNode.AppendChild(statementNode);

          statementNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", noNameSpace);
          postingNode.AppendChild(statementNode);

          // Advisering is the last field of the Postering. postingNode is repointed to it so the
          // Tekst lines below nest inside Advisering rather than beside it.
          postingNode = statementNode;
          // The path selects unstructured remittance lines from all TxDtls of the entry, so a
          // batched entry yields one Tekst per line across all its transactions, in document
          // order.
          XmlNodeList Ustrds = Ntry.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", nsmgr);
          foreach (XmlNode Ustrd in Ustrds)
          {
            statementNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", noNameSpace);
            statementNode.InnerText = Ustrd.InnerText;
            postingNode.AppendChild(statementNode);
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Builds sepaXmlDoc from every Betaling element in paymentXml. When none exist, sepaXmlDoc is
    /// left untouched and the method still returns true. Any failure in a section is reported to a
    /// section-specific CustomExceptionHandler method with usedChannel and the offending node, then
    /// rethrown. The first bad payment therefore aborts the whole conversion and no transaction log
    /// is written.
    /// </summary>
    public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
    {
      // The payment root must have a GrpHdr child; the indexer payment["Betaling"] used for header
      // options reads only the first Betaling that is a direct child of the root.
      XmlNode payment = paymentXml.DocumentElement;
      // Betaling elements are found at any depth; their count later becomes NbOfTxs, and each one
      // yields its own PmtInf.
      XmlNodeList nodes = paymentXml.GetElementsByTagName("Betaling");

      XmlNode node;
      if (nodes.Count > 0)
      {
        // XML to UDV
        sepaXmlDoc = new XmlDocument();

        // The FileEncoding text only sets the encoding name in the XML declaration; UTF-8 is
        // declared when it is missing or empty.
        XmlNode fileEncodingNode = payment.SelectSingleNode(".//GrpHdr/FileEncoding");
        if (fileEncodingNode != null && !string.IsNullOrEmpty(fileEncodingNode.InnerText))
        {
          // Use the provided encoding
          sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", fileEncodingNode.InnerText, ""));
        }
        else
        {
          // Use the default encoding - this is backward compatible
          sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
        }
        sepaXmlDoc.PreserveWhitespace = true;

        // The root and every later element are created without a namespace, and xmlns is only set
        // as an ordinary attribute; the reload near the end is what moves them into
        // pain.001.001.03.
        XmlElement sepaDocument = sepaXmlDoc.CreateElement("Document");
        sepaDocument.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
        sepaDocument.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
        sepaXmlDoc.AppendChild(sepaDocument);

        // transactionLog is built up through DBConnection.GenerateColumnValuesForTransactionLog,
        // one header row and then one row per payment, and is passed to
        // ExecuteTransactionFromString only once, at the end.
        string transactionLog = "";
        string paymentDtFrom = "";
        string paymentDtTo = "";

        // This value only keys the log rows. When MsgId is missing, the log gets the fixed
        // fallback text while the file's MsgId comes from CommonTools.GetMsgid, so the two differ.
        // The read sits outside the try blocks, so a missing GrpHdr throws here without the group
        // header handler.
        string headerNodeMsgId = payment["GrpHdr"]["MsgId"] != null && payment["GrpHdr"]["MsgId"].InnerText != "" ? payment["GrpHdr"]["MsgId"].InnerText : "No message id available";

        // Dokument -> CstmrCdtTrfInitn
        XmlElement fileCstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

        // This wrapper only rethrows; the section-specific handlers below do the reporting.
        try
        {
          try
          {
            // Dokument -> CstmrCdtTrfInitn -> GrpHdr
            string dtFrom = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // GrpHdr children are appended in this order: MsgId, CreDtTm, any Authstn elements,
            // NbOfTxs and InitgPty.
            XmlElement fileGrpHdr = sepaXmlDoc.CreateElement("GrpHdr");
            if (payment["GrpHdr"]["MsgId"] != null && payment["GrpHdr"]["MsgId"].InnerText != "")
            {
              fileGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", payment["GrpHdr"]["MsgId"].InnerText));
            }
            else
            {
              // With no usable MsgId in the input, a generated one from CommonTools.GetMsgid is
              // used.
              fileGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
            }
            fileGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

            // A Test value of exactly "1" adds an Authstn with Prtry TEST. A second Authstn can
            // follow from the block below, so a header may carry two.
            if (payment["GrpHdr"]["Test"] != null && payment["GrpHdr"]["Test"].InnerText == "1")
            {
              XmlElement authenticationNode = sepaXmlDoc.CreateElement("Authstn");
              authenticationNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "TEST"));
              fileGrpHdr.AppendChild(authenticationNode);
            }

            // Statusniveau takes precedence over KvitteringsAnmodning; only one of them becomes an
            // Authstn, and neither does when both are empty. The first Betaling must be a direct
            // child of the root here, or the indexer returns null and the group header handler
            // reports the failure.
            if (payment["Betaling"]["Statusniveau"] != null && payment["Betaling"]["Statusniveau"].InnerText != "")
            {
              XmlElement authenticationNode = sepaXmlDoc.CreateElement("Authstn");
              authenticationNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", payment["Betaling"]["Statusniveau"].InnerText));
              fileGrpHdr.AppendChild(authenticationNode);
            }
            else if (payment["Betaling"]["KvitteringsAnmodning"] != null && payment["Betaling"]["KvitteringsAnmodning"].InnerText != "")
            {
              XmlElement authenticationNode = sepaXmlDoc.CreateElement("Authstn");
              authenticationNode.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", payment["Betaling"]["KvitteringsAnmodning"].InnerText));
              fileGrpHdr.AppendChild(authenticationNode);
            }

            // NbOfTxs equals the number of Betaling elements, which matches the one CdtTrfTxInf
            // written per payment.
            fileGrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", nodes.Count.ToString()));

            // The Nm element is optional, but the Id/OrgId/Othr chain is built every time, so Othr
            // can end up holding only its SchmeNm when InitgPtyId is missing.
            XmlElement fileInitgPty = sepaXmlDoc.CreateElement("InitgPty");
            if (payment["GrpHdr"]["InitgPtyNm"] != null && payment["GrpHdr"]["InitgPtyNm"].InnerText != "")
            {
              fileInitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", payment["GrpHdr"]["InitgPtyNm"].InnerText));
            }

            XmlElement fileId = sepaXmlDoc.CreateElement("Id");
            fileInitgPty.AppendChild(fileId);

            XmlElement fileOrgId = sepaXmlDoc.CreateElement("OrgId");
            fileId.AppendChild(fileOrgId);

            XmlElement fileOthr = sepaXmlDoc.CreateElement("Othr");
            if (payment["GrpHdr"]["InitgPtyId"] != null && payment["GrpHdr"]["InitgPtyId"].InnerText != "")
            {
              fileOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", payment["GrpHdr"]["InitgPtyId"].InnerText));
            }
            fileOrgId.AppendChild(fileOthr);

            XmlElement fileSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
            // The scheme code BANK is written regardless of whether an InitgPtyId was supplied.
            fileSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
            fileOthr.AppendChild(fileSchmeNm);

            fileGrpHdr.AppendChild(fileInitgPty);
            fileCstmrCdtTrfInitn.AppendChild(fileGrpHdr);

            // dtFrom and dtTo are local timestamps in yyyy-MM-dd HH:mm:ss.fff that bracket the
            // header build for the log row.
            var dtTo = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            if (payment["Betaling"]["Betalingsmetode"].InnerText != "" && payment["Betaling"]["Betalingsmetode"] != null)
            {
              var Betalingsmetode = payment["Betaling"]["Betalingsmetode"].InnerText;
            }

            // The header row is logged with the whole payment document as its node and the Header
            // transaction type.
            transactionLog = DBConnection.GenerateColumnValuesForTransactionLog(
              transactionLog, headerNodeMsgId, EnumTransactionType.Main(TransactionType.Header), usedChannel, dtFrom, dtTo, payment);
          }
          catch (Exception ex)
          {
            // Group header failures are reported with the whole input document, not a single
            // payment, and then rethrown.
            CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, paymentXml);
            throw ex;
          }

          // Each payment runs through fixed sections (payment method, debtor, debtor account,
          // debtor agent, transaction, creditor agent, creditor, creditor account, remittance),
          // each in its own try with its own handler.
          foreach (XmlNode payNode in nodes)
          {
            // Betalingsmetode is required on every payment; paymentType steers PmtMtd, service
            // level, cheque handling and whether a CdtrAcct is written.
            string paymentType = payNode.SelectSingleNode("Betalingsmetode").InnerText;
            node = payNode;

            paymentDtFrom = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            XmlElement filePmtInf = sepaXmlDoc.CreateElement("PmtInf");

            // These flags are derived from Kanal and Kanal2 in the first section and later decide
            // whether CdtrAgt is written, how CdtrAcct is identified and whether a structured
            // reference is added.
            bool euroPayment = false;
            bool isNKCPaymentMethod = false;
            bool isMPOPaymenthod = false;
            bool isBGNRPaymentMethod = false;

            try
            {
              // PmtInfId is the accounting code followed by the technical reference, e.g. "ABC"
              // and "0001" give "ABC0001"; the same concatenation is reused as EndToEndId.
              filePmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", node["UnikRegnskabsKode"].InnerText + node["TekniskReference"].InnerText));

              // TRFD, TRFI and SEPA are all written as TRF; any other type, such as CHK, is copied
              // into PmtMtd unchanged.
              if (paymentType == "TRFD" || paymentType == "TRFI" || paymentType == "SEPA")
              {
                filePmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
              }
              else
              {
                filePmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", paymentType));
              }

              // Any of these seven Kanal values marks the payment as euroPayment. That skips
              // CdtrAgt, switches CdtrAcct to an OCR-style Othr id and adds a structured SCOR
              // reference.
              if (node["Kanal"].InnerText == "01" || node["Kanal"].InnerText == "04" ||
                  node["Kanal"].InnerText == "15" || node["Kanal"].InnerText == "41" ||
                  node["Kanal"].InnerText == "71" || node["Kanal"].InnerText == "73" ||
                  node["Kanal"].InnerText == "75")
              {
                euroPayment = true;
              }

              // Kanal2 values NKC, NKV, NKP, NKR and NKS set isNKCPaymentMethod; these are the
              // same codes the CdtrAcct switch handles, apart from MPO.
              if (node["Kanal2"].InnerText == "NKC" || node["Kanal2"].InnerText == "NKV" ||
                  node["Kanal2"].InnerText == "NKP" || node["Kanal2"].InnerText == "NKR" || node["Kanal2"].InnerText == "NKS")
              {
                isNKCPaymentMethod = true;
              }

              if (node["Kanal"].InnerText == "BGNR")
              {
                isBGNRPaymentMethod = true;
              }

              if (node["Kanal2"].InnerText == "MPO")
              {
                isMPOPaymenthod = true;
              }

              XmlElement infoPaymentType = sepaXmlDoc.CreateElement("PmtTpInf");

              // InstrPrty HIGH is added only for Kanal HIGH; such a payment still gets a service
              // level from the chain below.
              if (node["Kanal"].InnerText == "HIGH")
              {
                infoPaymentType.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "HIGH"));
              }

              // Service level choice: Kanal SEPA, or type SEPA unless Kanal is URGP, gives SEPA.
              // Otherwise any non-cheque payment, or a cheque with Kanal CASH, gets URGP for Kanal
              // URGP or SDURGP and NURG for everything else. A type SEPA with Kanal URGP therefore
              // gets URGP, and a non-CASH cheque gets no SvcLvl.
              if (node["Kanal"].InnerText == "SEPA" || (paymentType == "SEPA" && node["Kanal"].InnerText != "URGP"))
              {
                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                infoPaymentType.AppendChild(svcLvl);
              }
              else if (paymentType != "CHK" || node["Kanal"].InnerText == "CASH")
              {
                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                if (node["Kanal"].InnerText == "URGP" || node["Kanal"].InnerText == "SDURGP")
                {
                  svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                }
                else
                {
                  svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                }
                infoPaymentType.AppendChild(svcLvl);
              }

              // SDCL and SDURGP both add the SDCL local instrument, so SDURGP ends up with both
              // SvcLvl URGP and LclInstrm SDCL.
              if (node["Kanal"].InnerText == "SDCL" || node["Kanal"].InnerText == "SDURGP")
              {
                XmlElement lclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                infoPaymentType.AppendChild(lclInstrm);
              }

              // Non-CASH cheques get a proprietary local instrument instead of a service level.
              // Across all paths PmtTpInf therefore receives at least one child before it is
              // appended.
              if (paymentType == "CHK" && node["Kanal"].InnerText != "CASH")
              {
                XmlElement lclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "Cll"));
                infoPaymentType.AppendChild(lclInstrm);
              }

              if (node["Kanal"].InnerText == "INTC")
              {
                XmlElement ctgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                ctgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                infoPaymentType.AppendChild(ctgyPurp);
              }

              filePmtInf.AppendChild(infoPaymentType);
              // The execution date comes from Betalingsdato through CommonTools.FormatDate.
              filePmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(node["Betalingsdato"].InnerText)));
            }
            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, payNode);
              throw ex;
            }

            try
            {
              XmlElement fileDbtr = sepaXmlDoc.CreateElement("Dbtr");
              // Firmanavn and Afsenderlandekode are required; the debtor address holds only the
              // country.
              fileDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Firmanavn"].InnerText));

              XmlElement filePstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
              filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Afsenderlandekode"].InnerText));

              fileDbtr.AppendChild(filePstlAdr);
              filePmtInf.AppendChild(fileDbtr);
            }
            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, payNode);
              throw ex;
            }

            try
            {
              XmlElement fileDbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
              XmlElement fileDbtrAcctId = sepaXmlDoc.CreateElement("Id");

              // An empty sender IBAN switches to a BBAN formed by joining registration and account
              // numbers, e.g. "1234" and "0001234567" give "12340001234567". A non-empty IBAN is
              // written as is.
              if (node["Afsenderbankiban"].InnerText == "")
              {
                XmlElement fileOthr1 = sepaXmlDoc.CreateElement("Othr");
                fileOthr1.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Afsenderbankregnr"].InnerText + node["Afsenderbankkontonr"].InnerText));
                XmlElement fileSchmeNm1 = sepaXmlDoc.CreateElement("SchmeNm");
                fileSchmeNm1.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                fileOthr1.AppendChild(fileSchmeNm1);
                fileDbtrAcctId.AppendChild(fileOthr1);
              }
              else
              {
                fileDbtrAcctId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["Afsenderbankiban"].InnerText));
              }

              fileDbtrAcct.AppendChild(fileDbtrAcctId);
              // The debtor account currency is required and follows the account identification
              // inside DbtrAcct.
              fileDbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", node["Afsenderbankvaluta"].InnerText));
              filePmtInf.AppendChild(fileDbtrAcct);
            }
            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, payNode);
              throw ex;
            }

            try
            {
              XmlElement fileDbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
              XmlElement fileFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

              // BIC is optional. The country is added unless Kanal2 is EST, so for EST without a
              // BIC the FinInstnId is written empty.
              if ((node["Afsenderbankswift"] != null) && (node["Afsenderbankswift"].InnerText != ""))
              {
                fileFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Afsenderbankswift"].InnerText));
              }

              if (node["Kanal2"].InnerText != "EST")
              {
                XmlElement filePstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Afsenderbanklandekode"].InnerText));
                fileFinInstnId.AppendChild(filePstlAdr);
              }

              fileDbtrAgt.AppendChild(fileFinInstnId);
              filePmtInf.AppendChild(fileDbtrAgt);
            }
            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, payNode);
              throw ex;
            }

            // CdtTrfTxInf is created outside the try blocks so the transaction, creditor agent,
            // creditor, account and remittance sections can all fill the same element before it is
            // attached.
            XmlElement fileCdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");

            try
            {
              // For Kanal 01, 41 or 73 with a non-empty Afsender1, an ultimate debtor with a
              // structured address is added. UltmtDbtr and ChrgBr are appended to PmtInf itself,
              // so they sit after DbtrAgt and before the CdtTrfTxInf that is attached at the end.
              if ((node["Kanal"].InnerText == "01" || node["Kanal"].InnerText == "41" || node["Kanal"].InnerText == "73") & node["Afsender1"].InnerText != "")
              {
                XmlElement fileUltmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
                fileUltmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Afsender1"].InnerText));
                XmlElement filePstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

                if (node["Afsender3"].InnerText != "")
                {
                  XmlNode strtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                  XmlNode bldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                  // The two empty nodes are passed by ref so CommonTools.SplitAddress can fill
                  // street name and building number from the single Afsender3 text.
                  CommonTools.SplitAddress(node["Afsender3"].InnerText, ref strtNm, ref bldgNb);
                  filePstlAdr.AppendChild(strtNm);
                  filePstlAdr.AppendChild(bldgNb);
                }

                filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", node["Afsenderpostnr"].InnerText));
                filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", node["Afsenderby"].InnerText));
                filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Afsenderlandekode"].InnerText));
                fileUltmtDbtr.AppendChild(filePstlAdr);

                filePmtInf.AppendChild(fileUltmtDbtr);
              }

              // ChrgBr is written only when Omkostningskode1 has text, and then at PmtInf level.
              if (node["Omkostningskode1"].InnerText != "")
              {
                filePmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", node["Omkostningskode1"].InnerText));
              }

              XmlElement filePmtId = sepaXmlDoc.CreateElement("PmtId");
              // InstrId is written only when the sender reference has text.
              if (node["Afsenderreference"].InnerText != null && node["Afsenderreference"].InnerText != "")
              {
                filePmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", node["Afsenderreference"].InnerText));
              }
              // EndToEndId repeats the PmtInfId concatenation, so each payment's two identifiers
              // are equal.
              filePmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", node["UnikRegnskabsKode"].InnerText + node["TekniskReference"].InnerText));
              fileCdtTrfTxInf.AppendChild(filePmtId);

              XmlElement fileAmt = sepaXmlDoc.CreateElement("Amt");

              // Without a counter-value currency the amount is an InstdAmt in Valutakode.
              // Otherwise it becomes an EqvtAmt: Belob in Valutakode plus CcyOfTrf, e.g. DKK
              // amount with Modvaerdivalutakode EUR gives Amt Ccy DKK and CcyOfTrf EUR. In both
              // forms CommonTools.GetAmount formats Belob.
              if (node["Modvaerdivalutakode"].InnerText == "")
              {
                XmlElement insdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                insdAmt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
                insdAmt.SetAttribute("Ccy", node["Valutakode"].InnerText);
                fileAmt.AppendChild(insdAmt);
                fileCdtTrfTxInf.AppendChild(fileAmt);
              }
              else
              {
                XmlElement eqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                XmlElement amt = sepaXmlDoc.CreateElement("Amt");
                amt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
                amt.SetAttribute("Ccy", node["Valutakode"].InnerText);
                eqvtAmt.AppendChild(amt);
                eqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", node["Modvaerdivalutakode"].InnerText));
                fileAmt.AppendChild(eqvtAmt);
                fileCdtTrfTxInf.AppendChild(fileAmt);
              }

              // An exchange rate block with RateTp is added only when Kurstype has text.
              if (node["Kurstype"].InnerText != "")
              {
                XmlElement fileXchgRateInf = sepaXmlDoc.CreateElement("XchgRateInf");

                if (node["Kurstype"].InnerText != "")
                {
                  fileXchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", node["Kurstype"].InnerText));
                }

                fileCdtTrfTxInf.AppendChild(fileXchgRateInf);
              }

              // Cheques always get ChqTp BCHQ. Non-CASH cheques also get a delivery method equal
              // to Kanal, an optional FrmsCd from Kanal2, and a print location taken from the
              // sender registration number for Kanal PUDB with sender bank country DK.
              if (paymentType == "CHK")
              {
                XmlElement fileChqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                fileChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

                if (node["Kanal"].InnerText != "CASH")
                {
                  XmlElement fileDlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                  fileDlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Kanal"].InnerText));
                  fileChqInstr.AppendChild(fileDlvryMtd);

                  if (node["Kanal2"].InnerText != "")
                  {
                    fileChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", node["Kanal2"].InnerText));
                  }

                  if (node["Kanal"].InnerText == "PUDB" && node["Afsenderbanklandekode"].InnerText == "DK")
                  {
                    fileChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", node["Afsenderbankregnr"].InnerText));
                  }
                }
                fileCdtTrfTxInf.AppendChild(fileChqInstr);
              }
            }
            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, payNode);
              throw ex;
            }

            try
            {
              // CdtrAgt is skipped for cheques and for euro, NKC, BGNR and MPO payments; those
              // paths identify the creditor through CdtrAcct alone.
              if (paymentType != "CHK" && !euroPayment && !isNKCPaymentMethod && !isBGNRPaymentMethod && !isMPOPaymenthod)
              {
                XmlElement fileCdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                XmlElement fileFinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                if ((node["Modtagerbankswift"].InnerText != "") && (node["Modtagerbankswift"].InnerText != null))
                {
                  fileFinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Modtagerbankswift"].InnerText));
                }

                // A clearing member id is written only when Modtagerbanknummer has text and Kanal2
                // is not GB; for GB the bank number goes into the CdtrAcct Othr id instead.
                if (!string.IsNullOrEmpty(node["Modtagerbanknummer"].InnerText))
                {
                  if (string.IsNullOrEmpty(node["Kanal2"].InnerText) || node["Kanal2"].InnerText != "GB")
                  {
                    XmlElement fileClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                    XmlElement fileClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                    // A bank code of up to two characters is replaced by the literal "XXXXX" when
                    // a receiver BIC or bank country is present, and used as is otherwise. Longer
                    // codes are always copied, e.g. "AB" with a BIC gives "XXXXX", while "ABCDE"
                    // stays "ABCDE".
                    if (node["Modtagerbankkode"].InnerText.Length <= 2)
                    {
                      if (!string.IsNullOrEmpty(node["Modtagerbankswift"].InnerText) || !string.IsNullOrEmpty(node["Modtagerbanklandekode"].InnerText))
                      {
                        fileClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "XXXXX"));
                      }
                      else
                      {
                        fileClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Modtagerbankkode"].InnerText));
                      }
                    }
                    else
                    {
                      fileClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Modtagerbankkode"].InnerText));
                    }
                    fileClrSysMmbId.AppendChild(fileClrSysId);
                    fileClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", node["Modtagerbanknummer"].InnerText));
                    fileFinInstnId.AppendChild(fileClrSysMmbId);
                  }
                }

                // PstlAdr, FinInstnId and CdtrAgt are attached only when they have children, so no
                // empty agent aggregate is written and CdtrAgt disappears when nothing about the
                // receiver bank is known.
                XmlElement filePstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

                if (node["Modtagerbanklandekode"].InnerText != "")
                {
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerbanklandekode"].InnerText));
                }

                if (filePstlAdr.HasChildNodes)
                {
                  fileFinInstnId.AppendChild(filePstlAdr);
                }

                if (fileFinInstnId.HasChildNodes)
                {
                  fileCdtrAgt.AppendChild(fileFinInstnId);
                }

                if (fileCdtrAgt.HasChildNodes)
                {
                  fileCdtTrfTxInf.AppendChild(fileCdtrAgt);
                }
              }
            }
            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, payNode);
              throw ex;
            }

            try
            {
              XmlElement fileCdtr = sepaXmlDoc.CreateElement("Cdtr");
              // Modtagernavn is required; the creditor address layout below depends on payment
              // type, channel and country.
              fileCdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Modtagernavn"].InnerText));
              XmlElement filePstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

              // Cheque addresses depend on the receiver country. DK gives street and building
              // split plus PstCd, TwnNm and Ctry. NO gives PstCd, TwnNm, Ctry and one AdrLine. Any
              // other country gives Ctry plus two AdrLines, the second joining postal code and
              // town with a space, e.g. "12345 Town".
              if (paymentType == "CHK")
              {
                if (node["Modtagerlandekode"].InnerText == "DK")
                {
                  if (!string.IsNullOrEmpty(node["Modtageradresse"].InnerText))
                  {
                    XmlNode strtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                    XmlNode bldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                    CommonTools.SplitAddress(node["Modtageradresse"].InnerText, ref strtNm, ref bldgNb);
                    filePstlAdr.AppendChild(strtNm);
                    filePstlAdr.AppendChild(bldgNb);
                  }

                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", node["Modtagerpostnr"].InnerText));
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", node["Modtagerby"].InnerText));
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
                }
                else if (node["Modtagerlandekode"].InnerText == "NO")
                {
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", node["Modtagerpostnr"].InnerText));
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", node["Modtagerby"].InnerText));
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtageradresse"].InnerText));
                }
                else
                {
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtageradresse"].InnerText));
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtagerpostnr"].InnerText + " " + node["Modtagerby"].InnerText));
                }
              }
              // only with topLevelElement country, otherwise bnp swift rejects file.
              else if (node["Kanal"].InnerText == "BGNR" || (node["Kanal2"].InnerText == "SE" && paymentType == "TRFI")
                || (node["Kanal2"] != null && node["Kanal2"].InnerText == "SCA"))
              {
                // BGNR, Kanal2 SE with type TRFI, and Kanal2 SCA get a structured address whose
                // postal code goes through CommonTools.GetNumbers, followed by TwnNm, Ctry and the
                // address as AdrLine.
                filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", CommonTools.GetNumbers(node["Modtagerpostnr"].InnerText)));
                filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", node["Modtagerby"].InnerText));
                filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
                filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtageradresse"].InnerText));
              }
              else
              {
                // The default layout writes only non-empty parts: Ctry first, then address, second
                // address line, postal code and town, each as its own AdrLine. When all are empty,
                // PstlAdr is still attached with no children.
                if (node["Modtagerlandekode"].InnerText != "")
                {
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
                }

                if (node["Modtageradresse"].InnerText != "")
                {
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtageradresse"].InnerText));
                }

                if (node["Modtageradresse2"].InnerText != "")
                {
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtageradresse2"].InnerText));
                }

                string tempStr = "";

                if (node["Modtagerpostnr"] != null && node["Modtagerpostnr"].InnerText != "")
                {
                  tempStr = node["Modtagerpostnr"].InnerText;
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", tempStr));
                }

                if (node["Modtagerby"] != null && node["Modtagerby"].InnerText != "")
                {
                  tempStr = node["Modtagerby"].InnerText;
                  filePstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", tempStr));
                }

              }

              fileCdtr.AppendChild(filePstlAdr);
              fileCdtTrfTxInf.AppendChild(fileCdtr);
            }
            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, payNode);
              throw ex;
            }

            try
            {
              // A creditor account is written only for transfer types; cheques carry no CdtrAcct.
              if (paymentType == "TRF" || paymentType == "TRFD" || paymentType == "TRFI" || paymentType == "SEPA")
              {
                // euroPayment, NKC and MPO payments identify the creditor with an Othr id; when
                // euroPayment coincides with an NKC or MPO flag, the Kanal2 branch below wins.
                if (euroPayment | isNKCPaymentMethod | isMPOPaymenthod)
                {
                  XmlElement filCdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                  XmlElement fileId = sepaXmlDoc.CreateElement("Id");

                  XmlElement fileOthr = sepaXmlDoc.CreateElement("Othr");

                  if (isNKCPaymentMethod | isMPOPaymenthod)
                  {
                    // Each Kanal2 code picks its own id source, e.g. NKP joins Modtagernummer and
                    // Pnr with a slash as in "12345678/1000". The scheme is Prtry equal to Kanal2.
                    // The flags are set only for these codes, so the switch always finds a
                    // matching case.
                    switch (node["Kanal2"].InnerText)
                    {
                      case "NKC":
                        fileOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["CPRnr"].InnerText));
                        fileId.AppendChild(fileOthr);
                        break;
                      case "NKV":
                        fileOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagernummer"].InnerText));
                        fileId.AppendChild(fileOthr);
                        break;
                      case "NKP":
                        fileOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagernummer"].InnerText + "/" + node["Pnr"].InnerText));
                        fileId.AppendChild(fileOthr);
                        break;
                      case "NKR":
                        fileOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagernummer"].InnerText + "/" + node["SEnr"].InnerText));
                        fileId.AppendChild(fileOthr);
                        break;
                      case "NKS":
                        fileOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["SEnr"].InnerText));
                        fileId.AppendChild(fileOthr);
                        break;
                      case "MPO":
                        fileOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["MobilePaynr"].InnerText));
                        fileId.AppendChild(fileOthr);
                        break;
                    }

                    XmlElement fileSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    fileSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", node["Kanal2"].InnerText));
                    fileOthr.AppendChild(fileSchmeNm);

                    filCdtrAcct.AppendChild(fileId);
                    fileCdtTrfTxInf.AppendChild(filCdtrAcct);
                  }
                  else
                  {
                    // Euro payments use Kreditornummer with hyphens removed through
                    // CommonTools.RemoveHyphenFromString, under proprietary scheme OCR.
                    fileOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.RemoveHyphenFromString(node["Kreditornummer"].InnerText)));
                    fileId.AppendChild(fileOthr);
                    XmlElement fileSchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    fileSchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                    fileOthr.AppendChild(fileSchmeNm);
                    filCdtrAcct.AppendChild(fileId);
                    fileCdtTrfTxInf.AppendChild(filCdtrAcct);
                  }
                }
                else
                {
                  XmlElement filCdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                  XmlElement fileId = sepaXmlDoc.CreateElement("Id");

                  // A receiver IBAN wins; otherwise an Othr id is built, whose form depends on
                  // Kanal and Kanal2.
                  if (node["ModtagerbankIBAN"].InnerText != "")
                  {
                    fileId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["ModtagerbankIBAN"].InnerText));
                  }
                  else
                  {
                    XmlElement fileOthr = sepaXmlDoc.CreateElement("Othr");
                    // BGNR and PGNR use the hyphen-stripped Kreditornummer; PGNR is tagged with
                    // code BBAN and BGNR with proprietary BGNR.
                    if (node["Kanal"].InnerText == "BGNR" || node["Kanal"].InnerText == "PGNR")
                    {
                      fileOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.RemoveHyphenFromString(node["Kreditornummer"].InnerText)));
                      fileId.AppendChild(fileOthr);
                      XmlElement fileSchmeNmOthr = sepaXmlDoc.CreateElement("SchmeNm");
                      if (node["Kanal"].InnerText == "PGNR")
                      {
                        fileSchmeNmOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                      }
                      if (node["Kanal"].InnerText == "BGNR")
                      {
                        fileSchmeNmOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                      }

                      fileOthr.AppendChild(fileSchmeNmOthr);
                    }
                    else
                    {
                      // For Kanal2 GB with both bank number and account number present, the id is
                      // bank number plus account number. Otherwise it is registration number plus
                      // account number; both forms are tagged BBAN.
                      if (!string.IsNullOrEmpty(node["Modtagerbanknummer"].InnerText) && !string.IsNullOrEmpty(node["Modtagerbankkontonr"].InnerText) &&
                            !string.IsNullOrEmpty(node["Kanal2"].InnerText) && node["Kanal2"].InnerText == "GB")
                      {
                        fileOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagerbanknummer"].InnerText + node["Modtagerbankkontonr"].InnerText));
                      }
                      else
                      {
                        fileOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagerbankregnr"].InnerText + node["Modtagerbankkontonr"].InnerText));
                      }
                      fileId.AppendChild(fileOthr);
                      XmlElement fileSchmeNmOthr = sepaXmlDoc.CreateElement("SchmeNm");
                      fileSchmeNmOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                      fileOthr.AppendChild(fileSchmeNmOthr);
                    }
                  }

                  filCdtrAcct.AppendChild(fileId);
                  fileCdtTrfTxInf.AppendChild(filCdtrAcct);
                }
              }
            }
            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, payNode);
              throw ex;
            }

            try
            {
              // Regulatory reporting is written only with a Kategorikode: optional Ctry from the
              // receiver bank country, the code itself, and optional Inf from Kategoribeskrivelse.
              if (node["Kategorikode"] != null && node["Kategorikode"].InnerText != "")
              {
                XmlElement fileRegulatoryReporting = sepaXmlDoc.CreateElement("RgltryRptg");
                XmlElement fileDtls = sepaXmlDoc.CreateElement("Dtls");

                if (node["Modtagerbanklandekode"].InnerText != "" && node["Modtagerbanklandekode"] != null)
                {
                  fileDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerbanklandekode"].InnerText));
                }

                fileDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Kategorikode"].InnerText));

                if (node["Kategoribeskrivelse"] != null && node["Kategoribeskrivelse"].InnerText != "")
                {
                  fileDtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", node["Kategoribeskrivelse"].InnerText));
                }
                fileRegulatoryReporting.AppendChild(fileDtls);
                fileCdtTrfTxInf.AppendChild(fileRegulatoryReporting);
              }

              // A non-empty Modtagerreference becomes a proprietary purpose on the transaction.
              if (node["Modtagerreference"].InnerText != "")
              {
                XmlElement filePurp = sepaXmlDoc.CreateElement("Purp");
                filePurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", node["Modtagerreference"].InnerText));
                fileCdtTrfTxInf.AppendChild(filePurp);
              }

              XmlElement fileRmtInf = sepaXmlDoc.CreateElement("RmtInf");
              // Every payment must have an Advisering child; its Tekst children are the advice
              // lines that become unstructured remittance text.
              XmlNodeList advisoryLines = node["Advisering"].SelectNodes("Tekst");
              if (advisoryLines.Count > 0)
              {
                string str = node["Kanal2"].InnerText;
                // For Kanal2 ING or EST, lines are padded to 35 characters and packed four to one
                // Ustrd of 140 characters. An empty line becomes "." except when it is the last
                // line, which adds nothing. PadRight never shortens, so a line over 35 characters
                // lengthens its chunk.
                if (str == "ING" || str == "EST")
                {
                  string tempStr = "";
                  int j = 1;
                  foreach (XmlNode ustrdNode in advisoryLines)
                  {
                    if (!string.IsNullOrEmpty(ustrdNode.InnerText))
                    {
                      string temp = ustrdNode.InnerText;
                      tempStr += temp.PadRight(35, ' ');
                    }
                    else if (string.IsNullOrEmpty(ustrdNode.InnerText) && j < advisoryLines.Count)
                    {
                      string temp = ".";
                      tempStr += temp.PadRight(35, ' ');
                    }

                    if ((j % 4) == 0)
                    {
                      fileRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", tempStr));
                      tempStr = "";
                    }
                    j++;
                  }

                  // A partial last chunk is filled with "." segments up to four. With five lines,
                  // for example, the first four form one Ustrd; the fifth leaves j at 6, and three
                  // "." segments raise j to 9, giving a second 140-character Ustrd.
                  if (tempStr != "")
                  {
                    while (((j - 1) % 4) != 0)
                    {
                      string temp = ".";
                      tempStr += temp.PadRight(35, ' ');
                      j++;
                    }
                    fileRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", tempStr));
                  }
                }
                else if (node["Kanal"].InnerText == "PGNR")
                {
                  // For Kanal PGNR each line with anything besides spaces becomes one Ustrd,
                  // unpadded and unchanged.
                  foreach (XmlNode ustrdNode in advisoryLines)
                  {
                    if (ustrdNode.InnerText.Replace(" ", "") != "")
                    {
                      fileRmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", ustrdNode.InnerText));
                    }
                  }
                }
                else
                {
                  // All other channels hand line building to CommonTools.BuildAdviceLines, which
                  // appends into fileRmtInf through the ref parameters.
                  CommonTools.BuildAdviceLines(20, 140, "Ustrd", advisoryLines, ref fileRmtInf, ref sepaXmlDoc);
                }
              }

              // Euro payments and Kanal2 SCOR add a structured creditor reference of type SCOR;
              // Issr ISO is added only when Debitoridentifikation is longer than two characters
              // and starts with "RF".
              if (euroPayment || node["Kanal2"].InnerText == "SCOR")
              {
                XmlElement fileStrd = sepaXmlDoc.CreateElement("Strd");
                XmlElement fileCdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");
                XmlElement fileTp = sepaXmlDoc.CreateElement("Tp");
                XmlElement fileCdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                fileCdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                fileTp.AppendChild(fileCdOrPrtry);

                if (node["Debitoridentifikation"].InnerText.Length > 2 && node["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                {
                  fileTp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                }

                fileCdtrRefInf.AppendChild(fileTp);
                fileCdtrRefInf.AppendChild(fileTp);

                // SCOR copies Debitoridentifikation as is, while euro payments prefix it with
                // Kanal and a slash, e.g. Kanal "71" and "123456789" give "71/123456789".
                if (node["Kanal2"].InnerText == "SCOR")
                {
                  fileCdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", node["Debitoridentifikation"].InnerText));
                }
                else {
                  fileCdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", node["Kanal"].InnerText + "/" + node["Debitoridentifikation"].InnerText));
                }

                fileStrd.AppendChild(fileCdtrRefInf);
                fileRmtInf.AppendChild(fileStrd);
              }
              // RmtInf is attached only when advice lines or a structured reference were added.
              if (fileRmtInf.HasChildNodes)
              {
                fileCdtTrfTxInf.AppendChild(fileRmtInf);
              }

              // Each payment's PmtInf goes into the single CstmrCdtTrfInitn. Appending that
              // element to the Document again on later payments only moves it back to the same
              // place, so the Document keeps one child.
              filePmtInf.AppendChild(fileCdtTrfTxInf);
              fileCstmrCdtTrfInitn.AppendChild(filePmtInf);
              sepaDocument.AppendChild(fileCstmrCdtTrfInitn);
            }
            catch (Exception ex)
            {
              CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, payNode);
              throw ex;
            }

            paymentDtTo = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // One log row per payment, timed from the start of its PmtInf to this point; the
            // timestamps are cleared for the next payment.
            transactionLog = DBConnection.GenerateColumnValuesForTransactionLog(
              transactionLog, headerNodeMsgId, EnumTransactionType.Main(TransactionType.Payment), usedChannel, paymentDtFrom, paymentDtTo, payNode);
            paymentDtTo = "";
            paymentDtFrom = "";
          }

          // Read back, so every element is in the pain.001.001.03 namespace the root declares.
          sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

          // The collected log is executed only after every payment converted and the document was
          // reloaded, so a failure anywhere leaves nothing written through this call.
          DBConnection.ExecuteTransactionFromString(transactionLog);
        }
        catch (Exception)
        {
          // A bare throw rethrows with the original stack trace.
          throw;
        }
      }
      // Also reached when there are no Betaling elements, in which case sepaXmlDoc keeps whatever
      // the caller passed.
      return true;
    }

    /// <summary>
    /// Replaces the content of resultXml with a fixed result/version element carrying the
    /// converter's identification text, and returns true.
    /// </summary>
    public bool Version(ref XmlDocument resultXml)
    {
      resultXml.LoadXml("<result><version>Dalrodex Danske Bank ISO20022 Converter 2.00.05 (DBISO20022)</version></result>");

      return true;
    }
  }
}
