/*
 * Fills the line-level fields of one statement entry's BankExportData from its XML, one field
 * group per method. The caller passes the entry node, a namespace manager that maps the "ns"
 * prefix, and often a currNode it has already selected. Methods that take currNode by ref may
 * reassign it to the last node they looked up, so its value afterwards depends on which lookups
 * ran. Several methods write PostingDescription only while it is empty, while GetAddlTxInf (in one
 * case) and GetAlternatePostingDescriptionBatch overwrite it, so the call order decides which text
 * survives. Free text is collected as Notification entries in bed.BankExportTexts, and channel
 * selects per-source fallback chains in the methods that read it.
 */
using System;
using System.Linq;
using System.Xml;
using QUAMEREN.Models;
using QUAMEREN.Models.Enum;

namespace QUAMEREN.Common
{
    public static class CAMT053LineHelper
    {
        public static void GetLineNo(string channel, XmlNode currNode, ref BankExportData bed)
        {
            bed.LineNo = currNode.InnerText;
        }

        /// <summary>
        /// Convert.ToDateTime parses with the current culture and throws FormatException on text
        /// that isn't a date. currNode must not be null.
        /// </summary>
        public static void GetPostingDate(string channel, ref XmlNode currNode, ref BankExportData bed)
        {
            bed.PostingDate = Convert.ToDateTime(currNode.InnerText);
        }

        public static void GetValueDate(string channel, ref XmlNode currNode, ref BankExportData bed)
        {
            // This uses the same culture-dependent parsing and the same non-null currNode
            // precondition as GetPostingDate.
            bed.ValueDate = Convert.ToDateTime(currNode.InnerText);
        }

        public static void GetBankReference(string channel, ref XmlNode currNode, ref BankExportData bed)
        {
            bed.BankReference = currNode.InnerText;
        }

        /// <summary>
        /// Builds a hyphen-joined code by appending to whatever PostingType already holds. Starting
        /// empty, node text "A", family code "B" and sub-family "C" give "A-B-C". A missing
        /// sub-family leaves a trailing hyphen ("A-B-"), and a missing family gives "A-C".
        /// </summary>
        public static void GetPostingType(string channel, XmlNode node, XmlNamespaceManager nsm, ref XmlNode currNode, ref BankExportData bed)
        {
            bed.PostingType += currNode.InnerText + "-";
            currNode = node.SelectSingleNode(".//ns:BkTxCd/ns:Domn/ns:Fmly/ns:Cd", nsm);
            if (currNode != null)
            {
                bed.PostingType += currNode.InnerText + "-";
            }
            currNode = node.SelectSingleNode(".//ns:BkTxCd/ns:Domn/ns:Fmly/ns:SubFmlyCd", nsm);
            if (currNode != null)
            {
                bed.PostingType += currNode.InnerText;
            }
        }

        /// <summary>
        /// Uses the caller's node text and falls back to the first PmtInfId anywhere under the
        /// entry only when that text is empty. If both are empty, OwnReference ends up empty.
        /// </summary>
        public static void GetOwnReference(string channel, XmlNode node, XmlNamespaceManager nsm, ref XmlNode currNode, ref BankExportData bed)
        {
            bed.OwnReference = currNode.InnerText;
            if (string.IsNullOrEmpty(bed.OwnReference))
            {
                currNode = node.SelectSingleNode(".//ns:PmtInfId", nsm);
                if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                {
                    bed.OwnReference = currNode.InnerText;
                }
            }
        }

        /// <summary>
        /// Unlike GetOwnReference, an empty currNode text keeps any OwnReference already set. While
        /// OwnReference is still empty, it tries Refs/PmtInfId and then NtryDtls/Btch/PmtInfId,
        /// each matched at any depth. currNode is dereferenced at once, so it must not be null.
        /// </summary>
        public static void GetOwnReferenceBatch(string channel, XmlNode node, XmlNamespaceManager nsm, ref XmlNode currNode, ref BankExportData bed)
        {
            if (!string.IsNullOrEmpty(currNode.InnerText))
            {
                bed.OwnReference = currNode.InnerText;
            }
            if (string.IsNullOrEmpty(bed.OwnReference))
            {
                currNode = node.SelectSingleNode(".//ns:Refs/ns:PmtInfId", nsm);
                if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                {
                    bed.OwnReference = currNode.InnerText;
                }
                else
                {
                    currNode = node.SelectSingleNode(".//ns:NtryDtls/ns:Btch/ns:PmtInfId", nsm);
                    if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                    {
                        bed.OwnReference = currNode.InnerText;
                    }
                }
            }
        }

        public static void GetSenderReference(string channel, ref XmlNode currNode, ref BankExportData bed)
        {
            bed.SenderReference = currNode.InnerText;
        }

        /// <summary>
        /// A null currNode is accepted here and leads to the fallback: the first Refs/TxId under
        /// the entry. If neither yields text, SenderReference keeps its previous value.
        /// </summary>
        public static void GetSenderReferenceBatch(string channel, XmlNode node, XmlNamespaceManager nsm, ref XmlNode currNode, ref BankExportData bed)
        {
            if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
            {
                bed.SenderReference = currNode.InnerText;
            }
            else
            {
                currNode = node.SelectSingleNode(".//ns:Refs/ns:TxId", nsm);
                if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                {
                    bed.SenderReference = currNode.InnerText;
                }
            }
        }

        /// <summary>
        /// Each channel has its own fallback chain, and each step runs only while
        /// PostingDescription is still empty. Paths without a leading ".//" match only from the
        /// entry's direct children at that exact nesting. A step that finds a node with empty text
        /// assigns that empty text and lets the next step try.
        /// </summary>
        public static void GetPostingDescription(string channel, XmlNode node, XmlNamespaceManager nsm, bool isCrdt, ref XmlNode currNode, ref BankExportData bed)
        {            
            switch (channel)
            {
                case "KBC-BANK":
                    // For this channel the caller's currNode is not read. A credit takes the
                    // debtor's name and a debit the creditor's name, with the proprietary bank
                    // transaction code as the last resort.
                    if (string.IsNullOrEmpty(bed.PostingDescription) && isCrdt)
                    {
                        currNode = node.SelectSingleNode("ns:NtryDtls/ns:TxDtls/ns:RltdPties/ns:Dbtr/ns:Nm", nsm);
                        if (currNode != null)
                        {
                            bed.PostingDescription = currNode.InnerText;
                        }
                    }
                    if (string.IsNullOrEmpty(bed.PostingDescription) && !isCrdt)
                    {
                        currNode = node.SelectSingleNode("ns:NtryDtls/ns:TxDtls/ns:RltdPties/ns:Cdtr/ns:Nm", nsm);
                        if (currNode != null)
                        {
                            bed.PostingDescription = currNode.InnerText;
                        }
                    }
                    if (string.IsNullOrEmpty(bed.PostingDescription))
                    {
                        currNode = node.SelectSingleNode(".//ns:BkTxCd/ns:Prtry/ns:Cd", nsm);
                        if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                        {
                            bed.PostingDescription = currNode.InnerText;
                        }
                    }                        
                    break;
                // The order here is the caller's node text, then the transaction-level proprietary
                // code, then AddtlNtryInf, and finally the counterparty name chosen by isCrdt as
                // in the case above.
                case "HBISO20022":
                    if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                    {
                        bed.PostingDescription = currNode.InnerText;
                    }
                    if (string.IsNullOrEmpty(bed.PostingDescription))
                    {
                        currNode = node.SelectSingleNode("ns:NtryDtls/ns:TxDtls/ns:BkTxCd/ns:Prtry/ns:Cd", nsm);
                        if (currNode != null)
                        {
                            bed.PostingDescription = currNode.InnerText;
                        }
                    }
                    if (string.IsNullOrEmpty(bed.PostingDescription))
                    {
                        currNode = node.SelectSingleNode("ns:AddtlNtryInf", nsm);
                        if (currNode != null)
                        {
                            bed.PostingDescription = currNode.InnerText;
                        }
                    }
                    if (string.IsNullOrEmpty(bed.PostingDescription) && isCrdt)
                    {
                        currNode = node.SelectSingleNode("ns:NtryDtls/ns:TxDtls/ns:RltdPties/ns:Dbtr/ns:Nm", nsm);
                        if (currNode != null)
                        {
                            bed.PostingDescription = currNode.InnerText;
                        }
                    }
                    if (string.IsNullOrEmpty(bed.PostingDescription) && !isCrdt)
                    {
                        currNode = node.SelectSingleNode("ns:NtryDtls/ns:TxDtls/ns:RltdPties/ns:Cdtr/ns:Nm", nsm);
                        if (currNode != null)
                        {
                            bed.PostingDescription = currNode.InnerText;
                        }
                    }
                    break;
                // Any other channel uses the caller's node text and then SenderReference, so
                // GetSenderReference must run first for that fallback to apply. After this case
                // PostingDescription is never null.
                default:
                    if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                    {
                        bed.PostingDescription = currNode.InnerText;
                    }
                    if (string.IsNullOrEmpty(bed.PostingDescription))
                    {
                        bed.PostingDescription = !string.IsNullOrEmpty(bed.SenderReference) ? bed.SenderReference : string.Empty;
                    }
                    break;
            }
        }

        /// <summary>
        /// Overwrites PostingDescription whatever it held: with BankReference if set, else with the
        /// first NtryDtls/AddtlNtryInf text, else with an empty string. BankReference must be read
        /// before this call for it to take effect.
        /// </summary>
        public static void GetAlternatePostingDescriptionBatch(string channel, XmlNode node, XmlNamespaceManager nsm, ref BankExportData bed)
        {
            if (!string.IsNullOrEmpty(bed.BankReference))
            {
                bed.PostingDescription = bed.BankReference;
            }
            else
            {
                XmlNode currNode = node.SelectSingleNode(".//ns:NtryDtls/ns:AddtlNtryInf", nsm);
                if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                {
                    bed.PostingDescription = currNode.InnerText;
                }
                else
                {
                    bed.PostingDescription = "";
                }
            }
        }

        /// <summary>
        /// The parsed amount is negated for debits, so "25.00" with isCrdt false gives -25.00. The
        /// currency comes from the Ccy attribute and is left unchanged when that attribute is
        /// absent. currNode must not be null.
        /// </summary>
        public static void GetAmountAndCurrencyCode(string channel, bool isCrdt, ref XmlNode currNode, ref BankExportData bed)
        {
            bed.Amount = CommonTools.ConvertToInvariantCulture(currNode.InnerText);
            if (!isCrdt)
                bed.Amount = -bed.Amount;
            var currency = currNode.Attributes["Ccy"];
            if (currency != null)
                bed.OriginalCurrencyCode = currency.InnerText;
        }


        /// <summary>
        /// Both branches try the caller's node and then AmtDtls/TxAmt/Amt. The first branch adds a
        /// last step: the first Amt element anywhere under the entry.
        /// </summary>
        public static void GetAmountAndCurrencyCodeBatch(string channel, bool isCrdt, XmlNode node, XmlNamespaceManager nsm, ref XmlNode currNode, ref BankExportData bed)
        {
            if (channel == "KBC-BANK")
            {
                if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                {
                    bed.Amount = CommonTools.ConvertToInvariantCulture(currNode.InnerText);
                }
                else
                {
                    currNode = node.SelectSingleNode(".//ns:AmtDtls/ns:TxAmt/ns:Amt", nsm);
                    if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                    {
                        bed.Amount = CommonTools.ConvertToInvariantCulture(currNode.InnerText);
                    }
                    else
                    {
                        currNode = node.SelectSingleNode(".//ns:Amt", nsm);
                        if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                        {
                            bed.Amount = CommonTools.ConvertToInvariantCulture(currNode.InnerText);
                        }
                    }
                }
                
                if (bed.Amount != 0 && !isCrdt)
                    bed.Amount = -bed.Amount;

                // The currency is read from whichever node the last lookup selected, which may be
                // one with empty text. When every lookup found nothing, currNode is null and
                // OriginalCurrencyCode stays as it was.
                if (currNode != null)
                {
                    var currency = currNode.Attributes["Ccy"];
                    if (currency != null)
                        bed.OriginalCurrencyCode = currency.InnerText;
                }
            }
            else
            {
                if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                {
                    bed.Amount = CommonTools.ConvertToInvariantCulture(currNode.InnerText);
                }
                else
                {
                    currNode = node.SelectSingleNode(".//ns:AmtDtls/ns:TxAmt/ns:Amt", nsm);
                    if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                    {
                        bed.Amount = CommonTools.ConvertToInvariantCulture(currNode.InnerText);
                    }
                }
                if (bed.Amount != 0 && !isCrdt)
                    bed.Amount = -bed.Amount;
                if (currNode != null)
                {
                    var currency = currNode.Attributes["Ccy"];
                    if (currency != null)
                        bed.OriginalCurrencyCode = currency.InnerText;
                }
            }
        }

        /// <summary>
        /// Every AddtlTxInf node becomes a Notification in both branches. For HBISO20022 only, when
        /// the header IBAN is longer than two characters and starts with "NO", the first node's
        /// text also replaces PostingDescription whatever it held. In that branch headerBED must
        /// not be null.
        /// </summary>
        public static void GetAddlTxInf(string channel, XmlNodeList addtlTxInfList, BankExportData headerBED, ref BankExportData bed)
        {
            if (channel == "HBISO20022")
            {
                for (int i = 0; i < addtlTxInfList.Count; i++)
                {
                    XmlNode txInfNode = addtlTxInfList[i];
                    BankExportDataText addText = new BankExportDataText();
                    addText.Type = BankExportDataTextType.Notification;
                    addText.Text = txInfNode.InnerText;
                    bed.BankExportTexts.Add(addText);
                    if (!string.IsNullOrEmpty(headerBED.IBANBBAN) && headerBED.IBANBBAN.Length > 2 && headerBED.IBANBBAN.Substring(0, 2).Equals("NO") && i == 0)
                    {
                        bed.PostingDescription = txInfNode.InnerText;
                    }
                }
            }
            else
            {
                for (int i = 0; i < addtlTxInfList.Count; i++)
                {
                    XmlNode txInfNode = addtlTxInfList[i];
                    BankExportDataText addText = new BankExportDataText();
                    addText.Type = BankExportDataTextType.Notification;
                    addText.Text = txInfNode.InnerText;
                    bed.BankExportTexts.Add(addText);
                }
            }
        }

        /// <summary>
        /// Text longer than 250 characters is split into exactly two notifications: the first 250
        /// characters and the remainder. So 300 characters give 250 and 50, and 600 give 250 and
        /// 350. currNode must not be null.
        /// </summary>
        public static void GetAddtlNtryInf(string channel, XmlNode currNode, ref BankExportData bed)
        {
            string text = currNode.InnerText;
            if (text.Length > 250)
            {
                string newText = text.SafeSubstring(250, text.Length - 250);
                text = text.SafeSubstring(0, 250);
                BankExportDataText nt = new BankExportDataText();
                nt.Type = BankExportDataTextType.Notification;
                nt.Text = text;
                bed.BankExportTexts.Add(nt);
                nt = new BankExportDataText();
                nt.Type = BankExportDataTextType.Notification;
                nt.Text = newText;
                bed.BankExportTexts.Add(nt);
            }
            else
            {
                BankExportDataText nt = new BankExportDataText();
                nt.Type = BankExportDataTextType.Notification;
                nt.Text = text;
                bed.BankExportTexts.Add(nt);
            }
        }

        /// <summary>
        /// Each node contributes the text of its first Ref descendant; nodes whose Ref is missing
        /// or empty are skipped. Only the first node (index 0) may set PostingDescription, and only
        /// while it is empty, so if that node has no Ref, no later node takes its place.
        /// </summary>
        public static void GetCdtrRefInf(string channel, XmlNodeList textNodes, XmlNamespaceManager nsm, ref BankExportData bed)
        {

            for (int i = 0; i < textNodes.Count; i++)
            {
                XmlNode textNode = textNodes[i];
                textNode = textNode.SelectSingleNode(".//ns:Ref", nsm);
                if (textNode != null && !string.IsNullOrEmpty(textNode.InnerText))
                {
                    if (i == 0 && string.IsNullOrEmpty(bed.PostingDescription))
                    {
                        bed.PostingDescription = textNode.InnerText;
                    }
                    BankExportDataText nt = new BankExportDataText();
                    nt.Type = BankExportDataTextType.Notification;
                    nt.Text = textNode.InnerText;
                    bed.BankExportTexts.Add(nt);
                }
            }
        }

        /// <summary>
        /// Pairs remittance entries with amount nodes by index, but only when both lists have the
        /// same count. This method only ever sets strdAdviceCreated to true, so a true passed in
        /// survives a call that adds nothing.
        /// </summary>
        public static void GetStrd(string channel, XmlNodeList textNodes, XmlNodeList strdAmtNodes, XmlNamespaceManager nsm, ref XmlNode currNode, ref BankExportData bed, ref bool strdAdviceCreated)
        {
            bool matchingNodeCount = false;
            if (textNodes.Count == strdAmtNodes.Count)
            {
                matchingNodeCount = true;
            }
            // Each entry starts from its RmtdAmt and then looks up Nb; an entry with no Nb at all
            // adds nothing.
            for (int i = 0; i < textNodes.Count; i++)
            {
                decimal amnt = 0;
                XmlNode textNode = textNodes[i];
                currNode = textNode.SelectSingleNode(".//ns:RfrdDocAmt/ns:RmtdAmt", nsm);
                if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                {
                    amnt = CommonTools.ConvertToInvariantCulture(currNode.InnerText);
                }
                currNode = textNode.SelectSingleNode(".//ns:Nb", nsm);
                // An Nb that exists but is empty switches to the pairing path: the paired node's
                // Amt replaces the amount and the entry's Ref supplies the text. Without matching
                // counts, currNode stays on the empty Nb and the entry adds nothing.
                if (currNode != null && string.IsNullOrEmpty(currNode.InnerText))
                {
                    if (matchingNodeCount)
                    {
                        XmlNode tempNode = strdAmtNodes[i];
                        tempNode = tempNode.SelectSingleNode(".//ns:Amt", nsm);
                        if (tempNode != null && !string.IsNullOrEmpty(tempNode.InnerText))
                        {
                            amnt = CommonTools.ConvertToInvariantCulture(tempNode.InnerText);
                        }
                        currNode = textNode.SelectSingleNode(".//ns:Ref", nsm);
                    }
                }
                if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                {
                    BankExportDataText nt = new BankExportDataText();
                    nt.Type = BankExportDataTextType.Notification;
                    // A zero amount gives, for example, "Reference: 123". Otherwise the text is
                    // "Date: 123 | Amnt: " plus the amount formatted by decimal.ToString in the
                    // current culture, whichever of Nb or Ref supplied the text.
                    if (amnt == 0)
                    {
                        nt.Text = "Reference: " + currNode.InnerText;
                    }
                    else
                    {
                        nt.Text = "Date: " + currNode.InnerText + " | Amnt: " + amnt.ToString();
                    }
                    bed.BankExportTexts.Add(nt);

                    strdAdviceCreated = true;
                }
            }
        }

        /// <summary>
        /// This follows the same rule as GetCdtrRefInf but uses each node's own text. Every
        /// non-empty node becomes a notification, and only the first may fill an empty
        /// PostingDescription.
        /// </summary>
        public static void GetUstrd(string channel, XmlNodeList textNodes, ref BankExportData bed)
        {
            for (int i = 0; i < textNodes.Count; i++)
            {
                XmlNode textNode = textNodes[i];
                if (textNode != null && !string.IsNullOrEmpty(textNode.InnerText))
                {
                    if (i == 0 && string.IsNullOrEmpty(bed.PostingDescription))
                    {
                        bed.PostingDescription = textNode.InnerText;
                    }
                    BankExportDataText nt = new BankExportDataText();
                    nt.Type = BankExportDataTextType.Notification;
                    nt.Text = textNode.InnerText;
                    bed.BankExportTexts.Add(nt);
                }
            }
        }

        /// <summary>
        /// Collects the text of the related-parties subtree as notifications, starting a walk at
        /// each direct child.
        /// </summary>
        public static void GetRltdPtiesInf(string channel, XmlNode rltdPties, ref BankExportData bed)
        {
            if (rltdPties.HasChildNodes)
            {
                foreach (XmlNode childNode in rltdPties.ChildNodes)
                {
                    BuildNotificationsFromTextNodes(childNode, ref bed);
                }
            }
        }

        /// <summary>
        /// Descends through first children until it reaches a text node, records it, then continues
        /// with that node's next sibling, or with its parent's next sibling if there is none. The
        /// walk moves on only from text nodes, so a leaf that is not a text node, such as an empty
        /// element, ends it there.
        /// </summary>
        private static void BuildNotificationsFromTextNodes(XmlNode node, ref BankExportData bed)
        {
            if (node != null)
            {
                if (node.HasChildNodes && node.NodeType != XmlNodeType.Text)
                {
                    BuildNotificationsFromTextNodes(node.FirstChild, ref bed);
                }
                else
                {
                    if (node.NodeType == XmlNodeType.Text)
                    {
                        BankExportDataText nt = new BankExportDataText();
                        nt.Type = BankExportDataTextType.Notification;
                        nt.Text = node.InnerText;
                        bed.BankExportTexts.Add(nt);
                        if (node.NextSibling != null)
                        {
                            BuildNotificationsFromTextNodes(node.NextSibling, ref bed);
                        }
                        else
                        {
                            if (node.ParentNode.NextSibling != null)
                            {
                                BuildNotificationsFromTextNodes(node.ParentNode.NextSibling, ref bed);
                            }
                        }
                    }
                }
            }
        }
    }
}
