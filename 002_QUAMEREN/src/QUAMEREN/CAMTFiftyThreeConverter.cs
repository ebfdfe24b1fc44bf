/*
 * Turns a camt.053 XmlDocument into a serialized CAMTFiftyThree document. ConvertCamtFiftyThree
 * walks the document: every Stmt element becomes a header BankExportData appended to cft.Lines,
 * and every Ntry inside it becomes one or more line records added to that header's Entries. The
 * three Create methods find their header as the last Header record in cft.Lines, so a statement's
 * header must be added before its entries are processed. The index field numbers the line records
 * within the current statement. CAMT053HeaderHelper and CAMT053LineHelper fill the fields; this
 * class picks the XPath nodes they receive and the path each entry takes.
 */
using QUAMEREN.Common;
using QUAMEREN.Models;
using QUAMEREN.Models.Enum;
using System;
using System.Linq;
using System.Xml;

namespace QUAMEREN
{
    public class CAMTFiftyThreeConverter
    {
        /// <summary>
        /// Created once with the converter and never cleared, so headers from earlier calls on the
        /// same instance stay in the list and are serialized again with later results.
        /// </summary>
        private CAMTFiftyThree cft = new CAMTFiftyThree();
        /// <summary>
        /// Resets to 1 before a statement's entries and rises by one after every line record,
        /// whichever Create method built it; its value becomes the last part of the line's
        /// MessageId.
        /// </summary>
        private int index;
        /// <summary>
        /// Throws when the root element has no namespace. Otherwise it returns true after loading
        /// resultXml from the serialized cft. A document without Stmt elements still loads
        /// resultXml, with no headers from this call.
        /// </summary>
        public bool ConvertCamtFiftyThree(string channel, XmlDocument camt, ref XmlDocument resultXml)
        {
            string camtNs = camt.DocumentElement.NamespaceURI;
            // Every query below uses the ns prefix. Elements in a default namespace never match
            // unprefixed XPath names, so the converter cannot work without the URI.
            if (string.IsNullOrEmpty(camtNs)) throw new Exception("Namespace for CAMT53 missing");

            XmlNamespaceManager nsm = new XmlNamespaceManager(camt.NameTable);
            // Binding ns to the document's own namespace lets the same queries work for any
            // camt.053 namespace version.
            nsm.AddNamespace("ns", camtNs);
            XmlNode xnode = null;
            BankExportData bed = null;
            string msgId = string.Empty;
            XmlNodeList statements = null;
            XmlNodeList nodeList = null;
            XmlNodeList txLines = null;

            // Takes the first MsgId anywhere in the document; msgId stays empty when there is
            // none.
            xnode = camt.SelectSingleNode(".//ns:MsgId", nsm);

            if (xnode != null) msgId = xnode.InnerText;

            statements = camt.SelectNodes("//ns:Stmt", nsm);
            if (statements != null && statements.Count > 0)
            {
                // With msgId "ABC" and three statements, the headers get ABC-1, ABC-2 and ABC-3; a
                // single statement keeps plain "ABC". An empty msgId gives "-1", "-2" and so on.
                Boolean multiStatements = (statements.Count > 1) ? true : false;
                int n = 1;
                foreach (XmlNode stmt in statements)
                {
                    bed = new BankExportData(true);
                    bed.RecordType = RecordType.AccStmnt;
                    bed.RecordSubType = RecordSubType.Header;
                    if (multiStatements == false)
                    {
                        bed.MessageId = msgId;
                    }
                    else
                    {
                        bed.MessageId = msgId + "-" + n.ToString();
                        n++;
                    }
                    

                    xnode = stmt.SelectSingleNode(".//ns:ElctrncSeqNb", nsm);
                    if (xnode != null) CAMT053HeaderHelper.GetAccountStatementNoBank(channel, ref xnode, ref bed);

                    // Each Stmt must contain an Acct element; without one SelectSingleNode returns
                    // null and the next call throws NullReferenceException.
                    xnode = stmt.SelectSingleNode(".//ns:Acct", nsm);
                    // Othr/Id is tried first and IBAN only when it is missing; the same helper
                    // receives either node.
                    xnode = xnode.SelectSingleNode(".//ns:Id/ns:Othr/ns:Id", nsm);
                    if (xnode != null) { CAMT053HeaderHelper.GetIBAN(channel, ref xnode, ref bed); }
                    else
                    {
                        xnode = stmt.SelectSingleNode(".//ns:Acct", nsm);
                        xnode = xnode.SelectSingleNode(".//ns:Id/ns:IBAN", nsm);
                        if (xnode != null) { CAMT053HeaderHelper.GetIBAN(channel, ref xnode, ref bed); }
                    }
                    // Acct is looked up again because xnode has already been overwritten by the Id
                    // or IBAN lookup.
                    xnode = stmt.SelectSingleNode(".//ns:Acct", nsm);
                    xnode = xnode.SelectSingleNode(".//ns:BIC", nsm);
                    if (xnode != null) CAMT053HeaderHelper.GetSWIFT(channel, ref xnode, ref bed);

                    xnode = stmt.SelectSingleNode(".//ns:CreDtTm", nsm);
                    if (xnode != null) CAMT053HeaderHelper.GetCreatedDateTime(channel, ref xnode, ref bed);

                    // Matches the first Id descendant of the statement in document order, not a
                    // particular child.
                    xnode = stmt.SelectSingleNode(".//ns:Id", nsm);
                    if (xnode != null) CAMT053HeaderHelper.GetMessageId(channel, ref xnode, ref bed);

                    nodeList = stmt.SelectNodes(".//ns:Bal", nsm);
                    if (nodeList != null && nodeList.Count > 0) CAMT053HeaderHelper.GetBalances(channel, nodeList, nsm, ref xnode, ref bed);

                    // The header must be in cft.Lines before the entries are processed, because
                    // the Create methods fetch it with LastOrDefault.
                    cft.Lines.Add(bed);

                    txLines = stmt.SelectNodes(".//ns:Ntry", nsm);
                    if (txLines != null && txLines.Count > 0)
                    {
                        index = 1;
                        foreach (XmlNode ntry in txLines)
                        {
                            // A Btch with TxDtls gives one record per TxDtls. A Btch without
                            // TxDtls gives one record built from entry-level fields. An entry
                            // without Btch takes the full single-entry path. The ".//" search
                            // finds Btch at any depth under NtryDtls.
                            if (ntry.SelectSingleNode(".//ns:NtryDtls/ns:Btch", nsm) != null)
                            {
                                XmlNodeList sngCIRTransactions = ntry.SelectNodes(".//ns:NtryDtls/ns:TxDtls", nsm);
                                if (sngCIRTransactions != null && sngCIRTransactions.Count > 0)
                                {
                                    CreateMultipleEntries(channel, ntry, sngCIRTransactions, nsm);
                                }
                                else
                                {
                                    CreateSingleEntryOnBatch(channel, ntry, nsm);
                                }
                            }
                            else
                            {
                                CreateSingleEntry(channel, ntry, nsm);
                            }
                        }
                    }
                }
            }
            // Serializes the whole cft, including any headers left from earlier calls on this
            // instance.
            resultXml.LoadXml(Serializer.Serialize<CAMTFiftyThree>(cft));

            return true;
        }
        /// <summary>
        /// Builds one line record from entry-level values only: reference, amount, dates, bank
        /// reference, posting type and description. Unlike CreateSingleEntry, it reads no
        /// remittance, party, own or sender reference or debtor data.
        /// </summary>
        private void CreateSingleEntryOnBatch(string channel, XmlNode ntry, XmlNamespaceManager nsm)
        {
            // ConvertCamtFiftyThree adds the statement header before calling here, so
            // LastOrDefault returns the current statement's header.
            BankExportData bedHeader = cft.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
            Boolean isInward = false;
            BankExportData bed = new BankExportData(false);
            bed.RecordType = RecordType.AccStmnt;
            bed.RecordSubType = RecordSubType.Line;
            // With header "ABC-2" and index 3, the line MessageId is "ABC-2-3".
            bed.MessageId = bedHeader.MessageId + "-" + index.ToString();
            XmlNode xnode = ntry.SelectSingleNode(".//ns:CdtDbtInd", nsm);
            if (xnode != null)
            {
                // Only the exact, case-sensitive text "CRDT" marks an inward entry; any other
                // value, or no CdtDbtInd, leaves it outward. CreateSingleEntry instead treats any
                // non-empty value other than DBIT, in any case, as inward.
                isInward = (xnode.InnerText.Equals("CRDT")) ? true : false;
            }

            xnode = ntry.SelectSingleNode(".//ns:NtryRef", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetLineNo(channel, xnode, ref bed);

            // Takes the first Amt descendant of the entry in document order.
            xnode = ntry.SelectSingleNode(".//ns:Amt", nsm);
            if (xnode != null) CAMT053LineHelper.GetAmountAndCurrencyCode(channel, isInward, ref xnode, ref bed);

            xnode = ntry.SelectSingleNode(".//ns:BookgDt/ns:Dt", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetPostingDate(channel, ref xnode, ref bed);

            xnode = ntry.SelectSingleNode(".//ns:ValDt/ns:Dt", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetValueDate(channel, ref xnode, ref bed);

            xnode = ntry.SelectSingleNode(".//ns:AcctSvcrRef", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetBankReference(channel, ref xnode, ref bed);

            xnode = ntry.SelectSingleNode(".//ns:BkTxCd/ns:Domn/ns:Cd", nsm);
            if (xnode != null) CAMT053LineHelper.GetPostingType(channel, ntry, nsm, ref xnode, ref bed);

            xnode = ntry.SelectSingleNode(".//ns:BkTxCd/ns:Prtry/ns:Cd", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetPostingDescription(channel, ntry, nsm, isInward, ref xnode, ref bed);

            bedHeader.Entries.Add(bed);
            // The next record of this statement gets the next suffix.
            index++;
        }
        /// <summary>
        /// Values read once from the entry are shared by every record made from its TxDtls list:
        /// direction, booking and value dates, and the fallback bank reference. All other fields
        /// come from the individual TxDtls.
        /// </summary>
        private void CreateMultipleEntries(string channel, XmlNode ntry, XmlNodeList list, XmlNamespaceManager nsm)
        {
            Boolean postingDescriptionFound = false;
            BankExportData bedHeader = cft.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
            Boolean isInward = false;
            string acctSvccrRef = string.Empty;
            // Both dates keep this initial value when the entry has no booking or value date.
            DateTime bookDate = new DateTime(1900, 01, 01);
            DateTime valDate = new DateTime(1900, 01, 01);

            XmlNode xnode = ntry.SelectSingleNode(".//ns:CdtDbtInd", nsm);
            if (xnode != null)
            {
                isInward = (xnode.InnerText.Equals("CRDT")) ? true : false;
            }

            xnode = ntry.SelectSingleNode(".//ns:BookgDt/ns:Dt", nsm);
            // Convert.ToDateTime parses with the current culture and throws FormatException on
            // text it cannot read.
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) bookDate = Convert.ToDateTime(xnode.InnerText);

            xnode = ntry.SelectSingleNode(".//ns:ValDt/ns:Dt", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) valDate = Convert.ToDateTime(xnode.InnerText);

            xnode = ntry.SelectSingleNode(".//ns:AcctSvcrRef", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) acctSvccrRef = xnode.InnerText;

            foreach (XmlNode txDtl in list)
            {
                BankExportData bed = new BankExportData(false);
                bed.RecordType = RecordType.AccStmnt;
                bed.RecordSubType = RecordSubType.Line;
                bed.MessageId = bedHeader.MessageId + "-" + index.ToString();

                XmlNode xnodeAmt = txDtl.SelectSingleNode(".//ns:AmtDtls/ns:InstdAmt/ns:Amt", nsm);

                // Called even when no InstdAmt/Amt exists, in which case xnodeAmt is null; the
                // transaction node is passed as well.
                CAMT053LineHelper.GetAmountAndCurrencyCodeBatch(channel, isInward, txDtl, nsm, ref xnodeAmt, ref bed);

                bed.PostingDate = bookDate;
                bed.ValueDate = valDate;
                // A transaction-level AcctSvcrRef takes priority. Otherwise the entry-level value
                // is used, which is empty when the entry had none.
                xnodeAmt = txDtl.SelectSingleNode(".//ns:Refs/ns:AcctSvcrRef", nsm);
                if (xnodeAmt != null && !string.IsNullOrEmpty(xnodeAmt.InnerText)) 
                    CAMT053LineHelper.GetBankReference(channel, ref xnodeAmt, ref bed);
                else 
                    bed.BankReference = acctSvccrRef;

                xnodeAmt = txDtl.SelectSingleNode(".//ns:BkTxCd/ns:Domn/ns:Cd", nsm);
                if (xnodeAmt != null) CAMT053LineHelper.GetPostingType(channel, txDtl, nsm, ref xnodeAmt, ref bed);

                xnodeAmt = txDtl.SelectSingleNode(".//ns:Refs/ns:EndToEndId", nsm);
                if (xnodeAmt != null) CAMT053LineHelper.GetOwnReferenceBatch(channel, ntry, nsm, ref xnodeAmt, ref bed);
                
                xnodeAmt = txDtl.SelectSingleNode(".//ns:Refs/ns:InstrId", nsm);
                // Called whether or not an InstrId exists.
                CAMT053LineHelper.GetSenderReferenceBatch(channel, txDtl, nsm, ref xnodeAmt, ref bed);

                xnodeAmt = txDtl.SelectSingleNode(".//ns:BkTxCd/ns:Prtry/ns:Cd", nsm);
                CAMT053LineHelper.GetPostingDescription(channel, txDtl, nsm, isInward, ref xnodeAmt, ref bed);

                XmlNodeList longText = txDtl.SelectNodes(".//ns:RmtInf/ns:Ustrd", nsm);
                if (longText != null && longText.Count > 0) CAMT053LineHelper.GetUstrd(channel, longText, ref bed);

                // Unlike the ".//" queries, this path matches only direct children of the TxDtls.
                XmlNodeList addlTxInf = txDtl.SelectNodes("ns:AddtlTxInf", nsm);
                if (addlTxInf != null && addlTxInf.Count > 0) CAMT053LineHelper.GetAddlTxInf(channel, addlTxInf, bedHeader, ref bed);

                XmlNode rltdPties = txDtl.SelectSingleNode("ns:RltdPties", nsm);
                if (rltdPties != null) CAMT053LineHelper.GetRltdPtiesInf(channel, rltdPties, ref bed);

                longText = txDtl.SelectNodes(".//ns:RmtInf/ns:Strd", nsm);
                XmlNodeList amtDtl = txDtl.SelectNodes(".//ns:AmtDtls", nsm);
                // GetStrd reports through postingDescriptionFound whether it found a description.
                // CdtrRefInf is read only when it did not, and the alternate description is used
                // only when PostingDescription is still empty.
                if (longText != null && longText.Count > 0)
                {
                    CAMT053LineHelper.GetStrd(channel, longText, amtDtl, nsm, ref xnodeAmt, ref bed, ref postingDescriptionFound);

                    if (string.IsNullOrEmpty(bed.PostingDescription))
                        CAMT053LineHelper.GetAlternatePostingDescriptionBatch(channel, txDtl, nsm, ref bed);

                    if (postingDescriptionFound == false)
                    {
                        longText = txDtl.SelectNodes(".//ns:CdtrRefInf", nsm);
                        if (longText != null && longText.Count > 0) CAMT053LineHelper.GetCdtrRefInf(channel, longText, nsm, ref bed);
                    }
                }

                // The entry's AddtlNtryInf is applied to every record made from this entry.
                xnodeAmt = ntry.SelectSingleNode(".//ns:AddtlNtryInf", nsm);
                if (xnodeAmt != null) CAMT053LineHelper.GetAddtlNtryInf(channel, xnodeAmt, ref bed);

                // Debtor lines are taken from this TxDtls only, not from the whole entry.
                GetDbtrInfo(ref bed, txDtl, nsm);

                bedHeader.Entries.Add(bed);
                index++;
            }
        }
        /// <summary>
        /// The fullest path. Every lookup searches the whole entry with ".//" or an NtryDtls/TxDtls
        /// path, so when several TxDtls exist, single-valued fields come from the first match in
        /// document order.
        /// </summary>
        private void CreateSingleEntry(string channel, XmlNode node, XmlNamespaceManager nsm)
        {
            Boolean postingDescriptionFound = false;
            Boolean isInward = false;
            BankExportData bedHeader = cft.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
            BankExportData bed = new BankExportData(false);
            bed.RecordType = RecordType.AccStmnt;
            bed.RecordSubType = RecordSubType.Line;
            bed.MessageId = bedHeader.MessageId + "-" + index.ToString();

            XmlNode xnode = node.SelectSingleNode(".//ns:NtryRef", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetLineNo(channel, xnode, ref bed);

            xnode = node.SelectSingleNode(".//ns:CdtDbtInd", nsm);
            // Any non-empty value except DBIT, in any case, counts as inward; a missing or empty
            // indicator leaves it outward.
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) isInward = (xnode.InnerText.Equals("DBIT", StringComparison.OrdinalIgnoreCase)) ? false : true;

            xnode = node.SelectSingleNode(".//ns:Amt", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetAmountAndCurrencyCode(channel, isInward, ref xnode, ref bed);

            xnode = node.SelectSingleNode(".//ns:BookgDt/ns:Dt", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetPostingDate(channel, ref xnode, ref bed);

            xnode = node.SelectSingleNode(".//ns:ValDt/ns:Dt", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetValueDate(channel, ref xnode, ref bed);

            xnode = node.SelectSingleNode(".//ns:AcctSvcrRef", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetBankReference(channel, ref xnode, ref bed);

            xnode = node.SelectSingleNode(".//ns:BkTxCd/ns:Domn/ns:Cd", nsm);
            if (xnode != null) CAMT053LineHelper.GetPostingType(channel, node, nsm, ref xnode, ref bed);

            xnode = node.SelectSingleNode(".//ns:EndToEndId", nsm);
            if (xnode != null) CAMT053LineHelper.GetOwnReference(channel, node, nsm, ref xnode, ref bed);

            xnode = node.SelectSingleNode(".//ns:InstrId", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetSenderReference(channel, ref xnode, ref bed);

            xnode = node.SelectSingleNode(".//ns:BkTxCd/ns:Prtry/ns:Cd", nsm);
            // Called even when no proprietary code exists, so xnode may be null.
            CAMT053LineHelper.GetPostingDescription(channel, node, nsm, isInward, ref xnode, ref bed);

            XmlNodeList longText = node.SelectNodes(".//ns:Ustrd", nsm);
            if (longText != null && longText.Count > 0) CAMT053LineHelper.GetUstrd(channel, longText, ref bed);

            // Collects AddtlTxInf from every TxDtls of the entry, not just the first.
            XmlNodeList addlTxInf = node.SelectNodes("ns:NtryDtls/ns:TxDtls/ns:AddtlTxInf", nsm);
            if (addlTxInf != null && addlTxInf.Count > 0) CAMT053LineHelper.GetAddlTxInf(channel, addlTxInf, bedHeader, ref bed);

            XmlNode rltdPties = node.SelectSingleNode("ns:NtryDtls/ns:TxDtls/ns:RltdPties", nsm);
            if (rltdPties != null) CAMT053LineHelper.GetRltdPtiesInf(channel, rltdPties, ref bed);

            longText = node.SelectNodes(".//ns:Strd", nsm);
            XmlNodeList amtDtl = node.SelectNodes(".//ns:AmtDtls", nsm);
            if (longText != null && longText.Count > 0)
            {
                CAMT053LineHelper.GetStrd(channel, longText, amtDtl, nsm, ref xnode, ref bed, ref postingDescriptionFound);

                // Fallback order for an empty description: the bank reference, then the
                // NtryDtls/AddtlNtryInf text, then an empty string. This happens only when the
                // entry has Strd remittance.
                if (string.IsNullOrEmpty(bed.PostingDescription))
                {
                    if (!string.IsNullOrEmpty(bed.BankReference))
                    {
                        bed.PostingDescription = bed.BankReference;
                    }
                    else
                    {                        
                        XmlNode bankReference = node.SelectSingleNode(".//ns:NtryDtls/ns:AddtlNtryInf", nsm);
                        if (bankReference != null && !string.IsNullOrEmpty(bankReference.InnerText))
                            bed.PostingDescription = bankReference.InnerText;
                        else
                            bed.PostingDescription = "";
                    }
                }

                if (postingDescriptionFound == false)
                {
                    longText = node.SelectNodes(".//ns:CdtrRefInf", nsm);
                    if (longText != null && longText.Count > 0) CAMT053LineHelper.GetCdtrRefInf(channel, longText, nsm, ref bed);
                }
            }

            // Takes the first AddtlNtryInf at any depth; this is separate from the description
            // fallback above.
            xnode = node.SelectSingleNode(".//ns:AddtlNtryInf", nsm);
            if (xnode != null) CAMT053LineHelper.GetAddtlNtryInf(channel, xnode, ref bed);

            GetDbtrInfo(ref bed, node, nsm);

            bedHeader.Entries.Add(bed);
            index++;
        }
        /// <summary>
        /// Adds the first Dbtr's contents as Address texts. It starts at the first Dbtr, descends
        /// its first-element-child chain, then walks the siblings of the node it reaches,
        /// descending again at each one. For Dbtr with Nm "A" and PstlAdr containing Ctry "DE" and
        /// AdrLine "x", it adds "A", "DE" and "x". Elements after PstlAdr at the Dbtr level are not
        /// visited. Empty elements add nothing.
        /// </summary>
        private void GetDbtrInfo(ref BankExportData bed, XmlNode ntryNode, XmlNamespaceManager nsm)
        {
            XmlNode node = null;
            XmlNodeList nodes = ntryNode.SelectNodes(".//ns:Dbtr",nsm);
            if (nodes != null && nodes.Count > 0)
            {
                node = nodes[0];
                if (node != null)
                {
                    // After GetInnerNodes, node.NextSibling moves along the level that was
                    // reached, not back up to Dbtr's own children.
                    for (; node != null; node = node.NextSibling)
                    {
                        GetInnerNodes(ref node);

                        if (node != null && !string.IsNullOrEmpty(node.InnerText))
                        {
                            BankExportDataText bt = new BankExportDataText();
                            bt.Type = BankExportDataTextType.Address;
                            bt.Text = node.InnerText;
                            bed.BankExportTexts.Add(bt);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Follows FirstChild downward while the child is not a text node, so it stops on the
        /// element that holds the text. Recursion depth equals the nesting depth; a node without
        /// children is left unchanged.
        /// </summary>
        private void GetInnerNodes(ref XmlNode currNode)
        {
            XmlNode node = currNode.FirstChild;
            if (node != null && !node.Name.Equals("#text", StringComparison.OrdinalIgnoreCase))
            {
                currNode = node;
                GetInnerNodes(ref currNode);
            }
        }
    }
}
