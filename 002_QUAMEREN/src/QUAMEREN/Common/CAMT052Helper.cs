using System;
using System.Xml;
using QUAMEREN.Models;
using QUAMEREN.Models.Enum;

namespace QUAMEREN.Common
{
    /// <summary>
    /// The logic the eight camt.052 version converters share. A camt.052 report (Rpt) and its
    /// entries (Ntry) have the shape of a camt.053 statement (Stmt), so each report becomes a header
    /// record and each entry, or each transaction of a batch entry, a line, read with the CAMT053
    /// helpers. Every XPath is bound to the "ns" prefix of the root's namespace, so the same paths
    /// serve every version.
    /// </summary>
    public static class CAMT052Helper
    {
        /// <summary>
        /// camt.052 is converted for no particular channel, so the helpers apply their default rules.
        /// </summary>
        private const string channel = "";

        /// <summary>
        /// Throws if the root element has no namespace. The method never returns false.
        /// </summary>
        public static bool Convert(XmlDocument camt, ref XmlDocument resultXml)
        {
            string camtNs = camt.DocumentElement.NamespaceURI;
            if (string.IsNullOrEmpty(camtNs)) throw new Exception("Namespace for CAMT52 missing");

            XmlNamespaceManager nsm = new XmlNamespaceManager(camt.NameTable);
            nsm.AddNamespace("ns", camtNs);
            CAMTFiftyTwo cft = new CAMTFiftyTwo();

            XmlNode xnode = camt.SelectSingleNode("//ns:GrpHdr/ns:MsgId", nsm);
            string msgId = (xnode != null) ? xnode.InnerText : string.Empty;

            // As for camt.053, each header's MessageId is numbered when the file holds more than one
            // report, and the report's own Id is appended: "M1-1-R1", "M1-2-R2".
            XmlNodeList reports = camt.SelectNodes("//ns:Rpt", nsm);
            int n = 1;
            foreach (XmlNode rpt in reports)
            {
                BankExportData bed = new BankExportData(true);
                bed.RecordType = RecordType.AccStmnt;
                bed.RecordSubType = RecordSubType.Header;
                bed.MessageId = (reports.Count > 1) ? msgId + "-" + (n++).ToString() : msgId;

                xnode = rpt.SelectSingleNode("ns:Id", nsm);
                if (xnode != null) CAMT053HeaderHelper.GetMessageId(channel, ref xnode, ref bed);

                xnode = rpt.SelectSingleNode("ns:ElctrncSeqNb", nsm);
                if (xnode != null) CAMT053HeaderHelper.GetAccountStatementNoBank(channel, ref xnode, ref bed);

                // The other account id (PrtryAcct in version 01) wins over the IBAN; the BIC is
                // named BICFI from version 05.
                xnode = rpt.SelectSingleNode("ns:Acct/ns:Id/ns:Othr/ns:Id | ns:Acct/ns:Id/ns:PrtryAcct/ns:Id", nsm)
                    ?? rpt.SelectSingleNode("ns:Acct/ns:Id/ns:IBAN", nsm);
                if (xnode != null) CAMT053HeaderHelper.GetIBAN(channel, ref xnode, ref bed);

                xnode = rpt.SelectSingleNode("ns:Acct//ns:BIC | ns:Acct//ns:BICFI", nsm);
                if (xnode != null) CAMT053HeaderHelper.GetSWIFT(channel, ref xnode, ref bed);

                xnode = rpt.SelectSingleNode("ns:CreDtTm", nsm);
                if (xnode != null) CAMT053HeaderHelper.GetCreatedDateTime(channel, ref xnode, ref bed);

                XmlNodeList balances = rpt.SelectNodes("ns:Bal", nsm);
                if (balances.Count > 0) CAMT053HeaderHelper.GetBalances(channel, balances, nsm, ref xnode, ref bed);

                cft.Lines.Add(bed);

                // A batch entry with transaction details is split into one line per TxDtls; any
                // other entry becomes a single line.
                int index = 1;
                foreach (XmlNode ntry in rpt.SelectNodes("ns:Ntry", nsm))
                {
                    XmlNodeList txDtls = ntry.SelectNodes(".//ns:TxDtls", nsm);
                    if (ntry.SelectSingleNode(".//ns:Btch", nsm) != null && txDtls.Count > 0)
                    {
                        foreach (XmlNode txDtl in txDtls)
                            bed.Entries.Add(CreateLine(bed, ntry, txDtl, index++, nsm));
                    }
                    else
                    {
                        bed.Entries.Add(CreateLine(bed, ntry, ntry, index++, nsm));
                    }
                }
            }
            resultXml.LoadXml(Serializer.Serialize<CAMTFiftyTwo>(cft));

            return true;
        }

        /// <summary>
        /// Builds one line from an entry (tx is the entry itself) or from one transaction of a batch
        /// entry (tx is its TxDtls). Direction, dates and the entry reference come from the entry;
        /// amount, references, codes and texts from tx. Only "CRDT" marks a line inward, so a debit
        /// or a missing indicator gives a negative amount.
        /// </summary>
        private static BankExportData CreateLine(BankExportData header, XmlNode ntry, XmlNode tx, int index, XmlNamespaceManager nsm)
        {
            BankExportData bed = new BankExportData(false);
            bed.RecordType = RecordType.AccStmnt;
            bed.RecordSubType = RecordSubType.Line;
            bed.MessageId = header.MessageId + "-" + index.ToString();

            XmlNode xnode = ntry.SelectSingleNode("ns:CdtDbtInd", nsm);
            bool isInward = (xnode != null && xnode.InnerText.Equals("CRDT"));

            xnode = ntry.SelectSingleNode("ns:NtryRef", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetLineNo(channel, xnode, ref bed);

            // An entry's own Amt, or a transaction's instructed amount; the helper falls back to
            // the transaction amount.
            xnode = (tx == ntry) ? ntry.SelectSingleNode("ns:Amt", nsm) : tx.SelectSingleNode("ns:AmtDtls/ns:InstdAmt/ns:Amt", nsm);
            CAMT053LineHelper.GetAmountAndCurrencyCodeBatch(channel, isInward, tx, nsm, ref xnode, ref bed);

            xnode = ntry.SelectSingleNode("ns:BookgDt/ns:Dt", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetPostingDate(channel, ref xnode, ref bed);

            xnode = ntry.SelectSingleNode("ns:ValDt/ns:Dt", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetValueDate(channel, ref xnode, ref bed);

            // A transaction's own AcctSvcrRef wins over the entry's.
            xnode = tx.SelectSingleNode("ns:Refs/ns:AcctSvcrRef", nsm) ?? ntry.SelectSingleNode("ns:AcctSvcrRef", nsm);
            if (xnode != null && !string.IsNullOrEmpty(xnode.InnerText)) CAMT053LineHelper.GetBankReference(channel, ref xnode, ref bed);

            // A transaction without its own bank transaction code takes the entry's.
            XmlNode codeOwner = (tx.SelectSingleNode(".//ns:BkTxCd/ns:Domn/ns:Cd", nsm) != null) ? tx : ntry;
            xnode = codeOwner.SelectSingleNode(".//ns:BkTxCd/ns:Domn/ns:Cd", nsm);
            if (xnode != null) CAMT053LineHelper.GetPostingType(channel, codeOwner, nsm, ref xnode, ref bed);

            xnode = tx.SelectSingleNode(".//ns:Refs/ns:EndToEndId", nsm);
            if (xnode != null) CAMT053LineHelper.GetOwnReferenceBatch(channel, ntry, nsm, ref xnode, ref bed);

            xnode = tx.SelectSingleNode(".//ns:Refs/ns:InstrId", nsm);
            CAMT053LineHelper.GetSenderReferenceBatch(channel, tx, nsm, ref xnode, ref bed);

            xnode = codeOwner.SelectSingleNode(".//ns:BkTxCd/ns:Prtry/ns:Cd", nsm);
            CAMT053LineHelper.GetPostingDescription(channel, tx, nsm, isInward, ref xnode, ref bed);

            XmlNodeList texts = tx.SelectNodes(".//ns:RmtInf/ns:Ustrd", nsm);
            if (texts.Count > 0) CAMT053LineHelper.GetUstrd(channel, texts, ref bed);

            texts = tx.SelectNodes(".//ns:RmtInf/ns:Strd", nsm);
            if (texts.Count > 0)
            {
                // The creditor reference is used only when the structured remittance gave no text.
                bool strdAdviceCreated = false;
                CAMT053LineHelper.GetStrd(channel, texts, tx.SelectNodes(".//ns:AmtDtls", nsm), nsm, ref xnode, ref bed, ref strdAdviceCreated);
                texts = tx.SelectNodes(".//ns:CdtrRefInf", nsm);
                if (!strdAdviceCreated && texts.Count > 0) CAMT053LineHelper.GetCdtrRefInf(channel, texts, nsm, ref bed);
            }

            texts = tx.SelectNodes(".//ns:AddtlTxInf", nsm);
            if (texts.Count > 0) CAMT053LineHelper.GetAddlTxInf(channel, texts, header, ref bed);

            xnode = tx.SelectSingleNode(".//ns:RltdPties", nsm);
            if (xnode != null) CAMT053LineHelper.GetRltdPtiesInf(channel, xnode, ref bed);

            xnode = ntry.SelectSingleNode("ns:AddtlNtryInf", nsm);
            if (xnode != null) CAMT053LineHelper.GetAddtlNtryInf(channel, xnode, ref bed);

            return bed;
        }
    }
}
