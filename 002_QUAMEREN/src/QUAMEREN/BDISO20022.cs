/*
 * Converts between ISO 20022 XML and a flat internal XML format with Danish element names, and
 * registers itself with MEF as an IXmlConverter for one channel. ConvertAccountStatement reads a
 * camt.053.001.02 statement and builds a new result document with one Kontoudtog per Stmt and one
 * Postering per Ntry. ConvertPayment goes the other way: each Betaling element of an internal
 * payment document becomes one PmtInf block of a pain.001.001.03 credit transfer. While it builds
 * each block, it collects transaction-log rows through DBConnection and writes them in a single
 * call at the end. An exception in a guarded section is first passed to a section-specific
 * CustomExceptionHandler method and then rethrown to the caller.
 */
using System;
using System.Linq;
using System.Xml;
using System.Data;
using System.ComponentModel.Composition;

namespace QUAMEREN
{
	/// <summary>
	/// The class is exported under the IXmlConverter contract, so an importer can pick it out by
	/// its Channel metadata value "BD20022".
	/// </summary>
	[Export(typeof(IXmlConverter))]
	[ExportMetadata("Channel", "BD20022")]
	[ExportMetadata("Description", "")]
	[ExportMetadata("Bank", "")]
	public class BDISO20022 : IXmlConverter
	{
		
		/// <summary>
		/// Fills resultXml from a camt.053 statement. resultXml must already be a non-null
		/// document, because it is reloaded in place rather than replaced. The method returns true
		/// on success; all failures surface as exceptions, either the namespace check below or null
		/// dereferences when a required element is missing.
		/// </summary>
		public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
		{
			// xmlDoc is the same object as accXml, not a copy. The input document is only read
			// here.
			XmlDocument xmlDoc = accXml;
			
			// Her skal den kontrolleret for xmlns=""
			if (xmlDoc.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
			{
				// The comparison is an exact string match, so camt.053 documents of any other
				// schema version are rejected as well. The message includes the namespace that was
				// actually found.
				throw new Exception(string.Format("The file format ({0}) is incorrect according to the channel", xmlDoc.DocumentElement.NamespaceURI));
			}
			
			// XPath 1.0 has no default namespace. Elements in the camt namespace can only be
			// matched through a bound prefix, which is why every query below uses "x:".
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
			// The prefix is bound to the same URI as the check above, so every query that passes
			// the check resolves against the document's own namespace.
			nsmgr.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");
			
			// Whatever resultXml held before is discarded. Every statement is appended under this
			// single result root, so an input with no Stmt still yields an empty result element.
			resultXml.LoadXml("<result></result>");
			
			XmlNode node = resultXml.DocumentElement;
			XmlNode newNode;
			// The empty namespace makes every output element namespace-free.
			string ns = "";
			
			// The search is relative to the whole document, so it takes the first MsgId found
			// anywhere. If there is none, messageId stays empty and every Kontoudtog gets an empty
			// MessageId.
			XmlNode nodeMessageId = xmlDoc.SelectSingleNode(".//x:MsgId", nsmgr);
			string messageId = string.Empty;

			if (nodeMessageId != null)
			{
				messageId = nodeMessageId.InnerText;
			}

			// GetElementsByTagName matches on the qualified name. Unprefixed Stmt elements in the
			// default namespace are found, but a prefixed form such as "ns:Stmt" would not be.
			foreach (XmlNode stmt in xmlDoc.GetElementsByTagName("Stmt"))
			{
				// Kontoudtog - Dokumentroot element
				node = resultXml.DocumentElement;
				// node was reset to the root just before this, so each Kontoudtog becomes a
				// sibling of the previous one instead of being nested inside it.
				newNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", ns);
				node.AppendChild(newNode);
				node = newNode;
				
				// The element is created even when Stmt/Id is missing. That keeps the field set of
				// every Kontoudtog fixed, with an empty value standing in for absent data.
				newNode = resultXml.CreateNode(XmlNodeType.Element, "ID", ns); // Kontoudtogets ID
				if (stmt.SelectSingleNode("x:Id", nsmgr) != null)
				{
					newNode.InnerText = stmt.SelectSingleNode("x:Id", nsmgr).InnerText;
				}
				node.AppendChild(newNode);
				
				newNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", ns); // CreDtTm
				// CreDtTm is required: if it is missing, SelectSingleNode returns null and reading
				// InnerText throws. The raw value is passed through CommonTools.FormatAccDate.
				newNode.InnerText = CommonTools.FormatAccDate(stmt.SelectSingleNode("x:CreDtTm", nsmgr).InnerText);
				node.AppendChild(newNode);
				
				// Regnummer is always written empty.
				newNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", ns); // Da det ikke er sat op 
				node.AppendChild(newNode);
				
				// The Othr/Id form takes precedence over IBAN. If neither exists, the element
				// stays empty.
				newNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", ns); // Acct->Id->Othr->Id eller Acct->Id->IBAN
				if (stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", nsmgr) != null)
					newNode.InnerText = stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", nsmgr).InnerText;
				else if (stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr) != null)
					newNode.InnerText = stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", nsmgr).InnerText;
				node.AppendChild(newNode);
				
				// Without an Othr scheme code, the literal "IBAN" is written. This happens even
				// when the account has no IBAN either.
				newNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoidentifikation", ns); // Acct->Id->Othr->SchmeNm->Cd
				if (stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:SchmeNm/x:Cd", nsmgr) != null)
					newNode.InnerText = stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:SchmeNm/x:Cd", nsmgr).InnerText;
				else
					newNode.InnerText = "IBAN";
				node.AppendChild(newNode);
				
				// The account currency is taken from the Ccy child element. Entries read their
				// currency from an attribute instead (see Postering below).
				newNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", ns); // Acct->Ccy
				if (stmt.SelectSingleNode("x:Acct/x:Ccy", nsmgr) != null)
					newNode.InnerText = stmt.SelectSingleNode("x:Acct/x:Ccy", nsmgr).InnerText;
				node.AppendChild(newNode);
				
				// ISO 20022 indeholder flere forskellige balancer. De skal herunder identificeres og udvælges.
				
				newNode = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", ns);
				// The balance type is a constant and does not depend on which balances the
				// statement contains.
				newNode.InnerText = "CLBD";
				node.AppendChild(newNode);
				
				// Saldobeløb
				newNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", ns);
				// The existence test matches CdOrPrtry with an OPBD code, and the following
				// selects go back up to the enclosing Bal. The sign is "+" only for CRDT; any
				// other indicator gives "-". The decimal point becomes a comma, so Amt "1234.50"
				// with CRDT gives "+1234,50". Without an OPBD balance the element stays empty.
				if (stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", nsmgr) != null)
				{ //bemærk tegnsætningen
					if (stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
					{
						newNode.InnerText = "+" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
					}
					else
					{
						newNode.InnerText = "-" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
					}
				}
				node.AppendChild(newNode);

				//EDI-500 
				newNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", ns);
				// The closing balance follows the same rules as the opening one. For example, CLBD
				// with DBIT and Amt "99.9" gives "-99,9".
				if (stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", nsmgr) != null)
				{ //bemærk tegnsætningen
					if (stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
					{
						newNode.InnerText = "+" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
					}
					else
					{
						newNode.InnerText = "-" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
					}
				}
				node.AppendChild(newNode);

				newNode = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", ns);
				// This copies the raw CLBD indicator (CRDT or DBIT) without the existence guard
				// used for Slutsaldo. Every Stmt must therefore carry a CLBD balance with a
				// CdtDbtInd, or this line throws.
				newNode.InnerText = stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", nsmgr).SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText;
				node.AppendChild(newNode);

				// Message ID
				newNode = resultXml.CreateNode(XmlNodeType.Element, "MessageId", ns);
				// Every Kontoudtog receives the same message-level id.
				newNode.InnerText = messageId;
				node.AppendChild(newNode);
				
				// Header IBAN - hvis ingen subKto til rådighed
				newNode = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", ns);
				// HeaderIBAN uses the same preference as Kontonummer: Othr/Id first, then IBAN.
				// Stmt must contain an Acct element, or the next line dereferences null.
				XmlNode subAcct = stmt.SelectSingleNode("x:Acct", nsmgr);
				subAcct = subAcct.SelectSingleNode("x:Id/x:Othr/x:Id", nsmgr);
				if (subAcct != null)
				{
					newNode.InnerText = subAcct.InnerText;
				}
				else
				{
					// Acct is selected again because subAcct was overwritten with the null result
					// of the Othr lookup.
					subAcct = stmt.SelectSingleNode("x:Acct", nsmgr);
					subAcct = subAcct.SelectSingleNode("x:Id/x:IBAN", nsmgr);
					if (subAcct != null)
					{
						newNode.InnerText = subAcct.InnerText;
					}
				}
				node.AppendChild(newNode);
				
				// Hvert ISO 20022 <Ntry> element svarer til et BD <Postering> element
				foreach (XmlNode ntry in stmt.SelectNodes("x:Ntry", nsmgr))
				{
					// Postering - Dokument linie
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", ns);
					// node still points at the current Kontoudtog. The separate postering variable
					// lets each entry's fields go under its own Postering while later entries stay
					// siblings.
					node.AppendChild(newNode);
					XmlNode postering = newNode;
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", ns); // BkTxCd->Domn->Cd + Domn->Fmly->Cd & SubFmlyCd
					// The element is appended before its text is set. This works because the
					// appended node is the same object that receives the text afterwards.
					postering.AppendChild(newNode);
					// The codes are joined with no separator, and any missing part is skipped. For
					// example, Domn "PMNT", Fmly "RCDT" and SubFmlyCd "ESCT" give "PMNTRCDTESCT".
					string posteringsType = "";
					if (ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr) != null)
					{
						posteringsType += ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", nsmgr).InnerText;
					}
					if (ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr) != null)
					{
						posteringsType += ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", nsmgr).InnerText;
					}
					if (ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr) != null)
					{
						posteringsType += ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", nsmgr).InnerText;
					}
					newNode.InnerText = posteringsType;
					
					// Posteringsdato fra <Dt> eller <DtTm>
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", ns);
					// A plain date is preferred over a date-time. If BookgDt has neither, the
					// element stays empty.
					if (ntry.SelectSingleNode("x:BookgDt/x:Dt", nsmgr) != null)
					{
						newNode.InnerText = CommonTools.FormatAccDate(ntry.SelectSingleNode("x:BookgDt/x:Dt", nsmgr).InnerText);
					}
					else if (ntry.SelectSingleNode("x:BookgDt/x:DtTm", nsmgr) != null)
					{
						newNode.InnerText = CommonTools.FormatAccDate(ntry.SelectSingleNode("x:BookgDt/x:DtTm", nsmgr).InnerText);
					}
					postering.AppendChild(newNode);
					
					// The value date follows the same Dt-before-DtTm rule as the booking date.
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", ns);
					if (ntry.SelectSingleNode("x:ValDt/x:Dt", nsmgr) != null)
					{
						newNode.InnerText = CommonTools.FormatAccDate(ntry.SelectSingleNode("x:ValDt/x:Dt", nsmgr).InnerText);
					}
					else if (ntry.SelectSingleNode("x:ValDt/x:DtTm", nsmgr) != null)
					{
						newNode.InnerText = CommonTools.FormatAccDate(ntry.SelectSingleNode("x:ValDt/x:DtTm", nsmgr).InnerText);
					}
					postering.AppendChild(newNode);
					
					// Bemærk at det er den vedhæftede valutakode der skal anvendes
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", ns);
					// The currency comes from the Ccy attribute of the entry's own Amt, so it can
					// differ from the account currency. Both Amt and its attribute are required.
					newNode.InnerText = ntry.SelectSingleNode("x:Amt", nsmgr).Attributes.GetNamedItem("Ccy").InnerText;
					postering.AppendChild(newNode);
					
					// I ISO 20022 bruges ikke valutakurser i de almindelige dataobjekter
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", ns);
					// Valutakurs is always written empty.
					postering.AppendChild(newNode);
					
					// Bemærk at beløbet er formateret som et decimaltal (med punktum som regl. 3.9 angiver)
					// Der kommer derfor noget vrøvl med udtrykket AmtDbtInd, eftersom debet beløb skal defineres med
					// BD format '-123,45'
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", ns);
					// The sign rule matches the balances: CRDT gives "+", anything else gives "-".
					// Amt "250.00" with DBIT becomes "-250,00". The entry must have both CdtDbtInd
					// and Amt.
					if (ntry.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "CRDT")
					{
						newNode.InnerText = "+" + ntry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
					}
					else
					{
						newNode.InnerText = "-" + ntry.SelectSingleNode("x:Amt", nsmgr).InnerText.Replace('.', ',');
					}
					postering.AppendChild(newNode);
					
					// Posteringstekst - ISO 20022 har ikke noget der svarer til posteringstekst, men brug ProprietaryBankTransactionCode
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", ns);
					// The entry-level proprietary code wins.
					if (ntry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr) != null)
					{
						newNode.InnerText = ntry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", nsmgr).InnerText;
					}
					// The first transaction-level code is used only when the entry-level code left
					// the text empty.
					if (newNode.InnerText == "" && ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:BkTxCd/x:Prtry/x:Cd", nsmgr) != null)
					{
						newNode.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:BkTxCd/x:Prtry/x:Cd", nsmgr).InnerText;
					}
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", ns); // EndToEndId
					// Only the first TxDtls that carries an EndToEndId is consulted. Other
					// transactions under the same entry are not read.
					if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr) != null)
					{
						newNode.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", nsmgr).InnerText;
					}
					postering.AppendChild(newNode);
					
					// Afsenderreference is always written empty.
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", ns);
					postering.AppendChild(newNode);

					newNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", ns); // AddtlInfInd->MsgNmId
					// Bankreference is taken from AddtlInfInd/MsgNmId when present.
					if (ntry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr) != null)
						newNode.InnerText = ntry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", nsmgr).InnerText;
					postering.AppendChild(newNode);
					
					// Saldo is always written empty; Kontonavn on the next element is empty too.
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "IBAN", ns); // NtryDtls->TxDtls->RltdPties->CdtrAcct->Id->IBAN
					// The creditor account IBAN is taken whatever the entry direction, from the
					// first TxDtls that carries one.
					if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr) != null)
					{
						newNode.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", nsmgr).InnerText;
					}
					postering.AppendChild(newNode);

					// Kreditornr is the creditor account's Othr/Id.
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Kreditornr", ns); // NtryDtls->TxDtls->RltdPties->CdtrAcct->Id->Othr->Id
					if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:Othr/x:Id", nsmgr) != null)
					{
						newNode.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:Othr/x:Id", nsmgr).InnerText;
					}
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Kortart", ns);
					// Kortart is filled from the referred document number of the structured
					// remittance information.
					if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:RfrdDocInf/x:Nb", nsmgr) != null)
					{
						newNode.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:RfrdDocInf/x:Nb", nsmgr).InnerText;
					}
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Modtagernavn", ns);
					// The counterparty is chosen by direction. For a DBIT entry the creditor is
					// the counterparty; for any other indicator the debtor is.
					if (ntry.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "DBIT")
					{
						//modtager er cdtr
						if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", nsmgr) != null)
						{
							newNode.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", nsmgr).InnerText;
						}
					}
					else if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", nsmgr) != null)
					{
						//modtager er dbtr
						newNode.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", nsmgr).InnerText;
					}
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Modtageradresse", ns); // NtryDtls/TxDtls/RltdPties/(Cdtr|Dbtr)/PstlAdr
					// addressNode starts as a detached, childless element. When no postal address
					// matches, the loop below runs zero times and Modtageradresse stays empty.
					XmlNode addressNode = resultXml.CreateNode(XmlNodeType.Element, "Adresse", ns);
					//modtager er cdtr
					if (ntry.SelectSingleNode("x:CdtDbtInd", nsmgr).InnerText == "DBIT")
					{
						if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:PstlAdr", nsmgr) != null)
							addressNode = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:PstlAdr", nsmgr);
					}
					else if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:PstlAdr", nsmgr) != null)
					{
						//modtager er dbtr
						addressNode = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:PstlAdr", nsmgr);
					}
					// The known parts are concatenated in document order, each with its own
					// trailing separator. StrtNm "Main St", BldgNb "5", PstCd "1000", TwnNm
					// "Town", Ctry "DK" give "Main St 5, 1000 Town, DK ". The final separator is
					// kept, and other children are ignored.
					foreach (XmlNode addressPart in addressNode.ChildNodes)
					{
						// Name is the qualified name, so the comparisons only hit unprefixed
						// elements, which is how default-namespace input is read.
						if (addressPart.Name == "StrtNm") //StrtNm
							newNode.InnerText = newNode.InnerText + addressPart.InnerText + " ";
						if (addressPart.Name == "BldgNb") //BldgNb
							newNode.InnerText = newNode.InnerText + addressPart.InnerText + ", ";
						if (addressPart.Name == "PstCd") //PstCd
							newNode.InnerText = newNode.InnerText + addressPart.InnerText + " ";
						if (addressPart.Name == "TwnNm") //TwnNm
							newNode.InnerText = newNode.InnerText + addressPart.InnerText + ", ";
						if (addressPart.Name == "Ctry") //Ctry
							newNode.InnerText = newNode.InnerText + addressPart.InnerText + " ";
						if (addressPart.Name == "AdrLine") //AdrLine
							newNode.InnerText = newNode.InnerText + addressPart.InnerText + " ";
					}
					postering.AppendChild(newNode);
					
					// Tilbageforsel and the five Indbetaler fields below are always written empty.
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", ns); // Fritekstfelter
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", ns); // NtryDtls->TxDtls->RmtInf->Strd->CdtrRefInf->Ref
					// Debitorident is the structured creditor reference.
					if (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr) != null)
					{
						newNode.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", nsmgr).InnerText;
					}
					postering.AppendChild(newNode);
					
					// Dette felt betyder også i DOH, hvad de evt. skal være:
					// Felt til angivelse af referenceprimærdokument. Obligatorisk information på efterfølgende:
					// Rente- & gebyropgørelse
					// Bogholderibilag
					// Restk./årsafslutning
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", ns);
					postering.AppendChild(newNode);
					
					// Meddelelsesnr, Arkivopl and the six Refkode/Reftekst pairs are always
					// written empty, like Refprimdok above.
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", ns);
					postering.AppendChild(newNode);
					
					newNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", ns); // NtryDtls->TxDtls->RmtInf->Ustrd
					// Advisering is the last field of each Postering.
					postering.AppendChild(newNode);
					// postering is rebound to Advisering so the Tekst children land inside it. A
					// new Postering replaces the variable on the next entry.
					postering = newNode;
					 
					// Kontoudskriften kan indeholde en lang advisering, denne indsættes herunder:
					// Udvikler note: .SelectSingleNode("RmtInf/Ustrd") kan ikke bruges, da der kun returneres 1 element,
					// mens der i nodeset muligvis er flere forekomster af elementet <Ustrd>
					foreach (XmlNode ustrd in ntry.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", nsmgr))
					{
						// The query path spans all TxDtls and RmtInf of the entry, so every Ustrd
						// under the entry gets its own Tekst, in document order. With no Ustrd,
						// Advisering stays empty.
						newNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", ns);
						newNode.InnerText = ustrd.InnerText;
						postering.AppendChild(newNode);
					}
				} // Ntry 
			}  // Stmt
			// Always true when it is reached; failures are thrown instead.
			return true;
		}
		
		/// <summary>
		/// Builds a pain.001.001.03 document from the internal payment format. The root is expected
		/// to carry GrpHdr and Betaling children. sepaXmlDoc is replaced only when at least one
		/// Betaling exists; otherwise it is left as passed and true is still returned. usedChannel
		/// is used only for logging and the exception handlers.
		/// </summary>
		public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
		{
			XmlNodeList nodes;
			XmlNode node;
			// The string indexer on an XmlNode returns the first child element with that name, or
			// null. The header lookups below therefore read direct children of the root.
			XmlNode currentNode = paymentXml.DocumentElement;

			#region Payment

			// GetElementsByTagName finds Betaling elements at any depth. This count drives both
			// NbOfTxs and the main loop.
			nodes = paymentXml.GetElementsByTagName("Betaling");
			if (nodes.Count > 0)
			{
				sepaXmlDoc = new XmlDocument();
				// An empty standalone argument means no standalone attribute is written in the
				// declaration.
				sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "utf-8", ""));

				sepaXmlDoc.PreserveWhitespace = true;
				XmlElement documentRoot = sepaXmlDoc.CreateElement("Document");
				documentRoot.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
				// xmlns is set only as attribute text. Elements created by name below have no
				// namespace in memory until the document is re-parsed after the loop.
				documentRoot.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
				sepaXmlDoc.AppendChild(documentRoot);

				string channel = usedChannel;
				string allTransactionsStringData = "";
				// The fallback text is used only as the log key. GrpHdr must exist under the root,
				// because this runs outside every try and the indexer result is dereferenced.
				string internalId = currentNode["GrpHdr"]["MsgId"] != null && currentNode["GrpHdr"]["MsgId"].InnerText != "" ? currentNode["GrpHdr"]["MsgId"].InnerText : "No message id available";

				// One CstmrCdtTrfInitn holds the group header followed by every PmtInf.
				XmlElement cstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

				try
				{
					#region GrpHdr
					try
					{
						// The start and end stamps use local time in a sortable format with
						// milliseconds, and are passed to the header log row.
						DateTime start = DateTime.Now;
						string headerStartDate = start.ToString("yyyy-MM-dd HH:mm:ss.fff");

						XmlElement grpHdr = sepaXmlDoc.CreateElement("GrpHdr");
						// An input MsgId is copied when present and non-empty. Otherwise
						// CommonTools.GetMsgid supplies one.
						if (currentNode["GrpHdr"]["MsgId"] != null && currentNode["GrpHdr"]["MsgId"].InnerText != "")
						{
							grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", currentNode["GrpHdr"]["MsgId"].InnerText));
						}
						else
						{
							grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
						}

						// The creation time is generated at conversion time and is never taken
						// from the input.
						grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
						XmlElement authstn;
						// Header values come from the first Betaling child of the root only.
						// Authstn is emitted only when its Statusniveau is non-empty.
						if (currentNode["Betaling"]["Statusniveau"] != null && currentNode["Betaling"]["Statusniveau"].InnerText != "")
						{
							authstn = sepaXmlDoc.CreateElement("Authstn");
							authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", currentNode["Betaling"]["Statusniveau"].InnerText));
							grpHdr.AppendChild(authstn);
						}
						// NbOfTxs equals the number of Betaling elements, because each one yields
						// exactly one PmtInf containing one CdtTrfTxInf.
						grpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", nodes.Count.ToString()));
						XmlElement initgPty = sepaXmlDoc.CreateElement("InitgPty");
						// Nm is optional.
						if (currentNode["GrpHdr"]["InitgPtyNm"] != null && currentNode["GrpHdr"]["InitgPtyNm"].InnerText != "")
						{
							initgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", currentNode["GrpHdr"]["InitgPtyNm"].InnerText));
						}
						// Id, OrgId and Othr are always emitted. Othr/Id is added only when
						// InitgPtyId is set, so Othr can end up holding just SchmeNm.
						XmlElement id = sepaXmlDoc.CreateElement("Id");
						initgPty.AppendChild(id);
						XmlElement orgId = sepaXmlDoc.CreateElement("OrgId");
						id.AppendChild(orgId);
						XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
						if (currentNode["GrpHdr"]["InitgPtyId"] != null && currentNode["GrpHdr"]["InitgPtyId"].InnerText != "")
						{
							Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", currentNode["GrpHdr"]["InitgPtyId"].InnerText));
						}
						orgId.AppendChild(Othr);

						XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
						// The scheme code is the fixed value "BANK".
						SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
						Othr.AppendChild(SchmeNm);

						grpHdr.AppendChild(initgPty);

						// The header is appended before the loop adds any PmtInf, which places it
						// first in CstmrCdtTrfInitn.
						cstmrCdtTrfInitn.AppendChild(grpHdr);

						DateTime end = DateTime.Now;
						string headerEndDate = end.ToString("yyyy-MM-dd HH:mm:ss.fff");
						if (currentNode["Betaling"]["Betalingsmetode"].InnerText != "" && currentNode["Betaling"]["Betalingsmetode"] != null)
						{
							string payMethod = currentNode["Betaling"]["Betalingsmetode"].InnerText;
						}

						// The call takes the accumulated row string and returns it extended with a
						// Header row. Nothing reaches the database until the single write after
						// the loop, so an exception in any section skips that write entirely.
						allTransactionsStringData = DBConnection.GenerateColumnValuesForTransactionLog(allTransactionsStringData, internalId, EnumTransactionType.Main(TransactionType.Header), channel, headerStartDate, headerEndDate, currentNode);
					}
					catch (Exception ex)
					{
						// The handler receives the whole input document. The exception is then
						// rethrown through the outer catch to the caller.
						CustomExceptionHandler.ExceptionHandlerGroupHeader(channel, ex, paymentXml);
						throw ex;
					}
					#endregion GrpHdr

					foreach (XmlNode pmtInf_loopVariable in nodes)
					{
						//current node for transaction
						string payMeth = pmtInf_loopVariable.SelectSingleNode("Betalingsmetode").InnerText; // InnerText //SelectSingleNode

						// From here on, every node["..."] lookup reads a direct child of the
						// current Betaling.
						node = pmtInf_loopVariable;
						DateTime start1 = DateTime.Now;
						string paymentStartDate = start1.ToString("yyyy-MM-dd HH:mm:ss.fff");

						#region PmtInf

						XmlElement PmtInf = sepaXmlDoc.CreateElement("PmtInf");

						bool isOCR = false;
						string pmtTpInfCdOcr = string.Empty;
						// OCR payments are marked by a Kanal2 that starts with "NP". Any text
						// after those two characters is kept as pmtTpInfCdOcr. For example, "NPXY"
						// sets isOCR and keeps "XY", while plain "NP" sets isOCR with an empty
						// suffix.
						if (node["Kanal2"] != null && node["Kanal2"].InnerText.Length >= 2
							&& node["Kanal2"].InnerText.Substring(0, 2).Equals("NP"))
						{
							isOCR = true;
							if (node["Kanal2"].InnerText.Length > 2)
								pmtTpInfCdOcr = node["Kanal2"].InnerText.Substring(2, node["Kanal2"].InnerText.Length - 2);
						}

						// These flags are set in this section and read later by CdtrAgt, CdtrAcct
						// and RmtInf. Their values must therefore be fixed before those sections
						// run.
						bool IsIbanMandatory = false;
						bool isOCR_NKC_NKV_NKP_NKR_NKS = false;
						bool IscdtrAgtInMandatory = false;
						try
						{
							// TekniskReference serves as PmtInfId and again as EndToEndId.
							PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", node["TekniskReference"].InnerText));

							// TRFU is matched case-insensitively and written as TRF. Any other
							// method, such as CHK, is copied verbatim.
							if (payMeth.Equals("TRFU", System.StringComparison.OrdinalIgnoreCase))
							{
								PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
							}
							else
							{
								PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", payMeth));
							}

							// IsIbanMandatory suppresses CdtrAgt, switches CdtrAcct to the
							// Kreditornummer/OCR form, and adds a structured creditor reference.
							if (node["Kanal"].InnerText == "01" || node["Kanal"].InnerText == "04" || node["Kanal"].InnerText == "15"
								|| node["Kanal"].InnerText == "41" || node["Kanal"].InnerText == "71"
								|| node["Kanal"].InnerText == "73" || node["Kanal"].InnerText == "75")
							{
								IsIbanMandatory = true;
							}

							// Unlike the OCR test above, these comparisons require Kanal2 to
							// exist.
							if (node["Kanal2"].InnerText == "NKC" || node["Kanal2"].InnerText == "NKV" || node["Kanal2"].InnerText == "NKP" || node["Kanal2"].InnerText == "NKR" || node["Kanal2"].InnerText == "NKS")
							{
								isOCR_NKC_NKV_NKP_NKR_NKS = true;
							}
							// BGNR only suppresses CdtrAgt; its account and address forms are
							// handled separately below.
							if (node["Kanal"].InnerText == "BGNR")
							{
								IscdtrAgtInMandatory = true;
							}

							XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
							// HIGH is a Kanal value, not a SvcLvl code. With TRF it therefore also
							// falls into the else branch below and gets SvcLvl NURG next to
							// InstrPrty HIGH.
							if (node["Kanal"].InnerText == "HIGH")
							{
								PmtTpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "HIGH"));
							}

							// SvcLvl is chosen as follows. SEPA gives SEPA. Otherwise, any method
							// but CHK (or Kanal CASH) gets URGP for URGP/SDURGP, URNS for
							// SUPPURNS, URGP for TRFU, and NURG in all other cases. CHK with CASH
							// ends as NURG, and CHK with any other Kanal gets no SvcLvl.
							if (node["Kanal"].InnerText == "SEPA")
							{
								XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
								SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
								PmtTpInf.AppendChild(SvcLvl);
							}
							else if (payMeth != "CHK" || node["Kanal"].InnerText == "CASH")
							{
								XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
								if (node["Kanal"].InnerText == "URGP" || node["Kanal"].InnerText == "SDURGP")
								{
									SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
								}
								else if (node["Kanal"].InnerText == "SUPPURNS")
								{
									SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URNS"));
								}
								else if (payMeth.Equals("TRFU", System.StringComparison.OrdinalIgnoreCase))
								{
									SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
								}
								else
								{
									SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
								}
								PmtTpInf.AppendChild(SvcLvl);
							}

							// LclInstrm IN is only added for SEPA when Kanal2 is empty
							if ((node["Kanal2"].InnerText == null || string.IsNullOrEmpty(node["Kanal2"].InnerText)) && node["Kanal"].InnerText == "SEPA")
							{
								// This branch needs an empty Kanal2 and the block below needs a
								// non-empty one, so at most one LclInstrm is written.
								XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
								LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
								PmtTpInf.AppendChild(LclInstrm);
							}

							// With Kanal2 set, a plain code is copied as LclInstrm. An NK code
							// gets ONCL only when Kanal is SUPP, and otherwise none. An "NP" OCR
							// value gets IN. For example, Kanal2 "NKV" with Kanal "SUPP" gives
							// ONCL.
							if ((node["Kanal2"].InnerText != null) && !string.IsNullOrEmpty(node["Kanal2"].InnerText))
							{
								if (isOCR_NKC_NKV_NKP_NKR_NKS == false && isOCR == false)
								{
									XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
									LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Kanal2"].InnerText));
									PmtTpInf.AppendChild(LclInstrm);
								}
								else if (isOCR_NKC_NKV_NKP_NKR_NKS && !string.IsNullOrEmpty(node["Kanal"].InnerText) && node["Kanal"].InnerText == "SUPP")
								{
									XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
									LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
									PmtTpInf.AppendChild(LclInstrm);
								}
								else if (isOCR)
								{
									XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
									LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
									PmtTpInf.AppendChild(LclInstrm);
								}
							}

							// OCR payments get category purpose SUPP.
							if (isOCR)
							{
								XmlElement ctgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
								ctgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
								PmtTpInf.AppendChild(ctgyPurp);
							}
							// PmtTpInf is appended even when nothing was added to it. For example,
							// CHK with Kanal "PUDB" and an empty Kanal2 yields an empty PmtTpInf.
							PmtInf.AppendChild(PmtTpInf);

							// Betalingsdato is passed through CommonTools.FormatDate.
							PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(node["Betalingsdato"].InnerText)));

						}
						catch (Exception ex)
						{
							// The handler receives the failing Betaling element rather than the
							// whole document.
							CustomExceptionHandler.ExceptionHandlerPaymentMethod(channel, ex, pmtInf_loopVariable);
							throw ex;
						}
						#endregion PmtInf

						#region Dbtr
						XmlElement Dbtr;
						XmlElement pstlAdr;
						try
						{
							// Debitor information
							Dbtr = sepaXmlDoc.CreateElement("Dbtr");
							// The debtor address carries only a country code.
							Dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Firmanavn"].InnerText));

							pstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
							pstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Afsenderlandekode"].InnerText));
							Dbtr.AppendChild(pstlAdr);

							PmtInf.AppendChild(Dbtr);
						}
						catch (Exception ex)
						{
							CustomExceptionHandler.ExceptionHandlerDebitorInformation(channel, ex, pmtInf_loopVariable);
							throw ex;
						}
						#endregion Dbtr

						#region DbtrAcct
						try
						{
							// Debitor Account information
							XmlElement DbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
							XmlElement accDbtr_Id = sepaXmlDoc.CreateElement("Id");

							// With no sender IBAN, the BBAN is built by concatenating registration
							// and account number. For example, "1234" + "0001234567" gives
							// "12340001234567".
							if (node["Afsenderbankiban"].InnerText == "")
							{
								// Bankkonto
								XmlElement accDbtr_Id_Othr;

								accDbtr_Id_Othr = sepaXmlDoc.CreateElement("Othr");

								accDbtr_Id_Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Afsenderbankregnr"].InnerText + node["Afsenderbankkontonr"].InnerText));
								XmlElement accDbtr_Id_SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
								accDbtr_Id_SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));

								accDbtr_Id_Othr.AppendChild(accDbtr_Id_SchmeNm);

								accDbtr_Id.AppendChild(accDbtr_Id_Othr);
							}
							else
							{
								// IBAN
								accDbtr_Id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["Afsenderbankiban"].InnerText));
							}

							DbtrAcct.AppendChild(accDbtr_Id);

							// Afsenderbankvaluta is required for the account currency.
							DbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", node["Afsenderbankvaluta"].InnerText));

							PmtInf.AppendChild(DbtrAcct);
						}
						catch (Exception ex)
						{
							CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(channel, ex, pmtInf_loopVariable);
							throw ex;
						}
						#endregion DbtrAcct

						#region DbtrAgt
						try
						{
							XmlElement DbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
							XmlElement accDbtrAgt_FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
							// BIC is optional.
							if (node["Afsenderbankswift"] != null && node["Afsenderbankswift"].InnerText != "")
							{
								accDbtrAgt_FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Afsenderbankswift"].InnerText));
							}
							// The agent country is omitted only for Kanal 83 and 86. It is added
							// when Kanal is absent altogether.
							if (node["Kanal"] == null || (!node["Kanal"].InnerText.Equals("83") && !node["Kanal"].InnerText.Equals("86")))
							{
								XmlElement pstlAdr2 = sepaXmlDoc.CreateElement("PstlAdr");
								pstlAdr2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Afsenderbanklandekode"].InnerText));
								accDbtrAgt_FinInstnId.AppendChild(pstlAdr2);
							}
							DbtrAgt.AppendChild(accDbtrAgt_FinInstnId);
							PmtInf.AppendChild(DbtrAgt);
						}
						catch (Exception ex)
						{
							CustomExceptionHandler.ExceptionHandlerDebitorAgent(channel, ex, pmtInf_loopVariable);
							throw ex;
						}
						#endregion DbtrAgt

						// This single transaction element is filled by the sections below and
						// attached to PmtInf at the end of the RmtInf section.
						XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");

						#region Payment Information
						try
						{
							// Debitor information
							if ((node["Kanal"].InnerText == "01" || node["Kanal"].InnerText == "41" || node["Kanal"].InnerText == "73") & node["Afsender1"].InnerText != "")
							{
								XmlElement ultmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
								ultmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Afsender1"].InnerText));

								XmlElement pstlAdr2 = sepaXmlDoc.CreateElement("PstlAdr");
								if (node["Afsender3"].InnerText != "")
								{
									XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
									XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
									// SplitAddress fills the two empty elements through ref
									// parameters from the single street line in Afsender3.
									CommonTools.SplitAddress(node["Afsender3"].InnerText, ref StrtNm, ref BldgNb);
									pstlAdr2.AppendChild(StrtNm);
									pstlAdr2.AppendChild(BldgNb);
								}

								pstlAdr2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", node["Afsenderpostnr"].InnerText));
								pstlAdr2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", node["Afsenderby"].InnerText));
								pstlAdr2.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Afsenderlandekode"].InnerText));
								ultmtDbtr.AppendChild(pstlAdr2);
								// UltmtDbtr and ChrgBr go on PmtInf itself, not the transaction.
								// Because CdtTrfTxInf is appended later, they sit between DbtrAgt
								// and CdtTrfTxInf.
								PmtInf.AppendChild(ultmtDbtr);
							}

							if (node["Omkostningskode1"].InnerText != "")
							{
								PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", node["Omkostningskode1"].InnerText));
							}

							// Payment Information
							XmlNode pmtId = sepaXmlDoc.CreateElement("PmtId");
							// InstrId is optional. EndToEndId always repeats TekniskReference.
							if (node["Afsenderreference"] != null && !string.IsNullOrEmpty(node["Afsenderreference"].InnerText))
							{
								pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", node["Afsenderreference"].InnerText));
							}
							pmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", node["TekniskReference"].InnerText));
							CdtTrfTxInf.AppendChild(pmtId);

							XmlNode amt = sepaXmlDoc.CreateElement("Amt");
							// Without a counter-value currency, the amount is a plain InstdAmt in
							// Valutakode. With one, the same amount and currency go inside
							// EqvtAmt, with CcyOfTrf naming the transfer currency.
							// CommonTools.GetAmount formats Belob in both cases.
							if (node["Modvaerdivalutakode"].InnerText == "")
							{
								// - Eqvtamount not provided
								XmlElement InstdAmt = sepaXmlDoc.CreateElement("InstdAmt");
								InstdAmt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
								InstdAmt.SetAttribute("Ccy", node["Valutakode"].InnerText);

								amt.AppendChild(InstdAmt);
								CdtTrfTxInf.AppendChild(amt);
							}
							else
							{
								// - Eqvtamount provided
								XmlNode EqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
								XmlElement Amt = sepaXmlDoc.CreateElement("Amt");
								Amt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
								Amt.SetAttribute("Ccy", node["Valutakode"].InnerText);
								EqvtAmt.AppendChild(Amt);

								EqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", node["Modvaerdivalutakode"].InnerText));

								amt.AppendChild(EqvtAmt);
								CdtTrfTxInf.AppendChild(amt);
							}

							// XchgRateInf/RateTp is added only when Kurstype is non-empty.
							if (node["Kurstype"].InnerText != "")
							{
								XmlNode accCdtTrfTxInf_XchgRateInf = sepaXmlDoc.CreateElement("XchgRateInf");
								if (node["Kurstype"].InnerText != "")
								{
									accCdtTrfTxInf_XchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", node["Kurstype"].InnerText));
								}
								CdtTrfTxInf.AppendChild(accCdtTrfTxInf_XchgRateInf);
							}

							// Cheques get ChqTp BCHQ. For a Kanal other than CASH, Kanal becomes
							// DlvryMtd and a non-empty Kanal2 becomes FrmsCd. PUDB from a DK
							// sender bank also gets PrtLctn, so Kanal "PUDB" with regnr "1234"
							// yields PrtLctn 1234.
							if (payMeth == "CHK")
							{
								XmlNode chqInstr = sepaXmlDoc.CreateElement("ChqInstr");
								chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
								if (node["Kanal"].InnerText != "CASH")
								{
									XmlNode dlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
									dlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Kanal"].InnerText));
									chqInstr.AppendChild(dlvryMtd);

									if (node["Kanal2"].InnerText != "")
									{
										chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", node["Kanal2"].InnerText));
									}

									if (node["Kanal"].InnerText == "PUDB" && node["Afsenderbanklandekode"].InnerText == "DK")
									{
										chqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", node["Afsenderbankregnr"].InnerText));
									}
								}
								CdtTrfTxInf.AppendChild(chqInstr);
							}
						}
						catch (Exception ex)
						{
							CustomExceptionHandler.ExceptionHandlerTransactionInformation(channel, ex, pmtInf_loopVariable);
							throw ex;
						}
						#endregion Payment Information

						#region CdtrAgt

						try
						{
							// CreditorAgent needed for TRF or TRFU 
							if (payMeth == "TRF" || payMeth.Equals("TRFU", System.StringComparison.OrdinalIgnoreCase))
							{
								// A creditor agent is built only for TRF/TRFU with none of the
								// three flags set. BIC is preferred over a clearing-system member
								// id.
								if (IsIbanMandatory == false && isOCR_NKC_NKV_NKP_NKR_NKS == false && IscdtrAgtInMandatory == false) // condition for when CdtrAgt isn't needed 
								{
									XmlElement CdtrAgt;
									CdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
									XmlElement FinInstnid = sepaXmlDoc.CreateElement("FinInstnId");

									if (node["Modtagerbankswift"].InnerText != "")
									{
										FinInstnid.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Modtagerbankswift"].InnerText));
									}
									else if (node["Modtagerbanknummer"].InnerText != "")
									{
										XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
										XmlElement ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");

										ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Modtagerbankkode"].InnerText));
										ClrSysMmbId.AppendChild(ClrSysId);
										ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", node["Modtagerbanknummer"].InnerText));

										FinInstnid.AppendChild(ClrSysMmbId);
									}

									// When neither BIC nor bank number is present, FinInstnId
									// stays empty, CdtrAgt then has no children, and the whole
									// agent is left out.
									if (FinInstnid.HasChildNodes)
									{
										CdtrAgt.AppendChild(FinInstnid);
									}

									if (CdtrAgt.HasChildNodes)
									{
										CdtTrfTxInf.AppendChild(CdtrAgt);
									}
								}
							}
						}
						catch (Exception ex)
						{
							CustomExceptionHandler.ExceptionHandlerDebitorAgent(channel, ex, pmtInf_loopVariable);
							throw ex;
						}
						#endregion CdtrAgt

						#region Cdtr
						try
						{
							// Creditor
							XmlNode Cdtr = sepaXmlDoc.CreateElement("Cdtr");
							// The creditor address form depends on method and country. CHK to DK
							// uses split street plus PstCd, TwnNm and Ctry. CHK to NO uses PstCd,
							// TwnNm, Ctry and AdrLine. BGNR uses the same four. Any other payment
							// uses split street and the optional fields.
							Cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Modtagernavn"].InnerText));

							XmlNode cdtrPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
							if (payMeth == "CHK")
							{
								if (node["Modtagerlandekode"].InnerText == "DK")
								{
									XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
									XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
									CommonTools.SplitAddress(node["Modtageradresse"].InnerText, ref StrtNm, ref BldgNb);
									cdtrPstlAdr.AppendChild(StrtNm);
									cdtrPstlAdr.AppendChild(BldgNb);

									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", node["Modtagerpostnr"].InnerText));
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", node["Modtagerby"].InnerText));
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
								}
								else if (node["Modtagerlandekode"].InnerText == "NO")
								{
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", node["Modtagerpostnr"].InnerText));
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", node["Modtagerby"].InnerText));
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtageradresse"].InnerText));
								}
								else
								{
									// For other countries, the second AdrLine joins postcode and
									// town with a space. For example, Modtagerpostnr "1000" and
									// Modtagerby "Town" give "1000 Town".
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtageradresse"].InnerText));
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtagerpostnr"].InnerText + " " + node["Modtagerby"].InnerText));
								}
							}
							else if (node["Kanal"].InnerText == "BGNR")
							{
								cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", node["Modtagerpostnr"].InnerText));
								cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", node["Modtagerby"].InnerText));
								cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
								cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtageradresse"].InnerText));
							}
							else
							{
								XmlElement StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
								XmlElement BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
								CommonTools.SplitAddress(node["Modtageradresse"].InnerText, ref StrtNm, ref BldgNb);
								cdtrPstlAdr.AppendChild(StrtNm);
								cdtrPstlAdr.AppendChild(BldgNb);

								if (node["Modtagerpostnr"] != null && !string.IsNullOrEmpty(node["Modtagerpostnr"].InnerText))
								{
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", node["Modtagerpostnr"].InnerText));
								}
								if (node["Modtagerby"] != null && !string.IsNullOrEmpty(node["Modtagerby"].InnerText))
								{
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", node["Modtagerby"].InnerText));
								}
								if (node["Modtagerlandekode"] != null && !string.IsNullOrEmpty(node["Modtagerlandekode"].InnerText))
								{
									cdtrPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
								}
							}

							Cdtr.AppendChild(cdtrPstlAdr);

							CdtTrfTxInf.AppendChild(Cdtr);
						}
						catch (Exception ex)
						{
							CustomExceptionHandler.ExceptionHandlerCreditorInformation(channel, ex, pmtInf_loopVariable);
							throw ex;
						}
						#endregion Cdtr

						#region CdtrAcct

						try
						{
							// Creditor Account
							if (payMeth == "TRF" || payMeth.Equals("TRFU", System.StringComparison.OrdinalIgnoreCase))
							{
								// A creditor account is written only for TRF/TRFU. The single |
								// evaluates both flags, and either one selects this branch.
								if (IsIbanMandatory | isOCR_NKC_NKV_NKP_NKR_NKS)
								{
									XmlNode cdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
									XmlNode id3 = sepaXmlDoc.CreateElement("Id");
									XmlNode othr = sepaXmlDoc.CreateElement("Othr");
									// For NK codes, the Othr id is chosen per code. NKC uses
									// CPRnr, NKV uses Modtagernummer, NKP uses Modtagernummer/Pnr,
									// NKR uses Modtagernummer/SEnr, and NKS uses SEnr. For
									// example, NKP with "100" and "200" gives "100/200". Kanal2
									// itself becomes the proprietary scheme name.
									if (isOCR_NKC_NKV_NKP_NKR_NKS)
									{
										string s = node["Kanal2"].InnerText;
										switch (s)
										{
											case "NKC":
												othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["CPRnr"].InnerText));
												id3.AppendChild(othr);
												break;
											case "NKV":
												othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagernummer"].InnerText));
												id3.AppendChild(othr);
												break;
											case "NKP":
												othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagernummer"].InnerText + "/" + node["Pnr"].InnerText));
												id3.AppendChild(othr);
												break;
											case "NKR":
												othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagernummer"].InnerText + "/" + node["SEnr"].InnerText));
												id3.AppendChild(othr);
												break;
											case "NKS":
												othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["SEnr"].InnerText));
												id3.AppendChild(othr);
												break;
										}
										XmlNode accountIdentification = sepaXmlDoc.CreateElement("SchmeNm");
										accountIdentification.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", node["Kanal2"].InnerText));
										othr.AppendChild(accountIdentification);
										cdtrAcct.AppendChild(id3);
										CdtTrfTxInf.AppendChild(cdtrAcct);
									}
									else
									{
										// This is reached only through IsIbanMandatory.
										// Kreditornummer is used as the id under proprietary
										// scheme OCR.
										othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Kreditornummer"].InnerText));
										id3.AppendChild(othr);

										XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
										schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
										othr.AppendChild(schmeNm);
										cdtrAcct.AppendChild(id3);
										CdtTrfTxInf.AppendChild(cdtrAcct);
									}

								}
								else
								{
									XmlNode cdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
									XmlNode id3 = sepaXmlDoc.CreateElement("Id");
									// Outside the flagged cases, a creditor IBAN takes precedence
									// over every Othr form.
									if (node["ModtagerbankIBAN"].InnerText != "")
									{
										id3.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["ModtagerbankIBAN"].InnerText));
									}
									else
									{
										XmlElement othr = sepaXmlDoc.CreateElement("Othr");
										// BGNR and PGNR both use Kreditornummer. PGNR is tagged
										// with code BBAN and BGNR with proprietary BGNR.
										if (node["Kanal"].InnerText == "BGNR" || node["Kanal"].InnerText == "PGNR")
										{
											othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Kreditornummer"].InnerText));
											id3.AppendChild(othr);
											XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
											if (node["Kanal"].InnerText == "PGNR")
											{
												schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
											}
											if (node["Kanal"].InnerText == "BGNR")
											{
												schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
											}
											othr.AppendChild(schmeNm);
										}
										else if (isOCR == true)
										{
											othr = sepaXmlDoc.CreateElement("Othr");
											if (node["Kreditornummer"] != null && !string.IsNullOrEmpty(node["Kreditornummer"].InnerText))
											{
												// Dashes are stripped from the OCR creditor number,
												// so "12-345" becomes "12345". The account number is
												// used only when Kreditornummer is empty.
												string tempKreditornummerWithoutDash = node["Kreditornummer"].InnerText.Replace("-", "");
												othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", tempKreditornummerWithoutDash));
											}
											//NOTE first if ment ocr, so modtagerbankkontonr shouldn't have a dash
											else if (node["Modtagerbankkontonr"] != null && !string.IsNullOrEmpty(node["Modtagerbankkontonr"].InnerText))
											{
												othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagerbankkontonr"].InnerText));
											}
											id3.AppendChild(othr);
											XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
											schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
											othr.AppendChild(schmeNm);
										}
										else
										{
											othr = sepaXmlDoc.CreateElement("Othr");
											// The default id joins creditor registration and
											// account number, just as the debtor BBAN does.
											othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagerbankregnr"].InnerText + node["Modtagerbankkontonr"].InnerText));
											id3.AppendChild(othr);
											XmlElement schmeNm = sepaXmlDoc.CreateElement("SchmeNm");
											if (node["Kanal"].InnerText == "01" || node["Kanal"].InnerText == "04" || node["Kanal"].InnerText == "71"
												|| node["Kanal"].InnerText == "73" || node["Kanal"].InnerText == "75")
											{
												schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
											}
											else
											{
												schmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
											}

											othr.AppendChild(schmeNm);
										}
									}
									cdtrAcct.AppendChild(id3);
									CdtTrfTxInf.AppendChild(cdtrAcct);

								}
							}

						}
						catch (Exception ex)
						{
							CustomExceptionHandler.ExceptionHandlerCreditorAccount(channel, ex, pmtInf_loopVariable);
							throw ex;
						}
						#endregion CdtrAcct

						#region RmtInf
						try
						{
							// Remittance information
							switch (node["Kanal"].InnerText)
							{
								case "67":
								case "57":
								case "61":
								case "65":
								case "83":
								case "86":
								case "21":
								case "63":
								case "97":
								case "51":
								case "99":
								case "58":
								case "53":
									{
										XmlNode InstrForDbtrAgt = sepaXmlDoc.CreateElement("InstrForDbtrAgt");
										InstrForDbtrAgt.InnerText = node["Kanal"].InnerText;
										CdtTrfTxInf.AppendChild(InstrForDbtrAgt);
										break;
									}
								case "SEPA":
									{
										XmlNode InstrForDbtrAgt = sepaXmlDoc.CreateElement("InstrForDbtrAgt");
										InstrForDbtrAgt.InnerText = "97";
										CdtTrfTxInf.AppendChild(InstrForDbtrAgt);
										break;
									}
								case "URGP":
									{
										XmlNode InstrForDbtrAgt = sepaXmlDoc.CreateElement("InstrForDbtrAgt");
										InstrForDbtrAgt.InnerText = "57";
										CdtTrfTxInf.AppendChild(InstrForDbtrAgt);
										break;
									}
							}

							// Purp/Prtry is added only when the reference has non-whitespace
							// content.
							if (node["Modtagerreference"] != null && node["Modtagerreference"].InnerText != "")
							{
								if (!string.IsNullOrWhiteSpace(node["Modtagerreference"].InnerText))
								{
									XmlNode purp = sepaXmlDoc.CreateElement("Purp");
									purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", node["Modtagerreference"].InnerText));
									CdtTrfTxInf.AppendChild(purp);
								}
							}


							// RmtInf is attached only if one of the blocks below gave it children.
							XmlNode RmtInf = sepaXmlDoc.CreateElement("RmtInf");

							string textLine = "";

							// Advice text lines are padded to 35 characters each and
							// grouped four at a time into one Ustrd element.
							if (isOCR && !string.IsNullOrEmpty(pmtTpInfCdOcr) && node["Debitoridentifikation"] != null &&
								!string.IsNullOrEmpty(node["Debitoridentifikation"].InnerText))
							{
								// The OCR suffix and debtor identification are joined directly.
								// For example, "XY" with "123" gives one Ustrd "XY123".
								textLine = textLine + pmtTpInfCdOcr + node["Debitoridentifikation"].InnerText;
								RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", textLine));
							}
							else if (isOCR)
							{
								// For OCR without a suffix or debtor id, advice text is used only
								// when there is exactly one Tekst. Advisering must exist under the
								// Betaling.
								XmlNodeList adviceTexts = node["Advisering"].SelectNodes("Tekst");
								if (adviceTexts != null && adviceTexts.Count == 1)
								{
									RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", adviceTexts[0].InnerText));
								}
							}
							else
							{
								XmlNodeList adviceTexts = node["Advisering"].SelectNodes("Tekst");
								if (adviceTexts.Count > 0)
								{
									textLine = "";
									// j counts Tekst lines from 1 and closes a group at every
									// multiple of 4. PadRight never truncates, so a text longer
									// than 35 characters keeps its full length.
									int j = 1;

									foreach (XmlNode currentAdviceTextNode in adviceTexts)
									{
										// Add advice test
										if (!string.IsNullOrEmpty(currentAdviceTextNode.InnerText))
										{
											textLine = textLine + currentAdviceTextNode.InnerText.PadRight(35, ' ');
										}
										else if (string.IsNullOrEmpty(currentAdviceTextNode.InnerText) && j < adviceTexts.Count)
										{
											// Empty text lines are kept as a point so the line count stays intact
											string tempMissingText = ".";
											textLine = textLine + tempMissingText.PadRight(35, ' ');
										}

										if ((j % 4) == 0) // there is only room for 4 text lines per Ustrd
										{
											RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", textLine));
											textLine = "";
										}

										j++;

									}

									// The trailing group is padded with "." lines until j-1 is a
									// multiple of 4. With five texts, the first Ustrd holds four
									// lines; the fifth line leaves j at 6, and the loop adds dots
									// at j=6, 7 and 8, stopping at 9. That yields a second Ustrd
									// of one text plus three dots.
									if (textLine != "")
									{
										for (; (j - 1) % 4 != 0;)
										{
											string txtPad = ".";
											textLine = textLine + txtPad.PadRight(35, ' ');
											j = j + 1;
										}

										RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", textLine));
									}
								}
							}

							// The structured creditor reference is typed SCOR. Issr ISO is added
							// only when Debitoridentifikation is longer than two characters and
							// starts with "RF".
							if (IsIbanMandatory == true || node["Kanal2"].InnerText == "SCOR")
							{
								XmlElement strd, cdtrRefInf, accCdtTrfTxInf_RmtInf_Strd_CdtrRefInf_Tp, accCdtTrfTxInf_RmtInf_Strd_CdtrRefInf_Tp_CdOrPrtry;
								strd = sepaXmlDoc.CreateElement("Strd");
								cdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");
								accCdtTrfTxInf_RmtInf_Strd_CdtrRefInf_Tp = sepaXmlDoc.CreateElement("Tp");
								accCdtTrfTxInf_RmtInf_Strd_CdtrRefInf_Tp_CdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
								accCdtTrfTxInf_RmtInf_Strd_CdtrRefInf_Tp_CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
								accCdtTrfTxInf_RmtInf_Strd_CdtrRefInf_Tp.AppendChild(accCdtTrfTxInf_RmtInf_Strd_CdtrRefInf_Tp_CdOrPrtry);

								if (node["Debitoridentifikation"].InnerText.Length > 2 && node["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
								{
									accCdtTrfTxInf_RmtInf_Strd_CdtrRefInf_Tp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
								}
								cdtrRefInf.AppendChild(accCdtTrfTxInf_RmtInf_Strd_CdtrRefInf_Tp);
								cdtrRefInf.AppendChild(accCdtTrfTxInf_RmtInf_Strd_CdtrRefInf_Tp);
								if (node["Kanal2"].InnerText == "SCOR")
								{
									cdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", node["Debitoridentifikation"].InnerText));
								}
								else
								{
									// Outside SCOR, the reference is prefixed with Kanal. For
									// example, Kanal "71" with "000123" gives "71/000123".
									cdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", node["Kanal"].InnerText + "/" + node["Debitoridentifikation"].InnerText));
								}
								strd.AppendChild(cdtrRefInf);
								RmtInf.AppendChild(strd);
							}

							if (node["Kanal"] != null)
							{
								// For Kanal 83, 86, 53 and URGP, a non-empty Afsenderreference is
								// sent as a referred document number with proprietary type DEBI.
								// Without it, no Strd is added.
								if (node["Kanal"].InnerText.Equals("83") || node["Kanal"].InnerText.Equals("86")
									|| node["Kanal"].InnerText.Equals("53") || node["Kanal"].InnerText.Equals("URGP"))
								{
									XmlNode strd = sepaXmlDoc.CreateElement("Strd");
									XmlNode rfrdDocInf = sepaXmlDoc.CreateElement("RfrdDocInf");
									XmlNode nb = sepaXmlDoc.CreateElement("Nb");
									if (node["Afsenderreference"] != null && !string.IsNullOrEmpty(node["Afsenderreference"].InnerText))
									{
										XmlNode tp = sepaXmlDoc.CreateElement("Tp");
										XmlNode cdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");

										XmlElement prtry = sepaXmlDoc.CreateElement("Prtry");
										prtry.InnerText = "DEBI";
										cdOrPrtry.AppendChild(prtry);
										tp.AppendChild(cdOrPrtry);
										rfrdDocInf.AppendChild(tp);

										nb.InnerText = node["Afsenderreference"].InnerText;
										rfrdDocInf.AppendChild(nb);
										strd.AppendChild(rfrdDocInf);
										RmtInf.AppendChild(strd);
									}
								}
							}

							if (RmtInf.HasChildNodes)
							{
								CdtTrfTxInf.AppendChild(RmtInf);
							}

							// The transaction completes this PmtInf. Appending the same container
							// to the root on every pass leaves a single copy, because AppendChild
							// moves a node that is already in the tree.
							PmtInf.AppendChild(CdtTrfTxInf);
							cstmrCdtTrfInitn.AppendChild(PmtInf);
							documentRoot.AppendChild(cstmrCdtTrfInitn);

						}
						catch (Exception ex)
						{
							CustomExceptionHandler.ExceptionHandlerRemittanceInformation(channel, ex, pmtInf_loopVariable);
							throw ex;
						}

						#endregion RmtInf

						if (pmtInf_loopVariable.SelectSingleNode("Betalingsmetode").InnerText != "" && pmtInf_loopVariable.SelectSingleNode("Betalingsmetode") != null)
						{
							string payMethod = pmtInf_loopVariable.SelectSingleNode("Betalingsmetode").InnerText;
						}

						DateTime end1 = DateTime.Now;
						string paymentEndDate = end1.ToString("yyyy-MM-dd HH:mm:ss.fff");

						// Each payment adds a Payment log row with its own start and end stamps.
						// All rows stay in allTransactionsStringData until
						// ExecuteTransactionFromString runs once after the loop and the re-parse.
						allTransactionsStringData = DBConnection.GenerateColumnValuesForTransactionLog(allTransactionsStringData, internalId, EnumTransactionType.Main(TransactionType.Payment), channel, paymentStartDate, paymentEndDate, pmtInf_loopVariable);
						paymentEndDate = "";
						paymentStartDate = "";
					} //pmtInf

					// Read back, so every element is in the pain.001.001.03 namespace the root declares.
					sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

					// Final Transaction to the DB
					DBConnection.ExecuteTransactionFromString(allTransactionsStringData);
				}
				catch (Exception)
				{
					// The exception is rethrown unchanged, so section errors reach the caller
					// after their handler has run.
					throw;
				}

			} // if (node.Count > 0)
			#endregion Payment

			// Returns true in both cases: when a document was built, and when no Betaling was
			// found and sepaXmlDoc was left untouched.
			return true;
		}
		
		/// <summary>
		/// Replaces the content of resultXml with a fixed result/version document. The argument
		/// must be a non-null document.
		/// </summary>
		public bool Version(ref XmlDocument resultXml)
		{
			resultXml.LoadXml("<result><version>Dalrodex BD ISO20022 Converter 2.00.05 (BDISO20022)</version></result>");
			return true;
		}

	}
}
