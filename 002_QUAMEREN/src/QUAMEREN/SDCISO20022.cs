/*
 * Converts between ISO 20022 XML and a flat in-house XML layout, and is published through MEF as
 * an IXmlConverter. ConvertAccountStatement reads a camt.053.001.02 statement document and writes
 * one Kontoudtog element per Stmt, with one Postering child per Ntry. ConvertPayment reads an
 * in-house document of Betaling elements under a GrpHdr and builds a pain.001.001.03 Document,
 * with one PmtInf holding one CdtTrfTxInf per Betaling. While doing so it collects transaction-log
 * values and runs them in one call at the end. Version returns a fixed identification document.
 * The methods share no fields and work only on their arguments; signed amounts are written with a
 * leading "+" or "-" and a comma as the decimal mark.
 */
using System;
using System.ComponentModel.Composition;
using System.Xml;
using System.Dynamic;
using System.Linq;

namespace QUAMEREN
{
    /// <summary>
    /// The Export attribute publishes this class as an IXmlConverter part, and the ExportMetadata
    /// entries travel with that export as key/value metadata. Channel is "SDC20022"; Description
    /// and Bank are empty strings.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel" ,   "SDC20022")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]

    public class SDCISO20022 : IXmlConverter
    {
            
        /// <summary>
        /// Validates the root namespace, then rebuilds resultXml from scratch by walking every Stmt
        /// and its Ntry children with namespace-bound XPath. resultXml must already be an instance,
        /// because only its content is replaced and the reference itself is never reassigned. The
        /// method returns true whenever it finishes; a missing required input node surfaces as an
        /// exception thrown partway through, leaving resultXml partly built.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {
            // Only a root element in the camt.053.001.02 namespace is accepted. Any other version
            // or message type throws here, before resultXml is touched.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
            {
                throw new Exception(string.Format("The file format ({0}) is incorrect according to the channel",accXml.DocumentElement.NamespaceURI));
            }

            // XPath 1.0 cannot match default-namespace elements by bare names, so every query
            // below uses the "x" prefix bound to the camt namespace. A query written without "x:"
            // would find nothing.
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(accXml.NameTable);
            namespaceManager.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");

            // Replaces whatever the caller's document held with a single empty result root.
            resultXml.LoadXml("<result></result>");
            // Output elements are created with an empty namespace URI, so the result carries no
            // namespace at all.
            var ns = "";
            
            XmlNode xn, xn2;
            XmlNode Msg;
            // Takes the first MsgId element anywhere in the document, in document order. Its text
            // is copied into every Kontoudtog; if no MsgId exists, the copied text is the empty
            // string.
            Msg = accXml.SelectSingleNode(".//x:MsgId", namespaceManager);
            string strMsgID = string.Empty;

            if (Msg != null)
            {
                strMsgID = Msg.InnerText;
            }

            // Create Kontoudtog
            foreach (XmlNode stmt in accXml.GetElementsByTagName("Stmt"))
            {
                // GetElementsByTagName compares qualified names, so statements are found only when
                // Stmt is written without a prefix. Here xn is moved from the root to the new
                // Kontoudtog, so every header field and every Postering below becomes a child of
                // that statement element.
                xn = resultXml.DocumentElement;
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", ns);
                xn.AppendChild(xn2);
                xn = xn2;

                //ID         
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "ID", ns);    
                // Each header field element is appended even when the source value is absent. This
                // keeps the same set of child elements in every Kontoudtog, with empty text where
                // data is missing.
                if(stmt.SelectSingleNode("x:Id", namespaceManager) != null)
                  xn2.InnerText = stmt.SelectSingleNode("x:Id", namespaceManager).InnerText;
                xn.AppendChild(xn2);

                //Dannelsestidspunkt
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", ns);
                // CreDtTm is read without a null check. A Stmt without it makes the chained
                // .InnerText throw, which ends the conversion.
                xn2.InnerText = CommonTools.FormatAccDate(stmt.SelectSingleNode("x:CreDtTm", namespaceManager).InnerText);
                xn.AppendChild(xn2);

                //Regnummer
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", ns); 
                // Regnummer is always written empty.
                xn.AppendChild(xn2);

                //Kontonummer
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", ns);    
                // The Othr/Id account identifier takes precedence over the IBAN. If the account
                // has neither, Kontonummer stays empty.
                if(stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", namespaceManager) != null)
                  xn2.InnerText = stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", namespaceManager).InnerText;
                else if(stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", namespaceManager) != null)
                  xn2.InnerText = stmt.SelectSingleNode("x:Acct/x:Id/x:IBAN", namespaceManager).InnerText;
                xn.AppendChild(xn2);

                //Kontoidentifikation   
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Kontoidentifikation", ns);    
                // Uses the Othr scheme code when one exists. Otherwise the literal "IBAN" is
                // written, also for an account that has neither a scheme name nor an IBAN.
                if(stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:SchmeNm/x:Cd", namespaceManager) != null)
                    xn2.InnerText = stmt.SelectSingleNode("x:Acct/x:Id/x:Othr/x:SchmeNm/x:Cd", namespaceManager).InnerText;
                else
                    xn2.InnerText = "IBAN";
                xn.AppendChild(xn2);

                //Valutakode  
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", ns);    
                if(stmt.SelectSingleNode("x:Acct/x:Ccy", namespaceManager) != null)
                    xn2.InnerText = stmt.SelectSingleNode("x:Acct/x:Ccy", namespaceManager).InnerText;
                xn.AppendChild(xn2);

                //BalanceType
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", ns);
                // BalanceType is the constant CLBD, whatever balances the statement actually
                // contains.
                xn2.InnerText= "CLBD";
                xn.AppendChild(xn2);
        
                //StartSaldo
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", ns);
                // Looks for a balance typed OPBD, then reads the indicator and amount of the first
                // such Bal. CRDT gives "+", and any other indicator gives "-". The dot becomes a
                // comma, so CRDT 1234.50 becomes "+1234,50" and DBIT 10.00 becomes "-10,00". With
                // no OPBD balance, Startsaldo stays empty.
                if(stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", namespaceManager) != null){
                  if(stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", namespaceManager).SelectSingleNode("x:CdtDbtInd", namespaceManager).InnerText == "CRDT")
                    xn2.InnerText= "+" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", namespaceManager).SelectSingleNode("x:Amt", namespaceManager).InnerText.Replace('.', ',');
                  else
                    xn2.InnerText= "-" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", namespaceManager).SelectSingleNode("x:Amt", namespaceManager).InnerText.Replace('.', ',');
                }
              xn.AppendChild(xn2);


                //Slutsaldo
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", ns);
                // Applies the same sign and decimal conversion as Startsaldo to the first CLBD
                // (closing booked) balance. It is left empty when no CLBD balance exists.
                if(stmt.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", namespaceManager) != null){
                  if(stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", namespaceManager).SelectSingleNode("x:CdtDbtInd", namespaceManager).InnerText == "CRDT")
                    xn2.InnerText= "+" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", namespaceManager).SelectSingleNode("x:Amt", namespaceManager).InnerText.Replace('.', ',');
                  else
                    xn2.InnerText= "-" + stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", namespaceManager).SelectSingleNode("x:Amt", namespaceManager).InnerText.Replace('.', ',');
                }
                xn.AppendChild(xn2);

                //Kredit/Debit indikator 
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", ns);    
                // Unlike Slutsaldo, this read is not guarded. A statement without a CLBD balance,
                // or a CLBD balance without CdtDbtInd, throws here.
                xn2.InnerText = stmt.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", namespaceManager).SelectSingleNode("x:CdtDbtInd", namespaceManager).InnerText;
                xn.AppendChild(xn2);

                //MessageId
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "MessageId", ns);    
                // The same message identifier is repeated in every statement of the message.
                xn2.InnerText = strMsgID;
                xn.AppendChild(xn2);
                
                //IBAN on stmt level
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", ns); 
                // Repeats the Kontonummer choice, Othr/Id first and then IBAN. Acct itself must
                // exist, otherwise the second SelectSingleNode is called on null and throws.
                var otherID = stmt.SelectSingleNode("x:Acct", namespaceManager);
                otherID = otherID.SelectSingleNode("x:Id/x:Othr/x:Id", namespaceManager);
                if(otherID != null)
                {
                  xn2.InnerText = otherID.InnerText;
                }
                else
                {
                  otherID = stmt.SelectSingleNode("x:Acct", namespaceManager);
                  otherID = otherID.SelectSingleNode("x:Id/x:IBAN", namespaceManager);
                  if (otherID != null)
                  {
                    xn2.InnerText = otherID.InnerText;
                  }
                }
                xn.AppendChild(xn2);


              // Create Posteringer
              foreach (XmlNode ntry in stmt.SelectNodes("x:Ntry", namespaceManager))
                {
                // Each Ntry becomes a Postering appended to the current Kontoudtog. From here on,
                // xn3 holds the Postering while xn2 is reused for each field, and xn stays on the
                // statement so the next entry lands beside this one.
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Postering", ns);
                xn.AppendChild(xn2);
                XmlNode xn3 = xn2;

                //Posteringstype            
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", ns);
                // The element is appended before its text is set; this works because it is the
                // same live node. The text joins domain code, family code and sub-family code with
                // no separator, for example PMNT + RCDT + DMCT gives "PMNTRCDTDMCT". Missing parts
                // are skipped, so the result can be shorter or empty.
                xn3.AppendChild(xn2);
                var PTH = "";
                if (ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", namespaceManager) != null)
                  PTH += ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", namespaceManager).InnerText; 
                if (ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", namespaceManager) != null)
                  PTH += ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", namespaceManager).InnerText; 
                if (ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", namespaceManager) != null)
                  PTH += ntry.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", namespaceManager).InnerText;
               
                xn2.InnerText = PTH;

                //Posteringsdato
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", ns);
                // The booking date prefers DtTm over Dt and is formatted through
                // CommonTools.FormatAccDate. If neither exists, the element stays empty.
                if(ntry.SelectSingleNode("x:BookgDt/x:DtTm", namespaceManager) != null)
                  xn2.InnerText = CommonTools.FormatAccDate(ntry.SelectSingleNode("x:BookgDt/x:DtTm", namespaceManager).InnerText);
                else if(ntry.SelectSingleNode("x:BookgDt/x:Dt", namespaceManager) != null)
                  xn2.InnerText = CommonTools.FormatAccDate(ntry.SelectSingleNode("x:BookgDt/x:Dt", namespaceManager).InnerText);
                xn3.AppendChild(xn2);

                //Rentedato
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", ns);
                // The value date uses the same DtTm-then-Dt preference as the booking date.
                if (ntry.SelectSingleNode("x:ValDt/x:DtTm", namespaceManager) != null)
                    xn2.InnerText = CommonTools.FormatAccDate(ntry.SelectSingleNode("x:ValDt/x:DtTm", namespaceManager).InnerText);
                else if(ntry.SelectSingleNode("x:ValDt/x:Dt", namespaceManager) != null)
                    xn2.InnerText = CommonTools.FormatAccDate(ntry.SelectSingleNode("x:ValDt/x:Dt", namespaceManager).InnerText);
                xn3.AppendChild(xn2);

                //Valutakode            
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", ns);
                // Both the Amt element and its Ccy attribute are required here. If either is
                // missing, a null is dereferenced and the conversion throws.
                xn2.InnerText = ntry.SelectSingleNode("x:Amt", namespaceManager).Attributes.GetNamedItem("Ccy").InnerText;
                xn3.AppendChild(xn2);

                //Valutakurs - Mangler i input. Sat som null
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", ns);
                // Valutakurs is appended with no text.
                xn3.AppendChild(xn2);

                //Beløb 
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Belob", ns);
                // CdtDbtInd is required. CRDT gives a "+" prefix and every other value gives "-",
                // with the dot replaced by a comma, the same as for the balances.
                if(ntry.SelectSingleNode("x:CdtDbtInd", namespaceManager).InnerText == "CRDT")
                    xn2.InnerText= "+" + ntry.SelectSingleNode("x:Amt", namespaceManager).InnerText.Replace('.', ',');
                else
                    xn2.InnerText= "-" + ntry.SelectSingleNode("x:Amt", namespaceManager).InnerText.Replace('.', ',');
                xn3.AppendChild(xn2);

                //Posteringstekst
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", ns);
                // The entry-level proprietary bank transaction code comes first. The
                // transaction-detail code is used only when the entry level produced empty text,
                // whether because the node was missing or because it was empty. A path through
                // NtryDtls/TxDtls returns the first match across all transaction details of the
                // entry.
                if(ntry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", namespaceManager) != null)
                  xn2.InnerText = ntry.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", namespaceManager).InnerText;
                if(xn2.InnerText == "" && (ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:BkTxCd/x:Prtry/x:Cd", namespaceManager) != null))
                  xn2.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:BkTxCd/x:Prtry/x:Cd", namespaceManager).InnerText;
                xn3.AppendChild(xn2);

                //Egenreference
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", ns);
                // Takes the EndToEndId of the first transaction detail that has one.
                if(ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", namespaceManager) != null)
                  xn2.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", namespaceManager).InnerText;
                xn3.AppendChild(xn2);

                //Afsenderreference
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", ns);
                // Afsenderreference is appended with no text.
                xn3.AppendChild(xn2);

                //Bankreference
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", ns);
                // Bankreference is filled from AddtlInfInd/MsgNmId when present.
                if(ntry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", namespaceManager) != null)
                  xn2.InnerText = ntry.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", namespaceManager).InnerText;
                xn3.AppendChild(xn2);

                //Saldo
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Saldo", ns);
                // Saldo and Kontonavn are both appended with no text.
                xn3.AppendChild(xn2);

                //Kontonavn             
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", ns);
                xn3.AppendChild(xn2);

                //IBAN
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "IBAN", ns);
                // The IBAN is always taken from the creditor account of the transaction details,
                // whatever the entry's credit/debit direction.
                if(ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", namespaceManager) != null)
                    xn2.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", namespaceManager).InnerText;
                xn3.AppendChild(xn2);

                //Kreditornr
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Kreditornr", ns);    
                // Kreditornr is filled from the creditor account's Othr/Id, again without regard
                // to direction.
                if(ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:Othr/x:Id", namespaceManager) != null)
                  xn2.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:Othr/x:Id", namespaceManager).InnerText;
                xn3.AppendChild(xn2);

                //Kortart                       
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Kortart", ns);
                // Kortart is filled from the referred document number in the structured remittance
                // data.
                if(ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:RfrdDocInf/x:Nb", namespaceManager) != null)
                  xn2.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:RfrdDocInf/x:Nb", namespaceManager).InnerText;
                xn3.AppendChild(xn2);

                //Modtagernavn  
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Modtagernavn", ns);
                // For a DBIT entry the counterparty is the creditor. For every other indicator,
                // CRDT included, the debtor's name is used. CdtDbtInd must exist, or this
                // comparison throws.
                if(ntry.SelectSingleNode("x:CdtDbtInd", namespaceManager).InnerText == "DBIT")
                {
                  if(ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", namespaceManager) != null)
                    xn2.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", namespaceManager).InnerText;
                }
                else
                {
                  if(ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", namespaceManager) != null)
                    xn2.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", namespaceManager).InnerText;
                }
                xn3.AppendChild(xn2);

                //Modtageradresse               
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Modtageradresse", ns);
                // Starts as an empty stand-alone element so that the loop below runs zero times
                // when no postal address is found, leaving Modtageradresse empty.
                var Node_Address = resultXml.CreateNode(XmlNodeType.Element, "Adresse", ns);
                if(ntry.SelectSingleNode("x:CdtDbtInd", namespaceManager).InnerText == "DBIT")
                {
                  // Picks the address of the same party as the name above: Cdtr for DBIT, Dbtr
                  // otherwise.
                  if(ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:PstlAdr", namespaceManager) != null)
                    Node_Address = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:PstlAdr", namespaceManager);
                }
                else
                {
                  if(ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:PstlAdr", namespaceManager) != null)
                    Node_Address = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:PstlAdr", namespaceManager);
                }
                // Builds one line from the address children in their source order, each followed
                // by its separator. For example StrtNm "Main", BldgNb "5", PstCd "1000", TwnNm
                // "City", Ctry "DK" gives "Main 5, 1000 City, DK " with the trailing space kept.
                // Names are compared with Name, so prefixed source elements would not match. Any
                // other child element is ignored.
                foreach(XmlNode subnode in Node_Address.ChildNodes){
                  if(subnode.Name == "StrtNm")
                    xn2.InnerText = xn2.InnerText + subnode.InnerText + " ";
                  if(subnode.Name == "BldgNb")
                    xn2.InnerText = xn2.InnerText + subnode.InnerText + ", ";
                  if(subnode.Name == "PstCd")
                    xn2.InnerText = xn2.InnerText + subnode.InnerText + " ";
                  if(subnode.Name == "TwnNm")
                    xn2.InnerText = xn2.InnerText + subnode.InnerText + ", ";
                  if(subnode.Name == "Ctry")
                    xn2.InnerText = xn2.InnerText + subnode.InnerText + " ";
                  if(subnode.Name == "AdrLine")
                    xn2.InnerText = xn2.InnerText + subnode.InnerText + " ";
                }
                
                xn3.AppendChild(xn2);

                //Tilbageforselsarsagskode
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", ns);
                // Tilbageforsel is appended with no text.
                xn3.AppendChild(xn2);

                //Indbetaler(1-5)
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", ns);
                // Indbetaler1 to Indbetaler5 are appended as empty placeholders, in numeric order.
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", ns);
                xn3.AppendChild(xn2);

                //Debitorident                  
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", ns);
                // Debitorident is filled from the creditor reference in the structured remittance
                // data.
                if(ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", namespaceManager) != null)
                  xn2.InnerText = ntry.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", namespaceManager).InnerText;
                xn3.AppendChild(xn2);

                //Refprimdok            
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", ns);
                // Refprimdok, Meddelelsesnr and Arkivopl are appended with no text.
                xn3.AppendChild(xn2);

                //Meddelelsesnr
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", ns);
                xn3.AppendChild(xn2);

                //Arkivopl
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", ns);
                xn3.AppendChild(xn2);

                //Refkode(1-6)          
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", ns);
                // The Refkode/Reftekst pairs 1 to 6 are appended empty, interleaved pair by pair.
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", ns);
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", ns)
                ;                
                xn3.AppendChild(xn2);
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", ns);
                xn3.AppendChild(xn2);

                //Advisering(Tekst)           
                xn2 = resultXml.CreateNode(XmlNodeType.Element, "Advisering", ns);
                // Advisering is appended first and kept as Advisor. Every Ustrd under any
                // transaction detail then becomes a Tekst child, in document order. An entry
                // without unstructured remittance data keeps an empty Advisering.
                xn3.AppendChild(xn2);

                //Tekst             

                var Advisor = xn2;
                foreach (XmlNode Untdord in ntry.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", namespaceManager))
                {
                  xn2 = resultXml.CreateNode(XmlNodeType.Element, "Tekst", ns);
                  xn2.InnerText = Untdord.InnerText;
                  Advisor.AppendChild(xn2);
                }
            }
          }
            // Reached only if no statement or entry threw.
            return true;
        }
       
        /// <summary>
        /// Builds a pain.001.001.03 credit transfer initiation from the in-house Betaling elements,
        /// logging a header row and one row per payment. The root must have a GrpHdr child, because
        /// GrpHdr/MsgId is dereferenced before any other check. When no Betaling exists, sepaXmlDoc
        /// is left as it was and true is returned. Each payment passes through a fixed order of
        /// stage blocks, and each block reports its own failure to a CustomExceptionHandler method
        /// before rethrowing.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
          XmlNodeList Node_Payment;
          XmlNode Node_Instruct;
            XmlNode xnroot = paymentXml.DocumentElement;
            // Finds Betaling elements at any depth. Their count decides whether any output is
            // produced, and it becomes NbOfTxs.
            Node_Payment = paymentXml.GetElementsByTagName("Betaling");
            if (Node_Payment.Count > 0)
            {
              // The caller's variable is pointed to a newly created document rather than having an
              // existing one filled.
              sepaXmlDoc = new XmlDocument();
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "utf-8", string.Empty));
                sepaXmlDoc.PreserveWhitespace = true;
                // The root is created without a namespace, and both xmlns declarations are set as
                // plain attributes on it.
                XmlElement Doc = sepaXmlDoc.CreateElement("Document");
                Doc.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                Doc.SetAttribute("xmlns", @"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(Doc);
                // SQLPaymentHead accumulates text. Each GenerateColumnValuesForTransactionLog call
                // receives the current value and its result replaces it, so the header row and
                // every payment row are collected before a single execution at the end.
                var SQLPaymentHead = "";
                var TstampP = "";
                var TstampPEnd = "";
                // The archive reference used in every log call is the input MsgId, or a fixed
                // fallback text when MsgId is missing or empty. The output header instead falls
                // back to a generated id in that case, so the two can differ.
                var ArchivRefE = xnroot["GrpHdr"]["MsgId"] != null && xnroot["GrpHdr"]["MsgId"].InnerText != "" ? xnroot["GrpHdr"]["MsgId"].InnerText : "No message id available";

                // Created once and shared: the group header and every PmtInf are appended to this
                // same element.
                XmlElement CstmrCreditTransferInit = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

                // Every exception thrown below, including those rethrown after a handler has run,
                // ends in the catch at the end of this block. The log statement is then not
                // executed, sepaXmlDoc keeps what was built so far, and the exception reaches the
                // caller.
                try
                {
                try
                {
                    #region Prepare header for audit log use
                    // Start and end timestamps around the header build, with millisecond
                    // precision, go into the header's log row.
                    string TstampGrpHdr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                    XmlElement GroupHeader = sepaXmlDoc.CreateElement("GrpHdr");
                    // MsgId is copied from the input when present and non-empty. Otherwise
                    // CommonTools.GetMsgid supplies one.
                    if (xnroot["GrpHdr"]["MsgId"] != null && xnroot["GrpHdr"]["MsgId"].InnerText != "")
                    {
                        GroupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", xnroot["GrpHdr"]["MsgId"].InnerText));
                    }
                    else
                    {
                        GroupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                    }

                    GroupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                    
                    // Reads Statusniveau from the first Betaling directly under the root, and that
                    // single value serves the whole message. If the root has no direct Betaling
                    // child, this line throws even though Betaling elements were found deeper.
                    if(xnroot["Betaling"]["Statusniveau"] != null && xnroot["Betaling"]["Statusniveau"].InnerText != "")
                    { 
                      XmlElement Authtn = sepaXmlDoc.CreateElement("Authstn");
                      Authtn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", xnroot["Betaling"]["Statusniveau"].InnerText));
                      GroupHeader.AppendChild(Authtn);
                    }
                    
                    // For example, 3 Betaling elements give NbOfTxs "3". Each becomes one PmtInf
                    // carrying exactly one CdtTrfTxInf, so this count equals the transactions
                    // written.
                    GroupHeader.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", Node_Payment.Count.ToString()));

                    XmlElement InitgPty = sepaXmlDoc.CreateElement("InitgPty");

                    // The initiating party's name is added only when non-empty. The Id/OrgId/Othr
                    // chain below is always built.
                    if(xnroot["GrpHdr"]["InitgPtyNm"] != null && xnroot["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        InitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", xnroot["GrpHdr"]["InitgPtyNm"].InnerText));

                    XmlElement Id = sepaXmlDoc.CreateElement("Id");
                    InitgPty.AppendChild(Id);

                    XmlElement OrgId = sepaXmlDoc.CreateElement("OrgId");
                    Id.AppendChild(OrgId);

                    XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                    // Othr/Id is optional, but Othr always receives SchmeNm with Cd "BANK".
                    // Without an InitgPtyId, Othr therefore holds only the scheme name.
                    if (xnroot["GrpHdr"]["InitgPtyId"] != null && xnroot["GrpHdr"]["InitgPtyId"].InnerText != "")
                        Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", xnroot["GrpHdr"]["InitgPtyId"].InnerText));
                    OrgId.AppendChild(Othr);
                    
                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                    Othr.AppendChild(SchmeNm);

                    GroupHeader.AppendChild(InitgPty);
                    // Appended before any PmtInf, so GrpHdr is the first child of CstmrCdtTrfInitn
                    // as pain.001 requires.
                    CstmrCreditTransferInit.AppendChild(GroupHeader);

                    string TstampGrpHdrd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                    string PrtryUin = xnroot["Betaling"]["Betalingsmetode"].InnerText != "" && xnroot["Betaling"]["Betalingsmetode"] != null ?  xnroot["Betaling"]["Betalingsmetode"].InnerText : null;
                    
                    // Adds the header row: transaction type Header, the channel, both timestamps
                    // and the whole input root.
                    SQLPaymentHead = DBConnection.GenerateColumnValuesForTransactionLog(SQLPaymentHead, ArchivRefE, EnumTransactionType.Main(TransactionType.Header), usedChannel, TstampGrpHdr, TstampGrpHdrd, xnroot);

                    #endregion

                  }
                catch (Exception EXP)
                {
                  // The header-stage handler receives the whole input document, not a single
                  // payment. The rethrow then reaches the outer try.
                  CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel , EXP, paymentXml);
                  throw EXP;
                }
                // Each Betaling produces its own PmtInf. The three flags are recomputed per
                // payment and decide the PmtTpInf, creditor agent, creditor account and remittance
                // layout below.
                foreach (XmlNode Structure in Node_Payment)
                {
                  // Betalingsmetode is read before any stage try block. If it is missing, the
                  // exception reaches the outer catch without a stage handler being called.
                  var PaymentMethod = Structure.SelectSingleNode("Betalingsmetode").InnerText;
                  Node_Instruct = Structure;
                
                  // Start time of this payment's log row. It is cleared again after the row is
                  // generated.
                  TstampP = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                  XmlElement PaymentInfo = sepaXmlDoc.CreateElement("PmtInf");
                  bool noGroup = false;
                  bool Nordeapayment = false;
                  bool WSpecialCodeN = false;

                  try
                  {                   
                      // TekniskReference serves as the PmtInfId here and later as the EndToEndId.
                      PaymentInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", Node_Instruct["TekniskReference"].InnerText));
                      PaymentInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", PaymentMethod));

                      // Kanal values 01, 04, 15, 41, 71, 73 and 75 set noGroup. The effect is no
                      // CdtrAgt, a creditor account taken from Kreditornummer under the OCR
                      // scheme, and a structured reference "Kanal/Debitoridentifikation". Kanal
                      // must exist here, or the first comparison throws.
                      if(Node_Instruct["Kanal"].InnerText == "01" ||
                        Node_Instruct["Kanal"].InnerText == "04" ||
                        Node_Instruct["Kanal"].InnerText == "15" ||
                        Node_Instruct["Kanal"].InnerText == "41" ||
                        Node_Instruct["Kanal"].InnerText == "71" ||
                        Node_Instruct["Kanal"].InnerText == "73" ||
                        Node_Instruct["Kanal"].InnerText == "75")
                      {
                        noGroup = true;
                      }

                      // Kanal2 codes NKC, NKV, NKP, NKR and NKS set this flag. The effect is no
                      // LclInstrm from Kanal2, no CdtrAgt, and a creditor account id assembled
                      // from CPRnr, Modtagernummer, Pnr or SEnr depending on the code.
                      if(Node_Instruct["Kanal2"].InnerText == "NKC" ||
                        Node_Instruct["Kanal2"].InnerText == "NKV" ||
                        Node_Instruct["Kanal2"].InnerText == "NKP" ||
                        Node_Instruct["Kanal2"].InnerText == "NKR" ||
                        Node_Instruct["Kanal2"].InnerText == "NKS")
                      {
                        Nordeapayment = true;
                      }

                      // Kanal BGNR suppresses the CdtrAgt block and selects the BGNR address and
                      // account handling further down.
                      if(Node_Instruct["Kanal"].InnerText == "BGNR"){
                        WSpecialCodeN = true;
                      }

                      XmlElement PmTtpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                      // InstrPrty is independent of the service level below. Kanal HIGH with
                      // method TRF therefore gives both InstrPrty HIGH and SvcLvl Cd NURG.
                      if (Node_Instruct["Kanal"].InnerText == "HIGH")
                      {
                          PmTtpInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrPrty", "HIGH"));
                      }

                      // SEPA gets service level SEPA. Other channels get a service level only when
                      // the method is not CHK or the Kanal is CASH. URGP and SDURGP map to URGP,
                      // SUPPURNS maps to URNS, and everything else maps to NURG. A CHK payment on
                      // any other Kanal gets no SvcLvl.
                      if (Node_Instruct["Kanal"].InnerText == "SEPA")
                      {
                          XmlElement SvcLvl;
                          SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                          SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                          PmTtpInf.AppendChild(SvcLvl);
                      }
                      else if (PaymentMethod != "CHK" || Node_Instruct["Kanal"].InnerText == "CASH")
                      {
                          XmlElement SvcLvl;
                          SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                          if (Node_Instruct["Kanal"].InnerText == "URGP" || Node_Instruct["Kanal"].InnerText == "SDURGP")
                          {
                              SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                          }
                          else if (Node_Instruct["Kanal"].InnerText == "SUPPURNS")
                          {
                              SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URNS"));
                          }
                          else{
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                          }
                          PmTtpInf.AppendChild(SvcLvl);
                      }

                      // The two LclInstrm conditions exclude each other: an empty Kanal2 with
                      // Kanal SEPA gives Cd "IN", while a non-empty Kanal2 is copied as the code.
                      // At most one LclInstrm is written, and none for the five Kanal2 codes of
                      // the flag set above.
                      if(Node_Instruct["Kanal2"].InnerText == null || (string.IsNullOrEmpty(Node_Instruct["Kanal2"].InnerText) && Node_Instruct["Kanal"].InnerText == "SEPA"))
                      {
                        XmlElement LclInstrm;
                        LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                        LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                        PmTtpInf.AppendChild(LclInstrm);
                      }

                    
                      if(Node_Instruct["Kanal2"].InnerText != null && !string.IsNullOrEmpty(Node_Instruct["Kanal2"].InnerText))
                      {
                          if (!Nordeapayment)
                          {
                              XmlElement LclInstrm =
                                  sepaXmlDoc.CreateElement("LclInstrm");
                              LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd",
                                  Node_Instruct["Kanal2"].InnerText));
                              PmTtpInf.AppendChild(LclInstrm);
                          }
                      }

                      // PmtTpInf is appended even when empty. For example, a CHK payment with
                      // Kanal PUDB and an empty Kanal2 matches no branch above.
                      PaymentInfo.AppendChild(PmTtpInf);
                      // The execution date is Betalingsdato formatted by CommonTools.FormatDate.
                      PaymentInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(Node_Instruct["Betalingsdato"].InnerText)));
                  }
                  catch (Exception EXP)
                  {
                      // Payment-level stage handlers receive the single Betaling node, which lets
                      // the failure be tied to one payment.
                      CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, EXP, Structure);
                      throw EXP;
                  }


                  try
                  {
                    XmlElement Debtor = sepaXmlDoc.CreateElement("Dbtr");
                    // The debtor is only a name plus a postal address carrying just the country
                    // code.
                    Debtor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", Node_Instruct["Firmanavn"].InnerText));

                    XmlElement PostalAddress;
                    PostalAddress = sepaXmlDoc.CreateElement("PstlAdr");
                    PostalAddress.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", Node_Instruct["Afsenderlandekode"].InnerText));
                    Debtor.AppendChild(PostalAddress);

                    PaymentInfo.AppendChild(Debtor);
                  }
                  catch (Exception EXP)
                  {
                      CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, EXP, Structure);
                      throw EXP;
                  }

                  try
                  {
                    XmlElement DebtAccnt;
                    DebtAccnt = sepaXmlDoc.CreateElement("DbtrAcct");
                    XmlElement IdIban;
                    IdIban = sepaXmlDoc.CreateElement("Id");

                    // A non-empty Afsenderbankiban is written as the IBAN. Otherwise registration
                    // number and account number are joined without a separator under scheme BBAN,
                    // for example "1234" and "0001234567" give "12340001234567".
                    if(Node_Instruct["Afsenderbankiban"].InnerText == "")
                    {
                        XmlElement Othr;
                        Othr = sepaXmlDoc.CreateElement("Othr");
                        Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", Node_Instruct["Afsenderbankregnr"].InnerText + Node_Instruct["Afsenderbankkontonr"].InnerText));
                        
                        XmlElement SchmeNm;
                        SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                        SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                        Othr.AppendChild(SchmeNm);

                        IdIban.AppendChild(Othr);
                    }
                    else
                    {
                        IdIban.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", Node_Instruct["Afsenderbankiban"].InnerText));
                    }

                    DebtAccnt.AppendChild(IdIban);
                    // The account currency is set from Afsenderbankvaluta.
                    DebtAccnt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", Node_Instruct["Afsenderbankvaluta"].InnerText));

                    PaymentInfo.AppendChild(DebtAccnt);
                  }
                  catch (Exception EXP)
                  {
                    CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, EXP, Structure);
                    throw EXP;
                  }

                  try
                  {
                    XmlElement DebtAgent;
                    DebtAgent = sepaXmlDoc.CreateElement("DbtrAgt");
                    XmlElement FinInstnId;
                    FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                    // BIC is optional. The agent's country is added for every Kanal except "83",
                    // so with no BIC and Kanal 83 the FinInstnId element stays empty.
                    if(Node_Instruct["Afsenderbankswift"] != null && Node_Instruct["Afsenderbankswift"].InnerText != ""){
                      FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", Node_Instruct["Afsenderbankswift"].InnerText));
                    }
                    if(Node_Instruct["Kanal"] == null || Node_Instruct["Kanal"].InnerText != "83")
                    {
                      XmlElement PostalAccount;
                      PostalAccount = sepaXmlDoc.CreateElement("PstlAdr");
                      PostalAccount.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", Node_Instruct["Afsenderbanklandekode"].InnerText));
                      FinInstnId.AppendChild(PostalAccount);
                    }

                    DebtAgent.AppendChild(FinInstnId);
                    PaymentInfo.AppendChild(DebtAgent);                
                  }
                  catch (Exception EXP)
                  {
                    CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, EXP, Structure);
                    throw EXP;
                  }
                  

                  XmlElement CVTransfer;
                      
                  // Created outside the stage try blocks so that the transaction, creditor and
                  // remittance stages all add to the same element.
                  CVTransfer = sepaXmlDoc.CreateElement("CdtTrfTxInf");

                  try
                  {
                    // The single "&" evaluates both operands, so Afsender1 must exist for every
                    // Kanal, not only 01, 41 and 73. UltmtDbtr goes into PmtInf, after DbtrAgt.
                    if(((Node_Instruct["Kanal"].InnerText == "01" ||
                        Node_Instruct["Kanal"].InnerText == "41" ||
                        Node_Instruct["Kanal"].InnerText == "73") & Node_Instruct["Afsender1"].InnerText != ""))
                    {
                        XmlElement UltmtDebtor;
                        UltmtDebtor = sepaXmlDoc.CreateElement("UltmtDbtr");
                        UltmtDebtor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", Node_Instruct["Afsender1"].InnerText));
                        XmlElement XlmPstlAdr;
                        XlmPstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                        if(Node_Instruct["Afsender3"].InnerText != "")
                        {
                            XmlNode StrtNm;
                            XmlNode BldgNb;
                            // Both elements start empty and are passed by ref, so whatever
                            // SplitAddress leaves in them is appended, even when one ends up
                            // empty.
                            StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                            BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");

                            CommonTools.SplitAddress(Node_Instruct["Afsender3"].InnerText, ref StrtNm, ref BldgNb);
                            XlmPstlAdr.AppendChild(StrtNm);
                            XlmPstlAdr.AppendChild(BldgNb);
                        }

                        XlmPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", Node_Instruct["Afsenderpostnr"].InnerText));
                        XlmPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", Node_Instruct["Afsenderby"].InnerText));
                        XlmPstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", Node_Instruct["Afsenderlandekode"].InnerText));
                        UltmtDebtor.AppendChild(XlmPstlAdr);
                        PaymentInfo.AppendChild(UltmtDebtor);
                    }

                    // ChrgBr sits at PmtInf level after any UltmtDbtr and is written only for a
                    // non-empty Omkostningskode1.
                    if (Node_Instruct["Omkostningskode1"].InnerText != "")
                    {
                        PaymentInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", Node_Instruct["Omkostningskode1"].InnerText));
                    }

                    XmlElement PaymId;
                    PaymId = sepaXmlDoc.CreateElement("PmtId");
                    // InstrId is optional and placed before EndToEndId, which is always written.
                    if(Node_Instruct["Afsenderreference"] != null && !string.IsNullOrEmpty(Node_Instruct["Afsenderreference"].InnerText))
                        PaymId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", Node_Instruct["Afsenderreference"].InnerText));

                    PaymId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", Node_Instruct["TekniskReference"].InnerText));

                    CVTransfer.AppendChild(PaymId);

                    XmlElement Amount;
                    Amount = sepaXmlDoc.CreateElement("Amt");

                    // Without a counter-value currency, the amount is InstdAmt in Valutakode. With
                    // one, EqvtAmt carries the amount in Valutakode plus CcyOfTrf set to
                    // Modvaerdivalutakode. Belob always passes through CommonTools.GetAmount
                    // first.
                    if(Node_Instruct["Modvaerdivalutakode"].InnerText == "")
                    {
                        XmlElement InstdAmount;
                        InstdAmount = sepaXmlDoc.CreateElement("InstdAmt");
                        InstdAmount.InnerText = CommonTools.GetAmount(Node_Instruct["Belob"].InnerText);
                        InstdAmount.SetAttribute("Ccy", Node_Instruct["Valutakode"].InnerText);
                        Amount.AppendChild(InstdAmount);
                        CVTransfer.AppendChild(Amount);
                    }
                    else
                    {
                      XmlElement EqvtAmount;
                      EqvtAmount = sepaXmlDoc.CreateElement("EqvtAmt");

                      XmlElement _amt;
                      _amt = sepaXmlDoc.CreateElement("Amt");
                      _amt.InnerText = CommonTools.GetAmount(Node_Instruct["Belob"].InnerText);
                      _amt.SetAttribute("Ccy", Node_Instruct["Valutakode"].InnerText);
                      EqvtAmount.AppendChild(_amt);

                      EqvtAmount.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", Node_Instruct["Modvaerdivalutakode"].InnerText));
                      Amount.AppendChild(EqvtAmount);

                      CVTransfer.AppendChild(Amount);
                    }
                    
                    // XchgRateInf is written only when Kurstype is non-empty, and then holds
                    // RateTp.
                    if(Node_Instruct["Kurstype"].InnerText != "")
                    {
                        XmlElement XchgRateInf;
                        XchgRateInf = sepaXmlDoc.CreateElement("XchgRateInf");
                        
                        if(Node_Instruct["Kurstype"].InnerText != ""){
                            XchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", Node_Instruct["Kurstype"].InnerText));
                        }
                        CVTransfer.AppendChild(XchgRateInf);
                    }

                    // Cheques always get ChqTp BCHQ. Except for Kanal CASH, the Kanal also becomes
                    // the delivery method code, and a non-empty Kanal2 becomes the forms code.
                    if(PaymentMethod == "CHK")
                    {
                        XmlElement ChqInfo;
                        ChqInfo = sepaXmlDoc.CreateElement("ChqInstr");
                        ChqInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                        if(Node_Instruct["Kanal"].InnerText != "CASH")
                        {
                            XmlElement DeliveryMethod;
                            DeliveryMethod = sepaXmlDoc.CreateElement("DlvryMtd");
                            DeliveryMethod.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", Node_Instruct["Kanal"].InnerText));
                            ChqInfo.AppendChild(DeliveryMethod);
                            
                            if(Node_Instruct["Kanal2"].InnerText != ""){
                                ChqInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", Node_Instruct["Kanal2"].InnerText));
                            }
                            //if channel is PUDB and debit bank code is DK, PrtLoctn field is mandatory as per Direct Pay spec 
                            if(Node_Instruct["Kanal"].InnerText == "PUDB" && Node_Instruct["Afsenderbanklandekode"].InnerText=="DK"){
                               ChqInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", Node_Instruct["Afsenderbankregnr"].InnerText));
                            }
                        }
                        CVTransfer.AppendChild(ChqInfo);
                    }
                  }
                  catch (Exception EXP)
                  {
                      CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, EXP, Structure);
                      throw EXP;
                  }

                  try
                  {
                    // CdtrAgt applies only to TRF payments outside noGroup, the Kanal2 flag set
                    // and BGNR. BIC takes precedence; without one, a non-empty Modtagerbanknummer
                    // gives a clearing-system member id with Modtagerbankkode as the system code.
                    if (PaymentMethod == "TRF" && !noGroup && !Nordeapayment && !WSpecialCodeN)
                    {
                        XmlElement CreditorAgt;
                        CreditorAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                        XmlElement FinIstnId;
                        FinIstnId = sepaXmlDoc.CreateElement("FinInstnId");
                        if (Node_Instruct["Modtagerbankswift"].InnerText != "")
                        {
                          FinIstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", Node_Instruct["Modtagerbankswift"].InnerText));
                        }
                        else if (Node_Instruct["Modtagerbanknummer"].InnerText != "")
                        {
                            XmlElement ClrSysMmbId;
                            ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");

                            XmlElement ClrSysId;
                            ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                            ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", Node_Instruct["Modtagerbankkode"].InnerText));

                            ClrSysMmbId.AppendChild(ClrSysId);
                            ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", Node_Instruct["Modtagerbanknummer"].InnerText));
                            FinIstnId.AppendChild(ClrSysMmbId);
                        }
                        // With neither BIC nor bank number, no CdtrAgt is written at all. These
                        // checks keep an empty agent element out of the output.
                        if (FinIstnId.HasChildNodes)
                        {
                            CreditorAgt.AppendChild(FinIstnId);
                        }
                        if (CreditorAgt.HasChildNodes)
                        {
                            CVTransfer.AppendChild(CreditorAgt);
                        }
                    }
                  }
                  catch (Exception EXP)
                  {
                      // Failures in the creditor-agent stage are reported through the same handler
                      // as the debtor-agent stage.
                      CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, EXP, Structure);
                      throw EXP;
                  }

                  try
                  {
                    XmlElement Creditor;
                    Creditor = sepaXmlDoc.CreateElement("Cdtr");
                      
                    Creditor.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", Node_Instruct["Modtagernavn"].InnerText));

                    XmlElement PostalAddr;
                    PostalAddr = sepaXmlDoc.CreateElement("PstlAdr");
                    // Cheque addresses depend on the country. DK gets split street and building
                    // plus postcode, town and country. NO gets postcode, town, country and the
                    // address as AdrLine. Any other country gets the country plus two AdrLine
                    // values: the address, then "postcode town", for example "75008 Paris".
                    if(PaymentMethod == "CHK")
                    {
                        if(Node_Instruct["Modtagerlandekode"].InnerText == "DK"){
                          XmlNode StrtNm;
                            XmlNode BldgNb;
                          StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                            BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");

                            CommonTools.SplitAddress(Node_Instruct["Modtageradresse"].InnerText, ref StrtNm, ref BldgNb);
                            PostalAddr.AppendChild(StrtNm);
                            PostalAddr.AppendChild(BldgNb);
                            PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", Node_Instruct["Modtagerpostnr"].InnerText));
                            PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", Node_Instruct["Modtagerby"].InnerText));
                            PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", Node_Instruct["Modtagerlandekode"].InnerText));
                        }
                        else if(Node_Instruct["Modtagerlandekode"].InnerText == "NO"){
                            PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", Node_Instruct["Modtagerpostnr"].InnerText));
                            PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", Node_Instruct["Modtagerby"].InnerText));
                            PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", Node_Instruct["Modtagerlandekode"].InnerText));
                            PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", Node_Instruct["Modtageradresse"].InnerText));
                        }
                        else
                        {
                            PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", Node_Instruct["Modtagerlandekode"].InnerText));
                            PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", Node_Instruct["Modtageradresse"].InnerText));
                            PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", Node_Instruct["Modtagerpostnr"].InnerText + " " + Node_Instruct["Modtagerby"].InnerText));
                        }
                    }
                    else if(Node_Instruct["Kanal"].InnerText == "BGNR")
                    {
                        // BGNR writes postcode, town, country and the full address line
                        // unconditionally, even when some are empty.
                        PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", Node_Instruct["Modtagerpostnr"].InnerText));
                        PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", Node_Instruct["Modtagerby"].InnerText));
                        PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", Node_Instruct["Modtagerlandekode"].InnerText));
                        PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", Node_Instruct["Modtageradresse"].InnerText));
                    }
                      else
                      {
                          XmlNode StrtNm;
                            XmlNode BldgNb;
                          StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                            BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");

                            // Other cases split the address into street and building. Postcode,
                            // town and country are added only when present and non-empty.
                            CommonTools.SplitAddress(Node_Instruct["Modtageradresse"].InnerText, ref StrtNm, ref BldgNb);
                            PostalAddr.AppendChild(StrtNm);
                            PostalAddr.AppendChild(BldgNb);
                        
                            if(Node_Instruct["Modtagerpostnr"] != null && !string.IsNullOrEmpty(Node_Instruct["Modtagerpostnr"].InnerText))
                                PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", Node_Instruct["Modtagerpostnr"].InnerText));
                            if(Node_Instruct["Modtagerby"] != null && !string.IsNullOrEmpty(Node_Instruct["Modtagerby"].InnerText))
                                PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", Node_Instruct["Modtagerby"].InnerText));
                            if(Node_Instruct["Modtagerlandekode"] != null && !string.IsNullOrEmpty(Node_Instruct["Modtagerlandekode"].InnerText))
                                PostalAddr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", Node_Instruct["Modtagerlandekode"].InnerText));
                    }
                    
                    Creditor.AppendChild(PostalAddr);
                    CVTransfer.AppendChild(Creditor);
                  }
                  catch (Exception EXP)
                  {
                      CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, EXP, Structure);
                      throw EXP;
                  }

                  try
                  {
                    // CdtrAcct is built only for TRF payments; other methods carry no creditor
                    // account.
                    if(PaymentMethod == "TRF")
                    {
                      if(noGroup || Nordeapayment)
                      {
                        XmlElement BankAccount;
                        BankAccount = sepaXmlDoc.CreateElement("CdtrAcct");
                        XmlElement Identificationid;
                        Identificationid = sepaXmlDoc.CreateElement("Id");

                        XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                        
                        // for NDK Interest payment
                        if(Nordeapayment)
                        {
                          // The flag is set only for these five Kanal2 values, so one case always
                          // matches. For example NKP with Modtagernummer "123" and Pnr "456" gives
                          // Id "123/456". The scheme is Prtry set to the Kanal2 code itself.
                          switch(Node_Instruct["Kanal2"].InnerText)
                          {
                            case "NKC":
                              Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", Node_Instruct["CPRnr"].InnerText));
                              Identificationid.AppendChild(Othr);
                              break;
                            case "NKV":
                              Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", Node_Instruct["Modtagernummer"].InnerText));
                              Identificationid.AppendChild(Othr);
                              break;
                            case "NKP":
                                Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", Node_Instruct["Modtagernummer"].InnerText + "/" + Node_Instruct["Pnr"].InnerText));
                                Identificationid.AppendChild(Othr);
                              break;
                            case "NKR":
                              Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", Node_Instruct["Modtagernummer"].InnerText + "/" + Node_Instruct["SEnr"].InnerText));
                              Identificationid.AppendChild(Othr);
                              break;
                            case "NKS":
                              Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", Node_Instruct["SEnr"].InnerText));
                              Identificationid.AppendChild(Othr);
                              break;
                          }

                          XmlElement SchemmeNm;
                          SchemmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                          SchemmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", Node_Instruct["Kanal2"].InnerText));             
                          Othr.AppendChild(SchemmeNm);

                          BankAccount.AppendChild(Identificationid);
                          CVTransfer.AppendChild(BankAccount);
                        }
                        else // PBS Systems
                        {
                          // noGroup payments identify the creditor by Kreditornummer under the
                          // proprietary scheme OCR.
                          Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", Node_Instruct["Kreditornummer"].InnerText));
                          Identificationid.AppendChild(Othr);

                          XmlElement SchemmeNm;
                          SchemmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                          SchemmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                          
                          Othr.AppendChild(SchemmeNm);

                          BankAccount.AppendChild(Identificationid);
                          CVTransfer.AppendChild(BankAccount);
                        }
                      }
                      else
                      {
                        XmlElement CreditorAcct;
                        CreditorAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                        XmlElement IdIban;
                        IdIban = sepaXmlDoc.CreateElement("Id");

                        // A non-empty ModtagerbankIBAN takes precedence. Otherwise BGNR and PGNR
                        // use Kreditornummer, with scheme Prtry BGNR or Cd BBAN respectively.
                        // Every other Kanal uses registration number plus account number.
                        if(Node_Instruct["ModtagerbankIBAN"].InnerText != ""){
                            IdIban.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", Node_Instruct["ModtagerbankIBAN"].InnerText));
                        }
                        else
                        {
                            XmlElement Othr;
                            Othr = sepaXmlDoc.CreateElement("Othr");

                            if(Node_Instruct["Kanal"].InnerText == "BGNR" || Node_Instruct["Kanal"].InnerText == "PGNR"){
                                Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", Node_Instruct["Kreditornummer"].InnerText));
                                IdIban.AppendChild(Othr);

                                XmlElement SchmeNm;
                                SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                if(Node_Instruct["Kanal"].InnerText == "PGNR")
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                if(Node_Instruct["Kanal"].InnerText == "BGNR")
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                                
                                Othr.AppendChild(SchmeNm);
                            }
                            else
                            {
                                Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", Node_Instruct["Modtagerbankregnr"].InnerText + Node_Instruct["Modtagerbankkontonr"].InnerText));
                                IdIban.AppendChild(Othr);
                                XmlElement SchmeNm;
                                SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");

                                switch (Node_Instruct["Kanal"].InnerText)
                                {
                                    case "01":
                                    case "04":
                                    case "71":
                                    case "73":
                                    case "75":
                                      SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                      break;
                                    default:
                                      SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                      break;
                                }
                                
                                Othr.AppendChild(SchmeNm);
                            }
                        }

                        CreditorAcct.AppendChild(IdIban);
                        CVTransfer.AppendChild(CreditorAcct);
                      }
                    }
                  }
                  catch (Exception EXP)
                  {
                      CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, EXP, Structure);
                      throw EXP;
                  }
                  
                  try
                  {
                    // The listed numeric Kanal values are copied verbatim into InstrForDbtrAgt,
                    // and SEPA is written as "97". Any other Kanal adds no InstrForDbtrAgt.
                    switch (Node_Instruct["Kanal"].InnerText)
                    {
                      case "21":
                      case "51":
                      case "53":
                      case "57":
                      case "58":
                      case "61":
                      case "63":
                      case "65":
                      case "83":
                      case "97":
                      case "99":XmlElement NatioOnly;
                                  NatioOnly = sepaXmlDoc.CreateElement("InstrForDbtrAgt");
                                  NatioOnly.InnerText = Node_Instruct["Kanal"].InnerText;
                                  CVTransfer.AppendChild(NatioOnly);
                                  break;
                      case "SEPA":XmlElement NatioOnlyS;
                                  NatioOnlyS = sepaXmlDoc.CreateElement("InstrForDbtrAgt");
                                  NatioOnlyS.InnerText = "97";
                                  CVTransfer.AppendChild(NatioOnlyS);
                                  break;
                    }

                    // With "?.", a missing Modtagerreference yields null, which passes the first
                    // test, and IsNullOrWhiteSpace then drops it. Only text that is not blank
                    // becomes Purp/Prtry.
                    if(Node_Instruct["Modtagerreference"]?.InnerText != "")
                    {
                      if(!string.IsNullOrWhiteSpace(Node_Instruct["Modtagerreference"]?.InnerText))
                      {
                        XmlElement Purpose;
                        Purpose = sepaXmlDoc.CreateElement("Purp");
                        Purpose.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", Node_Instruct["Modtagerreference"].InnerText));
                        CVTransfer.AppendChild(Purpose);
                      }
                    }
                    
                    XmlElement RemttInfo;
                    RemttInfo = sepaXmlDoc.CreateElement("RmtInf");

                    XmlNodeList lNode;
                    // Advisering must exist. Its Tekst lines are packed four at a time into one
                    // Ustrd, each padded to 35 characters, so a full Ustrd is 140 characters. An
                    // empty Tekst becomes a padded "." unless it is the last line. PadRight does
                    // not shorten text longer than 35 characters.
                    lNode = Node_Instruct["Advisering"].SelectNodes("Tekst");
                    if(lNode.Count > 0)
                    {
                      string _text = "";
                      int g = 1;
                      foreach(XmlNode strT in lNode)
                      {
                        if(!string.IsNullOrEmpty(strT.InnerText))
                        {
                          _text += strT.InnerText.PadRight(35, ' ');
                        }
                        else if(string.IsNullOrEmpty(strT.InnerText) && g < lNode.Count)
                        {
                          _text += ".".PadRight(35, ' ');
                        }

                        if(g % 4 == 0)
                        {
                          RemttInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", _text));
                          _text = "";
                        }
                        g++;
                      }

                      if(_text != "")
                      {
                          // Fills the last partial Ustrd with padded "." cells up to four. With 5
                          // Tekst lines, g is 6 after the loop, three cells are added (g 6, 7 and
                          // 8) and the second Ustrd is also 140 characters.
                          for(;  (g-1)%4 != 0; g++)
                          {
                              _text += ".".PadRight(35, ' ');
                          }
                          RemttInfo.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", _text));
                      }
                    }

                    // Structured SCOR remittance is added for noGroup payments and for Kanal2
                    // SCOR, and Debitoridentifikation must exist in both cases. A value longer
                    // than two characters that starts with "RF" also gets Issr "ISO".
                    if(noGroup || Node_Instruct["Kanal2"].InnerText == "SCOR")
                    {
                      XmlElement Struct;
                      Struct = sepaXmlDoc.CreateElement("Strd");
                      XmlElement CreditorRef;
                      CreditorRef = sepaXmlDoc.CreateElement("CdtrRefInf");
                      XmlElement Tp;
                      Tp = sepaXmlDoc.CreateElement("Tp");
                      XmlElement CdOrPrty;
                      CdOrPrty = sepaXmlDoc.CreateElement("CdOrPrtry");
                      CdOrPrty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                      Tp.AppendChild(CdOrPrty);
                      if (Node_Instruct["Debitoridentifikation"].InnerText.Length > 2 && Node_Instruct["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                      {
                          Tp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                      }
                      CreditorRef.AppendChild(Tp);
                      CreditorRef.AppendChild(Tp);

                      // SCOR uses Debitoridentifikation unchanged. noGroup prefixes the Kanal, so
                      // Kanal "71" and "12345" give "71/12345".
                      if(Node_Instruct["Kanal2"].InnerText == "SCOR")
                      {
                        CreditorRef.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", Node_Instruct["Debitoridentifikation"].InnerText));
                      }
                      else
                      {
                        CreditorRef.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", Node_Instruct["Kanal"].InnerText + "/" + Node_Instruct["Debitoridentifikation"].InnerText));
                      }

                      Struct.AppendChild(CreditorRef);
                      RemttInfo.AppendChild(Struct);
                    }

                    // RmtInf is written only if at least one Ustrd or Strd was added.
                    if(RemttInfo.HasChildNodes)
                    {
                        CVTransfer.AppendChild(RemttInfo);
                    }
                    
                    // CdtTrfTxInf is appended last, after the Dbtr, DbtrAcct, DbtrAgt, UltmtDbtr
                    // and ChrgBr children already in PmtInf.
                    PaymentInfo.AppendChild(CVTransfer);

                    CstmrCreditTransferInit.AppendChild(PaymentInfo);
                    // Appending a node that is already a child moves it instead of copying it, so
                    // Doc holds a single CstmrCdtTrfInitn however many payments there are.
                    Doc.AppendChild(CstmrCreditTransferInit);
                  }
                  catch (Exception EXP)
                  {
                      CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, EXP, Structure);
                      throw EXP;
                  }

                  string PrtryUin = Structure.SelectSingleNode("Betalingsmetode").InnerText != "" && Structure.SelectSingleNode("Betalingsmetode") != null ?  Structure.SelectSingleNode("Betalingsmetode").InnerText : null;

                  TstampPEnd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                  // Adds this payment's log row with type Payment, the channel, its start and end
                  // times, and the Betaling node.
                  SQLPaymentHead = DBConnection.GenerateColumnValuesForTransactionLog(SQLPaymentHead, ArchivRefE, EnumTransactionType.Main(TransactionType.Payment), usedChannel, TstampP, TstampPEnd, Structure);

                  TstampPEnd = "";
                  TstampP = "";
                }

                // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                // Runs every collected log row in one call, only after all payments converted and
                // the document was reloaded.
                DBConnection.ExecuteTransactionFromString(SQLPaymentHead);
                }
                catch (Exception)
                {
                    throw;
                }
            }
          // Returns true both after a full conversion and when no Betaling was found, in which
          // case sepaXmlDoc was left as it was.
          return true;
        }

        
      /// <summary>
      /// Replaces the content of the caller's existing document with a fixed result element holding
      /// the converter's identification text. resultXml must already be an instance.
      /// </summary>
      public bool Version(ref XmlDocument resultXml)
      {
            resultXml.LoadXml("<result><version>Dalrodex SDC ISO20022 Converter 1.00.00 (SDCISO20022)</version></result>");
            
            return true;
      }
    }
}
