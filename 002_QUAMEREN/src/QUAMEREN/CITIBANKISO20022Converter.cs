/*
 * Converts an ISO 20022 camt.053.001.02 account statement into a flat result XML, and an internal
 * payment XML into an ISO 20022 pain.001.001.03 credit transfer document. ConvertAccountStatement
 * walks each Stmt and its Ntry entries and writes one Kontoudtog per statement, with child
 * elements in a fixed order, many of them left empty. ConvertPayment builds a group header from
 * the input's GrpHdr and first Betaling, then one PmtInf whose header comes from the first
 * Betaling and which gets one CdtTrfTxInf per Betaling. Transaction-log values are gathered
 * through DBConnection during the build and run in a single call only after the whole document is
 * complete. Each section reports a failure through a CustomExceptionHandler method and then
 * rethrows.
 */
using System;
using Microsoft.VisualBasic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel.Composition;


namespace QUAMEREN
{
    /// <summary>
    /// Registers the class with MEF as an IXmlConverter export carrying Channel, Description and
    /// Bank metadata; Description and Bank are empty strings.
    /// </summary>
    [Export(typeof(IXmlConverter)), ExportMetadata("Channel", "CITI-BANK"), ExportMetadata("Description", ""), ExportMetadata("Bank", "")]
	public class CITIBANKISO20022Converter : IXmlConverter
	{
		/// <summary>
		/// Fills resultXml from accXml and returns true whenever it returns; any missing mandatory
		/// source node surfaces as an exception instead of a false result.
		/// </summary>
		public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
		{
			// Only camt.053.001.02 is accepted: a root in any other namespace, such as
			// camt.053.001.08, throws before resultXml is touched.
			if (!(accXml.DocumentElement.NamespaceURI == "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")) {
				throw new Exception(string.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));
			}

			//declare and initialize the namespace manager
			var acXmlNsmgr = new XmlNamespaceManager(accXml.NameTable);
			// XPath 1.0 cannot match default-namespace elements by bare name, so every query below
			// uses the "x" prefix bound to the camt namespace.
			acXmlNsmgr.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");

			// Replaces whatever resultXml held with an empty result root, so resultXml must be a
			// non-null document on entry.
			resultXml.LoadXml("<result></result>");

			// Passing this as the namespace URI to CreateNode puts every output element in no
			// namespace.
			string empty = "";
			//Create the root node where all others will be appended within the "result" node e.g.:  <result><Kontoudtog></Kontoudtog></result>
			XmlNode parentNode;
			// Reused for each element just before it is appended; parentNode stays on the current
			// Kontoudtog while its children are added.
			XmlNode nodeToadd;

			//Get message id
			XmlNode messageIdNode = accXml.SelectSingleNode(".//x:MsgId", acXmlNsmgr);
			// Stays empty when the source has no MsgId, and that empty value is then written to
			// every statement's MessageId.
			string messageId = string.Empty;

			// The search is document-wide, so the first MsgId found (normally the group header's)
			// is shared by all statements.
			if (messageIdNode != null) {
				messageId = messageIdNode.InnerText;
			}

			//Get each "Stmt" node and execute below action
			foreach (XmlNode Stmt in accXml.GetElementsByTagName("Stmt")) {
				//Build/create header tag along with subordinate tags
				parentNode = resultXml.DocumentElement;
				// Each Stmt gets its own Kontoudtog under the result root, and parentNode is moved
				// onto it so the following fields nest inside it.
				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", empty);
				parentNode.AppendChild(nodeToadd);
				parentNode = nodeToadd;

				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "ID", empty);
				// Optional source fields are tested for null before reading InnerText, so a
				// missing Id leaves an empty ID element rather than failing.
				if (Stmt.SelectSingleNode("x:Id", acXmlNsmgr) != null) {
					nodeToadd.InnerText = Stmt.SelectSingleNode("x:Id", acXmlNsmgr).InnerText;
				}
				parentNode.AppendChild(nodeToadd);

				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", empty);
				// CreDtTm is treated as mandatory: if it is absent, SelectSingleNode returns null
				// and reading InnerText throws a NullReferenceException.
				nodeToadd.InnerText = CommonTools.FormatAccDate(Stmt.SelectSingleNode("x:CreDtTm", acXmlNsmgr).InnerText);
				parentNode.AppendChild(nodeToadd);

				// Regnummer is always emitted empty, which keeps the output element sequence
				// fixed.
				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", empty);
				parentNode.AppendChild(nodeToadd);

				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", empty);
				// Kontonummer is taken only from an IBAN account id; accounts identified some
				// other way leave it empty.
				if (Stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", acXmlNsmgr) != null) {
					nodeToadd.InnerText = Stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", acXmlNsmgr).InnerText;
				}
				parentNode.AppendChild(nodeToadd);

				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", empty);
				if (Stmt.SelectSingleNode("x:Acct/x:Ccy", acXmlNsmgr) != null) {
					nodeToadd.InnerText = Stmt.SelectSingleNode("x:Acct/x:Ccy", acXmlNsmgr).InnerText;
				}
				parentNode.AppendChild(nodeToadd);

				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", empty);
				// The balance type is a constant rather than read from the source.
				nodeToadd.InnerText = "CLBD";
				parentNode.AppendChild(nodeToadd);

				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", empty);
				// The balance with code OPBD is located; amount is signed by its indicator and its
				// decimal point swapped for a comma, e.g. CRDT with 1234.50 gives "+1234,50".
				if (Stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", acXmlNsmgr) != null) {
					if (Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", acXmlNsmgr).SelectSingleNode("x:CdtDbtInd", acXmlNsmgr).InnerText == "CRDT") {
						nodeToadd.InnerText = "+" + Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", acXmlNsmgr).SelectSingleNode("x:Amt", acXmlNsmgr).InnerText.Replace('.', ',');
					} else {
						nodeToadd.InnerText = "-" + Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", acXmlNsmgr).SelectSingleNode("x:Amt", acXmlNsmgr).InnerText.Replace('.', ',');
					}
				}
				parentNode.AppendChild(nodeToadd);

				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", empty);
				// Same signing rule as Startsaldo, applied to the CLBD balance; e.g. DBIT with
				// 99.00 gives "-99,00".
				if (Stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", acXmlNsmgr) != null) {
					if (Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", acXmlNsmgr).SelectSingleNode("x:CdtDbtInd", acXmlNsmgr).InnerText == "CRDT") {
						nodeToadd.InnerText = "+" + Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", acXmlNsmgr).SelectSingleNode("x:Amt", acXmlNsmgr).InnerText.Replace('.', ',');
					} else {
						nodeToadd.InnerText = "-" + Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", acXmlNsmgr).SelectSingleNode("x:Amt", acXmlNsmgr).InnerText.Replace('.', ',');
					}
				}
				parentNode.AppendChild(nodeToadd);

				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", empty);
				// A statement without a CLBD balance makes this chained lookup throw, even though
				// Slutsaldo above tolerates its absence.
				nodeToadd.InnerText = Stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", acXmlNsmgr).SelectSingleNode("x:CdtDbtInd", acXmlNsmgr).InnerText;
				parentNode.AppendChild(nodeToadd);


				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "MessageId", empty);
				// Every Kontoudtog repeats the single message id read before the loop.
				nodeToadd.InnerText = messageId;
				parentNode.AppendChild(nodeToadd);

				nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", empty);
				// Acct is required here: if it is missing, the next SelectSingleNode is called on
				// null and throws.
				XmlNode headerIBAN = Stmt.SelectSingleNode("x:Acct",acXmlNsmgr);
				
				//Try to fetch the HeaderIBAN from "OtherID" then fetch from "IBAN" node if empty
				headerIBAN = headerIBAN.SelectSingleNode("x:Id/x:Othr/x:Id", acXmlNsmgr);
				
				// The Othr/Id value wins when present; the IBAN is only a fallback, and the
				// element stays empty if neither exists.
				if (headerIBAN != null) {
          nodeToadd.InnerText = headerIBAN.InnerText;
				} else {
          headerIBAN = Stmt.SelectSingleNode("x:Acct", acXmlNsmgr);
          headerIBAN = headerIBAN.SelectSingleNode("x:Id/x:IBAN", acXmlNsmgr);

          if (headerIBAN != null) {
            nodeToadd.InnerText = headerIBAN.InnerText;
          }
        }

				parentNode.AppendChild(nodeToadd);

				//Build/create "Posteringer" tag along with subordinate tags
				foreach (XmlNode Ntry in Stmt.SelectNodes("x:Ntry", acXmlNsmgr)) {
					// Each Ntry becomes a Postering under the current Kontoudtog, after all header
					// fields, so entries always follow the header in output order.
					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Postering", empty);
					parentNode.AppendChild(nodeToadd);

					XmlNode postering = nodeToadd;

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", empty);
					postering.AppendChild(nodeToadd);
					// Concatenates domain, family and sub-family codes with no separator, e.g.
					// PMNT, RCDT and ESCT give "PMNTRCDTESCT"; missing parts are simply skipped.
					string tmpTransactionType = "";
					if (Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", acXmlNsmgr) != null) {
						tmpTransactionType += Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", acXmlNsmgr).InnerText;
					}

					if (Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", acXmlNsmgr) != null) {
						tmpTransactionType += Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", acXmlNsmgr).InnerText;
					}

					if (Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", acXmlNsmgr) != null) {
						tmpTransactionType += Ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", acXmlNsmgr).InnerText;
					}
					// The text is set after the element was already appended; that is harmless
					// because the node is the same object.
					nodeToadd.InnerText =  tmpTransactionType;
					
					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", empty);
					// BookgDt/Dt is mandatory; an entry without it throws a
					// NullReferenceException.
					nodeToadd.InnerText = CommonTools.FormatAccDate(Ntry.SelectSingleNode("x:BookgDt/x:Dt", acXmlNsmgr).InnerText);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", empty);
					if (Ntry.SelectSingleNode("x:ValDt/x:Dt", acXmlNsmgr) != null)
					{
						// The value date is optional; without it Rentedato is emitted empty.
						nodeToadd.InnerText = CommonTools.FormatAccDate(Ntry.SelectSingleNode("x:ValDt/x:Dt", acXmlNsmgr).InnerText);
					}
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", empty);
					// The currency comes from the Ccy attribute of the entry's Amt; a missing Amt
					// or attribute throws.
					nodeToadd.InnerText = Ntry.SelectSingleNode("x:Amt", acXmlNsmgr).Attributes.GetNamedItem("Ccy").InnerText;
					postering.AppendChild(nodeToadd);

					// Valutakurs is emitted empty as a positional placeholder; the same holds for
					// the other elements appended without text below.
					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Belob", empty);
					// Entry amounts follow the balance rule: only CRDT yields "+", and '.' becomes
					// ',', so DBIT 10.5 becomes "-10,5".
					if (Ntry.SelectSingleNode("x:CdtDbtInd", acXmlNsmgr).InnerText == "CRDT") {
						nodeToadd.InnerText = "+" + Ntry.SelectSingleNode("x:Amt", acXmlNsmgr).InnerText.Replace('.', ',');
					} else {
						nodeToadd.InnerText = "-" + Ntry.SelectSingleNode("x:Amt", acXmlNsmgr).InnerText.Replace('.', ',');
					}
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", empty);
					// Posteringstekst takes the proprietary bank transaction code, not free text
					// from the entry.
					if (Ntry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", acXmlNsmgr) != null) {
						nodeToadd.InnerText = Ntry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", acXmlNsmgr).InnerText;
					}
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", empty);
					// Only the first TxDtls is read, because SelectSingleNode returns the first
					// match.
					if (Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", acXmlNsmgr) != null) {
						nodeToadd.InnerText = Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", acXmlNsmgr).InnerText;
					}
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", empty);
					// Bankreference is filled from AddtlInfInd/MsgNmId when present.
					if (Ntry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", acXmlNsmgr) != null) {
						nodeToadd.InnerText = Ntry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", acXmlNsmgr).InnerText;
					}
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Saldo", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "IBAN", empty);
					// Only the creditor account IBAN of the first transaction detail is used;
					// debtor accounts are not consulted.
					if (Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", acXmlNsmgr) != null) {
						nodeToadd.InnerText = Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", acXmlNsmgr).InnerText;
					}
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", empty);
					// Debitorident comes from the structured creditor reference of the first
					// transaction detail.
					if (Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", acXmlNsmgr) != null) {
						nodeToadd.InnerText = Ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", acXmlNsmgr).InnerText;
					}
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", empty);
					postering.AppendChild(nodeToadd);

					nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Advisering", empty);
					postering.AppendChild(nodeToadd);

					// Advisering is always appended, so an entry with no Ustrd yields an empty
					// Advisering.
					XmlNode advisering = nodeToadd;
					// Each unstructured remittance line becomes its own Tekst in source order,
					// e.g. two Ustrd lines give two Tekst children.
					foreach (XmlNode ustrd in Ntry.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", acXmlNsmgr)) {
						nodeToadd = resultXml.CreateNode(XmlNodeType.Element, "Tekst", empty);
						nodeToadd.InnerText = ustrd.InnerText;
						advisering.AppendChild(nodeToadd);
					}
				}
			}
			// Reaching here means every Stmt was converted; zero Stmt elements still returns true
			// with an empty result root.
			return true;
		}

		/// <summary>
		/// Builds sepaXmlDoc from paymentXml, writes the transaction log, and returns true whenever
		/// it returns; batch is not read in this method.
		/// </summary>
		public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
		{
			// Indexers such as ["GrpHdr"] and ["Betaling"] on this root return the first direct
			// child element of that name, or null.
			XmlNode pain001WS1XML = paymentXml.DocumentElement;

			//Create the root node where all others will be appended within. e.g.<Document><CstmrCdtTrfInitn>...</CstmrCdtTrfInitn></Document>
			XmlNodeList nodesPaymentBatch = paymentXml.GetElementsByTagName("Betaling");
			string sqlInsert = "";
			// With no Betaling element anywhere, sepaXmlDoc is left as passed in, nothing is
			// logged, and the method still returns true.
			if (nodesPaymentBatch.Count > 0) {
				sepaXmlDoc = new XmlDocument();
				// The third argument sets the standalone attribute; an empty string leaves it out
				// of the declaration.
				sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
				//this is to allow blank space with in the data
				sepaXmlDoc.PreserveWhitespace = true;
				// The namespace is set only as attribute text here, so elements created below
				// carry no namespace until the reload near the end.
				XmlElement DocumentNode = sepaXmlDoc.CreateElement("Document");
				DocumentNode.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
				DocumentNode.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
				sepaXmlDoc.AppendChild(DocumentNode);

				string paymentEntryDate = "";
				// Stays false until the first Betaling finishes, so PmtInf header elements are
				// built from the first payment only.
				bool elementPaymentInfoWasAdded = false;
				// A missing GrpHdr throws here, outside any section handler; an empty or absent
				// MsgId falls back to a fixed text used only for log rows.
				string mainMessageId = pain001WS1XML["GrpHdr"]["MsgId"] != null && pain001WS1XML["GrpHdr"]["MsgId"].InnerText != "" ? pain001WS1XML["GrpHdr"]["MsgId"].InnerText : "No message id available";

				// The initiation element is filled during the build but attached to the root only
				// after all payments have been processed.
				XmlElement DocumentElement1 = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
				try {
					string transactionEntryDate;
					XmlElement GrpHdr;

					string now_2;
					XmlElement Authstn;


					XmlElement InitgPty;

					XmlElement PmtInf;
					try {
						// Timestamp for the header log row, in millisecond-resolution text such as
						// "yyyy-MM-dd HH:mm:ss.fff".
						now_2 = DateAndTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
						GrpHdr = sepaXmlDoc.CreateElement("GrpHdr");
						// The input MsgId is used when non-empty; otherwise CommonTools.GetMsgid
						// supplies one for the document, while log rows still use mainMessageId.
						if (pain001WS1XML["GrpHdr"]["MsgId"] != null && pain001WS1XML["GrpHdr"]["MsgId"].InnerText != "") {
							GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", pain001WS1XML["GrpHdr"]["MsgId"].InnerText));
						} else {
							GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
						}
						GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

						// Authstn is driven by the first Betaling's Statusniveau; that Betaling
						// must exist as a direct child of the root, or this line throws.
						if (pain001WS1XML["Betaling"]["Statusniveau"] != null && pain001WS1XML["Betaling"]["Statusniveau"].InnerText != "") {
							Authstn = sepaXmlDoc.CreateElement("Authstn");
							Authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", pain001WS1XML["Betaling"]["Statusniveau"].InnerText));
							GrpHdr.AppendChild(Authstn);
						}


						// NbOfTxs counts every Betaling found anywhere in the input, e.g. three
						// Betaling elements give "3".
						GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", nodesPaymentBatch.Count.ToString()));

						// The control sum is passed through CommonTools.GetAmount before output
						// and is omitted when absent or empty.
						if (pain001WS1XML["GrpHdr"]["CtrlSum"] != null && pain001WS1XML["GrpHdr"]["CtrlSum"].InnerText != "") {
							GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", CommonTools.GetAmount(pain001WS1XML["GrpHdr"]["CtrlSum"].InnerText)));
						}

						InitgPty = sepaXmlDoc.CreateElement("InitgPty");
						if (pain001WS1XML["GrpHdr"]["InitgPtyNm"] != null && pain001WS1XML["GrpHdr"]["InitgPtyNm"].InnerText != "") {
							InitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", pain001WS1XML["GrpHdr"]["InitgPtyNm"].InnerText));
						}

						// An organisation id with BICOrBEI from Afsenderbankswift is added only
						// when the first Betaling has Kanal2 "FI" and Betalingsmetode "SEPA".
						if (pain001WS1XML["Betaling"]["Kanal2"] != null && pain001WS1XML["Betaling"]["Kanal2"].InnerText == "FI" && pain001WS1XML["Betaling"]["Betalingsmetode"].InnerText == "SEPA") {
							XmlElement Id = sepaXmlDoc.CreateElement("Id");
							InitgPty.AppendChild(Id);

							XmlElement OrgId = sepaXmlDoc.CreateElement("OrgId");
							Id.AppendChild(OrgId);

							OrgId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BICOrBEI", pain001WS1XML["Betaling"]["Afsenderbankswift"].InnerText));
						}

						// InitgPty is appended even when neither Nm nor Id was added, giving an
						// empty element.
						GrpHdr.AppendChild(InitgPty);

						DocumentElement1.AppendChild(GrpHdr);


						string paymentMethod;

						transactionEntryDate = DateAndTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

						// The payment method read here feeds nothing later in this method; each
						// payment's method is read again inside the loop.
						if (pain001WS1XML["Betaling"]["Betalingsmetode"].InnerText != "" && pain001WS1XML["Betaling"]["Betalingsmetode"] != null) {
							paymentMethod = pain001WS1XML["Betaling"]["Betalingsmetode"].InnerText;
						} else {
							paymentMethod = "";
						}

						// The first log row is the header row, built from the whole input root;
						// payment rows are appended to the same sqlInsert string.
						sqlInsert = DBConnection.GenerateColumnValuesForTransactionLog(sqlInsert, mainMessageId, EnumTransactionType.Main(TransactionType.Header), usedChannel, now_2, transactionEntryDate, pain001WS1XML);

					} catch (Exception exc) {
						// Any group-header failure is reported with the whole input document and
						// then rethrown, ending the conversion.
						CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, exc, paymentXml);
						throw exc;
					}




					// A single PmtInf holds every transaction; it is attached to the document only
					// after the loop completes.
					PmtInf = sepaXmlDoc.CreateElement("PmtInf");
					foreach (XmlNode paymentNode in nodesPaymentBatch) {
						// Betalingsmetode is mandatory in each payment; SelectSingleNode returns
						// null when it is missing and InnerText throws.
						string PmtMtd = paymentNode.SelectSingleNode("Betalingsmetode").InnerText;
						XmlNode paymentBatch = paymentNode;
						// Kanal and Kanal2 default to empty strings, so the Equals checks below
						// never run on null.
						var channel = paymentBatch["Kanal"] != null ? paymentBatch["Kanal"].InnerText : string.Empty;
						var channel2 = paymentBatch["Kanal2"] != null ? paymentBatch["Kanal2"].InnerText : string.Empty;

						//Transaction timestamp.  Recorded at the start of each transaction so that it can later be used by 
						//the XML comparison procedures
						now_2 = DateAndTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

						// Marks the start of this payment; it becomes the first timestamp of its
						// log row.
						transactionEntryDate = now_2;

						// Declared per payment and set only inside the first-payment block.
						bool isPurposeCode = false;

						XmlElement CdtTrfTxInf;
						// Everything inside this block (PmtInfId through UltmtDbtr) is emitted
						// once, from whichever payment the loop reaches first.
						if (!elementPaymentInfoWasAdded) {
							try {

								// PmtInfId joins UnikRegnskabsKode and TekniskReference, e.g.
								// "ABC" and "0001" give "ABC0001", the same value used as
								// EndToEndId below.
								PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", String.Concat(paymentBatch["UnikRegnskabsKode"].InnerText, paymentBatch["TekniskReference"].InnerText)));

								// Only CHK is passed through; SEPA, TRFI, TRFD and any other
								// method are written as TRF.
								if (PmtMtd != "CHK") {
									PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
								} else {
									PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
								}

								// These Kanal values switch on structured creditor reference
								// handling and suppress BIC and clearing details in CdtrAgt.
								if (channel.Equals("01") || channel.Equals("04") || channel.Equals("15") || channel.Equals("41") || channel.Equals("71") || channel.Equals("73") || channel.Equals("75")) {
									isPurposeCode = true;
								}


								XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");

								// SEPA places batch booking, transaction count and control sum
								// directly in PmtInf and uses the method name itself as the
								// service level code.
								if (PmtMtd == "SEPA") {
									PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "true"));

									PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", nodesPaymentBatch.Count.ToString()));

									if (pain001WS1XML["GrpHdr"]["CtrlSum"] != null && pain001WS1XML["GrpHdr"]["CtrlSum"].InnerText != "") {
										PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", CommonTools.GetAmount(pain001WS1XML["GrpHdr"]["CtrlSum"].InnerText)));
									}

									XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
									SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", PmtMtd));

									PmtTpInf.AppendChild(SvcLvl);
								}

								// For TRFI, Kanal chooses the service level and Kanal2 the country
								// exceptions; e.g. URGP with Kanal2 GB gives SDVA and no local
								// instrument.
								if (PmtMtd == "TRFI") {
									XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
									XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
									XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");

									switch (channel) {
										case "URGP":
											if (channel2.Equals("GB")) {
												SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
											} else {
												SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
												
												// Country codes SE, NO and SG suppress the IN local
												// instrument; any other Kanal2, empty included, gets
												// it.
												if (!channel2.Equals("SE") && !channel2.Equals("NO") && !channel2.Equals("SG")){
												    LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "IN"));
                                                }
											}
											break;
										case "ITC":
											SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));

											// ITC adds both IN and the INTC category purpose
											// except when Kanal2 is SE.
											if (!channel2.Equals("SE")){
												LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "IN"));
                                                CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                                            }
											break;

										// Any other Kanal, empty included, gets NURG.
										default:
											SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
											if (!channel2.Equals("SE") && !channel2.Equals("NO") && !channel2.Equals("SG")) {
												LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "IN"));
                                            }
											break;
									}

									PmtTpInf.AppendChild(SvcLvl);
									// Empty LclInstrm and CtgyPurp containers are dropped so the
									// output never carries childless elements for them.
									if (LclInstrm.HasChildNodes) {
										PmtTpInf.AppendChild(LclInstrm);
                                    }
									if (CtgyPurp.HasChildNodes) {
										PmtTpInf.AppendChild(CtgyPurp);
                                    }
								}
								// For TRFD the local instrument carries the payment's
								// Bankaftalenummer, which must exist or the section handler is
								// invoked.
								if (PmtMtd == "TRFD") {
									XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
									XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
									XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
									switch (channel) {
										case "71":
											LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", paymentBatch["Bankaftalenummer"].InnerText));
											SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));

											CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                                            break;

										// WLW appends SvcLvl and LclInstrm here; the later
										// AppendChild calls move the same nodes within PmtTpInf,
										// so each still appears once.
										case "WLW":
											PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "true"));
											PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", nodesPaymentBatch.Count.ToString()));

											if (pain001WS1XML["GrpHdr"]["CtrlSum"] != null && pain001WS1XML["GrpHdr"]["CtrlSum"].InnerText != "") {
												PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", CommonTools.GetAmount(pain001WS1XML["GrpHdr"]["CtrlSum"].InnerText)));
											}

											SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                            LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", paymentBatch["Bankaftalenummer"].InnerText));
                                            PmtTpInf.AppendChild(SvcLvl);
											PmtTpInf.AppendChild(LclInstrm);
                                            break;
                                        default:
											LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", paymentBatch["Bankaftalenummer"].InnerText));
											SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                            break;
									}



									// A TRFD payment with empty Kanal falls through to default and
									// also receives SUPP as category purpose.
									if (paymentBatch["Betalingsmetode"].InnerText == "TRFD" && string.IsNullOrEmpty(channel)) {
										CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
									}

									PmtTpInf.AppendChild(SvcLvl);
									if (LclInstrm.HasChildNodes) {
										PmtTpInf.AppendChild(LclInstrm);
                                    }
									if (CtgyPurp.HasChildNodes) {
										PmtTpInf.AppendChild(CtgyPurp);
                                    }
								}

								// PmtTpInf is appended even when no branch filled it, e.g. a CHK
								// payment yields an empty PmtTpInf.
								PmtInf.AppendChild(PmtTpInf);

								// The execution date comes from Betalingsdato via
								// CommonTools.FormatDate and is written once, from the first
								// payment.
								PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(paymentBatch["Betalingsdato"].InnerText)));

							} catch (Exception exc) {
								// Errors are reported with the failing payment node rather than
								// the whole document, then rethrown.
								CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, exc, paymentNode);
								throw exc;
							}

							try {
								// Firmanavn and Afsenderlandekode are mandatory for the first
								// payment; either missing triggers the debtor handler.
								XmlElement Dbtr = sepaXmlDoc.CreateElement("Dbtr");
								Dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentBatch["Firmanavn"].InnerText));

								XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
								PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentBatch["Afsenderlandekode"].InnerText));
								Dbtr.AppendChild(PstlAdr);

								PmtInf.AppendChild(Dbtr);
							} catch (Exception exc) {
								CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, exc, paymentNode);
								throw exc;
							}

							try {
								XmlElement DbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
								XmlElement ID = sepaXmlDoc.CreateElement("Id");

								// Non-SEPA debtor accounts use Othr/Id, taking the account number
								// instead of the IBAN field when Kanal2 is SG.
								if (paymentBatch["Betalingsmetode"].InnerText != "SEPA") {
									XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
									if (!channel2.Equals("SG")) {
										Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentBatch["Afsenderbankiban"].InnerText));
									} else {
										Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentBatch["Afsenderbankkontonr"].InnerText));
									}
									ID.AppendChild(Othr);
								} else if (paymentBatch["Betalingsmetode"].InnerText == "SEPA") {
									ID.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentBatch["Afsenderbankiban"].InnerText));
								}

								DbtrAcct.AppendChild(ID);

								// The debtor account currency is read from Afsenderbankvaluta for
								// the first payment.
								DbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", paymentBatch["Afsenderbankvaluta"].InnerText));

								PmtInf.AppendChild(DbtrAcct);
							} catch (Exception exc) {
								CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, exc, paymentNode);
								throw exc;
							}

							try {
								XmlElement DbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
								XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

								// The debtor agent is identified only by the sender bank BIC.
								FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentBatch["Afsenderbankswift"].InnerText));

								DbtrAgt.AppendChild(FinInstnId);

								PmtInf.AppendChild(DbtrAgt);
							} catch (Exception exc) {
								CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, exc, paymentNode);
								throw exc;
							}

							try {
								// Both Afsender elements must exist for UltmtDbtr to be considered
								// at all.
								if (paymentBatch["Afsender1"] != null && paymentBatch["Afsender2"] != null) {
									XmlElement ultmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");

									// Non-empty names are joined with a space, e.g. "Alpha" and
									// "Beta" give "Alpha Beta"; one non-empty name is used alone,
									// and none means no UltmtDbtr.
									if (!string.IsNullOrEmpty(paymentBatch["Afsender1"].InnerText) && !string.IsNullOrEmpty(paymentBatch["Afsender2"].InnerText)) {
										ultmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentBatch["Afsender1"].InnerText + " " + paymentBatch["Afsender2"].InnerText));
									} else if (!string.IsNullOrEmpty(paymentBatch["Afsender1"].InnerText) && string.IsNullOrEmpty(paymentBatch["Afsender2"].InnerText)) {
										ultmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentBatch["Afsender1"].InnerText));
									} else if (string.IsNullOrEmpty(paymentBatch["Afsender1"].InnerText) && !string.IsNullOrEmpty(paymentBatch["Afsender2"].InnerText)) {
										ultmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentBatch["Afsender2"].InnerText));
									}

									if (ultmtDbtr.HasChildNodes) {
										PmtInf.AppendChild(ultmtDbtr);
                                    }

                                }
							} catch (Exception exc) {
								CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, exc, paymentNode);
								throw exc;
							}
						}


						// A fresh transaction element is built for every payment, including the
						// first.
						CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");

						try {
							// ChrgBr is taken from the first payment only; its placement after
							// UltmtDbtr and before any CdtTrfTxInf follows from append order.
							if (paymentBatch["Omkostningskode1"].InnerText != "" && !elementPaymentInfoWasAdded) {
								PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", paymentBatch["Omkostningskode1"].InnerText));

							}

							XmlElement PmtId = sepaXmlDoc.CreateElement("PmtId");
							// InstrId is written only for a non-empty Afsenderreference;
							// EndToEndId is always written.
							if (paymentBatch["Afsenderreference"].InnerText != "") {
								PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", paymentBatch["Afsenderreference"].InnerText));
							}
							PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", String.Concat(paymentBatch["UnikRegnskabsKode"].InnerText, paymentBatch["TekniskReference"].InnerText)));
							CdtTrfTxInf.AppendChild(PmtId);

							XmlElement Amt = sepaXmlDoc.CreateElement("Amt");
							// An empty Modvaerdivalutakode gives InstdAmt in Valutakode; otherwise
							// EqvtAmt holds the amount and CcyOfTrf names the transfer currency.
							if (paymentBatch["Modvaerdivalutakode"].InnerText == "") {
								XmlElement InstdAmt = sepaXmlDoc.CreateElement("InstdAmt");
								// The amount text goes through CommonTools.GetAmount before it is
								// written.
								InstdAmt.InnerText = CommonTools.GetAmount(paymentBatch["Belob"].InnerText);
								InstdAmt.SetAttribute("Ccy", paymentBatch["Valutakode"].InnerText);

								Amt.AppendChild(InstdAmt);
								CdtTrfTxInf.AppendChild(Amt);

							} else {
								XmlElement EqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");

								XmlElement Amt2 = sepaXmlDoc.CreateElement("Amt");
								Amt2.InnerText = CommonTools.GetAmount(paymentBatch["Belob"].InnerText);
								Amt2.SetAttribute("Ccy", paymentBatch["Valutakode"].InnerText);

								EqvtAmt.AppendChild(Amt2);
								EqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", paymentBatch["Modvaerdivalutakode"].InnerText));

								Amt.AppendChild(EqvtAmt);
								CdtTrfTxInf.AppendChild(Amt);
							}

							// Cheques get ChqTp BCHQ; except for Kanal CASH, Kanal becomes the
							// delivery method code and a non-empty Kanal2 the forms code.
							if (PmtMtd == "CHK") {
								XmlElement ChqInstr = sepaXmlDoc.CreateElement("ChqInstr");
								ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));

								if (!channel.Equals("CASH")) {
									XmlElement DlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
									DlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", channel));
									ChqInstr.AppendChild(DlvryMtd);
									if (!string.IsNullOrEmpty(channel2)) {
										ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", channel2));
									}
									// A print location from Afsenderbankregnr is added only for
									// PUDB cheques whose sender bank country is DK.
									if (channel.Equals("PUDB") && paymentBatch["Afsenderbanklandekode"].InnerText == "DK") {
										ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", paymentBatch["Afsenderbankregnr"].InnerText));
									}
								}

								CdtTrfTxInf.AppendChild(ChqInstr);
							}
						} catch (Exception exc) {
							CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, exc, paymentNode);
							throw exc;
						}
						try {
							// Kanal 71 payments never get a creditor agent.
							if (!channel.Equals("71")) {
								XmlElement CdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
								XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

								// BANK uses Kreditornummer as the clearing member id; its PstlAdr
								// always gets Ctry SE, so the HasChildNodes test here always
								// passes.
								if (channel.Equals("BANK")) {
									XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
									ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", paymentBatch["Kreditornummer"].InnerText));
									FinInstnId.AppendChild(ClrSysMmbId);
									XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
									PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", "SE"));
									if (PstlAdr.HasChildNodes) {
										FinInstnId.AppendChild(PstlAdr);
									}
								} else if (PmtMtd != "CHK" & !channel.Equals("BOCR") & !channel.Equals("POCR")) {

									// Payments flagged by isPurposeCode skip BIC and clearing
									// system details and can receive at most the bank country.
									if (!isPurposeCode) {
										if (paymentBatch["Modtagerbankswift"].InnerText != "") {
											FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", paymentBatch["Modtagerbankswift"].InnerText));
										}

										// A clearing member id is added only when
										// Modtagerbanknummer has text, with Modtagerbankkode as
										// its clearing system code.
										if (paymentBatch["Modtagerbanknummer"] != null && paymentBatch["Modtagerbanknummer"].InnerText != "") {
											XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
											XmlElement ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");

											ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentBatch["Modtagerbankkode"].InnerText));
											ClrSysMmbId.AppendChild(ClrSysId);

											ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", paymentBatch["Modtagerbanknummer"].InnerText));
											FinInstnId.AppendChild(ClrSysMmbId);
										}
									}

									// The receiving bank country is written unless the method is
									// TRFD, with isPurposeCode and Kanal2 GB as exceptions that
									// still include it.
									if (PmtMtd != "TRFD" | isPurposeCode | channel2.Equals("GB")) {
										XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
										if (paymentBatch["Modtagerbanklandekode"].InnerText != "" && paymentBatch["Modtagerbanklandekode"].InnerText != null) {
											PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentBatch["Modtagerbanklandekode"].InnerText));
										}
										if (PstlAdr.HasChildNodes) {
											FinInstnId.AppendChild(PstlAdr);
										}
									}
								}
								// An agent without any identifying data is omitted entirely rather
								// than emitted empty.
								if (FinInstnId.HasChildNodes) {
									CdtrAgt.AppendChild(FinInstnId);
                                }
								if (CdtrAgt.HasChildNodes) {
									CdtTrfTxInf.AppendChild(CdtrAgt);
                                }

							}
						} catch (Exception exc) {
							// Failures in this section go to ExceptionHandlerCreditorAgnet and are
							// rethrown.
							CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, exc, paymentNode);
							throw exc;
						}

						try {
							XmlElement Cdtr = sepaXmlDoc.CreateElement("Cdtr");
							// Modtagernavn is mandatory for every payment; a missing element
							// throws inside this section.
							Cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", paymentBatch["Modtagernavn"].InnerText));
							XmlElement ID = sepaXmlDoc.CreateElement("Id");
							XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");

							switch (PmtMtd) {
								case "TRFD":
									if (channel.Equals("SUPP") && channel2.Equals("NKC") || channel2.Equals("NKV")) {
										//if True, creditoraddress is printed on the payment
										XmlElement Privt = sepaXmlDoc.CreateElement("PrvtId");
										XmlElement OrgIdpartyponse = sepaXmlDoc.CreateElement("OrgId");
										XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
										XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");

										XmlElement Addrtype = CommonTools.CreateNode(sepaXmlDoc, "AdrTp", "ADDR");
										XmlElement AdrLine1 = CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtageradresse"].InnerText);
										XmlElement AdrLine2 = CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtagerpostnr"].InnerText + " " + paymentBatch["Modtagerby"].InnerText);
										XmlElement AdrLine3 = CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtagerlandekode"].InnerText);
										PstlAdr.AppendChild(Addrtype);
										PstlAdr.AppendChild(AdrLine1);
										PstlAdr.AppendChild(AdrLine2);
										PstlAdr.AppendChild(AdrLine3);

										if (channel2.Equals("NKC")) {
											ID.AppendChild(Privt);
											Privt.AppendChild(Othr);
											Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentBatch["CPRnr"].InnerText));
											Othr.AppendChild(SchmeNm);
											SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SOSE"));
										} else if (channel2.Equals("NKV")) {
											ID.AppendChild(OrgIdpartyponse);
											OrgIdpartyponse.AppendChild(Othr);
											Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentBatch["Modtagernummer"].InnerText));
											Othr.AppendChild(SchmeNm);
											SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "TXID"));
										}
									} else {
										// For Kanal2 NO, three address lines are always written; a
										// missing second address line becomes ".", and line three
										// joins postal code, country code and town, e.g. "0150 NO
										// Oslo".
										if (channel2.Equals("NO")) {
											XmlElement Addrtype = CommonTools.CreateNode(sepaXmlDoc, "AdrTp", "ADDR");
											XmlElement AdrLine1 = CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtageradresse"].InnerText);
											XmlElement AdrLine2;
											if (paymentBatch["Modtageradresse2"] == null || paymentBatch["Modtageradresse2"].InnerText == "") {
												AdrLine2 = CommonTools.CreateNode(sepaXmlDoc, "AdrLine", ".");
											} else {
												AdrLine2 = CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtageradresse2"].InnerText);
											}
											XmlElement AdrLine3 = CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtagerpostnr"].InnerText + " " + paymentBatch["Modtagerlandekode"].InnerText + "   " + paymentBatch["Modtagerby"].InnerText);
											PstlAdr.AppendChild(Addrtype);
											PstlAdr.AppendChild(AdrLine1);
											PstlAdr.AppendChild(AdrLine2);
											PstlAdr.AppendChild(AdrLine3);
										} else {
											//'Normal Element (all other cases):
											if (paymentBatch["Modtageradresse"] != null && !string.IsNullOrEmpty(paymentBatch["Modtageradresse"].InnerText)) {
												XmlElement Addrtype = CommonTools.CreateNode(sepaXmlDoc, "AdrTp", "ADDR");
												XmlElement AdrLine1 = CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtageradresse"].InnerText);
												XmlElement AdrLine2 = CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtagerpostnr"].InnerText + " " + paymentBatch["Modtagerby"].InnerText);
												XmlElement AdrLine3 = CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtagerlandekode"].InnerText);
												PstlAdr.AppendChild(Addrtype);
												PstlAdr.AppendChild(AdrLine1);
												PstlAdr.AppendChild(AdrLine2);
												PstlAdr.AppendChild(AdrLine3);
											}
										}
									}
									break;

								case "TRFI":
									// Each address line is right-padded to 35 characters before
									// joining, so "Main St 1" plus a second line starts that
									// second line at position 36.
									string transactionInfoAddress = "";
									if (paymentBatch["Modtageradresse"] != null && paymentBatch["Modtageradresse"].InnerText != "") {
										transactionInfoAddress = paymentBatch["Modtageradresse"].InnerText.PadRight(35, ' ');
									}
									if (paymentBatch["Modtageradresse2"] != null && paymentBatch["Modtageradresse2"].InnerText != "") {
										transactionInfoAddress += paymentBatch["Modtageradresse2"].InnerText.PadRight(35, ' ');
									}
									if (transactionInfoAddress != "") {
										PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "StrtNm", transactionInfoAddress));
									}

									if (paymentBatch["Modtagerpostnr"] != null && paymentBatch["Modtagerpostnr"].InnerText != "") {
										PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", paymentBatch["Modtagerpostnr"].InnerText));
									}
									if (paymentBatch["Modtagerby"] != null && paymentBatch["Modtagerby"].InnerText != "") {
										PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", paymentBatch["Modtagerby"].InnerText));
									}
									if (paymentBatch["Modtagerlandekode"] != null && paymentBatch["Modtagerlandekode"].InnerText != "") {
										PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentBatch["Modtagerlandekode"].InnerText));
									}
									break;

								// SEPA, CHK and other methods write country first, then each
								// non-empty address part as its own AdrLine.
								default:
									//'Normal Element (all other cases):
									if (paymentBatch["Modtagerlandekode"] != null && !string.IsNullOrEmpty(paymentBatch["Modtagerlandekode"].InnerText)) {
										PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentBatch["Modtagerlandekode"].InnerText));
									}
									if (paymentBatch["Modtageradresse"] != null && paymentBatch["Modtageradresse"].InnerText != "") {
										PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtageradresse"].InnerText));
									}
									if (paymentBatch["Modtagerpostnr"] != null && paymentBatch["Modtagerpostnr"].InnerText != "") {
										PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtagerpostnr"].InnerText));
									}
									if (paymentBatch["Modtagerby"] != null && paymentBatch["Modtagerby"].InnerText != "") {
										PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", paymentBatch["Modtagerby"].InnerText));
									}
									break;
							}


							// PstlAdr is added to Cdtr only when some branch gave it children.
							if (PstlAdr.HasChildNodes) {
								Cdtr.AppendChild(PstlAdr);
							}
							if (channel.Equals("SUPP") && channel2.Equals("NKC") || channel2.Equals("NKV")) {
								Cdtr.AppendChild(ID);
							}

							// Cdtr is appended after CdtrAgt, matching the pain.001 sequence of
							// agent before creditor.
							CdtTrfTxInf.AppendChild(Cdtr);

						} catch (Exception exc) {
							CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, exc, paymentNode);
							throw exc;
						}

						try {
							// Cheques never carry a creditor account.
							if (PmtMtd != "CHK") {
								XmlElement CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");

								// The branches are tested in order, so Kanal 71 wins over a TRFD
								// method and Kanal2 SG wins over Kanal BANK for non-TRFD payments.
								if (channel.Equals("71")) {
									XmlElement Id = sepaXmlDoc.CreateElement("Id");
									XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
									// The creditor number is passed through
									// CommonTools.RemoveHyphenFromString before being used as the
									// account id.
									Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.RemoveHyphenFromString(paymentBatch["Kreditornummer"].InnerText)));
									Id.AppendChild(Othr);
									CdtrAcct.AppendChild(Id);
									CdtTrfTxInf.AppendChild(CdtrAcct);

								} else if (paymentBatch["Betalingsmetode"].InnerText == "TRFD" && (!channel2.Equals("SG"))) {
									XmlElement Id = sepaXmlDoc.CreateElement("Id");
									XmlElement Othr = sepaXmlDoc.CreateElement("Othr");

									if (channel.Equals("BANK")) {
										Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", paymentBatch["Kreditornummer"].InnerText));
									} else {
										// The account id is registration number followed by
										// account number, e.g. "1234" and "5678901" become
										// "12345678901" before hyphen removal.
										Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.RemoveHyphenFromString(paymentBatch["Modtagerbankregnr"].InnerText + paymentBatch["Modtagerbankkontonr"].InnerText)));
									}

									Id.AppendChild(Othr);
									CdtrAcct.AppendChild(Id);
									CdtTrfTxInf.AppendChild(CdtrAcct);
								} else if (channel2.Equals("SG")) {
									// For SG a non-empty IBAN is preferred; otherwise the bare
									// account number goes into Othr/Id.
									if ((paymentBatch["ModtagerbankIBAN"] != null) && !String.IsNullOrEmpty(paymentBatch["ModtagerbankIBAN"].InnerText)) {
										XmlElement CdtrAccount = sepaXmlDoc.CreateElement("CdtrAcct");
										XmlElement Id = sepaXmlDoc.CreateElement("Id");
										Id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentBatch["ModtagerbankIBAN"].InnerText));
										CdtrAccount.AppendChild(Id);
										CdtTrfTxInf.AppendChild(CdtrAccount);
									} else {
										XmlElement Id = sepaXmlDoc.CreateElement("Id");
										XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
										Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.RemoveHyphenFromString(paymentBatch["Modtagerbankkontonr"].InnerText)));
										Id.AppendChild(Othr);
										CdtrAcct.AppendChild(Id);
										CdtTrfTxInf.AppendChild(CdtrAcct);
									}
								} else if (channel.Equals("BANK")) {
									XmlElement Id = sepaXmlDoc.CreateElement("Id");
									XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
									Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.RemoveHyphenFromString(paymentBatch["Kreditornummer"].InnerText)));
									Id.AppendChild(Othr);
									CdtrAcct.AppendChild(Id);
									CdtTrfTxInf.AppendChild(CdtrAcct);
								} else if (paymentBatch["Betalingsmetode"].InnerText == "SEPA") {
									XmlElement cdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
									XmlElement id = sepaXmlDoc.CreateElement("Id");
									id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", paymentBatch["ModtagerbankIBAN"].InnerText));
									cdtrAcct.AppendChild(id);
									CdtTrfTxInf.AppendChild(cdtrAcct);
								}
							}
						} catch (Exception exc) {
							CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, exc, paymentNode);
							throw exc;
						}

						try {
							// Modtagerreference becomes a proprietary purpose only when Kanal2 is
							// empty.
							if(string.IsNullOrEmpty(channel2) && paymentBatch["Modtagerreference"].InnerText != "") {
									XmlElement Purp = sepaXmlDoc.CreateElement("Purp");
									Purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", paymentBatch["Modtagerreference"].InnerText));
									CdtTrfTxInf.AppendChild(Purp);
							}


							// Regulatory reporting is built only when Kategorikode has text; Ctry
							// and Inf are optional inside it.
							if ((paymentBatch["Kategorikode"] != null) && !String.IsNullOrEmpty(paymentBatch["Kategorikode"].InnerText)) {
								XmlElement RgltryRptg = sepaXmlDoc.CreateElement("RgltryRptg");
								XmlElement Dtls = sepaXmlDoc.CreateElement("Dtls");
								if (paymentBatch["Modtagerbanklandekode"].InnerText != "" && paymentBatch["Modtagerbanklandekode"] != null) {
									Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", paymentBatch["Modtagerbanklandekode"].InnerText));
								}
								Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", paymentBatch["Kategorikode"].InnerText));
								if (paymentBatch["Kategoribeskrivelse"] != null && !String.IsNullOrEmpty(paymentBatch["Kategoribeskrivelse"].InnerText)) {
									Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", paymentBatch["Kategoribeskrivelse"].InnerText));
								}
								RgltryRptg.AppendChild(Dtls);
								CdtTrfTxInf.AppendChild(RgltryRptg);
							}
						} catch (Exception exc) {
							// Purpose and regulatory failures share ExceptionHandlerPurposeCode
							// before rethrowing.
							CustomExceptionHandler.ExceptionHandlerPurposeCode(usedChannel, exc, paymentNode);
							throw exc;
						}

						try {
							XmlElement RmtInf = sepaXmlDoc.CreateElement("RmtInf");

							// Kanal 71 places an InstrForCdtrAgt with "/DCRD/0000" plus
							// Debitoridentifikation directly in the transaction, e.g. "12345"
							// gives "/DCRD/000012345", and RmtInf stays empty.
							if (channel.Equals("71")) {
								XmlElement Strd = sepaXmlDoc.CreateElement("InstrForCdtrAgt");
								Strd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrInf", "/DCRD/0000" + paymentBatch["Debitoridentifikation"].InnerText));
								CdtTrfTxInf.AppendChild(Strd);
							} else if (channel.Equals("KID")) {

								// KID writes two Ustrd lines: the literal Kanal value, then
								// Debitoridentifikation.
								RmtInf = sepaXmlDoc.CreateElement("RmtInf");
								RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", channel));
								RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", paymentBatch["Debitoridentifikation"].InnerText));

							} else {

								RmtInf = sepaXmlDoc.CreateElement("RmtInf");

								// Advisering is required for payments reaching this branch; its
								// Tekst children drive the advice lines.
								XmlNodeList adviceNodeList = paymentBatch["Advisering"].SelectNodes("Tekst");
								if (adviceNodeList.Count > 0) {
									int adviceNodeListCounter = 1;
									string messageNodeText;
									switch (PmtMtd) {
										case "SEPA":
										case "TRFI":

											// SEPA and TRFI pass their advice to
											// CommonTools.BuildAdviceLines with arguments 1 and
											// 140, or 1 and 105 for TRFI with Kanal2 FI.
											if (PmtMtd == "TRFI" && channel2.Equals("FI")) {
												CommonTools.BuildAdviceLines(1, 105, "Ustrd", adviceNodeList, ref RmtInf, ref sepaXmlDoc);
											} else {
												CommonTools.BuildAdviceLines(1, 140, "Ustrd", adviceNodeList, ref RmtInf, ref sepaXmlDoc);
											}
											break;
										case "TRFD":
											// TRFD picks its BuildAdviceLines arguments from Kanal
											// and Kanal2; with empty Kanal2 and no isPurposeCode
											// it uses 10 and 140.
											if (!String.IsNullOrEmpty(channel2) || isPurposeCode) {
												if (channel.Equals("BANK") || channel.Equals("PLUS") || string.IsNullOrEmpty(channel) && channel2.Equals("NO")) {
													CommonTools.BuildAdviceLines(5, 70, "Ustrd", adviceNodeList, ref RmtInf, ref sepaXmlDoc);
												} else if (channel.Equals("CHAPS") || channel.Equals("ITC") || string.IsNullOrEmpty(channel) && channel2.Equals("FI")) {
													CommonTools.BuildAdviceLines(1, 140, "Ustrd", adviceNodeList, ref RmtInf, ref sepaXmlDoc);
												} else if (channel.Equals("OCR")) {
													CommonTools.BuildAdviceLines(1, 20, "Strd", adviceNodeList, ref RmtInf, ref sepaXmlDoc);
												} else if (channel.Equals("KID")) {
													CommonTools.BuildAdviceLines(1, 25, "Strd", adviceNodeList, ref RmtInf, ref sepaXmlDoc);
												} else if (channel.Equals("BACS")) {
													CommonTools.BuildAdviceLines(1, 18, "Ustrd", adviceNodeList, ref RmtInf, ref sepaXmlDoc);
												} else {
													// Non-empty texts become Ustrd; an empty text
													// becomes "." unless it is the last, e.g. texts "A",
													// "", "" give Ustrd "A" and ".".
													foreach (XmlNode adviceNode in adviceNodeList) {
														if (!string.IsNullOrEmpty(adviceNode.InnerText)) {
															RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", adviceNode.InnerText));
														} else if (string.IsNullOrEmpty(adviceNode.InnerText) && adviceNodeListCounter < adviceNodeList.Count) {
															RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));
														}
														adviceNodeListCounter += 1;
													}
												}
											} else {
												CommonTools.BuildAdviceLines(10, 140, "Ustrd", adviceNodeList, ref RmtInf, ref sepaXmlDoc);
											}
											break;
										default:
											// Any other method joins all texts into one Ustrd with
											// no separator, e.g. "Inv 1" and "Inv 2" give "Inv
											// 1Inv 2".
											messageNodeText = "";
											foreach (XmlNode messageNode in adviceNodeList) {
												messageNodeText += messageNode.InnerText;
											}
											RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", messageNodeText));
											break;
									}
								}


								// Structured creditor references use SCOR and add issuer ISO when
								// Debitoridentifikation is longer than two characters and starts
								// with "RF".
								if (isPurposeCode || channel.Equals("OCR") || channel.Equals("BOCR") || channel.Equals("POCR") || channel.Equals("KID")) {
									XmlElement Strd = sepaXmlDoc.CreateElement("Strd");
									XmlElement CdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");
									XmlElement Tp = sepaXmlDoc.CreateElement("Tp");
									XmlElement CdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");

									CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
									Tp.AppendChild(CdOrPrtry);
									if (paymentBatch["Debitoridentifikation"].InnerText.Length > 2 && paymentBatch["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF")) {
										Tp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
									}
									CdtrRefInf.AppendChild(Tp);
									// With isPurposeCode the reference is prefixed by Kanal and a
									// slash, e.g. Kanal "01" and "12345" give "01/12345".
									if (isPurposeCode) {
										CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", string.Concat(channel, "/", paymentBatch["Debitoridentifikation"].InnerText)));
									} else {
										CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", paymentBatch["Debitoridentifikation"].InnerText));
									}
									Strd.AppendChild(CdtrRefInf);
									RmtInf.AppendChild(Strd);
								}
								// Kanal REF with Kanal2 FI adds a CINV referenced document with
								// Dokumentreference and Dokumentdato formatted through
								// CommonTools.FormatDate.
								if (channel.Equals("REF") && channel2.Equals("FI")) {
									XmlElement Strd = sepaXmlDoc.CreateElement("Strd");
									XmlElement RfrdDocInf = sepaXmlDoc.CreateElement("RfrdDocInf");
									XmlElement Tp = sepaXmlDoc.CreateElement("Tp");
									XmlElement CdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");

									CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CINV"));
									Tp.AppendChild(CdOrPrtry);
									RfrdDocInf.AppendChild(Tp);
									RfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", paymentBatch["Dokumentreference"].InnerText));
									RfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RltdDt", CommonTools.FormatDate(paymentBatch["Dokumentdato"].InnerText)));
									Strd.AppendChild(RfrdDocInf);
									RmtInf.AppendChild(Strd);
								}
							}
							// An RmtInf with no children is left out, which covers Kanal 71 and
							// payments with no advice text.
							if (RmtInf.HasChildNodes) {
								CdtTrfTxInf.AppendChild(RmtInf);
							}
							PmtInf.AppendChild(CdtTrfTxInf);

							// Set only after the first payment is fully built, so later payments
							// skip the PmtInf header block.
							elementPaymentInfoWasAdded = true;

						} catch (Exception exc) {
							CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, exc, paymentNode);
							throw exc;
						}

						//Write the transaction entry to the payments array
						now_2 = DateAndTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

						paymentEntryDate = now_2;
						// Adds this payment's log row with its start and end timestamps to
						// sqlInsert; the timestamps are then cleared for the next payment.
						sqlInsert = DBConnection.GenerateColumnValuesForTransactionLog(sqlInsert, mainMessageId, EnumTransactionType.Main(TransactionType.Payment), usedChannel, transactionEntryDate, paymentEntryDate, paymentNode);
						paymentEntryDate = "";
						transactionEntryDate = "";
					}
					//Insert the entire PmtInf node element to the Credit Transfer Xml
					try {
						// Attaching here, after the loop, gives Document/CstmrCdtTrfInitn with
						// GrpHdr first and PmtInf second.
						DocumentElement1.AppendChild(PmtInf);
						DocumentNode.AppendChild(DocumentElement1);
					} catch (Exception exc) {
						CustomExceptionHandler.ExceptionInsertUndefinedError("Adding CstmrCdtTrfInitn tag and PmtInf tag to root", exc, usedChannel);
						throw exc;
					}


					// Read back, so every element is in the pain.001.001.03 namespace the root declares.
					sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

					// The accumulated log statement is run once, and only if every section above
					// succeeded; any earlier exception skips it.
					DBConnection.ExecuteTransactionFromString(sqlInsert);
				} catch (Exception exc) {
					throw;
				}
			}

            // Reached both after a successful conversion and when the input held no Betaling.
            return true;
		}

		/// <summary>
		/// Writes a fixed version string into resultXml, replacing its content, and always returns
		/// true.
		/// </summary>
		public bool Version(ref XmlDocument resultXml)
		{
			// Replaces the whole document, so resultXml must be a non-null document on entry.
			resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
			return true;
		}

	}
}
