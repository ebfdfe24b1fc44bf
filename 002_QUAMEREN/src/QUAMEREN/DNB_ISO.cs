/*
 * Converts between the program's own XML and ISO 20022 bank messages for one channel, and is
 * exported through MEF as an IXmlConverter carrying channel metadata. ConvertAccountStatement
 * reads a camt.053.001.02 statement and writes a flat result document of Kontoudtog and Postering
 * elements. ConvertPayment turns Betaling elements into a pain.001.001.03 Document: it writes the
 * group header, groups payments when batching is requested, and hands each group or single payment
 * to CreatePayment. CreatePayment builds one PmtInf and calls CreateCdtTrfTxInf for each
 * transaction in it. Each CreatePayment call also passes a log string to
 * DBConnection.ExecuteTransactionFromString, so payment conversion reaches the database.
 */
using QUAMEREN.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace QUAMEREN
{
    /// <summary>
    /// The Export attribute and its metadata let a MEF container find this converter by its Channel
    /// value. The class holds no fields, so every call works only on its arguments and the
    /// documents passed by ref.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "DNB-ISO")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "Den Norske Bank")]
    class DNB_ISO : IXmlConverter
    {
        /// <summary>
        /// Maps every Stmt of a camt.053.001.02 statement to a Kontoudtog element under a fresh
        /// result root, and every Ntry inside it to a Postering. Several target elements are always
        /// written empty, so each record has the same children in the same order. The method
        /// returns true whenever it finishes. Bad input surfaces as an exception rather than false,
        /// for example when a statement lacks CreDtTm or an entry lacks BookgDt/Dt, CdtDbtInd or
        /// Amt.
        /// </summary>
        public bool ConvertAccountStatement(XmlDocument accXml, ref XmlDocument resultXml)
        {
            #region Validate XML
            // Only the root element's namespace is checked. Any other namespace throws before
            // resultXml is touched, and the message carries the namespace that was found. All
            // later XPath queries rely on this namespace being bound to the prefix x.
            if (accXml.DocumentElement.NamespaceURI != "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02")
                throw new Exception(string.Format("The file format ({0}) is incorrect according to the channel", accXml.DocumentElement.NamespaceURI));

            // camt files declare a default namespace, and unprefixed XPath names only match
            // elements in no namespace, so the root namespace is bound to the prefix x and used in
            // every query.
            XmlNamespaceManager ns = new XmlNamespaceManager(accXml.NameTable);
            ns.AddNamespace("x", accXml.DocumentElement.NamespaceURI);
            #endregion // Validate XML

            // LoadXml replaces whatever the caller's document held, so the result contains only
            // what this call writes.
            resultXml.LoadXml("<result></result>");
            // The empty namespace URI means every result element is created in no namespace.
            string nsc = "";

            XmlNode objCurrNode;
            XmlNode objNewNode;
            // The message id is read once, from the first MsgId anywhere in the file, and repeated
            // in the MessageId of every Kontoudtog. Without a MsgId those elements stay empty.
            XmlNode msgid = accXml.SelectSingleNode(".//x:MsgId", ns);
            string msgidText = string.Empty;
            if (msgid != null)
            {
                msgidText = msgid.InnerText;
            }
            // GetElementsByTagName compares the qualified name, which is plain Stmt in a
            // default-namespace camt file. Each match becomes one Kontoudtog, in document order.
            foreach (XmlNode child in accXml.GetElementsByTagName("Stmt"))
            {
                //Kontoudtog
                objCurrNode = resultXml.DocumentElement;
                // Each statement gets its own Kontoudtog appended to the result root. objCurrNode
                // is then moved onto it, so the header fields and the Postering elements below end
                // up nested inside it.
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", nsc);

                objCurrNode.AppendChild(objNewNode);
                objCurrNode = objNewNode;

                //ID
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "ID", nsc);
                // The statement Id is optional; without one the ID element stays empty.
                if (child.SelectSingleNode("x:Id", ns) != null)
                {
                    objNewNode.InnerText = child.SelectSingleNode("x:Id", ns).InnerText;
                }
                objCurrNode.AppendChild(objNewNode);

                //Dannelsestidspunkt
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", nsc);
                // CreDtTm is required. If a statement lacks it, SelectSingleNode returns null and
                // this line throws. Otherwise the value goes through CommonTools.FormatAccDate.
                objNewNode.InnerText = CommonTools.FormatAccDate(child.SelectSingleNode("x:CreDtTm", ns).InnerText);
                objCurrNode.AppendChild(objNewNode);

                //Regnummer
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", nsc);
                // Regnummer is always written empty for this format.
                objCurrNode.AppendChild(objNewNode);

                //Kontonummer
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", nsc);
                // The account number prefers the proprietary Othr/Id and falls back to the IBAN.
                // With neither present, Kontonummer stays empty.
                if (child.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", ns) != null)
                {
                    objNewNode.InnerText = child.SelectSingleNode("x:Acct/x:Id/x:Othr/x:Id", ns).InnerText;
                }
                else if (child.SelectSingleNode("x:Acct/x:Id/x:IBAN", ns) != null)
                {
                    objNewNode.InnerText = child.SelectSingleNode("x:Acct/x:Id/x:IBAN", ns).InnerText;
                }
                objCurrNode.AppendChild(objNewNode);

                //Valutakode
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", nsc);
                // The account currency is optional and is copied as it stands.
                if (child.SelectSingleNode("x:Acct/x:Ccy", ns) != null)
                {
                    objNewNode.InnerText = child.SelectSingleNode("x:Acct/x:Ccy", ns).InnerText;
                }
                objCurrNode.AppendChild(objNewNode);

                //BalanceType
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "BalanceType", nsc);
                // BalanceType is the constant CLBD and is not read from the file.
                objNewNode.InnerText = "CLBD";
                objCurrNode.AppendChild(objNewNode);

                //Startsaldo
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", nsc);
                // Startsaldo comes from the Bal whose type code is OPBD. The sign comes from its
                // CdtDbtInd: CRDT gives plus and any other value gives minus. The decimal point
                // becomes a comma, so Amt 1500.25 with DBIT gives -1500,25. Without an OPBD
                // balance the element stays empty.
                if (child.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='OPBD']", ns) != null)
                {
                    if (child.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", ns).SelectSingleNode("x:CdtDbtInd", ns).InnerText == "CRDT")
                    {
                        objNewNode.InnerText = "+" + child.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        objNewNode.InnerText = "-" + child.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='OPBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                }
                objCurrNode.AppendChild(objNewNode);

                //Slutsaldo
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", nsc);
                // Slutsaldo applies the same sign and comma rule to the CLBD balance. For example,
                // 980.00 with CRDT gives +980,00. Without a CLBD balance the element stays empty.
                if (child.SelectSingleNode("x:Bal/x:Tp/x:CdOrPrtry[x:Cd='CLBD']", ns) != null)
                {
                    if (child.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", ns).SelectSingleNode("x:CdtDbtInd", ns).InnerText == "CRDT")
                    {
                        objNewNode.InnerText = "+" + child.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        objNewNode.InnerText = "-" + child.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", ns).SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                }
                objCurrNode.AppendChild(objNewNode);


                //CrdDbInd
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "CrdDbInd", nsc);
                // CrdDbInd copies the raw CdtDbtInd text of the CLBD balance, such as CRDT. This
                // line needs a CLBD balance: if there is none, the null result is dereferenced and
                // a NullReferenceException is thrown.
                objNewNode.InnerText = child.SelectSingleNode("x:Bal[x:Tp/x:CdOrPrtry/x:Cd='CLBD']", ns).SelectSingleNode("x:CdtDbtInd", ns).InnerText;

                objCurrNode.AppendChild(objNewNode);


                //MessageId
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "MessageId", nsc);
                // The same message id read before the loop is written into every statement.
                objNewNode.InnerText = msgidText;
                objCurrNode.AppendChild(objNewNode);

                //HeaderIBAN
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, "HeaderIBAN", nsc);
                // HeaderIBAN uses the same lookup as Kontonummer, Othr/Id before IBAN, so both
                // elements normally hold the same text. Acct must exist, or the call on the null
                // node throws.
                XmlNode accXmlCurrNode = child.SelectSingleNode("x:Acct", ns);
                XmlNode accXmlHeaderIBANNode = accXmlCurrNode.SelectSingleNode("x:Id/x:Othr/x:Id", ns);
                if (accXmlHeaderIBANNode != null)
                {
                    objNewNode.InnerText = accXmlHeaderIBANNode.InnerText;
                }
                else
                {
                    accXmlCurrNode = child.SelectSingleNode("x:Acct", ns);
                    accXmlHeaderIBANNode = accXmlCurrNode.SelectSingleNode("x:Id/x:IBAN", ns);
                    if (accXmlHeaderIBANNode != null)
                    {
                        objNewNode.InnerText = accXmlHeaderIBANNode.InnerText;
                    }
                }
                objCurrNode.AppendChild(objNewNode);

                // Each Ntry of this statement becomes a Postering appended after the header
                // fields, in file order. The relative x:Ntry path keeps the loop to this
                // statement's own entries.
                foreach (XmlNode entryChild in child.SelectNodes("x:Ntry", ns))
                {
                    // Postering
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", nsc);
                    objCurrNode.AppendChild(objNewNode);
                    // postCurrNode holds the current Postering, so its fields are added there
                    // while objCurrNode keeps pointing at the Kontoudtog for the next entry.
                    XmlNode postCurrNode = objNewNode;

                    // Posteringstype
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", nsc);
                    postCurrNode.AppendChild(objNewNode);
                    // Posteringstype joins the domain code, the family code and the sub-family
                    // code with no separator, skipping any that are absent. PMNT, RCDT and ESCT
                    // give PMNTRCDTESCT; with only PMNT and RCDT the result is PMNTRCDT.
                    string type = "";
                    if (entryChild.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", ns) != null)
                    {
                        type += entryChild.SelectSingleNode("x:BkTxCd/x:Domn/x:Cd", ns).InnerText;
                    }
                    if (entryChild.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", ns) != null)
                    {
                        type += entryChild.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:Cd", ns).InnerText;
                    }

                    if (entryChild.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", ns) != null)
                    {
                        type += entryChild.SelectSingleNode("x:BkTxCd/x:Domn/x:Fmly/x:SubFmlyCd", ns).InnerText;
                    }
                    objNewNode.InnerText = type;

                    // Posteringsdato
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", nsc);
                    // BookgDt/Dt is required and goes through CommonTools.FormatAccDate. An entry
                    // that carries only a date-time booking date has no Dt, and then this line
                    // throws.
                    objNewNode.InnerText = CommonTools.FormatAccDate(entryChild.SelectSingleNode("x:BookgDt/x:Dt", ns).InnerText);
                    postCurrNode.AppendChild(objNewNode);

                    // Rentedato
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", nsc);
                    // Rentedato is optional; without ValDt/Dt it stays empty.
                    if (entryChild.SelectSingleNode("x:ValDt/x:Dt", ns) != null)
                    {
                        objNewNode.InnerText = CommonTools.FormatAccDate(entryChild.SelectSingleNode("x:ValDt/x:Dt", ns).InnerText);
                    }
                    postCurrNode.AppendChild(objNewNode);

                    // Valutakode
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", nsc);
                    // The entry currency is the Ccy attribute of Amt. Both Amt and the attribute
                    // must exist.
                    objNewNode.InnerText = entryChild.SelectSingleNode("x:Amt", ns).Attributes.GetNamedItem("Ccy").InnerText;
                    postCurrNode.AppendChild(objNewNode);

                    // Valutakurs
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", nsc);
                    postCurrNode.AppendChild(objNewNode);

                    // Belob
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", nsc);                    
                    // Belob uses the entry's own CdtDbtInd: CRDT gives a plus sign and any other
                    // value a minus. The decimal point becomes a comma, so 250.00 with DBIT
                    // becomes -250,00.
                    if (entryChild.SelectSingleNode("x:CdtDbtInd", ns).InnerText == "CRDT")
                    {
                        objNewNode.InnerText = "+" + entryChild.SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }
                    else
                    {
                        objNewNode.InnerText = "-" + entryChild.SelectSingleNode("x:Amt", ns).InnerText.Replace('.', ',');
                    }                    
                    postCurrNode.AppendChild(objNewNode);

                    // Posteringstekst
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", nsc);                    
                    // Posteringstekst prefers a non-empty proprietary bank transaction code. A
                    // freshly created element has empty InnerText, so the following check sees
                    // exactly whether that first source applied. Only if it did not does the first
                    // InstrId in the entry details fill the element.
                    XmlNode accXmlPosteringstekstChild = entryChild.SelectSingleNode("x:BkTxCd/x:Prtry/x:Cd", ns);
                    if (accXmlPosteringstekstChild != null && !string.IsNullOrEmpty(accXmlPosteringstekstChild.InnerText))
                    {
                        objNewNode.InnerText = accXmlPosteringstekstChild.InnerText;
                    }
                    if (string.IsNullOrEmpty(objNewNode.InnerText))
                    {
                        accXmlPosteringstekstChild = entryChild.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:InstrId", ns);
                        if (accXmlPosteringstekstChild != null && !string.IsNullOrEmpty(accXmlPosteringstekstChild.InnerText))
                        {
                            objNewNode.InnerText = accXmlPosteringstekstChild.InnerText;
                        }
                    }
                    postCurrNode.AppendChild(objNewNode);


                    //Egenreference
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", nsc);
                    // Egenreference is the first EndToEndId in the entry details. When an entry
                    // holds several TxDtls, only the first reference is used.
                    if (entryChild.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", ns) != null)
                    {
                        objNewNode.InnerText = entryChild.SelectSingleNode("x:NtryDtls/x:TxDtls/x:Refs/x:EndToEndId", ns).InnerText;
                    }
                    postCurrNode.AppendChild(objNewNode);


                    // Afsenderreference
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", nsc);                    
                    // Afsenderreference, Saldo, Kontonavn, Tilbageforsel, the five Indbetaler
                    // elements and the six Refkode and Reftekst pairs are always written empty.
                    // This keeps the same children in the same order in every Postering.
                    postCurrNode.AppendChild(objNewNode);


                    // Bankreference 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", nsc);
                    // Bankreference copies AddtlInfInd/MsgNmId when the entry has one.
                    if (entryChild.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", ns) != null)
                    {
                        objNewNode.InnerText = entryChild.SelectSingleNode("x:AddtlInfInd/x:MsgNmId", ns).InnerText;
                    }
                    postCurrNode.AppendChild(objNewNode);


                    // Saldo 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", nsc);                    
                    postCurrNode.AppendChild(objNewNode);


                    // Kontonavn 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonavn", nsc);                    
                    postCurrNode.AppendChild(objNewNode);


                    // IBAN 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "IBAN", nsc);
                    
                    // IBAN is the creditor account IBAN from the related parties of the first
                    // transaction details. It is taken whether the entry is a credit or a debit.
                    if (entryChild.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", ns) != null)
                    {
                        objNewNode.InnerText = entryChild.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RltdPties/x:CdtrAcct/x:Id/x:IBAN", ns).InnerText;
                    }
                    postCurrNode.AppendChild(objNewNode);


                    // Tilbageforsel
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Tilbageforsel", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Indbetaler1 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler1", nsc);                    
                    postCurrNode.AppendChild(objNewNode);


                    // Indbetaler2 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler2", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Indbetaler3 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler3", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Indbetaler4 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler4", nsc);                    
                    postCurrNode.AppendChild(objNewNode);


                    // Indbetaler5 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Indbetaler5", nsc);                    
                    postCurrNode.AppendChild(objNewNode);


                    // Debitorident 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Debitorident", nsc);
                    
                    // Debitorident takes the first structured creditor reference found in the
                    // entry's remittance information.
                    if (entryChild.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", ns) != null)
                    {
                        objNewNode.InnerText = entryChild.SelectSingleNode("x:NtryDtls/x:TxDtls/x:RmtInf/x:Strd/x:CdtrRefInf/x:Ref", ns).InnerText;
                    }
                    postCurrNode.AppendChild(objNewNode);


                    // Refprimdok 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Refprimdok", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Meddelelsesnr 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Meddelelsesnr", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Arkivopl 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Arkivopl", nsc);                    
                    postCurrNode.AppendChild(objNewNode);


                    // Refkode1 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode1", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Reftekst1 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst1", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Refkode2 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode2", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Reftekst2 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst2", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Refkode3 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode3", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Reftekst3 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst3", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Refkode4 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode4", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Reftekst4 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst4", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Refkode5 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode5", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Reftekst5
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst5", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Refkode6 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Refkode6", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Reftekst6 
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Reftekst6", nsc);
                    postCurrNode.AppendChild(objNewNode);


                    // Advisering
                    objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", nsc);
                    postCurrNode.AppendChild(objNewNode);
                    // postCurrNode moves into Advisering so the Tekst lines below are nested
                    // there. Advisering is the last child of the Postering, and postCurrNode is
                    // reassigned for the next entry, so no later field lands inside it.
                    postCurrNode = objNewNode;
                    
                    // Each unstructured remittance line becomes one Tekst. Lines are collected
                    // across all TxDtls of the entry in document order, and an entry with none
                    // keeps an empty Advisering.
                    foreach (XmlNode tekstChild in entryChild.SelectNodes("x:NtryDtls/x:TxDtls/x:RmtInf/x:Ustrd", ns))
                    {
                        objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", nsc);
                        objNewNode.InnerText = tekstChild.InnerText;
                        postCurrNode.AppendChild(objNewNode);
                    }
                }                
            }
            // Returns true on every completed run; failures throw instead of returning false.
            return true;
        }

        /// <summary>
        /// Builds a pain.001.001.03 credit transfer document from every Betaling element in
        /// paymentXml. With no Betaling, the caller's sepaXmlDoc is left untouched and true is
        /// returned. Otherwise a new document replaces it. The group header is filled from the
        /// GrpHdr element and from the first Betaling directly under the root. Each payment or
        /// batch group then goes to CreatePayment. usedChannel is only passed on to logging and the
        /// error handlers.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            // objRootNode is the input's root element. Its GrpHdr child and its first Betaling
            // child supply the group-level values.
            XmlNode objRootNode = paymentXml.DocumentElement;

            // All Betaling elements anywhere in the document are collected. Their count becomes
            // NbOfTxs, and together they are the source for the grouping below.
            XmlNodeList root = paymentXml.GetElementsByTagName("Betaling");

            if (root.Count > 0)
            {
                // A new document is assigned to the ref parameter, so the caller's variable ends
                // up pointing at it rather than at the document it passed in.
                sepaXmlDoc = new XmlDocument();
                // The XML declaration is written before the root; the empty standalone argument
                // leaves standalone out of the declaration.
                sepaXmlDoc.AppendChild(sepaXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                sepaXmlDoc.PreserveWhitespace = true;

                XmlElement xmlDocument = (sepaXmlDoc.CreateElement("Document"));
                xmlDocument.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // The namespace is set as a plain attribute, while the child elements are created
                // with no namespace until the finished document is read back below.
                xmlDocument.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                sepaXmlDoc.AppendChild(xmlDocument);

                string insertString = "";

                // message_idString is used only for the transaction log. It is the input MsgId, or
                // a fixed placeholder text when MsgId is missing or empty. The MsgId written into
                // the file can therefore differ, because that one falls back to
                // CommonTools.GetMsgid.
                string message_idString = objRootNode["GrpHdr"]["MsgId"] != null && !string.IsNullOrEmpty(objRootNode["GrpHdr"]["MsgId"].InnerText) ?
                    objRootNode["GrpHdr"]["MsgId"].InnerText : "No message id available";

                // CstmrCdtTrfInitn receives the GrpHdr here but is attached to the Document only
                // inside CreateCdtTrfTxInf, once the first transaction has been built.
                XmlElement CstmrCdtTrfInitn = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");

                try
                {
                    try
                    {
                        // Group Header
                        string logDT = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // logDT, taken above, marks when header building started. It goes to the
                        // log together with logDT2, taken after the header is done.
                        XmlElement GrpHdr = sepaXmlDoc.CreateElement("GrpHdr");

                        // MsgId falls back to CommonTools.GetMsgid when the input has none.
                        // CreDtTm is always the value from CommonTools.GetDateTime and is never
                        // read from the input.
                        if (objRootNode["GrpHdr"]["MsgId"] != null && !string.IsNullOrEmpty(objRootNode["GrpHdr"]["MsgId"].InnerText))
                        {
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", objRootNode["GrpHdr"]["MsgId"].InnerText));
                        }
                        else
                        {
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MsgId", CommonTools.GetMsgid()));
                        }
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CreDtTm", CommonTools.GetDateTime()));

                        // Authorisation level
                        if (objRootNode["Betaling"]["Statusniveau"] != null && !string.IsNullOrEmpty(objRootNode["Betaling"]["Statusniveau"].InnerText))
                        {
                            // An Authstn code is written only when the first Betaling under the
                            // root has a non-empty Statusniveau. Values on later payments are not
                            // consulted.
                            XmlElement Authstn = sepaXmlDoc.CreateElement("Authstn");
                            Authstn.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objRootNode["Betaling"]["Statusniveau"].InnerText));
                            GrpHdr.AppendChild(Authstn);
                        }

                        // NbOfTxs counts every Betaling element, including those that end up
                        // together in one batched PmtInf.
                        GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", root.Count.ToString()));

                        if (objRootNode["GrpHdr"]["CtrlSum"] != null && !string.IsNullOrEmpty(objRootNode["GrpHdr"]["CtrlSum"].InnerText))
                        {
                            // CtrlSum is copied from the input GrpHdr through
                            // CommonTools.GetAmount. It is not summed from the payments, and it is
                            // left out when the input has none.
                            GrpHdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", CommonTools.GetAmount(objRootNode["GrpHdr"]["CtrlSum"].InnerText)));
                        }

                        // Overwrite the initiating name from the ProcessingProfile with what is indicated on the originating payment journal
                        XmlElement InitgPty = sepaXmlDoc.CreateElement("InitgPty");
                        if (objRootNode["GrpHdr"]["InitgPtyNm"] != null && !string.IsNullOrEmpty(objRootNode["GrpHdr"]["InitgPtyNm"].InnerText))
                        {
                            InitgPty.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objRootNode["GrpHdr"]["InitgPtyNm"].InnerText));
                        }

                        // ID
                        XmlElement Id = (sepaXmlDoc.CreateElement("Id"));
                        XmlElement OrgId = (sepaXmlDoc.CreateElement("OrgId"));

                        // bankAgreementNumberAdded records whether a BANK-scheme identifier came
                        // from Bankaftalenummer, so the fallback below cannot add a second BANK
                        // entry.
                        bool bankAgreementNumberAdded = false;
                        if (objRootNode["Betaling"]["Bankaftalenummer"] != null && !string.IsNullOrEmpty(objRootNode["Betaling"]["Bankaftalenummer"].InnerText))
                        {
                            // Adding the Customer ID
                            XmlElement Othr_One = (sepaXmlDoc.CreateElement("Othr"));
                            // The part that GetStringBeforePipe returns from Bankaftalenummer
                            // becomes the first Othr, with scheme code CUST.
                            Othr_One.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", CommonTools.GetStringBeforePipe(objRootNode["Betaling"]["Bankaftalenummer"].InnerText)));
                            OrgId.AppendChild(Othr_One);
                            XmlElement cod = (sepaXmlDoc.CreateElement("SchmeNm"));
                            cod.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CUST"));
                            Othr_One.AppendChild(cod);

                            // Adding the Bank Customer ID
                            string BankOrgId = CommonTools.GetStringAfterPipe(objRootNode["Betaling"]["Bankaftalenummer"].InnerText);
                            // The part that GetStringAfterPipe returns becomes a second Othr, with
                            // scheme code BANK, and only when it is non-empty.
                            if (!string.IsNullOrEmpty(BankOrgId))
                            {
                                XmlElement Othr_Two = (sepaXmlDoc.CreateElement("Othr"));
                                Othr_Two.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", BankOrgId));
                                XmlElement code = (sepaXmlDoc.CreateElement("SchmeNm"));
                                code.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                                Othr_Two.AppendChild(code);
                                OrgId.AppendChild(Othr_Two);

                                bankAgreementNumberAdded = true;
                            }
                        }

                        // This fallback BANK identifier is taken from the next element of the
                        // first Betaling. It is used only when Bankaftalenummer supplied no BANK
                        // identifier.
                        if (objRootNode["Betaling"]["DNBDivisionName"] != null && !string.IsNullOrEmpty(objRootNode["Betaling"]["DNBDivisionName"].InnerText) && !bankAgreementNumberAdded)
                        {
                            string BankOrgId = objRootNode["Betaling"]["DNBDivisionName"].InnerText;
                            if (!string.IsNullOrEmpty(BankOrgId))
                            {
                                XmlElement Othr_Two = (sepaXmlDoc.CreateElement("Othr"));
                                Othr_Two.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", BankOrgId));
                                XmlElement code = (sepaXmlDoc.CreateElement("SchmeNm"));
                                code.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BANK"));
                                Othr_Two.AppendChild(code);
                                OrgId.AppendChild(Othr_Two);
                            }
                        }

                        // Id/OrgId is attached only when at least one Othr was added, so an empty
                        // OrgId is never written. InitgPty itself is always appended to GrpHdr,
                        // even when it holds neither Nm nor Id.
                        if (OrgId.HasChildNodes)
                        {
                            Id.AppendChild(OrgId);
                            InitgPty.AppendChild(Id);
                        }
                        GrpHdr.AppendChild(InitgPty);

                        CstmrCdtTrfInitn.AppendChild(GrpHdr);

                        //////////////////////////// DATABASE LOG ////////////////////////////
                        string logDT2 = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        string strBetalingsmetode = "";
                        if (objRootNode["Betaling"]["Betalingsmetode"].InnerText != "" && objRootNode["Betaling"]["Betalingsmetode"] != null)
                            strBetalingsmetode = objRootNode["Betaling"]["Betalingsmetode"].InnerText;

                        // The header's log column values are built here. insertString is then
                        // handed to each CreatePayment call, and each call extends its own copy
                        // with that payment's values.
                        insertString = QUAMEREN.DBConnection.GenerateColumnValuesForTransactionLog(insertString, message_idString, EnumTransactionType.Main(TransactionType.Header),
                            usedChannel, logDT, logDT2, objRootNode);
                    }
                    catch (Exception ex)
                    {
                        // Group-header failures are reported through the header handler with the
                        // input root, then rethrown. ConvertPayment then does not return true for
                        // a partly built document.
                        CustomExceptionHandler.ExceptionHandlerGroupHeader(usedChannel, ex, objRootNode);
                        throw ex;
                    }

                    // Only the first Betaling decides whether grouping is possible. batchBooking
                    // is true when that payment has a non-empty BtchBookg, whatever its value.
                    // FirstOrDefault would give false for an empty sequence, but root is non-empty
                    // at this point.
                    bool batchBooking = root.Cast<XmlNode>().Select(x => x.SelectSingleNode("BtchBookg") != null && !string.IsNullOrEmpty(x.SelectSingleNode("BtchBookg").InnerText)).FirstOrDefault();

                    // Grouping needs both the caller's batch flag and batchBooking. Otherwise
                    // every payment gets its own PmtInf through the else branch.
                    if (batch && batchBooking)
                    {
                        // Payments are keyed by due date, debit registration number, debit
                        // account, debit IBAN and currency, and DistinctModelEqualityComparer
                        // decides which keys count as equal. All five elements must exist on every
                        // payment, or the InnerText access throws.
                        var distinctNodes = root.Cast<XmlNode>().Select(x => new DistinctModel
                        {
                            DueDate = x.SelectSingleNode("Betalingsdato").InnerText,
                            DebitRegNo = x.SelectSingleNode("Afsenderbankregnr").InnerText,
                            DebitAccount = x.SelectSingleNode("Afsenderbankkontonr").InnerText,
                            DebitIBAN = x.SelectSingleNode("Afsenderbankiban").InnerText,
                            Currency = x.SelectSingleNode("Afsenderbankvaluta").InnerText,
                        }).Distinct(new DistinctModelEqualityComparer()).ToList();

                        foreach (var distinct in distinctNodes)
                        {
                            // For each key, payments whose BtchBookg is TRUE, ignoring case, are
                            // collected into one list, and those with FALSE into another. The five
                            // key texts are compared exactly with ==. Only the values TRUE and
                            // FALSE put a payment into either list.
                            List<XmlNode> nodes = root.Cast<XmlNode>().Where(x => x.SelectSingleNode("Betalingsdato").InnerText == distinct.DueDate &&
                                                                                        x.SelectSingleNode("Afsenderbankiban").InnerText == distinct.DebitIBAN &&
                                                                                        x.SelectSingleNode("Afsenderbankregnr").InnerText == distinct.DebitRegNo &&
                                                                                        x.SelectSingleNode("Afsenderbankkontonr").InnerText == distinct.DebitAccount &&
                                                                                        x.SelectSingleNode("Afsenderbankvaluta").InnerText == distinct.Currency &&
                                                                                        x.SelectSingleNode("BtchBookg").InnerText.Equals("TRUE", StringComparison.OrdinalIgnoreCase)).ToList();
                            List<XmlNode> singleNodes = root.Cast<XmlNode>().Where(x => x.SelectSingleNode("Betalingsdato").InnerText == distinct.DueDate &&
                                                                                              x.SelectSingleNode("Afsenderbankiban").InnerText == distinct.DebitIBAN &&
                                                                                              x.SelectSingleNode("Afsenderbankregnr").InnerText == distinct.DebitRegNo &&
                                                                                              x.SelectSingleNode("Afsenderbankkontonr").InnerText == distinct.DebitAccount &&
                                                                                              x.SelectSingleNode("Afsenderbankvaluta").InnerText == distinct.Currency &&
                                                                                              x.SelectSingleNode("BtchBookg").InnerText.Equals("FALSE", StringComparison.OrdinalIgnoreCase)).ToList();

                            // All TRUE payments of a key share one PmtInf. CreatePayment takes the
                            // first of them as the source of the debtor side and receives the
                            // whole list for the transactions, NbOfTxs and CtrlSum.
                            if (nodes != null && nodes.Count > 0)
                            {
                                XmlNode objCurrNode = nodes.First();
                                CreatePayment(ref objCurrNode, ref sepaXmlDoc, usedChannel, message_idString, insertString, ref xmlDocument, ref CstmrCdtTrfInitn, batch, nodes);
                            }
                            // Each FALSE payment of the same key gets a PmtInf of its own.
                            // singleBatch set to true makes CreatePayment treat it as one
                            // transaction even though batch is true.
                            foreach (XmlNode singleNode in singleNodes)
                            {
                                XmlNode objSingleNode = singleNode;
                                CreatePayment(ref objSingleNode, ref sepaXmlDoc, usedChannel, message_idString, insertString, ref xmlDocument, ref CstmrCdtTrfInitn, batch, null, true);
                            }
                        }
                    }
                    else
                    {
                        // Without grouping, each Betaling is converted on its own, in document
                        // order, with singleBatch set to true so that nodes may be null.
                        foreach (XmlNode objCurrNodeT in root)
                        {
                            XmlNode objCurrNode = objCurrNodeT;
                            CreatePayment(ref objCurrNode, ref sepaXmlDoc, usedChannel, message_idString, insertString, ref xmlDocument, ref CstmrCdtTrfInitn, batch, null, true);
                        }
                    }
                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);
                }
                catch (Exception)
                {
                    // The rethrow keeps the original stack trace. The section handlers inside
                    // CreatePayment and CreateCdtTrfTxInf have already been called for the
                    // failure.
                    throw;
                    
                }

            }
            // true is returned both when a document was built and when the input held no Betaling.
            return true;
        }

        /// <summary>
        /// Create single or multiple payment inside a batch
        /// </summary>
        /// <param name="objCurrNode"></param>
        /// <param name="sepaXmlDoc"></param>
        /// <param name="usedChannel"></param>
        /// <param name="message_id"></param>
        /// <param name="insertString"></param>
        /// <param name="root"></param>
        /// <param name="CstmrCdtTrfInitn"></param>
        /// <param name="batch"></param>
        /// <param name="nodes"></param>
        private void CreatePayment(ref XmlNode objCurrNode, ref XmlDocument sepaXmlDoc, string usedChannel, string message_id, string insertString,
            ref XmlElement root, ref XmlElement CstmrCdtTrfInitn, bool batch, List<XmlNode> nodes, bool singleBatch = false)
        {
            // strBetalingsmetode and Kanal are read from objCurrNode, which for a batch is the
            // first payment of the group. That payment's fields fill the PmtInf level, while each
            // transaction is later filled from its own node. Betalingsmetode must exist, or this
            // line throws.
            string strBetalingsmetode = objCurrNode.SelectSingleNode("Betalingsmetode").InnerText;
            XmlNode objRootNode = objCurrNode;

            string Kanal = objRootNode["Kanal"] != null ? objRootNode["Kanal"].InnerText : string.Empty;
            string Kanal2 = objRootNode["Kanal2"] != null ? objRootNode["Kanal2"].InnerText : string.Empty; 

            // strEmptyDT2 marks when this payment started. logDT3, taken after the transactions
            // are built, marks its end, and both go into its log values.
            string strEmptyDT2 = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            // Payment Information
            XmlElement PmtInf = sepaXmlDoc.CreateElement("PmtInf");

            // advisedPayment is set for the numeric channel codes listed below, and
            // paymentWithBalanceAtBank for POCR, BOCR and BANK, both compared ignoring case. They
            // reach CreateCdtTrfTxInf as danishInpaymentForm and OCRreference.
            bool advisedPayment = false;
            bool paymentWithBalanceAtBank = false;

            try
            {
                // PmtInfId joins UnikRegnskabsKode and TekniskReference of the source node, so ABC
                // and 0001 give ABC0001. CreateCdtTrfTxInf builds EndToEndId the same way, so a
                // single payment has equal PmtInfId and EndToEndId.
                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtInfId", objRootNode["UnikRegnskabsKode"].InnerText + objRootNode["TekniskReference"].InnerText));
                // Every payment method except CHK is sent as PmtMtd TRF.
                if (strBetalingsmetode != "CHK")
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "TRF"));
                }
                else
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PmtMtd", "CHK"));
                }

                //Afvikling med adviseringstegn i stedet for stempel
                if (Kanal.Equals("01", StringComparison.OrdinalIgnoreCase)
                    || Kanal.Equals("04", StringComparison.OrdinalIgnoreCase)
                    || Kanal.Equals("15", StringComparison.OrdinalIgnoreCase)
                    || Kanal.Equals("41", StringComparison.OrdinalIgnoreCase)
                    || Kanal.Equals("71", StringComparison.OrdinalIgnoreCase)
                    || Kanal.Equals("73", StringComparison.OrdinalIgnoreCase)
                    || Kanal.Equals("75", StringComparison.OrdinalIgnoreCase))
                    advisedPayment = true;

                //Balancedisponering
                if (Kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase) || Kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase) || Kanal.Equals("BANK", StringComparison.OrdinalIgnoreCase))
                    paymentWithBalanceAtBank = true;

                // BtchBookg is copied in lower case, so TRUE becomes true. It defaults to false
                // when absent or empty, so every PmtInf carries it.
                if (objRootNode.SelectSingleNode("BtchBookg") != null && !string.IsNullOrEmpty(objRootNode.SelectSingleNode("BtchBookg").InnerText))
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", objRootNode.SelectSingleNode("BtchBookg").InnerText.ToLower()));
                }
                else
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BtchBookg", "false"));
                }

                // NbOfTxs and CtrlSum at PmtInf level are written only for a real batch. CtrlSum
                // sums each node's Belob after GetAmountFixedLength and Convert.ToDecimal, which
                // parses with the current culture. It is written with the invariant culture, so
                // parsed amounts 100.50 and 20 come out as 120.50.
                if (batch && !singleBatch)
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "NbOfTxs", nodes.Count.ToString()));
                    decimal totalAmount = nodes.Cast<XmlNode>().Select(x => Convert.ToDecimal(CommonTools.GetAmountFixedLength(x.SelectSingleNode("Belob").InnerText))).Sum();
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CtrlSum", totalAmount.ToString(CultureInfo.InvariantCulture)));
                }

                // ReqdExctnDt comes from the source node's Betalingsdato through
                // CommonTools.FormatDate. In a batch every node matched the same Betalingsdato
                // text, so one date fits all its transactions.
                PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ReqdExctnDt", CommonTools.FormatDate(objRootNode["Betalingsdato"].InnerText)));
            }
            catch (Exception ex)
            {
                // Each section has its own handler, so a failure is reported against the PmtInf
                // part that failed and then rethrown.
                CustomExceptionHandler.ExceptionHandlerPaymentMethod(usedChannel, ex, objCurrNode);
                throw ex;
            }

            try
            {
                XmlElement Dbtr = sepaXmlDoc.CreateElement("Dbtr");
                // The debtor name from Firmanavn is required. A postal address holding only the
                // country is added when Afsenderlandekode is non-empty.
                Dbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objRootNode["Firmanavn"].InnerText));
                if (objRootNode["Afsenderlandekode"] != null && objRootNode["Afsenderlandekode"].InnerText != "")
                {
                    XmlElement PstlAdr = (sepaXmlDoc.CreateElement("PstlAdr"));
                    PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objRootNode["Afsenderlandekode"].InnerText));
                    Dbtr.AppendChild(PstlAdr);
                }
                PmtInf.AppendChild(Dbtr);
            }
            catch (Exception ex)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorInformation(usedChannel, ex, objCurrNode);
                throw ex;
            }

            try
            {
                XmlElement DbtrAcct = (sepaXmlDoc.CreateElement("DbtrAcct"));
                XmlElement IdPrivate = (sepaXmlDoc.CreateElement("Id"));

                // With no debtor IBAN, the account goes out as Othr with scheme BBAN. For POCR the
                // id is Debitoridentifikation; otherwise the registration number and account
                // number are joined, so 1234 and 5678901 give 12345678901. Afsenderbankiban must
                // exist even when empty.
                if (objRootNode["Afsenderbankiban"].InnerText == "")
                {
                    XmlElement DbtrOthr = (sepaXmlDoc.CreateElement("Othr"));

                    if (Kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase))
                    {
                        DbtrOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objRootNode["Debitoridentifikation"].InnerText));
                    }
                    else
                    {
                        DbtrOthr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Afsenderbankregnr"].InnerText + objRootNode["Afsenderbankkontonr"].InnerText));
                    }
                    XmlElement typ = (sepaXmlDoc.CreateElement("SchmeNm"));
                    typ.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                    DbtrOthr.AppendChild(typ);
                    IdPrivate.AppendChild(DbtrOthr);
                }
                else
                {
                    IdPrivate.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", objCurrNode["Afsenderbankiban"].InnerText));
                }
                DbtrAcct.AppendChild(IdPrivate);
                PmtInf.AppendChild(DbtrAcct);
            }
            catch (Exception ex)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAccountInformation(usedChannel, ex, objCurrNode);
                throw ex;
            }

            try
            {
                // A BIC is added when Afsenderbankswift is non-empty, and the agent's country only
                // for channel 71 with a non-empty Afsenderbanklandekode. DbtrAgt is appended even
                // when both are missing.
                XmlElement DbtrAgt = (sepaXmlDoc.CreateElement("DbtrAgt"));
                if (objRootNode["Afsenderbankswift"].InnerText != "" && objRootNode["Afsenderbankswift"] != null)
                {
                    XmlElement FinInstnIdDbtr = (sepaXmlDoc.CreateElement("FinInstnId"));
                    FinInstnIdDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", objRootNode["Afsenderbankswift"].InnerText));
                    DbtrAgt.AppendChild(FinInstnIdDbtr);
                }

                //Countrycode from the account where the instructed currency is active
                //or from the agents bank address if no financial account exists in the actual currency.
                if (objRootNode["Afsenderbanklandekode"] != null && objRootNode["Afsenderbanklandekode"].InnerText != "" && Kanal.Equals("71", StringComparison.OrdinalIgnoreCase))
                {
                    XmlElement PstlAdrBank = (sepaXmlDoc.CreateElement("PstlAdr"));
                    PstlAdrBank.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objRootNode["Afsenderbanklandekode"].InnerText));
                    DbtrAgt.AppendChild(PstlAdrBank);
                }
                PmtInf.AppendChild(DbtrAgt);

                // ChrgBr is written only when Omkostningskode1 is non-empty, and that element must
                // exist.
                if (objRootNode["Omkostningskode1"].InnerText != "")
                {
                    PmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChrgBr", objRootNode["Omkostningskode1"].InnerText));
                }
            }
            catch (Exception ex)
            {
                CustomExceptionHandler.ExceptionHandlerDebitorAgent(usedChannel, ex, objCurrNode);
                throw ex;
            }

            // Batch
            if (batch && !singleBatch)
            {
                // For a batch, each node in the group gets its own CdtTrfTxInf in the shared
                // PmtInf. objRootNode is pointed at the current node, and the two channel flags
                // are reset and recomputed from that node's Kanal. One transaction's flags
                // therefore never carry into the next.
                foreach (XmlNode node in nodes)
                {
                    objRootNode = node;
                    string kanal = objRootNode["Kanal"] != null ? objRootNode["Kanal"].InnerText : string.Empty;

                    advisedPayment = false;
                    paymentWithBalanceAtBank = false;

                    //Afvikling med adviseringstegn i stedet for stempel
                    if (kanal.Equals("01", StringComparison.OrdinalIgnoreCase)
                        || kanal.Equals("04", StringComparison.OrdinalIgnoreCase)
                        || kanal.Equals("15", StringComparison.OrdinalIgnoreCase)
                        || kanal.Equals("41", StringComparison.OrdinalIgnoreCase)
                        || kanal.Equals("71", StringComparison.OrdinalIgnoreCase)
                        || kanal.Equals("73", StringComparison.OrdinalIgnoreCase)
                        || kanal.Equals("75", StringComparison.OrdinalIgnoreCase))
                        advisedPayment = true;

                    //Balancedisponering
                    if (kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase) || kanal.Equals("BANK", StringComparison.OrdinalIgnoreCase))
                        paymentWithBalanceAtBank = true;
                    XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                    // CreateCdtTrfTxInf also appends PmtInf to CstmrCdtTrfInitn, and that to the
                    // Document, on every call. AppendChild moves a node that is already in the
                    // tree instead of copying it, so the shared PmtInf appears once however many
                    // transactions it holds.
                    CreateCdtTrfTxInf(ref objRootNode, ref sepaXmlDoc, ref CdtTrfTxInf, strBetalingsmetode, advisedPayment, usedChannel, ref objCurrNode, ref nodes, paymentWithBalanceAtBank, ref root, ref PmtInf, ref CstmrCdtTrfInitn);
                }
            }
            else
            {
                XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");
                // A single payment's transaction is built from the same node that filled its
                // PmtInf.
                CreateCdtTrfTxInf(ref objRootNode, ref sepaXmlDoc, ref CdtTrfTxInf, strBetalingsmetode, advisedPayment, usedChannel, ref objCurrNode, ref nodes, paymentWithBalanceAtBank, ref root, ref PmtInf, ref CstmrCdtTrfInitn);
            }

            //////////////////////////// DATABASE LOG ////////////////////////////
            string logDT3 = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            // insertString is this method's own copy of the header string, passed by value, so the
            // payment values added here never reach ConvertPayment or the next payment. Each
            // payment's string, header part included, goes separately to
            // ExecuteTransactionFromString. The log uses objCurrNode, the first node of a batch.
            insertString = QUAMEREN.DBConnection.GenerateColumnValuesForTransactionLog(insertString, message_id, EnumTransactionType.Main(TransactionType.Payment),
                usedChannel, strEmptyDT2, logDT3, objCurrNode);

            //Write to DB
            QUAMEREN.DBConnection.ExecuteTransactionFromString(insertString);
        }


        /// <summary>
        /// Fills one CdtTrfTxInf from objCurrNode, the transaction's own Betaling, then attaches it
        /// to PmtInf, PmtInf to CstmrCdtTrfInitn, and that to the Document root.
        /// danishInpaymentForm and OCRreference carry the caller's advisedPayment and
        /// paymentWithBalanceAtBank. _objCurrNode is the node that filled the PmtInf, and the error
        /// handlers receive it. Sections run in this order: id, type, amount, cheque, ultimate
        /// debtor, creditor agent, creditor, creditor account, purpose, regulatory reporting,
        /// remittance.
        /// </summary>
        private void CreateCdtTrfTxInf(ref XmlNode objCurrNode, ref XmlDocument sepaXmlDoc, ref XmlElement CdtTrfTxInf, string strBetalingsmetode, bool danishInpaymentForm, string usedChannel,
                                       ref XmlNode _objCurrNode, ref List<XmlNode> nodes, bool OCRreference, ref XmlElement root, ref XmlElement PmtInf, ref XmlElement CstmrCdtTrfInitn)
        {
            string Kanal = string.Empty;
            string Kanal2 = string.Empty;

            try
            {
                Kanal = objCurrNode["Kanal"] != null ? objCurrNode["Kanal"].InnerText : string.Empty;
                Kanal2 = objCurrNode["Kanal2"] != null ? objCurrNode["Kanal2"].InnerText : string.Empty;
                // Payment Identification
                XmlElement PmtId = sepaXmlDoc.CreateElement("PmtId");
                // InstrId is written only when Afsenderreference is non-empty, and that element
                // must exist. EndToEndId always joins UnikRegnskabsKode and TekniskReference.
                if (objCurrNode["Afsenderreference"].InnerText != "")
                {
                    PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "InstrId", objCurrNode["Afsenderreference"].InnerText));
                }
                PmtId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "EndToEndId", objCurrNode["UnikRegnskabsKode"].InnerText + objCurrNode["TekniskReference"].InnerText));
                CdtTrfTxInf.AppendChild(PmtId);

                // Payment Type Information
                if (strBetalingsmetode == "SEPA")
                {
                    // SEPA always gets service level NURG. LclInstrm code IN is added unless
                    // Kanal2 is SE, and an empty LclInstrm is left out.
                    XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                    //SvcLvl
                    SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                    //LclInstrm
                    if (!Kanal2.Equals("SE", StringComparison.OrdinalIgnoreCase))
                    {
                        LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                    }
                    PmtTpInf.AppendChild(SvcLvl);
                    if (LclInstrm.HasChildNodes)
                    {
                        PmtTpInf.AppendChild(LclInstrm);
                    }
                    CdtTrfTxInf.AppendChild(PmtTpInf);
                }

                if (strBetalingsmetode == "TRFI")
                {
                    XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                    XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");

                    // TRFI picks the service level from Kanal. URGP becomes SDVA when Kanal2 is GB
                    // and URGP otherwise. ITC becomes SDVA, with IN and INTC unless Kanal2 is SE.
                    // Every other channel gets NURG. IN is skipped when Kanal2 is SE or NO. The
                    // switch on Kanal is case-sensitive, unlike the Kanal2 checks.
                    switch (Kanal)
                    {
                        // The channel could specifically indicate a payment to be disposed as urgent
                        case "URGP":
                            if (Kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                            {
                                SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                            }
                            else
                            {
                                SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                                if (!Kanal2.Equals("SE", StringComparison.OrdinalIgnoreCase) && !Kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase))
                                {
                                    LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                }
                            }

                            break;
                        // Intra Company Transaction
                        case "ITC":
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDVA"));
                            if (!Kanal2.Equals("SE", StringComparison.OrdinalIgnoreCase))
                            {
                                LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                                CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                            }
                            break;

                        default:
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            if (!Kanal2.Equals("SE", StringComparison.OrdinalIgnoreCase) && !Kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase))
                            {
                                LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "IN"));
                            }
                            break;
                    }
                    PmtTpInf.AppendChild(SvcLvl);
                    if (LclInstrm.HasChildNodes)
                    {
                        PmtTpInf.AppendChild(LclInstrm);
                    }
                    if (CtgyPurp.HasChildNodes)
                    {
                        PmtTpInf.AppendChild(CtgyPurp);
                    }
                    CdtTrfTxInf.AppendChild(PmtTpInf);
                }

                // For TRFD, URGP and CHAPS give URGP, and the listed reference and account
                // channels give NURG. SAL gives NURG plus category purpose SALA, ITC gives only
                // INTC, and KID gives nothing. Any other channel gets NURG, plus LclInstrm ONCL
                // when Kanal is set, the payment is not advised and Kanal2 is not GB.
                if (strBetalingsmetode == "TRFD")
                {
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    XmlElement LclInstrm = sepaXmlDoc.CreateElement("LclInstrm");
                    XmlElement CtgyPurp = sepaXmlDoc.CreateElement("CtgyPurp");
                    //SvcLvl

                    switch (Kanal)
                    {
                        case "URGP":
                        case "CHAPS":
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "URGP"));
                            break;
                        case "POCR":
                        case "BOCR":
                        case "PLUS":
                        case "BANK":
                        case "SHORT":
                        case "OCR":
                        case "REF":
                            // Normal
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            break;
                        case "SAL":
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SALA"));
                            break;
                        case "ITC":
                            CtgyPurp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "INTC"));
                            break;
                        case "KID":
                            break;
                        default:
                            SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "NURG"));
                            if (!string.IsNullOrEmpty(Kanal) && !danishInpaymentForm && !Kanal2.Equals("GB", StringComparison.OrdinalIgnoreCase))
                            {
                                if (Kanal.Equals("URGP", StringComparison.OrdinalIgnoreCase))
                                {
                                    LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SDCL"));
                                }
                                else
                                {
                                    LclInstrm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "ONCL"));
                                }
                            }
                            break;
                    }

                    // The TRFD PmtTpInf is skipped for channel FW and for advised payments, which
                    // get their own PmtTpInf below. Parts that stayed empty are left out of it.
                    if (!Kanal.Equals("FW", StringComparison.OrdinalIgnoreCase) && !danishInpaymentForm)
                    {
                        XmlElement pmtTpNode = sepaXmlDoc.CreateElement("PmtTpInf");
                        if (SvcLvl.HasChildNodes)
                        {
                            pmtTpNode.AppendChild(SvcLvl);
                        }
                        if (LclInstrm.HasChildNodes)
                        {
                            pmtTpNode.AppendChild(LclInstrm);
                        }
                        if (CtgyPurp.HasChildNodes)
                        {
                            pmtTpNode.AppendChild(CtgyPurp);
                        }
                        CdtTrfTxInf.AppendChild(pmtTpNode);
                    }
                }
                // Advised payments carry a proprietary service level of IBK followed by the
                // channel, so Kanal 71 gives IBK71.
                if (danishInpaymentForm)
                {
                    XmlElement PmtTpInf = sepaXmlDoc.CreateElement("PmtTpInf");
                    XmlElement SvcLvl = sepaXmlDoc.CreateElement("SvcLvl");
                    SvcLvl.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "IBK" + Kanal));
                    //SvcLvl
                    PmtTpInf.AppendChild(SvcLvl);
                    CdtTrfTxInf.AppendChild(PmtTpInf);
                }

                // Amount
                XmlElement Amt = sepaXmlDoc.CreateElement("Amt");
                // Without Modvaerdivalutakode, the amount is an InstdAmt in Valutakode. With it,
                // EqvtAmt states the amount in Valutakode, and CcyOfTrf names the currency to
                // transfer. Belob goes through CommonTools.GetAmount in both cases, and all these
                // elements must exist.
                if (objCurrNode["Modvaerdivalutakode"].InnerText == "")
                {
                    XmlElement InstdAmt = sepaXmlDoc.CreateElement("InstdAmt");
                    InstdAmt.InnerText = CommonTools.GetAmount(objCurrNode["Belob"].InnerText);
                    InstdAmt.SetAttribute("Ccy", objCurrNode["Valutakode"].InnerText);

                    Amt.AppendChild(InstdAmt);
                    CdtTrfTxInf.AppendChild(Amt);

                    XmlElement PstlAdr = (sepaXmlDoc.CreateElement("PstlAdr"));
                    if (objCurrNode["Afsender3"].InnerText != "")
                    {
                        var StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                        var BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                        CommonTools.SplitAddress(objCurrNode["Afsender3"].InnerText, ref StrtNm, ref BldgNb);
                        PstlAdr.AppendChild(StrtNm);
                        PstlAdr.AppendChild(BldgNb);
                    }

                    PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Afsenderpostnr"].InnerText));
                    PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Afsenderby"].InnerText));
                    PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Afsenderlandekode"].InnerText));
                }
                else // Afregning
                {
                    XmlElement EqvtAmt = sepaXmlDoc.CreateElement("EqvtAmt");
                    XmlElement InstdAmt = sepaXmlDoc.CreateElement("Amt");
                    InstdAmt.InnerText = CommonTools.GetAmount(objCurrNode["Belob"].InnerText);
                    InstdAmt.SetAttribute("Ccy", objCurrNode["Valutakode"].InnerText);
                    EqvtAmt.AppendChild(InstdAmt);
                    EqvtAmt.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "CcyOfTrf", objCurrNode["Modvaerdivalutakode"].InnerText));
                    Amt.AppendChild(EqvtAmt);
                    CdtTrfTxInf.AppendChild(Amt);
                }

                // Cheques get ChqInstr with type BCHQ. Unless Kanal is CASH, Kanal becomes the
                // delivery method code and Kanal2, when present, the forms code. For PUDB with a
                // DK sending bank, the sending registration number is added as the print location.
                if (strBetalingsmetode == "CHK")
                {
                    XmlElement ChqInstr = sepaXmlDoc.CreateElement("ChqInstr");
                    ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "ChqTp", "BCHQ"));
                    if (!Kanal.Equals("CASH", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlElement DlvryMtd = sepaXmlDoc.CreateElement("DlvryMtd");
                        DlvryMtd.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", Kanal)); //postering
                        ChqInstr.AppendChild(DlvryMtd);

                        if (!string.IsNullOrEmpty(Kanal2))
                        {
                            ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "FrmsCd", Kanal2));
                        }
                        if (Kanal.Equals("PUDB", StringComparison.OrdinalIgnoreCase) && objCurrNode["Afsenderbanklandekode"].InnerText == "DK")
                        {
                            ChqInstr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PrtLctn", objCurrNode["Afsenderbankregnr"].InnerText));
                        }
                    }

                    CdtTrfTxInf.AppendChild(ChqInstr);
                }

                // ultimateDebtorAdded stops the second rule below from adding another UltmtDbtr.
                // The first rule applies to PLUS, or to TRFD with no Kanal and Kanal2 NO, and only
                // when Afsender1 is non-empty. It names Afsender1 and gives its address, with
                // Afsender3 split into street and building number by CommonTools.SplitAddress.
                bool ultimateDebtorAdded = false;
                if (Kanal.Equals("PLUS", StringComparison.OrdinalIgnoreCase) || (string.IsNullOrEmpty(Kanal) && Kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase) && strBetalingsmetode == "TRFD"))
                {
                    if (objCurrNode["Afsender1"].InnerText != "")
                    {
                        XmlElement UltmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
                        UltmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Afsender1"].InnerText));
                        XmlElement PstlAdr = (sepaXmlDoc.CreateElement("PstlAdr"));
                        if (objCurrNode["Afsender3"].InnerText != "")
                        {
                            var StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                            var BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                            CommonTools.SplitAddress(objCurrNode["Afsender3"].InnerText, ref StrtNm, ref BldgNb);
                            PstlAdr.AppendChild(StrtNm);
                            PstlAdr.AppendChild(BldgNb);
                        }
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Afsenderpostnr"].InnerText));
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Afsenderby"].InnerText));
                        PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Afsenderlandekode"].InnerText));
                        UltmtDbtr.AppendChild(PstlAdr);
                        CdtTrfTxInf.AppendChild(UltmtDbtr);
                        ultimateDebtorAdded = true;
                    }
                }

                // Otherwise, a TRFD payment with no Kanal2 gets an UltmtDbtr named after
                // Firmanavn.
                if (!ultimateDebtorAdded && string.IsNullOrEmpty(Kanal2) && strBetalingsmetode == "TRFD")
                {
                    XmlElement UltmtDbtr = sepaXmlDoc.CreateElement("UltmtDbtr");
                    UltmtDbtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Firmanavn"].InnerText));
                    XmlElement PstlAdr = (sepaXmlDoc.CreateElement("PstlAdr"));
                    if (objCurrNode["Afsender3"].InnerText != "")
                    {
                        var StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                        var BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                        CommonTools.SplitAddress(objCurrNode["Afsender3"].InnerText, ref StrtNm, ref BldgNb);
                        PstlAdr.AppendChild(StrtNm);
                        PstlAdr.AppendChild(BldgNb);
                    }

                    CdtTrfTxInf.AppendChild(UltmtDbtr);
                }
            }
            catch (Exception ex)
            {
                // The handler receives _objCurrNode, the node that filled the PmtInf, rather than
                // the node of the failing transaction.
                CustomExceptionHandler.ExceptionHandlerTransactionInformation(usedChannel, ex, _objCurrNode);
                throw ex;
            }

            // Creditor Agent
            try
            {
                XmlElement CdtrAgt = sepaXmlDoc.CreateElement("CdtrAgt");
                XmlElement FinInstnId = sepaXmlDoc.CreateElement("FinInstnId");

                // For the creditor agent, BACS takes the clearing system code and member id from
                // Modtagerbankkode and Modtagerbanknummer, and both must exist.
                if (Kanal.Equals("BACS", StringComparison.OrdinalIgnoreCase))
                {
                    XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                    XmlElement ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                    ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Modtagerbankkode"].InnerText));
                    ClrSysMmbId.AppendChild(ClrSysId);
                    ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", objCurrNode["Modtagerbanknummer"].InnerText));
                    FinInstnId.AppendChild(ClrSysMmbId);
                }
                // POCR
                // BOCR
                // BANK
                // PLUS
                // Modtagerbankkode = SESBA
                // Modtagerbanknummer = 9960/9900
                else if (Kanal.Equals("BANK", StringComparison.OrdinalIgnoreCase) || Kanal.Equals("PLUS", StringComparison.OrdinalIgnoreCase) ||
                    Kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase) || Kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase))
                {
                    // BANK, PLUS, BOCR and POCR use the fixed clearing system code SESBA. The
                    // member id is 9900 for BANK and BOCR and 9960 for PLUS and POCR.
                    XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                    XmlElement ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                    ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SESBA"));
                    ClrSysMmbId.AppendChild(ClrSysId);
                    if (Kanal.Equals("BANK", StringComparison.OrdinalIgnoreCase) || Kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase))
                    {
                        ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", "9900"));
                    }

                    else if (Kanal.Equals("PLUS", StringComparison.OrdinalIgnoreCase) || Kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase))
                    {
                        ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", "9960"));
                    }
                    FinInstnId.AppendChild(ClrSysMmbId);
                }
                else if (strBetalingsmetode != "CHK" && !Kanal.Equals("BOCR", StringComparison.OrdinalIgnoreCase) && !Kanal.Equals("POCR", StringComparison.OrdinalIgnoreCase) && !danishInpaymentForm)
                {
                    // For other non-cheque, non-advised payments, a non-empty Modtagerbankswift
                    // becomes the BIC. A non-empty Modtagerbanknummer adds a clearing member id
                    // with Modtagerbankkode, and both may appear together.
                    if (objCurrNode["Modtagerbankswift"].InnerText != "" && objCurrNode["Modtagerbankswift"] != null)
                    {
                        FinInstnId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "BIC", objCurrNode["Modtagerbankswift"].InnerText));
                    }
                    if (objCurrNode["Modtagerbanknummer"] != null && objCurrNode["Modtagerbanknummer"].InnerText != "")
                    {
                        XmlElement ClrSysMmbId = sepaXmlDoc.CreateElement("ClrSysMmbId");
                        XmlElement ClrSysId = sepaXmlDoc.CreateElement("ClrSysId");
                        ClrSysId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Modtagerbankkode"].InnerText));
                        ClrSysMmbId.AppendChild(ClrSysId);
                        ClrSysMmbId.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "MmbId", objCurrNode["Modtagerbanknummer"].InnerText));
                        FinInstnId.AppendChild(ClrSysMmbId);
                    }
                }

                // An empty FinInstnId and CdtrAgt are left out. A cheque or advised payment
                // therefore gets a creditor agent only through the BACS or fixed-clearing
                // branches.
                if (FinInstnId.HasChildNodes)
                {
                    CdtrAgt.AppendChild(FinInstnId);
                }

                if (CdtrAgt.HasChildNodes)
                {
                    CdtTrfTxInf.AppendChild(CdtrAgt);
                }
            }
            catch (Exception ex)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorAgnet(usedChannel, ex, _objCurrNode);
                throw ex;
            }

            // Creditor
            try
            {
                XmlElement Cdtr = (sepaXmlDoc.CreateElement("Cdtr"));
                // The creditor name from Modtagernavn is required. The address layout depends on
                // the payment method, and Cdtr is always written.
                Cdtr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nm", objCurrNode["Modtagernavn"].InnerText));

                XmlElement PstlAdr = (sepaXmlDoc.CreateElement("PstlAdr"));

                switch (strBetalingsmetode)
                {
                    // TRFD splits Modtageradresse into street and building number, and adds PstCd
                    // and TwnNm only when that address is present. The country is added on its own
                    // whenever it is non-empty.
                    case "TRFD":

                        if (objCurrNode["Modtageradresse"] != null && !string.IsNullOrEmpty(objCurrNode["Modtageradresse"].InnerText))
                        {
                            var StrtNm = CommonTools.CreateNode(sepaXmlDoc, "StrtNm", "");
                            var BldgNb = CommonTools.CreateNode(sepaXmlDoc, "BldgNb", "");
                            CommonTools.SplitAddress(objCurrNode["Modtageradresse"].InnerText, ref StrtNm, ref BldgNb);
                            PstlAdr.AppendChild(StrtNm);
                            PstlAdr.AppendChild(BldgNb);

                            if (objCurrNode["Modtagerpostnr"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerpostnr"].InnerText))
                            {
                                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                            }
                            if (objCurrNode["Modtagerby"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerby"].InnerText))
                            {
                                PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Modtagerby"].InnerText));
                            }
                        }
                        if (objCurrNode["Modtagerlandekode"] != null && objCurrNode["Modtagerlandekode"].InnerText != "")
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                        }
                        break;
                    case "TRFI":
                        // TRFI pads Modtageradresse and Modtageradresse2 to 35 characters each and
                        // joins them into one StrtNm. Main St 1 and Floor 2 give a 70-character
                        // street with trailing spaces, and PadRight leaves longer text unchanged.
                        string streetPart = "";
                        if (objCurrNode["Modtageradresse"] != null && objCurrNode["Modtageradresse"].InnerText != "")
                            streetPart = objCurrNode["Modtageradresse"].InnerText.PadRight(35, ' ');
                        if (objCurrNode["Modtageradresse2"] != null && objCurrNode["Modtageradresse2"].InnerText != "")
                            streetPart += objCurrNode["Modtageradresse2"].InnerText.PadRight(35, ' ');
                        if (streetPart != "")
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "StrtNm", streetPart));
                        if (objCurrNode["Modtagerpostnr"] != null && objCurrNode["Modtagerpostnr"].InnerText != "")
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "PstCd", objCurrNode["Modtagerpostnr"].InnerText));
                        if (objCurrNode["Modtagerby"] != null && objCurrNode["Modtagerby"].InnerText != "")
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "TwnNm", objCurrNode["Modtagerby"].InnerText));
                        if (objCurrNode["Modtagerlandekode"] != null && objCurrNode["Modtagerlandekode"].InnerText != "")
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                        break;
                    default:
                        // Other methods write the country first, then the address, postcode and
                        // town as separate AdrLine elements, each only when non-empty.
                        if (objCurrNode["Modtagerlandekode"] != null && !string.IsNullOrEmpty(objCurrNode["Modtagerlandekode"].InnerText))
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerlandekode"].InnerText));
                        }

                        if (objCurrNode["Modtageradresse"] != null && objCurrNode["Modtageradresse"].InnerText != "")
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtageradresse"].InnerText));
                        }
                        if (objCurrNode["Modtagerpostnr"] != null && objCurrNode["Modtagerpostnr"].InnerText != "")
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtagerpostnr"].InnerText));
                        }
                        if (objCurrNode["Modtagerby"] != null && objCurrNode["Modtagerby"].InnerText != "")
                        {
                            PstlAdr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "AdrLine", objCurrNode["Modtagerby"].InnerText));
                        }
                        break;
                }

                // PstlAdr is attached only when something was written into it.
                if (PstlAdr.HasChildNodes)
                {
                    Cdtr.AppendChild(PstlAdr);
                }

                CdtTrfTxInf.AppendChild(Cdtr);
            }
            catch (Exception ex)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorInformation(usedChannel, ex, _objCurrNode);
                throw ex;
            }

            // Creditor Account
            try
            {
                if (strBetalingsmetode != "CHK")
                {
                    // Advised, balance-at-bank and PLUS payments identify the creditor account by
                    // Kreditornummer under Othr. The listed channels mark it with scheme code
                    // BBAN, and any other value gives the proprietary code OCR.
                    if (danishInpaymentForm || OCRreference || Kanal.Equals("PLUS", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlElement CdtrAcct = (sepaXmlDoc.CreateElement("CdtrAcct"));
                        XmlElement Id = (sepaXmlDoc.CreateElement("Id"));
                        XmlElement Othr = (sepaXmlDoc.CreateElement("Othr"));
                        Othr.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Kreditornummer"].InnerText));
                        Id.AppendChild(Othr);
                        XmlElement SchmeNm = (sepaXmlDoc.CreateElement("SchmeNm"));

                        switch (Kanal)
                        {
                            case "01":
                            case "04":
                            case "15":
                            case "41":
                            case "71":
                            case "73":
                            case "PLUS":
                            case "POCR":
                            case "BANK":
                            case "BOCR":
                            case "75":
                                SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                                break;
                            default:
                                SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", "OCR"));
                                break;
                        }

                        Othr.AppendChild(SchmeNm);
                        CdtrAcct.AppendChild(Id);
                        CdtTrfTxInf.AppendChild(CdtrAcct);
                    }
                    else
                    {
                        // Other non-cheque payments use ModtagerbankIBAN when it is non-empty.
                        // Otherwise the registration and account numbers are joined under BBAN,
                        // like the debtor account. Cheques get no CdtrAcct.
                        XmlElement CdtrAcct = (sepaXmlDoc.CreateElement("CdtrAcct"));
                        XmlElement Id = (sepaXmlDoc.CreateElement("Id"));
                        if (objCurrNode["ModtagerbankIBAN"].InnerText != "")
                        {
                            Id.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "IBAN", objCurrNode["ModtagerbankIBAN"].InnerText));
                        }
                        else
                        {
                            XmlElement typ = sepaXmlDoc.CreateElement("Othr");
                            typ.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Id", objCurrNode["Modtagerbankregnr"].InnerText + objCurrNode["Modtagerbankkontonr"].InnerText));
                            Id.AppendChild(typ);
                            XmlElement SchmeNm = sepaXmlDoc.CreateElement("SchmeNm");
                            SchmeNm.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "BBAN"));
                            typ.AppendChild(SchmeNm);
                        }
                        CdtrAcct.AppendChild(Id);
                        CdtTrfTxInf.AppendChild(CdtrAcct);
                    }
                }

                // Purp with the proprietary Modtagerreference is written only when Kanal2 is
                // empty. The Modtagerreference element must exist.
                if (string.IsNullOrEmpty(Kanal2) && objCurrNode["Modtagerreference"].InnerText != "")
                {
                    XmlElement Purp = (sepaXmlDoc.CreateElement("Purp"));
                    Purp.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Prtry", objCurrNode["Modtagerreference"].InnerText));
                    CdtTrfTxInf.AppendChild(Purp);
                }
            }
            catch (Exception ex)
            {
                CustomExceptionHandler.ExceptionHandlerCreditorAccount(usedChannel, ex, _objCurrNode);
                throw ex;
            }

            // Regulatory reporting is added only for a non-empty Kategorikode. The bank country
            // and Kategoribeskrivelse are optional parts of its Dtls, and the code always follows
            // the country.
            if (objCurrNode["Kategorikode"] != null && objCurrNode["Kategorikode"].InnerText != "")
            {
                XmlElement RgltryRptg = sepaXmlDoc.CreateElement("RgltryRptg");
                XmlElement Dtls = sepaXmlDoc.CreateElement("Dtls");

                if (objCurrNode["Modtagerbanklandekode"].InnerText != "" && objCurrNode["Modtagerbanklandekode"] != null)
                {
                    Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ctry", objCurrNode["Modtagerbanklandekode"].InnerText));
                }

                Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", objCurrNode["Kategorikode"].InnerText));


                if (objCurrNode["Kategoribeskrivelse"] != null && objCurrNode["Kategoribeskrivelse"].InnerText != "")
                {
                    Dtls.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Inf", objCurrNode["Kategoribeskrivelse"].InnerText));
                }
                RgltryRptg.AppendChild(Dtls);
                CdtTrfTxInf.AppendChild(RgltryRptg);
            }

            // Remmittance Information
            try
            {
                XmlElement RmtInf = sepaXmlDoc.CreateElement("RmtInf");

                XmlNodeList objUstruds;

                // blackList holds the channels whose remittance gets the structured CINV and SCOR
                // block below. Membership is exact and case-sensitive.
                List<string> blackList = new List<string>();
                blackList.Add("KID"); //Inpayments
                blackList.Add("04"); //Inpayments
                blackList.Add("75"); //Inpayments
                blackList.Add("71"); //Inpayments
                blackList.Add("01"); //Inpayments
                blackList.Add("BOCR"); //Inpayments

                // Advisering/Tekst children are the free-text lines. With none, only the
                // structured blocks below can fill RmtInf; the Advisering element itself must
                // exist.
                objUstruds = objCurrNode["Advisering"].SelectNodes("Tekst");
                if (objUstruds.Count > 0)
                {
                    int count = 1;
                    switch (strBetalingsmetode)
                    {
                        // TRFI and SEPA pass the lines to CommonTools.BuildAdviceLines with 1 and
                        // 140, or with 1 and 105 for TRFI with Kanal2 FI, and Ustrd as the element
                        // name.
                        case "TRFI":
                        case "SEPA":
                            if (strBetalingsmetode == "TRFI" && Kanal2.Equals("FI", StringComparison.OrdinalIgnoreCase))
                            {
                                CommonTools.BuildAdviceLines(1, 105, "Ustrd", objUstruds, ref RmtInf, ref sepaXmlDoc);
                                break;
                            }
                            CommonTools.BuildAdviceLines(1, 140, "Ustrd", objUstruds, ref RmtInf, ref sepaXmlDoc);
                            break;
                        case "TRFD":
                            // TRFD with a Kanal2 or an advised channel picks BuildAdviceLines
                            // arguments by channel. BANK, PLUS, or no Kanal with NO, give 5 and
                            // 70. CHAPS, ITC, or no Kanal with FI, give 1 and 140. OCR gives Strd
                            // with 1 and 20, KID gives Strd with 1 and 25 (compared
                            // case-sensitively), and BACS gives Ustrd with 1 and 18. The first
                            // match wins.
                            if (!string.IsNullOrEmpty(Kanal2) || danishInpaymentForm)
                            {
                                if (Kanal.Equals("BANK", StringComparison.OrdinalIgnoreCase) || Kanal.Equals("PLUS", StringComparison.OrdinalIgnoreCase) || (string.IsNullOrEmpty(Kanal) && Kanal2.Equals("NO", StringComparison.OrdinalIgnoreCase)))
                                {
                                    CommonTools.BuildAdviceLines(5, 70, "Ustrd", objUstruds, ref RmtInf, ref sepaXmlDoc);
                                    break;
                                }
                                if (Kanal.Equals("CHAPS", StringComparison.OrdinalIgnoreCase) || Kanal.Equals("ITC", StringComparison.OrdinalIgnoreCase) || (string.IsNullOrEmpty(Kanal) && Kanal2.Equals("FI", StringComparison.OrdinalIgnoreCase)))
                                {
                                    CommonTools.BuildAdviceLines(1, 140, "Ustrd", objUstruds, ref RmtInf, ref sepaXmlDoc);
                                    break;
                                }
                                if (Kanal.Equals("OCR", StringComparison.OrdinalIgnoreCase))
                                {
                                    CommonTools.BuildAdviceLines(1, 20, "Strd", objUstruds, ref RmtInf, ref sepaXmlDoc);
                                    break;
                                }
                                if (Kanal.Equals("KID"))
                                {
                                    CommonTools.BuildAdviceLines(1, 25, "Strd", objUstruds, ref RmtInf, ref sepaXmlDoc);
                                    break;
                                }
                                if (Kanal.Equals("BACS", StringComparison.OrdinalIgnoreCase))
                                {
                                    CommonTools.BuildAdviceLines(1, 18, "Ustrd", objUstruds, ref RmtInf, ref sepaXmlDoc);
                                    break;
                                }
                                // Any other channel writes one Ustrd per line. An empty line
                                // becomes a single dot unless it is the last one, so the lines A,
                                // empty, empty give Ustrd A and one dot. count starts at 1 and
                                // tracks the line's position.
                                foreach (XmlNode objUstrud in objUstruds)
                                {
                                    if (!string.IsNullOrEmpty(objUstrud.InnerText))
                                    {
                                        RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", objUstrud.InnerText));
                                    }
                                    // It is mandatory that all Ustrd element will have a value, hence in case value is empty we replace it by “.”
                                    else if (string.IsNullOrEmpty(objUstrud.InnerText) && count < objUstruds.Count)
                                    {
                                        RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", "."));
                                    }
                                    count++;
                                }
                            }
                            else
                            {
                                // TRFD with neither a Kanal2 nor an advised channel uses the
                                // arguments 10 and 140.
                                CommonTools.BuildAdviceLines(10, 140, "Ustrd", objUstruds, ref RmtInf, ref sepaXmlDoc);
                            }
                            break;
                        default:
                            // Any other method joins all lines with no separator into a single
                            // Ustrd, so Invoice and 42 give Invoice42, and empty lines add
                            // nothing.
                            string val;
                            val = "";
                            foreach (XmlNode objUstrud in objUstruds)
                            {
                                val += objUstrud.InnerText;
                            }
                            RmtInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ustrd", val));
                            break;
                    }
                }

                // A blackList channel gets a structured block in RmtInf: a CINV document dated by
                // Betalingsdato, its amount as RmtdAmt in Valutakode, and an SCOR creditor
                // reference taken from Debitoridentifikation.
                if ((!string.IsNullOrEmpty(Kanal)) && (!Kanal.Equals("73", StringComparison.OrdinalIgnoreCase)) && blackList.Contains(Kanal))
                {
                    XmlElement Strd = (sepaXmlDoc.CreateElement("Strd"));

                    XmlElement RfrdDocInf = (sepaXmlDoc.CreateElement("RfrdDocInf"));
                    XmlElement Tp_Three = (sepaXmlDoc.CreateElement("Tp"));
                    XmlElement CdOrPrtry_Three = (sepaXmlDoc.CreateElement("CdOrPrtry"));
                    CdOrPrtry_Three.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CINV"));
                    Tp_Three.AppendChild(CdOrPrtry_Three);
                    RfrdDocInf.AppendChild(Tp_Three);
                    RfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RltdDt", CommonTools.FormatDate(objCurrNode["Betalingsdato"].InnerText)));

                    XmlElement RfrdDocAmt = (sepaXmlDoc.CreateElement("RfrdDocAmt"));
                    XmlElement RmtdAmt = (sepaXmlDoc.CreateElement("RmtdAmt"));
                    RmtdAmt.InnerText = CommonTools.GetAmount(objCurrNode["Belob"].InnerText);
                    RmtdAmt.SetAttribute("Ccy", objCurrNode["Valutakode"].InnerText);
                    RfrdDocAmt.AppendChild(RmtdAmt);

                    XmlElement CdtrRefInf_Two = (sepaXmlDoc.CreateElement("CdtrRefInf"));
                    XmlElement Tp_Two = (sepaXmlDoc.CreateElement("Tp"));
                    XmlElement CdOrPrtry = (sepaXmlDoc.CreateElement("CdOrPrtry"));
                    CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                    Tp_Two.AppendChild(CdOrPrtry);
                    CdtrRefInf_Two.AppendChild(Tp_Two);

                    if (!Kanal.Equals("73", StringComparison.OrdinalIgnoreCase))
                    {
                        CdtrRefInf_Two.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", objCurrNode["Debitoridentifikation"].InnerText));
                    }


                    Strd.AppendChild(RfrdDocInf);
                    Strd.AppendChild(RfrdDocAmt);
                    Strd.AppendChild(CdtrRefInf_Two);
                    RmtInf.AppendChild(Strd);
                }

                // Universal/Norwegian credit transfer (73)
                else if (Kanal.Equals("73", StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(Kanal2))
                {
                    // Channel 73 without a Kanal2 gets only an SCOR reference made of the channel
                    // and a slash, 73/.
                    XmlElement Strd = (sepaXmlDoc.CreateElement("Strd"));
                    XmlElement CdtrRefInf_Two = (sepaXmlDoc.CreateElement("CdtrRefInf"));
                    XmlElement Tp_Two = (sepaXmlDoc.CreateElement("Tp"));
                    XmlElement CdOrPrtry = (sepaXmlDoc.CreateElement("CdOrPrtry"));
                    CdOrPrtry.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "SCOR"));
                    Tp_Two.AppendChild(CdOrPrtry);
                    CdtrRefInf_Two.AppendChild(Tp_Two);
                    CdtrRefInf_Two.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Ref", Kanal + "/"));

                    Strd.AppendChild(CdtrRefInf_Two);
                    RmtInf.AppendChild(Strd);
                }

                // ISO 2022 375D
                //A remittance advice (519)
                if (Kanal.Equals("REF", StringComparison.OrdinalIgnoreCase) && Kanal2.Equals("FI", StringComparison.OrdinalIgnoreCase))
                {
                    // REF with Kanal2 FI adds a CINV document whose number is Dokumentreference
                    // and whose date is Dokumentdato passed through CommonTools.FormatDate.
                    XmlElement Strd = (sepaXmlDoc.CreateElement("Strd"));

                    XmlElement RfrdDocInf = (sepaXmlDoc.CreateElement("RfrdDocInf"));
                    XmlElement Tp_Three = (sepaXmlDoc.CreateElement("Tp"));
                    XmlElement CdOrPrtry_Three = (sepaXmlDoc.CreateElement("CdOrPrtry"));
                    CdOrPrtry_Three.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Cd", "CINV"));
                    Tp_Three.AppendChild(CdOrPrtry_Three);
                    RfrdDocInf.AppendChild(Tp_Three);
                    RfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "Nb", objCurrNode["Dokumentreference"].InnerText));
                    RfrdDocInf.AppendChild(CommonTools.CreateNode(sepaXmlDoc, "RltdDt", CommonTools.FormatDate(objCurrNode["Dokumentdato"].InnerText)));

                    Strd.AppendChild(RfrdDocInf);

                    RmtInf.AppendChild(Strd);
                }

                // RmtInf is omitted when empty.
                if (RmtInf.HasChildNodes)
                {
                    CdtTrfTxInf.AppendChild(RmtInf);
                }

                // These appends run for every transaction. AppendChild moves a node that is
                // already in the tree to the end, so the Document keeps one CstmrCdtTrfInitn. It
                // holds GrpHdr followed by the PmtInf elements, in the order they were last
                // completed.
                PmtInf.AppendChild(CdtTrfTxInf);
                CstmrCdtTrfInitn.AppendChild(PmtInf);
                root.AppendChild(CstmrCdtTrfInitn);
            }
            catch (Exception ex)
            {
                // Remittance failures are reported with the PmtInf source node and rethrown. By
                // then, the transaction has not been attached.
                CustomExceptionHandler.ExceptionHandlerRemittanceInformation(usedChannel, ex, _objCurrNode);
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites resultXml with a fixed version string inside a result root and always returns
        /// true.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }
    }
}
