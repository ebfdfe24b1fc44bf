/*
 * Converts bank XML for one channel in two directions and reports a version string.
 * ConvertAccountStatement reads an ISO 20022 camt.053.001.02 statement and writes a flat result
 * document. That document has one Kontoudtog per Stmt, with account and balance fields followed by
 * one Postering per Ntry. ConvertPayment reads a document of Betaling records and builds a
 * pain.001.001.03 credit transfer initiation, with one PmtInf per record. It also threads
 * transaction-log values through DBConnection and runs them once at the end. The methods keep no
 * fields, so they share no state and can be called in any order; each writes into its ref
 * XmlDocument and signals failure only by exception.
 */
using System;
using System.Xml;
using System.ComponentModel.Composition;

namespace QUAMEREN
{
    /// <summary>
    /// The export puts the class into MEF's IXmlConverter catalogue, tagged with the Channel value
    /// ISO-DALRAVIK and with empty Description and Bank values.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "ISO-DALRAVIK")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public class SEBbankISO20022Converter : IXmlConverter
    {
        #region IReport Members

        /// <summary>
        /// Rebuilds resultXml from scratch as a result root holding one Kontoudtog per Stmt. Each
        /// Kontoudtog holds the statement fields and then one Postering per Ntry, each with the
        /// same fixed list of child elements, many of them left empty. Amounts become signed
        /// strings with a comma decimal separator. The method never returns false; input without an
        /// element that is read unguarded, such as CreDtTm, makes it throw instead.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {
            // The namespace must match exactly, so another camt version or a root without a
            // namespace raises the exception below before resultXml is touched.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
            {
                throw new Exception(string.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));
            }

            // The prefix x binds the camt namespace for XPath. XPath 1.0 reads unprefixed names as
            // having no namespace, so every query below needs x: to reach the document's
            // default-namespace elements.
            XmlNamespaceManager iso20022 = new XmlNamespaceManager(accXml.NameTable);
            iso20022.AddNamespace("x", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");

            // Any earlier content of resultXml is discarded. The caller must pass an XmlDocument
            // instance, because LoadXml is called on it directly.
            resultXml.LoadXml("<result></result>");
            // An empty namespace URI means every result element is created with no namespace.
            string nameSpace = "";

            XmlNode root = resultXml.DocumentElement;
            XmlNode nod;


            // The .// path searches from the document node, so this takes the first MsgId in
            // document order. The same value goes into every Kontoudtog, and it stays empty when
            // the file has no MsgId.
            XmlNode strMsgId = accXml.SelectSingleNode(".//x:MsgId", iso20022);
            string strMessageId = string.Empty;
            if (strMsgId != null)
            {
                strMessageId = strMsgId.InnerText;
            }

            // GetElementsByTagName matches the qualified name, so it finds Stmt elements written
            // without a prefix. With no Stmt, the result stays an empty result root and the method
            // still returns true.
            foreach (XmlNode ntry in accXml.GetElementsByTagName("Stmt"))
            {
                // root is moved onto each Kontoudtog below. Without this reset, the second
                // statement's Kontoudtog would nest inside the first one.
                root = resultXml.DocumentElement;

                nod = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", nameSpace);
                root.AppendChild(nod);

                // From here root is the current Kontoudtog, so the header fields and every
                // Postering of this statement become its children, in the order they are appended.
                root = nod;
                nod = resultXml.CreateNode(XmlNodeType.Element, "ID", nameSpace);
                // The path is relative to the Stmt, so this reads the statement's own Id. A
                // missing Id leaves an empty ID element.
                if (ntry.SelectSingleNode("x:Id", iso20022) != null)
                {
                    nod.InnerText = ntry.SelectSingleNode("x:Id", iso20022).InnerText;
                }
                root.AppendChild(nod);

                // Statement Date
                nod = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", nameSpace);
                // CreDtTm is read without a null check, so a Stmt lacking it throws a
                // NullReferenceException here. The output date format is whatever
                // CommonTools.FormatAccDate produces.
                nod.InnerText = CommonTools.FormatAccDate(ntry.SelectSingleNode("x:CreDtTm", iso20022).InnerText);
                root.AppendChild(nod);

                // Regnummer
                nod = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", nameSpace);
                // Regnummer is always written empty.
                root.AppendChild(nod);

                // Accountno
                nod = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", nameSpace);
                // A proprietary Othr/Id takes precedence over an IBAN. When the account has
                // neither, Kontonummer stays empty.
                if (ntry.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", iso20022) != null)
                {
                    nod.InnerText = ntry.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", iso20022).InnerText;
                }
                else if (ntry.SelectSingleNode("x:Acct/x:Id/x:IBAN", iso20022) != null)
                {
                    nod.InnerText = ntry.SelectSingleNode("x:Acct/x:Id/x:IBAN", iso20022).InnerText;
                }
                root.AppendChild(nod);

                // Identyfikation
                nod = resultXml.CreateNode(XmlNodeType.Element, "Kontoidentifikation", nameSpace);
                // When there is no Othr scheme code, the literal IBAN is written, even if the
                // account carries no IBAN either.
                if (ntry.SelectSingleNode("x:Acct/x:Id/x:Othr/x:SchmeNm/x:Cd", iso20022) != null)
                {
                    nod.InnerText = ntry.SelectSingleNode("x:Acct/x:Id/x:Othr/x:SchmeNm/x:Cd", iso20022).InnerText;
                }
                else
                {
                    nod.InnerText = "IBAN";
                }
                root.AppendChild(nod);

                // Curency
                nod = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", nameSpace);
                // This is the currency of the account, not of any entry. A missing Ccy leaves the
                // element empty.
                if (ntry.SelectSingleNode("x:Acct/x:Ccy", iso20022) != null)
                {
                    nod.InnerText = ntry.SelectSingleNode("x:Acct/x:Ccy", iso20022).InnerText;
                }
                root.AppendChild(nod);

                // BalanceType
                nod = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", nameSpace);
                // BalanceType is the fixed text CLBD, whatever balances the statement contains.
                nod.InnerText = "CLBD";
                root.AppendChild(nod);

                // Open balance
                nod = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", nameSpace);
                // Startsaldo comes from the first Bal whose type code is OPBD. CRDT gives a plus
                // sign and any other indicator gives a minus. For example, Amt 1500.75 with DBIT
                // becomes -1500,75. Without an OPBD balance the element stays empty.
                if (ntry.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", iso20022) != null)
                {
                    // The amount text is not parsed. Only the dot is swapped for a comma, so
                    // digits and trailing zeros pass through as written.
                    if (ntry.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", iso20022).SelectSingleNode("x:CdtDbtInd", iso20022).InnerText == "CRDT")
                    {
                        nod.InnerText = "+" + ntry.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", iso20022).SelectSingleNode("x:Amt", iso20022).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        nod.InnerText = "-" + ntry.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", iso20022).SelectSingleNode("x:Amt", iso20022).InnerText.Replace('.', ',');
                    }
                }

                root.AppendChild(nod);

                // Closing balance
                nod = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", nameSpace);
                // Slutsaldo applies the same rule to the CLBD balance. For example, Amt 20.00 with
                // CRDT becomes +20,00. It stays empty when no CLBD exists.
                if (ntry.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", iso20022) != null)
                {
                    if (ntry.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", iso20022).SelectSingleNode("x:CdtDbtInd", iso20022).InnerText == "CRDT")
                    {
                        nod.InnerText = "+" + ntry.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", iso20022).SelectSingleNode("x:Amt", iso20022).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        ntry.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", iso20022);

                        nod.InnerText = "-" + ntry.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", iso20022).SelectSingleNode("x:Amt", iso20022).InnerText.Replace('.', ',');
                    }
                }

                root.AppendChild(nod);

                // CrdDbInd
                nod = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", nameSpace);
                // The raw indicator of the CLBD balance, CRDT or DBIT, is copied here. This line
                // has no presence check, so a statement without a CLBD balance throws a
                // NullReferenceException.
                nod.InnerText = ntry.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", iso20022).SelectSingleNode("x:CdtDbtInd", iso20022).InnerText;
                root.AppendChild(nod);

                // MessageId
                nod = resultXml.CreateNode(XmlNodeType.Element, "MessageId", nameSpace);
                // Every Kontoudtog in the result repeats the single message id found before the
                // loop.
                nod.InnerText = strMessageId;
                root.AppendChild(nod);

                // IBAN                
                nod = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", nameSpace);
                // HeaderIBAN uses the same Othr/Id-then-IBAN order as Kontonummer. Acct is
                // required here: if it is missing, AcctNode is null and the next line throws.
                XmlNode AcctNode = ntry.SelectSingleNode("x:Acct", iso20022);
                AcctNode = AcctNode.SelectSingleNode("x:Id/x:Othr/x:Id", iso20022);
                if (AcctNode != null)
                {
                    nod.InnerText = AcctNode.InnerText;
                }
                else
                {
                    AcctNode = ntry.SelectSingleNode("x:Acct", iso20022);
                    AcctNode = AcctNode.SelectSingleNode("x:Id/x:IBAN", iso20022);
                    if (AcctNode != null)
                    {
                        nod.InnerText = AcctNode.InnerText;
                    }
                }
                root.AppendChild(nod);

                // Transactions
                XmlNode entryRoot;
                // Only Ntry elements that are direct children of this Stmt are read. Each one
                // becomes a Postering appended after the header fields, in document order.
                foreach (XmlNode tr in ntry.SelectNodes("x:Ntry", iso20022))
                {
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Postering", nameSpace);
                    root.AppendChild(nod);
                    // entryRoot points at the current Postering, so its child elements land inside
                    // it. It is set afresh for every entry, which undoes the switch to Advisering
                    // at the end of the previous entry.
                    entryRoot = nod;

                    // The element is appended before its text is set. That still works, because
                    // the same node object is filled in a few lines later.
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", nameSpace);
                    entryRoot.AppendChild(nod);
                    string ptype = "";
                    // The domain, family and sub-family codes are joined with no separator, and
                    // missing parts are skipped. Example: PMNT, RCDT and ESCT give PMNTRCDTESCT; a
                    // lone domain PMNT gives PMNT.
                    if (tr.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", iso20022) != null)
                    {
                        ptype += tr.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", iso20022).InnerText;
                    }
                    if (tr.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", iso20022) != null)
                    {
                        ptype += tr.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", iso20022).InnerText;
                    }
                    if (tr.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", iso20022) != null)
                    {
                        ptype += tr.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", iso20022).InnerText;
                    }
                    nod.InnerText = ptype;

                    // BookingDate
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", nameSpace);
                    // A plain date is preferred and a date-time is the fallback. Both go through
                    // FormatAccDate, and with neither present Posteringsdato stays empty.
                    if (tr.SelectSingleNode("x:BookgDt/x:Dt", iso20022) != null)
                    {
                        nod.InnerText = CommonTools.FormatAccDate(tr.SelectSingleNode("x:BookgDt/x:Dt", iso20022).InnerText);
                    }
                    else if (tr.SelectSingleNode("x:BookgDt/x:DtTm", iso20022) != null)
                    {
                        nod.InnerText = CommonTools.FormatAccDate(tr.SelectSingleNode("x:BookgDt/x:DtTm", iso20022).InnerText);

                    }
                    entryRoot.AppendChild(nod);

                    // Value date
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", nameSpace);
                    // Rentedato follows the same Dt-then-DtTm order, reading the value date.
                    if (tr.SelectSingleNode("x:ValDt/x:Dt", iso20022) != null)
                    {
                        nod.InnerText = CommonTools.FormatAccDate(tr.SelectSingleNode("x:ValDt/x:Dt", iso20022).InnerText);
                    }
                    else if (tr.SelectSingleNode("x:ValDt/x:DtTm", iso20022) != null)
                    {
                        nod.InnerText = CommonTools.FormatAccDate(tr.SelectSingleNode("x:ValDt/x:DtTm", iso20022).InnerText);

                    }                   
                    entryRoot.AppendChild(nod);

                    // Currency code
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", nameSpace);
                    // The currency comes from the Ccy attribute of the entry amount. A missing Amt
                    // or Ccy attribute throws a NullReferenceException here.
                    nod.InnerText = tr.SelectSingleNode("x:Amt", iso20022).Attributes.GetNamedItem("Ccy").InnerText;

                    entryRoot.AppendChild(nod);

                    // Exchange rate - nothing
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", nameSpace);

                    // Valutakurs is always written empty.
                    entryRoot.AppendChild(nod);

                    // Amount

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Belob", nameSpace);
                    // The entry's own CdtDbtInd sets the sign: CRDT gives plus, anything else
                    // gives minus. Example: 250.00 with CRDT becomes +250,00. CdtDbtInd and Amt
                    // are both required, and a missing one throws.
                    if (tr.SelectSingleNode("x:CdtDbtInd", iso20022).InnerText == "CRDT")
                    {
                        nod.InnerText = "+" + tr.SelectSingleNode("x:Amt", iso20022).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        nod.InnerText = "-" + tr.SelectSingleNode("x:Amt", iso20022).InnerText.Replace('.', ',');
                    }
                    entryRoot.AppendChild(nod);

                    // Posteringstekst
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", nameSpace);
                    // NtryRef becomes the posting text. Without it, Posteringstekst is empty.
                    if (tr.SelectSingleNode("x:NtryRef", iso20022) != null)
                    {
                        nod.InnerText = tr.SelectSingleNode("x:NtryRef", iso20022).InnerText;
                    }
                    entryRoot.AppendChild(nod);

                    // Egenreference
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", nameSpace);
                    // SelectSingleNode returns the first match in document order. When an entry
                    // has several TxDtls, only the first EndToEndId found is used.
                    if (tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", iso20022) != null)
                    {
                        nod.InnerText = tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", iso20022).InnerText;
                    }
                    entryRoot.AppendChild(nod);

                    // Afsenderreference
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", nameSpace);
                    // Afsenderreference is always written empty.
                    entryRoot.AppendChild(nod);

                    // Bankreference
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", nameSpace);
                    // The message name id of the additional-information indicator becomes the bank
                    // reference.
                    if (tr.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", iso20022) != null)
                    {
                        nod.InnerText = tr.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", iso20022).InnerText;
                    }
                    entryRoot.AppendChild(nod);

                    // Saldo
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Saldo", nameSpace);
                    // Saldo and the following Kontonavn are always written empty.
                    entryRoot.AppendChild(nod);

                    // Kontonavn
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", nameSpace);
                    entryRoot.AppendChild(nod);

                    // IBAN
                    nod = resultXml.CreateNode(XmlNodeType.Element, "IBAN", nameSpace);
                    // This always reads the creditor account's IBAN, whatever the entry's
                    // direction.
                    if (tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", iso20022) != null)
                    {
                        nod.InnerText = tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", iso20022).InnerText;
                    }
                    entryRoot.AppendChild(nod);

                    // Kreditornr
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Kreditornr", nameSpace);
                    // Kreditornr always reads the creditor account's proprietary id, whatever the
                    // entry's direction.
                    if (tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:Othr/x:Id", iso20022) != null)
                    {
                        nod.InnerText = tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:Othr/x:Id", iso20022).InnerText;
                    }
                    entryRoot.AppendChild(nod);

                    // Kortart
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Kortart", nameSpace);
                    // Kortart is taken from the number of the referred document in the structured
                    // remittance data.
                    if (tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:RfrdDocInf/x:Nb", iso20022) != null)
                    {
                        nod.InnerText = tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:RfrdDocInf/x:Nb", iso20022).InnerText;
                    }
                    entryRoot.AppendChild(nod);

                    //Modtagernavn
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Modtagernavn", nameSpace);

                    // Direction chooses the counterparty. For DBIT the creditor's name is used;
                    // for any other indicator the debtor's name is used. A missing name leaves the
                    // element empty.
                    if (tr.SelectSingleNode("x:CdtDbtInd", iso20022).InnerText == "DBIT")
                    {
                        if (tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", iso20022) != null)
                        {
                            nod.InnerText = tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:Nm", iso20022).InnerText;
                        }
                    }
                    else
                    {
                        if (tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", iso20022) != null)
                        {
                            nod.InnerText = tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:Nm", iso20022).InnerText;
                        }

                    }

                    entryRoot.AppendChild(nod);


                    //Modtageradresse
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Modtageradresse", nameSpace);

                    // adr starts as a new, childless element so the loop below always has
                    // something to walk. When no postal address is found it adds nothing, and this
                    // element is never attached to the result.
                    XmlNode adr = resultXml.CreateNode(XmlNodeType.Element, "Adresse", nameSpace);

                    // The address follows the same direction rule as Modtagernavn: creditor for
                    // DBIT, debtor otherwise.
                    if (tr.SelectSingleNode("x:CdtDbtInd", iso20022).InnerText == "DBIT")
                    {
                        if (tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:PstlAdr", iso20022) != null)
                        {
                            adr = tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Cdtr/x:PstlAdr", iso20022);
                        }
                    }
                    else
                    {
                        if (tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:PstlAdr", iso20022) != null)
                        {
                            adr = tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:Dbtr/x:PstlAdr", iso20022);
                        }

                    }


                    // Children are walked in source order and known parts are appended with a
                    // trailing separator; other children are ignored. Example: StrtNm Main St,
                    // BldgNb 5, PstCd 1000, TwnNm Town, Ctry DK gives "Main St 5, 1000 Town, DK "
                    // with the final space kept. Every AdrLine is appended followed by a space.
                    foreach (XmlNode node in adr.ChildNodes)
                    {

                        if (node.Name == "StrtNm")
                        {
                            nod.InnerText = nod.InnerText + node.InnerText + " ";
                        }
                        if (node.Name == "BldgNb")
                        {
                            nod.InnerText = nod.InnerText + node.InnerText + ", ";
                        }
                        if (node.Name == "PstCd")
                        {
                            nod.InnerText = nod.InnerText + node.InnerText + " ";
                        }
                        if (node.Name == "TwnNm")
                        {
                            nod.InnerText = nod.InnerText + node.InnerText + ", ";
                        }
                        if (node.Name == "Ctry")
                        {
                            nod.InnerText = nod.InnerText + node.InnerText + " ";
                        }
                        if (node.Name == "AdrLine")
                        {
                            nod.InnerText = nod.InnerText + node.InnerText + " ";
                        }
                    }
                    entryRoot.AppendChild(nod);

                    // Tilbageforsel
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", nameSpace);
                    // From Tilbageforsel to Reftekst6, only Debitorident gets a value. The rest
                    // are written empty, so every Postering has the same list of children.
                    entryRoot.AppendChild(nod);

                    // Indbetaler1
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Indbetaler2
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Indbetaler3
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Indbetaler4
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Indbetaler5
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", nameSpace);
                    entryRoot.AppendChild(nod);


                    // Debitorident
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", nameSpace);
                    // Debitorident takes the creditor reference from the first structured
                    // remittance block that has one.
                    if (tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", iso20022) != null)
                    {
                        nod.InnerText = tr.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", iso20022).InnerText;
                    }
                    entryRoot.AppendChild(nod);


                    // Refprimdok
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Meddelelsesnr
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Arkivopl

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Refkode1

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Reftekst1

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Refkode2

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Reftekst2

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Refkode3

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Reftekst3

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Refkode4

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Reftekst4

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Refkode5

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Reftekst5

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Refkode6

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", nameSpace);
                    entryRoot.AppendChild(nod);

                    // Reftekst6

                    nod = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", nameSpace);
                    entryRoot.AppendChild(nod);


                    // Ad-hoctekst
                    nod = resultXml.CreateNode(XmlNodeType.Element, "Advisering", nameSpace);
                    entryRoot.AppendChild(nod);
                    // Advisering becomes the parent for the Tekst lines that follow. Because
                    // entryRoot is reassigned at the start of the next entry, this does not carry
                    // over.
                    entryRoot = nod;

                    // Refrence Lines in Advice
                    foreach (XmlNode reftekst in tr.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", iso20022))
                    {
                        // The path spans all TxDtls, so every unstructured remittance line of the
                        // entry becomes a Tekst, in document order. With none, Advisering stays
                        // empty.
                        nod = resultXml.CreateNode(XmlNodeType.Element, "Tekst", nameSpace);
                        nod.InnerText = reftekst.InnerText;
                        entryRoot.AppendChild(nod);
                    }
                }

            }

            // Reaching this point means every statement and entry was written; problems earlier
            // end the method by exception instead.
            return true;
        }


        /// <summary>
        /// Builds a new pain.001.001.03 document in sepaXmlDoc from the Betaling records of
        /// paymentXml. It writes one GrpHdr from the input GrpHdr and the first Betaling, then one
        /// PmtInf with one CdtTrfTxInf for each record, all inside a single CstmrCdtTrfInitn. Each
        /// section of a record has its own try block that reports through a section-specific
        /// CustomExceptionHandler call and rethrows. The first failing section therefore ends the
        /// whole conversion, before the log query is executed.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {

            XmlNodeList nodes;
            XmlNode node;
            // Header fields come from root["GrpHdr"] and root["Betaling"]. The indexer returns the
            // first direct child with that name, so both must sit directly under the root element.
            XmlNode root = paymentXml.DocumentElement;

            // GetElementsByTagName finds Betaling elements at any depth, unlike the direct-child
            // indexer above. This list drives the loop and NbOfTxs.
            nodes = paymentXml.GetElementsByTagName("Betaling");
            // With no Betaling, sepaXmlDoc is left as the caller passed it and no log is written,
            // yet the method still returns true.
            if (nodes.Count > 0)
            {
                // A fresh document replaces the caller's reference, which is why the parameter is
                // passed by ref.
                sepaXmlDoc = new XmlDocument();

                // Passing an empty standalone value leaves the standalone attribute out of the
                // declaration.
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                // With whitespace preservation on, saving writes the built tree without added
                // indentation.
                sepaXmlDoc.PreserveWhitespace = true;

                XmlElement document = sepaXmlDoc.CreateElement("Document");
                // xmlns is written as a plain attribute, and all elements are created without a
                // namespace URI until the finished document is read back below. They serialize
                // unprefixed under this default namespace declaration.
                document.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                document.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(document);
                string query = "";
                // This runs before any try block. If the input has no GrpHdr it throws without any
                // handler being called. The fallback text is used only for the log, while the
                // GrpHdr built below generates its own id.
                string paymentMessageId = root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "" ? root["GrpHdr"]["MsgId"].InnerText : "No message id available";
                // One CstmrCdtTrfInitn collects the GrpHdr and every PmtInf. It is attached to
                // Document only after the first record completes.
                XmlElement CstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                try
                {
                    try
                    {
                        // Local time with millisecond precision. This timestamp and the end
                        // timestamp are used only for the transaction log.
                        string groupHeaderStartDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        XmlElement GrpHdr = sepaXmlDoc.CreateElement("GrpHdr");
                        // The input MsgId is used when present and non-empty. Otherwise
                        // CommonTools.GetMsgid supplies one.
                        if (root["GrpHdr"]["MsgId"] != null && root["GrpHdr"]["MsgId"].InnerText != "")
                        {
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", root["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        // The creation time always comes from CommonTools.GetDateTime, never from
                        // the input.
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));
                        // Authstn is taken from the first Betaling only, and it is left out when
                        // Statusniveau is absent or empty.
                        if (root["Betaling"]["Statusniveau"] != null && root["Betaling"]["Statusniveau"].InnerText != "")
                        {
                            XmlElement Authstn = sepaXmlDoc.CreateElement("Authstn");
                            Authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", root["Betaling"]["Statusniveau"].InnerText));
                            GrpHdr.AppendChild(Authstn);
                        }
                        // NbOfTxs counts the Betaling records. Each record yields exactly one
                        // transaction, so three records give NbOfTxs 3 and three PmtInf elements.
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", nodes.Count.ToString()));
                        XmlElement InitgPty = sepaXmlDoc.CreateElement("InitgPty");
                        // The initiating party's name is optional and is added only when
                        // InitgPtyNm has text.
                        if (root["GrpHdr"]["InitgPtyNm"] != null && root["GrpHdr"]["InitgPtyNm"].InnerText != "")
                        {
                            InitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", root["GrpHdr"]["InitgPtyNm"].InnerText));
                        }
                        // The initiating party is always identified under OrgId/Othr with scheme
                        // code BANK. BankIdentifikation is read unguarded and must exist.
                        XmlElement Id = sepaXmlDoc.CreateElement("Id");
                        InitgPty.AppendChild(Id);
                        XmlElement OrgId = sepaXmlDoc.CreateElement("OrgId");
                        Id.AppendChild(OrgId);
                        XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                        Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", root["GrpHdr"]["BankIdentifikation"].InnerText));
                        OrgId.AppendChild(Othr);
                        XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                        SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                        Othr.AppendChild(SchmeNm);
                        GrpHdr.AppendChild(InitgPty);
                        CstmrCdtTrfInitn.AppendChild(GrpHdr);
                        string groupHeaderEndDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        string strPaymetncCode = root["Betaling"]["Betalingsmetode"].InnerText != "" && root["Betaling"]["Betalingsmetode"] != null ? root["Betaling"]["Betalingsmetode"].InnerText : string.Empty;
                        // query is passed in and replaced with the returned value. Each later call
                        // builds on the result of the previous one, and the final string is
                        // executed once after all records.
                        query = DBConnection.GenerateColumnValuesForTransactionLog(query, paymentMessageId, EnumTransactionType.Main(TransactionType.Header), usedChannel, groupHeaderStartDateTime, groupHeaderEndDateTime, root);
                    }
                    catch (Exception ex)
                    {
                        // The header failure is reported first, then rethrown. The outer catch
                        // passes it on, so no payments are built and the log is not written.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, paymentXml);
                        throw ex;
                    }
                    // Records are processed in document order, and the PmtInf elements appear in
                    // that same order.
                    foreach (XmlNode recordNode in nodes)
                    {
                        // Betalingsmetode is required for every record. The values SEPA, TRFI,
                        // TRFD and CHK choose most branches below. Any other value gets PmtMtd
                        // TRF, an empty PmtTpInf, and none of the method-specific parts.
                        string intPaymentMethod = recordNode.SelectSingleNode("Betalingsmetode").InnerText;
                        node = recordNode;
                        // An absent Kanal or Kanal2 becomes an empty string, so the Equals calls
                        // below never run on null.
                        string canalCode = node["Kanal"] != null ? node["Kanal"].InnerText : string.Empty;
                        string canalCode2 = node["Kanal2"] != null ? node["Kanal2"].InnerText : string.Empty;
                        string paymentStartDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        XmlElement PmtInf = sepaXmlDoc.CreateElement("PmtInf");
                        bool isSpecialPayment = false;
                        try
                        {
                            // Any of these seven codes marks a special payment. It changes
                            // LclInstrm, suppresses CdtrAgt, and selects the NETS scheme for the
                            // creditor account when no IBAN is given.
                            if (canalCode.Equals("01") || canalCode.Equals("04") || canalCode.Equals("15") || canalCode.Equals("41") || canalCode.Equals("71") || canalCode.Equals("73") || canalCode.Equals("75"))
                            {
                                isSpecialPayment = true;
                            }
                            // TekniskReference serves both as PmtInfId here and as EndToEndId in
                            // the transaction.
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", node["TekniskReference"].InnerText));
                            // Only CHK is written as a cheque; every other method becomes TRF.
                            if (intPaymentMethod != "CHK")
                            {
                                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                            }
                            else
                            {
                                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                            }

                            XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                            // NORM priority is set only for TRFD outside the special, BACS and GB
                            // cases.
                            if (intPaymentMethod.Equals("TRFD") && !isSpecialPayment && !canalCode.Equals("BACS") && !canalCode2.Equals("GB"))
                            {
                                XmlElement InstrPrty = sepaXmlDoc.CreateElement("InstrPrty");
                                InstrPrty.InnerText = "NORM";
                                PmtTpInf.AppendChild(InstrPrty);
                            }
                            // For SEPA, Kanal URGP gives service level URGP; any other Kanal,
                            // including empty, gives SEPA.
                            if (intPaymentMethod == "SEPA")
                            {
                                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                if (!canalCode.Equals("URGP"))
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SEPA"));
                                }
                                else
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                PmtTpInf.AppendChild(svcLvl);
                            }
                            // For TRFI, Kanal URGP gives service level URGP; anything else gives
                            // NURG.
                            if (intPaymentMethod == "TRFI")
                            {
                                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                if (canalCode.Equals("URGP"))
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                }
                                else
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                }
                                PmtTpInf.AppendChild(svcLvl);
                            }
                            // For TRFD, the first matching rule wins. Trace with empty Kanal and
                            // Kanal2: not BANK, not URGP, and not special, BACS or GB, so Cd NURG.
                            // Kanal BACS with Kanal2 GB gives Prtry MPNS.
                            if (intPaymentMethod == "TRFD")
                            {
                                XmlElement svcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                                if (canalCode.Equals("BANK"))
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "MPNS"));
                                }
                                else if (canalCode.Equals("URGP"))
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                }
                                else if (!isSpecialPayment && !canalCode.Equals("BACS") && !canalCode2.Equals("GB"))
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                                }
                                else if (canalCode.Equals("BACS") && canalCode2.Equals("GB"))
                                {
                                    svcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "MPNS"));
                                }
                                // The service level is appended only when a rule filled it. A
                                // special code such as 04, or BACS without GB, leaves it out.
                                if (svcLvl.HasChildNodes)
                                {
                                    PmtTpInf.AppendChild(svcLvl);
                                }
                                // LclInstrm needs a non-empty Kanal other than BANK or BACS, and
                                // Kanal2 not GB. A special payment gets a proprietary value, so
                                // Kanal 04 becomes IBK04. Otherwise URGP gives SDCL and anything
                                // else gives ONCL.
                                if (!string.IsNullOrEmpty(canalCode) && !canalCode.Equals("BANK") && !canalCode.Equals("BACS") && !canalCode2.Equals("GB"))
                                {
                                    if (!isSpecialPayment)
                                    {
                                        XmlElement lclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                        if (canalCode.Equals("URGP"))
                                        {
                                            lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                        }
                                        else
                                        {
                                            lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                        }
                                        PmtTpInf.AppendChild(lclInstrm);
                                    }
                                    else if (isSpecialPayment)
                                    {
                                        XmlElement lclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                                        lclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "IBK" + canalCode));
                                        PmtTpInf.AppendChild(lclInstrm);
                                    }
                                }
                                if (intPaymentMethod.Equals("TRFD"))
                                {
                                    // Here URGP is matched without regard to case. With empty
                                    // Kanal and Kanal2, TRFD gets CtgyPurp SUPP alongside NORM and
                                    // NURG.
                                    if (string.IsNullOrEmpty(canalCode) || canalCode.Equals("URGP", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (string.IsNullOrEmpty(canalCode2))
                                        {
                                            XmlElement ctgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                                            ctgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SUPP"));
                                            PmtTpInf.AppendChild(ctgyPurp);
                                        }
                                    }
                                }
                            }

                            // PmtTpInf is appended even when no branch added a child, as for CHK
                            // or an unknown method.
                            PmtInf.AppendChild(PmtTpInf);
                            // Betalingsdato is required and is formatted by
                            // CommonTools.FormatDate.
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(node["Betalingsdato"].InnerText)));
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, recordNode);
                            throw ex;
                        }

                        // telCode is filled in the debtor section but never attached to Dbtr. It
                        // is used only in DbtrAcct for Kanal BANK or BOCR.
                        XmlElement telCode = sepaXmlDoc.CreateElement("Id");
                        try
                        {
                            XmlElement Dbtr = sepaXmlDoc.CreateElement("Dbtr");
                            // Firmanavn is required, and a missing element is reported through the
                            // debtor handler.
                            Dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Firmanavn"].InnerText));
                            // TRFD leaves out the debtor's postal country; every other method
                            // writes Afsenderlandekode as Ctry.
                            if (!intPaymentMethod.Equals("TRFD"))
                            {
                                XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Afsenderlandekode"].InnerText));
                                Dbtr.AppendChild(PstlAdr);
                            }
                            // A BGNR id is built only when Bankaftalenummer has text. For TRFD
                            // with Kanal2 SE, a non-empty Plusbankgirotnummer takes its place; in
                            // that case that element must exist, or the record fails here.
                            if (node["Bankaftalenummer"].InnerText != "")
                            {
                                XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                if (intPaymentMethod == "TRFD" && !string.IsNullOrEmpty(canalCode2) && canalCode2.Equals("SE") && !string.IsNullOrEmpty(node["Plusbankgirotnummer"].InnerText))
                                {
                                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Plusbankgirotnummer"].InnerText));
                                }
                                else
                                {
                                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Bankaftalenummer"].InnerText));

                                }
                                XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                                Othr.AppendChild(SchmeNm);
                                telCode.AppendChild(Othr);
                            }
                            if (Dbtr.HasChildNodes)
                            {
                                PmtInf.AppendChild(Dbtr);
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, recordNode);
                            throw ex;
                        }
                        try
                        {
                            // At most one Id is added, by the first matching rule, and Ccy always
                            // follows.
                            XmlElement DbtrAcct = sepaXmlDoc.CreateElement("DbtrAcct");
                            // For BANK or BOCR with a BGNR id, that id is used and no other Id is
                            // added to DbtrAcct.
                            if ((canalCode.Equals("BANK") || canalCode.Equals("BOCR")) && telCode.HasChildNodes)
                            {
                                DbtrAcct.AppendChild(telCode);
                            }
                            else if ((intPaymentMethod == "SEPA" && node["Afsenderbankiban"].InnerText != null && string.IsNullOrEmpty(canalCode)) || (intPaymentMethod == "TRFI" && canalCode2.Equals("SE")) || (intPaymentMethod.Equals("TRFD", StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(canalCode2)))
                            {
                                // The IBAN is used for SEPA without Kanal, for TRFI with Kanal2
                                // SE, or for TRFD without Kanal2, where TRFD is matched without
                                // regard to case. The SEPA test reads Afsenderbankiban, so that
                                // element must exist for SEPA records.
                                XmlElement Id = sepaXmlDoc.CreateElement("Id");
                                Id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["Afsenderbankiban"].InnerText));
                                DbtrAcct.AppendChild(Id);
                            }
                            else if (canalCode.Equals("BACS") && canalCode2.Equals("GB"))
                            {
                                // BACS with Kanal2 GB identifies the debtor account by its account
                                // number under scheme code BBAN.
                                XmlElement Id = sepaXmlDoc.CreateElement("Id");
                                XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Afsenderbankkontonr"].InnerText));
                                XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                Othr.AppendChild(SchmeNm);
                                Id.AppendChild(Othr);
                                DbtrAcct.AppendChild(Id);
                            }
                            // When no rule above matched, DbtrAcct holds only Ccy.
                            DbtrAcct.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ccy", node["Afsenderbankvaluta"].InnerText));
                            PmtInf.AppendChild(DbtrAcct);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, recordNode);
                            throw ex;
                        }
                        try
                        {
                            XmlElement DbtrAgt = sepaXmlDoc.CreateElement("DbtrAgt");
                            // TRFD with Kanal2 SE and Bankaftalenummer exactly IBF uses clearing
                            // system SESBA with member 9900 in place of a BIC.
                            if (intPaymentMethod == "TRFD" && !string.IsNullOrEmpty(canalCode2) && canalCode2.Equals("SE") && !string.IsNullOrEmpty(node["Bankaftalenummer"].InnerText) && node["Bankaftalenummer"].InnerText == "IBF")
                            {
                                XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                                XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                XmlElement ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SESBA"));
                                ClrSysMmbId.AppendChild(ClrSysId);
                                ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", "9900"));
                                FinInstnId.AppendChild(ClrSysMmbId);
                                DbtrAgt.AppendChild(FinInstnId);
                            }
                            else
                            {
                                // The BIC is added only when Afsenderbankswift has text. Otherwise
                                // an empty FinInstnId is still written.
                                XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                                if (!string.IsNullOrEmpty(node["Afsenderbankswift"].InnerText))
                                {
                                    FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Afsenderbankswift"].InnerText));
                                }
                                DbtrAgt.AppendChild(FinInstnId);
                            }
                            PmtInf.AppendChild(DbtrAgt);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, recordNode);
                            throw ex;
                        }
                        // A non-empty Omkostningskode1 sets the charge bearer at PmtInf level. The
                        // element is required even when it is empty.
                        if (node["Omkostningskode1"].InnerText != "")
                        {
                            PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", node["Omkostningskode1"].InnerText));
                        }
                        XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                        try
                        {
                            // Afsenderreference becomes InstrId, and TekniskReference is reused as
                            // EndToEndId.
                            XmlElement PmtId = sepaXmlDoc.CreateElement("PmtId");
                            PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", node["Afsenderreference"].InnerText));
                            PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", node["TekniskReference"].InnerText));
                            CdtTrfTxInf.AppendChild(PmtId);
                            XmlElement Amt = sepaXmlDoc.CreateElement("Amt");
                            // Without an equivalent-amount currency, the amount is an instructed
                            // amount in Valutakode. Otherwise it is an equivalent amount with
                            // CcyOfTrf set to Modvaerdivalutakode. Both amounts are formatted by
                            // CommonTools.GetAmount.
                            if (node["Modvaerdivalutakode"].InnerText == "")
                            {
                                XmlElement InstdAmt = sepaXmlDoc.CreateElement("InstdAmt");

                                InstdAmt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
                                InstdAmt.SetAttribute("Ccy", node["Valutakode"].InnerText);
                                Amt.AppendChild(InstdAmt);
                                CdtTrfTxInf.AppendChild(Amt);
                            }
                            else
                            {
                                XmlElement EqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                                XmlElement InstdAmt = sepaXmlDoc.CreateElement("Amt");
                                InstdAmt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
                                InstdAmt.SetAttribute("Ccy", node["Valutakode"].InnerText);
                                EqvtAmt.AppendChild(InstdAmt);
                                EqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", node["Modvaerdivalutakode"].InnerText));
                                Amt.AppendChild(EqvtAmt);
                                CdtTrfTxInf.AppendChild(Amt);
                            }
                            // The charge bearer is repeated at transaction level unless Kanal is
                            // BACS or Kanal2 is GB.
                            if (!canalCode.Equals("BACS") && !canalCode2.Equals("GB") && node["Omkostningskode1"].InnerText != "")
                            {
                                CdtTrfTxInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", node["Omkostningskode1"].InnerText));
                            }
                            // Exchange-rate information is written only when Kurstype has text.
                            // The contract id is added only when Kursaftalenummer is non-empty,
                            // and that element must still exist.
                            if (node["Kurstype"].InnerText != "")
                            {
                                XmlElement XchgRateInf = sepaXmlDoc.CreateElement("XchgRateInf");
                                if (node["Kurstype"].InnerText != "")
                                {
                                    XchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RateTp", node["Kurstype"].InnerText));
                                }
                                if (node["Kursaftalenummer"].InnerText != "")
                                {
                                    XchgRateInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrctId", node["Kursaftalenummer"].InnerText));
                                }
                                CdtTrfTxInf.AppendChild(XchgRateInf);
                            }
                            // A cheque always has type BCHQ. Kanal CASH stops there. Any other
                            // Kanal becomes the delivery method, with Kanal2 as forms code when
                            // present, and PUDB from a DK sender bank adds the print location from
                            // Afsenderbankregnr.
                            if (intPaymentMethod == "CHK")
                            {
                                XmlElement ChqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                                ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                                if (!canalCode.Equals("CASH"))
                                {
                                    XmlElement DlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                                    DlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", canalCode));
                                    ChqInstr.AppendChild(DlvryMtd);
                                    if (!string.IsNullOrEmpty(canalCode2))
                                    {
                                        ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", canalCode2));
                                    }
                                    if (canalCode.Equals("PUDB") && node["Afsenderbanklandekode"].InnerText == "DK")
                                    {
                                        ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", node["Afsenderbankregnr"].InnerText));
                                    }
                                }
                                CdtTrfTxInf.AppendChild(ChqInstr);
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, recordNode);
                            throw ex;
                        }
                        try
                        {
                            // Cheques and special payments get no creditor agent at all.
                            if (intPaymentMethod != "CHK" && !isSpecialPayment)
                            {
                                XmlElement CdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                                XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");
                                if (!isSpecialPayment)
                                {
                                    // A BIC takes precedence. Clearing data is used only when
                                    // there is no BIC but there is a bank number or registration
                                    // number.
                                    if (node["Modtagerbankswift"].InnerText != "")
                                    {
                                        FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", node["Modtagerbankswift"].InnerText));
                                    }
                                    else if (node["Modtagerbanknummer"].InnerText != "" || node["Modtagerbankregnr"].InnerText != "")
                                    {
                                        XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                        if (node["Modtagerbankkode"] != null && !string.IsNullOrEmpty(node["Modtagerbankkode"].InnerText))
                                        {
                                            XmlElement ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                            ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Modtagerbankkode"].InnerText));
                                            ClrSysMmbId.AppendChild(ClrSysId);
                                        }
                                        // The bank number is preferred over the registration
                                        // number as MmbId. Example: number empty and registration
                                        // number 1234 gives MmbId 1234.
                                        if (!string.IsNullOrEmpty(node["Modtagerbanknummer"].InnerText))
                                        {
                                            ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", node["Modtagerbanknummer"].InnerText));
                                        }
                                        else if (!string.IsNullOrEmpty(node["Modtagerbankregnr"].InnerText))
                                        {
                                            ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", node["Modtagerbankregnr"].InnerText));
                                        }
                                        FinInstnId.AppendChild(ClrSysMmbId);
                                    }
                                }
                                // Outside TRFD, a non-empty receiving-bank country adds a postal
                                // address with only Ctry to the agent.
                                if (intPaymentMethod != "TRFD" || isSpecialPayment)
                                {
                                    if (node["Modtagerbanklandekode"].InnerText != null && node["Modtagerbanklandekode"].InnerText != "")
                                    {
                                        XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerbanklandekode"].InnerText));
                                        FinInstnId.AppendChild(PstlAdr);
                                    }
                                }
                                else if (intPaymentMethod == "TRFD")
                                {
                                    // For TRFD, Kanal BANK or BOCR adds SESBA clearing with member
                                    // 9900, and PLUS or POCR adds 9960. This is appended after any
                                    // BIC or clearing entry added above, so FinInstnId can carry
                                    // both.
                                    if (canalCode.Equals("BANK") || canalCode.Equals("PLUS") || canalCode.Equals("BOCR") || canalCode.Equals("POCR"))
                                    {
                                        XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                                        XmlElement ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                                        ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SESBA"));
                                        ClrSysMmbId.AppendChild(ClrSysId);
                                        if (canalCode.Equals("BANK") || canalCode.Equals("BOCR"))
                                        {
                                            ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", "9900"));

                                        }
                                        else if (canalCode.Equals("PLUS") || canalCode.Equals("POCR"))
                                        {
                                            ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", "9960"));
                                        }
                                        FinInstnId.AppendChild(ClrSysMmbId);
                                    }
                                }
                                // Empty containers are dropped, so a record with no usable agent
                                // data gets no CdtrAgt.
                                if (FinInstnId.ChildNodes != null && FinInstnId.ChildNodes.Count > 0)
                                {
                                    CdtrAgt.AppendChild(FinInstnId);
                                }
                                if (CdtrAgt.ChildNodes != null && CdtrAgt.ChildNodes.Count > 0)
                                {
                                    CdtTrfTxInf.AppendChild(CdtrAgt);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, recordNode);
                            throw ex;
                        }
                        try
                        {
                            // Modtagernavn is required. The postal address is appended even when
                            // neither country nor address line is present, which leaves an empty
                            // PstlAdr.
                            XmlElement Cdtr = sepaXmlDoc.CreateElement("Cdtr");
                            Cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", node["Modtagernavn"].InnerText));
                            XmlElement PstlAdr = sepaXmlDoc.CreateElement("PstlAdr");
                            if (node["Modtagerlandekode"] != null && !string.IsNullOrEmpty(node["Modtagerlandekode"].InnerText))
                            {
                                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", node["Modtagerlandekode"].InnerText));
                            }
                            if (node["Modtageradresse"] != null && !string.IsNullOrEmpty(node["Modtageradresse"].InnerText))
                            {
                                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", node["Modtageradresse"].InnerText));
                            }
                            Cdtr.AppendChild(PstlAdr);
                            CdtTrfTxInf.AppendChild(Cdtr);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, recordNode);
                            throw ex;
                        }
                        try
                        {
                            if (intPaymentMethod != "CHK")
                            {
                                XmlElement CdtrAcct = sepaXmlDoc.CreateElement("CdtrAcct");
                                XmlElement Id = sepaXmlDoc.CreateElement("Id");

                                // The first matching rule sets the creditor account id. A
                                // non-empty IBAN wins, then BANK or BOCR (BGNR), then PLUS or POCR
                                // (BBAN), then special payments (NETS), then BACS with GB.
                                if (node["ModtagerbankIBAN"].InnerText != "")
                                {
                                    Id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", node["ModtagerbankIBAN"].InnerText));
                                }
                                else if (canalCode.Equals("BANK") || canalCode.Equals("BOCR"))
                                {
                                    XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Kreditornummer"].InnerText));
                                    Id.AppendChild(Othr);
                                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BGNR"));
                                    Othr.AppendChild(SchmeNm);
                                }
                                else if (canalCode.Equals("PLUS") || canalCode.Equals("POCR"))
                                {
                                    XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Kreditornummer"].InnerText));
                                    Id.AppendChild(Othr);
                                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "BBAN"));
                                    Othr.AppendChild(SchmeNm);

                                }
                                else if (isSpecialPayment)
                                {
                                    XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Kreditornummer"].InnerText));
                                    Id.AppendChild(Othr);
                                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "NETS"));
                                    Othr.AppendChild(SchmeNm);
                                }
                                else if (canalCode.Equals("BACS") && canalCode2.Equals("GB"))
                                {
                                    XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagerbankkontonr"].InnerText));
                                    Id.AppendChild(Othr);
                                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                    Othr.AppendChild(SchmeNm);
                                }
                                else
                                {
                                    XmlElement Othr = sepaXmlDoc.CreateElement("Othr");
                                    // The fallback joins registration number and account number
                                    // with no separator. Example: 1234 and 5678901 give
                                    // 12345678901, under scheme code BBAN.
                                    Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", node["Modtagerbankregnr"].InnerText + node["Modtagerbankkontonr"].InnerText));
                                    Id.AppendChild(Othr);
                                    XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                                    SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                    Othr.AppendChild(SchmeNm);

                                }
                                CdtrAcct.AppendChild(Id);
                                CdtTrfTxInf.AppendChild(CdtrAcct);
                            }

                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, recordNode);
                            throw ex;
                        }
                        try
                        {
                            // Purp is written only when Modtagerreference has text, Kanal is not
                            // BACS, and Kanal2 is GB.
                            if (node["Modtagerreference"].InnerText != "" && !canalCode.Equals("BACS") && canalCode2.Equals("GB"))
                            {
                                XmlElement Purp = sepaXmlDoc.CreateElement("Purp");
                                Purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", node["Modtagerreference"].InnerText));
                                CdtTrfTxInf.AppendChild(Purp);
                            }
                            // Regulatory reporting with indicator DEBT is added only for TRFI or
                            // SEPA, matched without regard to case, and only when Kategorikode is
                            // present and non-empty.
                            if (node["Kategorikode"] != null && !string.IsNullOrEmpty(node["Kategorikode"].InnerText))
                            {
                                if (intPaymentMethod.Equals("TRFI", StringComparison.OrdinalIgnoreCase) || intPaymentMethod.Equals("SEPA", StringComparison.OrdinalIgnoreCase))
                                {
                                    XmlElement RgltryRptg = sepaXmlDoc.CreateElement("RgltryRptg");
                                    RgltryRptg.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "DbtCdtRptgInd", "DEBT"));
                                    XmlElement Dtls = sepaXmlDoc.CreateElement("Dtls");
                                    Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", node["Kategorikode"].InnerText));
                                    RgltryRptg.AppendChild(Dtls);
                                    CdtTrfTxInf.AppendChild(RgltryRptg);
                                }
                            }
                            XmlElement RmtInf = sepaXmlDoc.CreateElement("RmtInf");
                            // Advisering is required for every record. A missing one throws and is
                            // reported as a remittance failure.
                            XmlNodeList tekstList = node["Advisering"].SelectNodes("Tekst");
                            if (tekstList.Count > 0 && !canalCode.Equals("BACS") && !canalCode2.Equals("GB"))
                            {
                                // The advice lines and the numbers 10 and 140 are passed to
                                // CommonTools.BuildAdviceLines, which adds Ustrd children to
                                // RmtInf. This is skipped for BACS or GB.
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", tekstList, ref RmtInf, ref sepaXmlDoc);
                            }
                            else if (canalCode.Equals("BACS") && canalCode2.Equals("GB"))
                            {
                                // BACS with GB replaces the advice text with one Ustrd holding
                                // Modtagerreference.
                                RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", node["Modtagerreference"].InnerText));
                            }
                            // Structured remittance is added only for a non-empty Kanal that is
                            // not 01, 73, BANK (in any case), URGP or BACS, and only when Kanal2
                            // is not GB.
                            if (!canalCode.Equals("01") && !canalCode.Equals("73") && !canalCode.Equals("BANK", StringComparison.OrdinalIgnoreCase) && !canalCode.Equals("URGP") && !canalCode.Equals("BACS") && !canalCode2.Equals("GB") && !string.IsNullOrEmpty(canalCode))
                            {
                                XmlElement Strd = sepaXmlDoc.CreateElement("Strd");
                                // For these codes, the remitted amount repeats the transaction
                                // amount and currency inside Strd.
                                if (canalCode.Equals("04") || canalCode.Equals("15") || canalCode.Equals("71") || canalCode.Equals("75") || canalCode.Equals("KID") || canalCode.Equals("OCR") || canalCode.Equals("BOCR") || canalCode.Equals("POCR"))
                                {
                                    XmlElement RfrdDocAmt = sepaXmlDoc.CreateElement("RfrdDocAmt");
                                    XmlElement RmtdAmt = sepaXmlDoc.CreateElement("RmtdAmt");
                                    RmtdAmt.InnerText = CommonTools.GetAmount(node["Belob"].InnerText);
                                    RmtdAmt.SetAttribute("Ccy", node["Valutakode"].InnerText);
                                    RfrdDocAmt.AppendChild(RmtdAmt);
                                    Strd.AppendChild(RfrdDocAmt);
                                }
                                XmlElement CdtrRefInf = sepaXmlDoc.CreateElement("CdtrRefInf");
                                XmlElement Tp = sepaXmlDoc.CreateElement("Tp");
                                XmlElement CdOrPrtry = sepaXmlDoc.CreateElement("CdOrPrtry");
                                CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                                Tp.AppendChild(CdOrPrtry);
                                // The reference is always typed SCOR. Issuer ISO is added only
                                // when the text is longer than two characters and starts with
                                // uppercase RF. Example: RF123 gets the issuer, while a bare RF or
                                // rf123 does not.
                                if (node["Debitoridentifikation"].InnerText.Length > 2 && node["Debitoridentifikation"].InnerText.Substring(0, 2).Equals("RF"))
                                {
                                    Tp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Issr", "ISO"));
                                }
                                CdtrRefInf.AppendChild(Tp);
                                CdtrRefInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", node["Debitoridentifikation"].InnerText));
                                Strd.AppendChild(CdtrRefInf);
                                RmtInf.AppendChild(Strd);
                            }
                            // RmtInf is dropped when neither advice text nor structured data was
                            // added.
                            if (RmtInf.HasChildNodes)
                            {
                                CdtTrfTxInf.AppendChild(RmtInf);
                            }
                            // The PmtInf and CstmrCdtTrfInitn are appended only at the end of this
                            // block. If this block throws, the error is reported and rethrown,
                            // which ends the conversion.
                            PmtInf.AppendChild(CdtTrfTxInf);
                            CstmrCdtTrfInitn.AppendChild(PmtInf);
                            // From the second record on, CstmrCdtTrfInitn is already a child of
                            // Document. AppendChild then moves it back to the end, so Document
                            // always holds a single CstmrCdtTrfInitn.
                            document.AppendChild(CstmrCdtTrfInitn);
                        }
                        catch (Exception ex)
                        {
                            CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, recordNode);
                            throw ex;
                        }
                        if (recordNode.SelectSingleNode("Betalingsmetode").InnerText != "" && recordNode.SelectSingleNode("Betalingsmetode") != null)
                        {
                            string strPaymentCode = recordNode.SelectSingleNode("Betalingsmetode").InnerText;
                        }
                        string paymentEndDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // Each payment adds its own log row, covering the time from its start to
                        // the end of its processing.
                        query = DBConnection.GenerateColumnValuesForTransactionLog(query, paymentMessageId, EnumTransactionType.Main(TransactionType.Payment), usedChannel, paymentStartDateTime, paymentEndDateTime, recordNode);
                        paymentEndDateTime = string.Empty;
                        paymentStartDateTime = string.Empty;
                    }
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // The log query runs once, only after every record and the reload have
                    // succeeded. Any earlier exception skips it, so no log rows are written for a
                    // failed file.
                    DBConnection.ExecuteTransactionFromString(query);
                }
                catch (Exception)
                {
                    // The bare throw passes the exception on to the caller unchanged.
                    throw;
                }
            }
            // Returns true when every payment converted; an exception reaches the caller.
            return true;
        }



        /// <summary>
        /// Fills resultXml with a fixed version record and always returns true.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            // Any earlier content of resultXml is replaced. The caller must pass an XmlDocument
            // instance, because LoadXml is called on it.
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");

            return true;
        }


        #endregion

    }
}
