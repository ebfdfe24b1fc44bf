/*
 * Converts a camt.054 debit/credit notification XML document into a serialized CAMTFiftyFour
 * object held in resultXml. Each call builds one header record and attaches to it one record per
 * booking entry, or one per transaction when an entry has transaction details. The public overload
 * reads account, message and date data into the header and walks every Ntry element, deriving
 * sign, amounts, currencies, references, addresses and remittance texts for each. It keeps only
 * credits for CREMUL or only debits for DEBMUL. The private helpers turn structured remittance
 * data (OCR references, invoice or credit memo references, additional information and fees) into
 * notification texts and fields on the record being built. When resultXml already holds a
 * serialized CAMTFiftyFour, the new header is appended to its lines, so repeated calls on the same
 * resultXml accumulate one header per notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using QUAMEREN.Models;
using QUAMEREN.Common;
using System.Globalization;
using QUAMEREN.Models.Enum;

namespace QUAMEREN
{
    /// <summary>
    /// Holds no fields; all intermediate state lives in locals of each conversion call, and the
    /// only output is the content written into resultXml.
    /// </summary>
    public class CAMTFiftyFourConverter
    {
        /// <summary>
        /// Maps a numeric type code onto RecordType and delegates to the RecordType overload,
        /// returning its result: 25 selects CREMUL, 30 selects DEBMUL, and any other value, for
        /// example 26, throws an Exception with the message "Wrong RecordType" before resultXml is
        /// read or changed.
        /// </summary>
        public bool ConvertCamtFiftyFour(XmlDocument camt, ref XmlDocument resultXml, int type)
        {
            try
            {
                RecordType recordType;
                switch (type)
                {
                    case 25:
                        recordType = RecordType.CREMUL;
                        break;
                    case 30:
                        recordType = RecordType.DEBMUL;
                        break;
                    default:
                        throw new Exception("Wrong RecordType");
                }
                return this.ConvertCamtFiftyFour(camt, ref resultXml, recordType);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the header, then the entry and transaction records, and finally merges everything
        /// into resultXml and reloads it from the serialized result. Returns true on completion;
        /// parse and lookup failures propagate as exceptions, and any exception raised before the
        /// final LoadXml leaves resultXml as it was. All element lookups use the "ns" prefix bound
        /// to the camt.054.001.02 namespace, so a document in another namespace version matches
        /// none of them.
        /// </summary>
        public bool ConvertCamtFiftyFour(XmlDocument camt, ref XmlDocument resultXml, RecordType type)
        {
            try
            {
                // Entry-level direction flag, reset to true for each Ntry and cleared when the
                // entry's CdtDbtInd is anything other than DBIT. It drives the CREMUL/DEBMUL
                // filter for every record of the entry and supplies the sign of transactions that
                // carry no indicator of their own.
                bool isDebitTrans = true;
                // Becomes true once at least one transaction line of the current TxDtls group
                // passes the filter; the group's summary record is attached only if it is true
                // after the group's loop.
                bool isAllLinesDeleted = false;
                var camtData = new CAMTFiftyFour();

                // XPath 1.0 matches an unprefixed name only to elements in no namespace, so every
                // query below goes through this prefix, and input elements must sit in exactly
                // this namespace URI to be found.
                var nsm = new XmlNamespaceManager(camt.NameTable);
                nsm.AddNamespace("ns", "urn:iso:std:iso:20022:tech:xsd:camt.054.001.02");

                // The header collects document-level data; every record produced from the entries
                // of this call is attached to its Entries collection rather than to
                // camtData.Lines.
                var headerLine = new BankExportData(true);

                headerLine.RecordType = type;

                // Takes the first MsgId anywhere in the document; an absent or empty one leaves
                // MessageId unset here, and that value is still the prefix of every derived record
                // id below.
                var msgNode = camt.SelectSingleNode("//ns:MsgId", nsm);
                if (msgNode != null)
                {
                    if (!string.IsNullOrEmpty(msgNode.InnerText))
                    {
                        headerLine.MessageId = msgNode.InnerText;
                    }
                }
                headerLine.RecordSubType = RecordSubType.Header;

                // Account lookup order: first an Othr/Id at any depth under the notification's
                // Acct, and only if that leaves IBANBBAN empty, the Acct/Id/IBAN element. A
                // document carrying both therefore yields the Othr value.
                var ibanNode = camt.SelectSingleNode("//ns:Ntfctn/ns:Acct", nsm);
                if (ibanNode != null)
                {
                    ibanNode = ibanNode.SelectSingleNode(".//ns:Id/ns:Othr/ns:Id", nsm);
                    if (ibanNode != null)
                    {
                        headerLine.IBANBBAN = ibanNode.InnerText;
                    }
                }

                if (string.IsNullOrEmpty(headerLine.IBANBBAN))
                {
                    ibanNode = camt.SelectSingleNode("//ns:Ntfctn/ns:Acct/ns:Id/ns:IBAN", nsm);
                    if (ibanNode != null)
                    {
                        headerLine.IBANBBAN = ibanNode.InnerText;
                    }
                }

                // Reads the first BIC element in document order at any depth below the same Acct
                // element.
                ibanNode = camt.SelectSingleNode("//ns:Ntfctn/ns:Acct", nsm);
                if (ibanNode != null)
                {
                    ibanNode = ibanNode.SelectSingleNode(".//ns:BIC", nsm);
                    if (ibanNode != null)
                    {
                        headerLine.BICSWIFT = ibanNode.InnerText;
                    }
                }

                var creDtNode = camt.SelectSingleNode("//ns:Ntfctn/ns:CreDtTm", nsm);
                if (creDtNode != null)
                {
                    headerLine.CreatedDate = CommonTools.ParseDateTime(creDtNode.InnerText);
                }

                camtData.Lines.Add(headerLine);

                // GetElementsByTagName matches on the qualified name without the namespace
                // manager. It finds every Ntry in a default-namespace document, whichever Ntfctn
                // it sits in, and all of them go to the one header built above. Elements written
                // with a prefix, such as x:Ntry, would not match.
                XmlNodeList entries = camt.GetElementsByTagName("Ntry");
                // Running suffix for derived MessageIds, shared by summaries, transaction lines
                // and single-entry records across all entries of this call. Example: with header
                // MessageId M1, an entry with two TxDtls gives summary M1-1 and lines M1-2 and
                // M1-3, and a following entry without details becomes M1-4.
                int msgIdCounter = 1;
                foreach (XmlNode ntry in entries)
                {
                    // get last header line from this camt notification
                    var lastHeaderLine = camtData.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();

                    // Entry-level record: it becomes the output record itself when the entry has
                    // no NtryDtls or a NtryDtls has no TxDtls; otherwise it is the constructor
                    // argument for the summary and for every transaction record.
                    var cBankJournalLine = new BankExportData(false);
                    cBankJournalLine.RecordType = type;
                    cBankJournalLine.RecordSubType = RecordSubType.Line;
                    // DynamicPay becomes true only when the proprietary transaction code issuer
                    // equals DPCB, ignoring case; without an Issr node it is not assigned here.
                    var dynamicPayNode = ntry.SelectSingleNode(".//ns:BkTxCd/ns:Prtry/ns:Issr", nsm);
                    if (dynamicPayNode != null)
                    {
                        cBankJournalLine.DynamicPay = dynamicPayNode.InnerText.Equals("DPCB", StringComparison.OrdinalIgnoreCase);
                    }

                    var lineNoNode = ntry.SelectSingleNode(".//ns:NtryRef", nsm);
                    if (lineNoNode != null)
                    {
                        cBankJournalLine.LineNo = lineNoNode.InnerText;
                    }

                    // The entry amount is the first Amt in document order anywhere below Ntry,
                    // parsed with the invariant culture, so "1234.50" reads as 1234.50 whatever
                    // the machine's culture.
                    var amountNode = ntry.SelectSingleNode(".//ns:Amt", nsm);
                    if (amountNode != null)
                    {
                        cBankJournalLine.Amount = Convert.ToDecimal(amountNode.InnerText, CultureInfo.InvariantCulture);
                    }

                    isDebitTrans = true;
                    var debitOrCreditLineNode = ntry.SelectSingleNode(".//ns:CdtDbtInd", nsm);
                    if (debitOrCreditLineNode != null)
                    {
                        cBankJournalLine.CreditDebitIdentifier = debitOrCreditLineNode.InnerText;
                        // Any value other than DBIT, including CRDT or an unknown code, makes the
                        // entry a credit: CRDT with 250.00 gives Amount -250.00 and clears
                        // isDebitTrans. An entry without CdtDbtInd stays a debit with a positive
                        // amount.
                        if (!debitOrCreditLineNode.InnerText.Equals("DBIT", StringComparison.OrdinalIgnoreCase))
                        {
                            cBankJournalLine.Amount *= -1;
                            isDebitTrans = false;
                        }
                    }

                    // Selects the same Amt element as the entry amount again, to read its Ccy
                    // attribute into CurrencyCode.
                    var curCodeNode = ntry.SelectSingleNode(".//ns:Amt", nsm);
                    var curCodeAttribute = curCodeNode.Attributes["Ccy"];
                    if (curCodeAttribute != null)
                    {
                        cBankJournalLine.CurrencyCode = curCodeAttribute.InnerText;
                    }

                    var postingDateNode = ntry.SelectSingleNode(".//ns:BookgDt/ns:Dt", nsm);
                    if (postingDateNode != null && !string.IsNullOrEmpty(postingDateNode.InnerText))
                    {
                        // Dates go through Convert.ToDateTime, which parses with the current
                        // culture, unlike the amounts, which use the invariant culture; an empty
                        // date element is skipped instead of parsed.
                        cBankJournalLine.PostingDate = Convert.ToDateTime(postingDateNode.InnerText);
                    }

                    var valueDateNode = ntry.SelectSingleNode(".//ns:ValDt/ns:Dt", nsm);
                    if (valueDateNode != null && !string.IsNullOrEmpty(valueDateNode.InnerText))
                    {
                        cBankJournalLine.ValueDate = Convert.ToDateTime(valueDateNode.InnerText);
                    }

                    var bankRefNode = ntry.SelectSingleNode(".//ns:AcctSvcrRef", nsm);
                    if (bankRefNode != null)
                    {
                        cBankJournalLine.BankReference = bankRefNode.InnerText;
                    }

                    // PostingType is built as domain-family-subfamily, each later part read only
                    // when the earlier one exists: codes PMNT, RCDT and ESCT give
                    // "PMNT-RCDT-ESCT", while a domain alone gives "PMNT-" with its trailing
                    // hyphen.
                    var postTypeNode = ntry.SelectSingleNode(".//ns:BkTxCd/ns:Domn/ns:Cd", nsm);
                    if (postTypeNode != null)
                    {
                        cBankJournalLine.PostingType = postTypeNode.InnerText + "-";
                        postTypeNode = ntry.SelectSingleNode(".//ns:BkTxCd/ns:Domn/ns:Fmly/ns:Cd", nsm);
                        if (postTypeNode != null)
                        {
                            cBankJournalLine.PostingType = cBankJournalLine.PostingType + postTypeNode.InnerText + "-";
                            postTypeNode = ntry.SelectSingleNode(".//ns:BkTxCd/ns:Domn/ns:Fmly/ns:SubFmlyCd", nsm);
                            if (postTypeNode != null)
                            {
                                cBankJournalLine.PostingType = cBankJournalLine.PostingType + postTypeNode.InnerText;
                            }
                        }
                    }
                    // Guarantees PostingType holds a string, because the ZABA check further down
                    // calls Contains on the entry's PostingType.
                    if (string.IsNullOrEmpty(cBankJournalLine.PostingType))
                    {
                        cBankJournalLine.PostingType = string.Empty;
                    }

                    // The entry's description comes from the proprietary transaction code;
                    // transaction records may replace it further down.
                    var descNode = ntry.SelectSingleNode(".//ns:BkTxCd/ns:Prtry/ns:Cd", nsm);
                    if (descNode != null)
                    {
                        cBankJournalLine.PostingDescription = descNode.InnerText;
                    }

                    // Each NtryDtls block is handled on its own. A block with TxDtls yields one
                    // record per passing transaction, plus a summary when it has more than one. A
                    // block without TxDtls emits the entry-level record itself.
                    XmlNodeList txDetails = ntry.SelectNodes(".//ns:NtryDtls", nsm);
                    if (txDetails != null && txDetails.Count > 0)
                    {
                        foreach (XmlNode ntryDtls in txDetails)
                        {
                            XmlNodeList transferLines = ntryDtls.SelectNodes(".//ns:TxDtls", nsm);

                            if (transferLines != null && transferLines.Count > 0)
                            {
                                BankExportData combinedEntry = null;
                                isAllLinesDeleted = false;
                                // A summary is created only for groups of two or more
                                // transactions. It takes the next counter value before any of its
                                // lines, whether or not any line is later kept, and its MessageId
                                // is copied into each line's SumMessageId to link them.
                                if (transferLines.Count > 1)
                                {
                                    combinedEntry = new BankExportData(cBankJournalLine);
                                    combinedEntry.RecordSubType = RecordSubType.Summary;
                                    combinedEntry.MessageId = lastHeaderLine.MessageId + "-" + msgIdCounter.ToString();
                                    msgIdCounter++;
                                }

                                foreach (XmlNode txDtl in transferLines)
                                {
                                    // Set when this transaction is treated as a credit; the
                                    // original, transferred, fee, remittance and OCR amounts
                                    // derived below are then negated so they carry the same sign
                                    // as Amount.
                                    bool isCreditAmountLocalCurrency = false;
                                    // AcctOcrExist is set to true if the creditor/debitor prefer to use the OCR-number in order to match the entry
                                    bool cdtrAcctOcrExist = false;

                                    // Each transaction gets its own record, built with the
                                    // entry-level record as constructor argument; in a
                                    // single-transaction group SumMessageId is empty because no
                                    // summary exists.
                                    var cBankJournalLineEntry = new BankExportData(cBankJournalLine);
                                    cBankJournalLineEntry.RecordType = type;
                                    cBankJournalLineEntry.RecordSubType = RecordSubType.Line;
                                    cBankJournalLineEntry.SumMessageId = combinedEntry != null ? combinedEntry.MessageId : string.Empty;

                                    // A non-empty transaction-level AcctSvcrRef replaces the bank
                                    // reference; an empty or missing one leaves BankReference
                                    // unchanged here.
                                    var bankRef = txDtl.SelectSingleNode(".//ns:AcctSvcrRef", nsm);
                                    if (bankRef != null && !string.IsNullOrEmpty(bankRef.InnerText))
                                    {
                                        cBankJournalLineEntry.BankReference = bankRef.InnerText;
                                    }

                                    // EndToEndId is the preferred own reference; PmtInfId is used
                                    // only when OwnReference is still empty after that.
                                    var ownRef = txDtl.SelectSingleNode(".//ns:EndToEndId", nsm);
                                    if (ownRef != null && !string.IsNullOrEmpty(ownRef.InnerText))
                                    {
                                        cBankJournalLineEntry.OwnReference = ownRef.InnerText;
                                    }
                                    if (string.IsNullOrEmpty(cBankJournalLineEntry.OwnReference))
                                    {
                                        ownRef = txDtl.SelectSingleNode(".//ns:PmtInfId", nsm);
                                        if (ownRef != null && !string.IsNullOrEmpty(ownRef.InnerText))
                                        {
                                            cBankJournalLineEntry.OwnReference = ownRef.InnerText;
                                        }
                                    }

                                    // The transaction amount comes from TxAmt first. Otherwise it
                                    // falls back to the first Amt below TxDtls, so a child amount
                                    // never keeps the entry total when either is present; a
                                    // transaction without amounts takes the entry's amount.
                                    amountNode = txDtl.SelectSingleNode(".//ns:AmtDtls/ns:TxAmt/ns:Amt", nsm);
                                    if (amountNode == null || string.IsNullOrEmpty(amountNode.InnerText))
                                    {
                                        amountNode = txDtl.SelectSingleNode(".//ns:Amt", nsm) ?? ntry.SelectSingleNode(".//ns:Amt", nsm);
                                    }
                                    cBankJournalLineEntry.Amount = Convert.ToDecimal(amountNode.InnerText, CultureInfo.InvariantCulture);

                                    // Check for exchange rate
                                    var exRateNode = txDtl.SelectSingleNode(".//ns:AmtDtls/ns:TxAmt/ns:CcyXchg/ns:XchgRate", nsm);
                                    // Exchange rate from TxAmt/CcyXchg, parsed with the invariant
                                    // culture; CurrencyExchangeRate is not assigned when the node
                                    // is absent.
                                    if (exRateNode != null)
                                    {
                                        cBankJournalLineEntry.CurrencyExchangeRate = Convert.ToDecimal(exRateNode.InnerText, CultureInfo.InvariantCulture);
                                    }

                                    // Alternative credit/debit indicator
                                    var altDebOrCreditNode = txDtl.SelectSingleNode(".//ns:AmtDtls/ns:PrtryAmt/ns:Tp", nsm);
                                    // Sign source for the transaction: a PrtryAmt type of DBIT or
                                    // CRDT wins. Any other PrtryAmt type, or none, falls back to
                                    // the transaction's own CdtDbtInd, and if that is absent too
                                    // the entry's direction decides. Example: a CRDT entry whose
                                    // TxDtls has no indicator and TxAmt 100.00 gets Amount -100.00
                                    // and is marked as a credit.
                                    if (altDebOrCreditNode != null && !altDebOrCreditNode.InnerText.Equals("DBIT", StringComparison.OrdinalIgnoreCase)
                                        && !altDebOrCreditNode.InnerText.Equals("CRDT", StringComparison.OrdinalIgnoreCase))
                                    {
                                        altDebOrCreditNode = txDtl.SelectSingleNode(".//ns:CdtDbtInd", nsm);
                                    }
                                    if (altDebOrCreditNode == null)
                                    {
                                        altDebOrCreditNode = txDtl.SelectSingleNode(".//ns:CdtDbtInd", nsm);
                                    }

                                    // As at entry level, any indicator other than DBIT counts as
                                    // credit. The CREMUL/DEBMUL filter further down still uses the
                                    // entry's isDebitTrans, so a transaction whose own indicator
                                    // differs from its entry is kept or dropped with the entry
                                    // while keeping its own sign.
                                    if (altDebOrCreditNode != null || !isDebitTrans)
                                    {
                                        if (altDebOrCreditNode != null)
                                        {
                                            cBankJournalLineEntry.CreditDebitIdentifier = altDebOrCreditNode.InnerText;
                                            if (!altDebOrCreditNode.InnerText.Equals("DBIT", StringComparison.OrdinalIgnoreCase))
                                            {
                                                cBankJournalLineEntry.Amount *= -1;
                                                isCreditAmountLocalCurrency = true;
                                            }
                                        }
                                        else
                                        {
                                            if (!isDebitTrans)
                                            {
                                                cBankJournalLineEntry.Amount *= -1;
                                                isCreditAmountLocalCurrency = true;
                                            }
                                        }
                                    }

                                    // Transferred Amount
                                    XmlNode origAmountNode = txDtl.SelectSingleNode(".//ns:AmtDtls/ns:InstdAmt/ns:Amt", nsm);
                                    // InstdAmt supplies the instructed amount and its currency.
                                    // When it is absent, OriginalAmount is 0 and the currency
                                    // empty, and that 0 is what lets a remittance amount or Amount
                                    // itself fill OriginalAmount later.
                                    if (origAmountNode == null)
                                    {
                                        cBankJournalLineEntry.OriginalAmount = 0;
                                        cBankJournalLineEntry.OriginalCurrencyCode = "";
                                    }
                                    else
                                    {
                                        cBankJournalLineEntry.OriginalAmount = Convert.ToDecimal(origAmountNode.InnerText, CultureInfo.InvariantCulture);
                                        // Negated for credits to match Amount: an instructed
                                        // 1000.00 on a credit transaction is stored as -1000.00.
                                        if (isCreditAmountLocalCurrency)
                                        {
                                            cBankJournalLineEntry.OriginalAmount *= -1;
                                        }
                                        curCodeAttribute = origAmountNode.Attributes["Ccy"];
                                        if (curCodeAttribute != null)
                                        {
                                            cBankJournalLineEntry.OriginalCurrencyCode = curCodeAttribute.InnerText;
                                        }
                                    }

                                    // Check for Fee
                                    GetFeeInfo(txDtl, ref cBankJournalLineEntry, nsm, isCreditAmountLocalCurrency);

                                    // Full Transferred Amount
                                    origAmountNode = txDtl.SelectSingleNode(".//ns:AmtDtls/ns:PrtryAmt/ns:Amt", nsm);
                                    // GetFeeInfo has just run after OriginalAmount was taken from
                                    // InstdAmt and before the remittance fallbacks can change it,
                                    // because it checks the fee against Amount minus
                                    // OriginalAmount. The PrtryAmt amount then becomes
                                    // TransferredAmount, negated for credits, with its own
                                    // currency code.
                                    if (origAmountNode != null)
                                    {
                                        cBankJournalLineEntry.TransferredAmount = Convert.ToDecimal(origAmountNode.InnerText, CultureInfo.InvariantCulture);
                                        if (isCreditAmountLocalCurrency)
                                        {
                                            cBankJournalLineEntry.TransferredAmount *= -1;
                                        }
                                        curCodeAttribute = origAmountNode.Attributes["Ccy"];
                                        if (curCodeAttribute != null)
                                        {
                                            cBankJournalLineEntry.TransAmtCurrCode = curCodeAttribute.InnerText;
                                        }
                                    }

                                    // A description containing DIV.INDB.KORT is cleared so the
                                    // fallbacks below replace it. The first non-empty source wins:
                                    // the transaction's proprietary code, then the ultimate
                                    // debtor's name, then the debtor's name.
                                    if (!string.IsNullOrEmpty(cBankJournalLineEntry.PostingDescription) && cBankJournalLineEntry.PostingDescription.Contains("DIV.INDB.KORT"))
                                    {
                                        cBankJournalLineEntry.PostingDescription = string.Empty;
                                    }
                                    if (string.IsNullOrEmpty(cBankJournalLineEntry.PostingDescription))
                                    {
                                        var txDescNode = txDtl.SelectSingleNode(".//ns:BkTxCd/ns:Prtry/ns:Cd", nsm);
                                        if (txDescNode != null)
                                        {
                                            cBankJournalLineEntry.PostingDescription = txDescNode.InnerText;
                                        }
                                    }
                                    if (string.IsNullOrEmpty(cBankJournalLineEntry.PostingDescription))
                                    {
                                        var txDescNode = txDtl.SelectSingleNode(".//ns:UltmtDbtr/ns:Nm", nsm);
                                        if (txDescNode != null)
                                        {
                                            cBankJournalLineEntry.PostingDescription = txDescNode.InnerText;
                                        }
                                    }
                                    if (string.IsNullOrEmpty(cBankJournalLineEntry.PostingDescription))
                                    {
                                        var txDescNode = txDtl.SelectSingleNode(".//ns:Dbtr/ns:Nm", nsm);
                                        if (txDescNode != null)
                                        {
                                            cBankJournalLineEntry.PostingDescription = txDescNode.InnerText;
                                        }
                                    }

                                    // The creditor account comes from CdtrAcct's Othr Id. An Othr
                                    // scheme named OCR, in any case, sets cdtrAcctOcrExist, which
                                    // makes GetStrdAdvice write the OCR line for every Strd block
                                    // of this transaction.
                                    var creditorNode = txDtl.SelectSingleNode(".//ns:RltdPties/ns:CdtrAcct/ns:Id/ns:Othr/ns:Id", nsm);
                                    if (creditorNode != null)
                                    {
                                        cBankJournalLineEntry.CreditorAccount = creditorNode.InnerText;
                                    }
                                    creditorNode = txDtl.SelectSingleNode(".//ns:RltdPties/ns:CdtrAcct/ns:Id/ns:Othr/ns:SchmeNm/ns:Prtry", nsm);
                                    if (creditorNode != null && creditorNode.InnerText.Equals("OCR", StringComparison.OrdinalIgnoreCase))
                                    {
                                        cdtrAcctOcrExist = true;
                                    }

                                    // Reference code and text from CdtrRefInf; both are cleared
                                    // again whenever a Strd block produces an OCR line.
                                    var refCodeNode = txDtl.SelectSingleNode(".//ns:CdtrRefInf/ns:Tp/ns:CdOrPrtry/ns:Cd", nsm);
                                    if (refCodeNode != null)
                                    {
                                        cBankJournalLineEntry.ReferenceCodeOne = refCodeNode.InnerText;
                                    }

                                    var refTextNode = txDtl.SelectSingleNode(".//ns:CdtrRefInf/ns:Ref", nsm);
                                    if (refTextNode != null)
                                    {
                                        cBankJournalLineEntry.ReferenceTextOne = refTextNode.InnerText;
                                    }

                                    // Main address
                                    XmlNodeList addressList = txDtl.SelectNodes(".//ns:RltdPties/ns:UltmtDbtr/ns:PstlAdr/ns:AdrLine", nsm);
                                    // Every UltmtDbtr AdrLine becomes its own Address text, in
                                    // document order.
                                    if (addressList != null && addressList.Count > 0)
                                    {
                                        foreach (XmlNode address in addressList)
                                        {
                                            var notificationText = new BankExportDataText();
                                            notificationText.Type = BankExportDataTextType.Address;
                                            notificationText.Text = address.InnerText;
                                            cBankJournalLineEntry.BankExportTexts.Add(notificationText);
                                        }
                                    }
                                    // Fallback when the record has no first text or its first text
                                    // is empty: the debtor name becomes that first text, or
                                    // overwrites the empty one, and the debtor's AdrLines are
                                    // appended after it. If the ultimate debtor supplied a
                                    // non-empty first text, nothing from Dbtr is used here.
                                    var postingDescLine = cBankJournalLineEntry.BankExportTexts.FirstOrDefault();
                                    if (postingDescLine == null || (postingDescLine != null && string.IsNullOrEmpty(postingDescLine.Text)))
                                    {
                                        // Alternate address
                                        var altAddressNode = txDtl.SelectSingleNode(".//ns:Dbtr/ns:Nm", nsm);
                                        if (altAddressNode != null)
                                        {
                                            if (postingDescLine == null)
                                            {
                                                postingDescLine = new BankExportDataText();
                                                postingDescLine.Type = BankExportDataTextType.Address;
                                                postingDescLine.Text = altAddressNode.InnerText;
                                                cBankJournalLineEntry.BankExportTexts.Add(postingDescLine);
                                            }
                                            else
                                            {
                                                postingDescLine.Text = altAddressNode.InnerText;
                                            }
                                        }
                                        addressList = txDtl.SelectNodes(".//ns:RltdPties/ns:Dbtr/ns:PstlAdr/ns:AdrLine", nsm);
                                        if (addressList != null && addressList.Count > 0)
                                        {
                                            foreach (XmlNode address in addressList)
                                            {
                                                var notificationText = new BankExportDataText();
                                                notificationText.Type = BankExportDataTextType.Address;
                                                notificationText.Text = address.InnerText;
                                                cBankJournalLineEntry.BankExportTexts.Add(notificationText);
                                            }
                                        }
                                    }

                                    // Main Address, Sweden - format is street, postcode + city
                                    var addressPostalCode = txDtl.SelectSingleNode(".//ns:RltdPties/ns:UltmtDbtr/ns:PstlAdr/ns:StrtNm", nsm);
                                    // The ultimate debtor's street becomes one text, then postcode
                                    // and town are joined with a space into another. Postcode 1234
                                    // with town Town gives "1234 Town", a town alone gives " Town"
                                    // with a leading space, and neither gives no second text.
                                    if (addressPostalCode != null && !string.IsNullOrEmpty(addressPostalCode.InnerText))
                                    {
                                        var notificationText = new BankExportDataText();
                                        notificationText.Type = BankExportDataTextType.Address;
                                        notificationText.Text = addressPostalCode.InnerText;
                                        cBankJournalLineEntry.BankExportTexts.Add(notificationText);
                                    }
                                    string completeAddressLine = string.Empty;
                                    addressPostalCode = txDtl.SelectSingleNode(".//ns:RltdPties/ns:UltmtDbtr/ns:PstlAdr/ns:PstCd", nsm);
                                    if (addressPostalCode != null)
                                    {
                                        completeAddressLine = addressPostalCode.InnerText;
                                    }
                                    var cityNode = txDtl.SelectSingleNode(".//ns:RltdPties/ns:UltmtDbtr/ns:PstlAdr/ns:TwnNm", nsm);
                                    if (cityNode != null)
                                    {
                                        completeAddressLine = completeAddressLine + " " + cityNode.InnerText;
                                    }
                                    if (!string.IsNullOrEmpty(completeAddressLine))
                                    {
                                        var notificationText = new BankExportDataText();
                                        notificationText.Type = BankExportDataTextType.Address;
                                        notificationText.Text = completeAddressLine;
                                        cBankJournalLineEntry.BankExportTexts.Add(notificationText);
                                    }

                                    // get values from Strd/CdtrRefInf/RfrdDocInf/RltdDt/Nb/RfrdDocAmt/ADDTLRMTINF
                                    if ((type == RecordType.CREMUL && !isDebitTrans) || (type == RecordType.DEBMUL && isDebitTrans))
                                    {
                                        // Only transactions whose entry matches the record type go
                                        // on: entry credits for CREMUL, entry debits for DEBMUL.
                                        // An entry PostingType containing ZABA also drops them. A
                                        // dropped transaction gets no remittance texts, no
                                        // MessageId and no counter value, and is not attached
                                        // anywhere.
                                        if (cBankJournalLine != null && !cBankJournalLine.PostingType.Contains("ZABA"))
                                        {
                                            // ad all Unstructured nodes
                                            XmlNodeList unstrdAdvAll = txDtl.SelectNodes(".//ns:Ustrd", nsm);
                                            // Every Ustrd element below the transaction becomes a
                                            // Notification text, placed before any structured
                                            // remittance texts.
                                            if (unstrdAdvAll != null && unstrdAdvAll.Count > 0)
                                            {
                                                foreach (XmlNode txUnstrd in unstrdAdvAll)
                                                {
                                                    var notificationText = new BankExportDataText();
                                                    notificationText.Text = txUnstrd.InnerText;
                                                    notificationText.Type = BankExportDataTextType.Notification;
                                                    cBankJournalLineEntry.BankExportTexts.Add(notificationText);
                                                }
                                            }
                                            unstrdAdvAll = txDtl.SelectNodes(".//ns:Strd", nsm);
                                            if (unstrdAdvAll != null && unstrdAdvAll.Count > 0)
                                            {
                                                // For each Strd block, the first DuePyblAmt, or else
                                                // RmtdAmt, fills OriginalAmount only while it is
                                                // still 0, so an InstdAmt or an earlier block takes
                                                // precedence. GetStrdAdvice then adds the block's
                                                // texts.
                                                foreach (XmlNode strdAdv in unstrdAdvAll)
                                                {
                                                    var amtNode = strdAdv.SelectSingleNode(".//ns:DuePyblAmt", nsm);
                                                    if (amtNode == null)
                                                    {
                                                        amtNode = strdAdv.SelectSingleNode(".//ns:RmtdAmt", nsm);
                                                    }
                                                    if (amtNode != null && !string.IsNullOrEmpty(amtNode.InnerText) && cBankJournalLineEntry.OriginalAmount == 0)
                                                    {
                                                        cBankJournalLineEntry.OriginalAmount = Convert.ToDecimal(amtNode.InnerText, CultureInfo.InvariantCulture);
                                                        if (isCreditAmountLocalCurrency)
                                                        {
                                                            cBankJournalLineEntry.OriginalAmount *= -1;
                                                        }
                                                    }
                                                    var notificationText = new BankExportDataText();
                                                    XmlNode tempAdvice = strdAdv;
                                                    // A true result means an OCR line was written for
                                                    // this block, and the ReferenceCodeOne and
                                                    // ReferenceTextOne read from CdtrRefInf are then
                                                    // emptied.
                                                    if (GetStrdAdvice(ref cBankJournalLineEntry, ref notificationText, ref tempAdvice, nsm, cdtrAcctOcrExist, isCreditAmountLocalCurrency))
                                                    {
                                                        cBankJournalLineEntry.ReferenceCodeOne = string.Empty;
                                                        cBankJournalLineEntry.ReferenceTextOne = string.Empty;
                                                    }
                                                }
                                            }

                                            // Last fallback: with neither an instructed nor a
                                            // remittance amount, OriginalAmount copies Amount,
                                            // which already carries the credit sign.
                                            if (cBankJournalLineEntry.OriginalAmount == 0 && cBankJournalLineEntry.Amount != 0)
                                            {
                                                cBankJournalLineEntry.OriginalAmount = cBankJournalLineEntry.Amount;
                                            }

                                            // A kept transaction takes the next counter value and
                                            // is attached to the header's Entries. Its summary, if
                                            // any, is attached after the group's loop, so lines
                                            // precede their summary in Entries.
                                            cBankJournalLineEntry.MessageId = lastHeaderLine.MessageId + "-" + msgIdCounter.ToString();
                                            msgIdCounter++;
                                            lastHeaderLine.Entries.Add(cBankJournalLineEntry);
                                            // Set when a child of this entry is added, so its
                                            // summary is added only then.
                                            isAllLinesDeleted = true;
                                        }
                                    }
                                }

                                // A summary whose group had no kept line is never attached,
                                // although its counter value was already consumed.
                                if (isAllLinesDeleted && combinedEntry != null)
                                {
                                    lastHeaderLine.Entries.Add(combinedEntry);
                                }
                            }
                            else
                            {
                                // A NtryDtls without TxDtls turns the entry-level record into the
                                // output record. Its MessageId is assigned before the filter
                                // check, so the counter advances even when the record is then
                                // dropped.
                                cBankJournalLine.MessageId = lastHeaderLine.MessageId + "-" + msgIdCounter.ToString();
                                msgIdCounter++;
                                if ((type == RecordType.CREMUL && !isDebitTrans) || (type == RecordType.DEBMUL && isDebitTrans))
                                {
                                    lastHeaderLine.Entries.Add(cBankJournalLine);
                                }
                            }
                        }
                    }
                    else
                    {
                        // An entry without NtryDtls is added as a single record, as one without TxDtls.
                        cBankJournalLine.MessageId = lastHeaderLine.MessageId + "-" + msgIdCounter.ToString();
                        msgIdCounter++;
                        if ((type == RecordType.CREMUL && !isDebitTrans) || (type == RecordType.DEBMUL && isDebitTrans))
                        {
                            lastHeaderLine.Entries.Add(cBankJournalLine);
                        }
                    }
                }

                // Merge step: an existing CAMTFiftyFour in resultXml is deserialized and this
                // call's lines are appended after its own, so earlier headers keep their order. If
                // deserialization returns null, the existing content is not carried over and only
                // this call's data is serialized.
                if (!string.IsNullOrEmpty(resultXml.InnerXml))
                {
                    var serializedClass = Serializer.Deserialize<CAMTFiftyFour>(resultXml.InnerXml);
                    if (serializedClass != null)
                    {
                        foreach (var data in camtData.Lines)
                        {
                            serializedClass.Lines.Add(data);
                        }
                        camtData = serializedClass;
                    }
                }

                var serializedMsg = Serializer.Serialize<CAMTFiftyFour>(camtData);
                // LoadXml replaces the entire content of the caller's XmlDocument object with the
                // serialized result.
                resultXml.LoadXml(serializedMsg);

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get values from Strd/CdtrRefInf/RfrdDocInf/RltdDt/Nb/RfrdDocAmt/ADDTLRMTINF
        /// The posted document can either be an invoice or a credit memo
        /// </summary>
        /// <returns>returns true if Scor/ocr line is found, otherwise false</returns>
        private bool GetStrdAdvice(ref BankExportData bed, ref BankExportDataText bedt, ref XmlNode strdNode, XmlNamespaceManager nsm, bool cdtrAcctOcrExist, bool localCreditAmount)
        {
            //posting type for credit memo or invoice
            List<string> typeRelevantForPostings = new List<string>() { "CREN", "CINV" };

            // Result flag for the caller: it becomes true only on the OCR path, telling the caller
            // to clear its CdtrRefInf reference fields.
            bool scorLineFound = false;
            var addtlRmtNode = strdNode.SelectSingleNode(".//ns:RfrdDocInf/ns:Tp/ns:CdOrPrtry/ns:Prtry", nsm);
            if (addtlRmtNode != null)
            {
                // Only the proprietary codes AGJ and IT add a text here, each from the Nb of the
                // enclosing RfrdDocInf. Prtry IT with Nb 4711 gives "Internal Customer No.: 4711";
                // any other code adds nothing in this step.
                switch (addtlRmtNode.InnerText)
                {
                    // Selects the same Prtry node again and climbs from it to the RfrdDocInf
                    // ancestor before reading Nb.
                    case "AGJ":
                        addtlRmtNode = strdNode.SelectSingleNode(".//ns:RfrdDocInf/ns:Tp/ns:CdOrPrtry/ns:Prtry", nsm);
                        if (addtlRmtNode != null)
                        {
                            GetParentNode(ref addtlRmtNode, "RfrdDocInf");
                            addtlRmtNode = addtlRmtNode.SelectSingleNode(".//ns:Nb", nsm);
                            if (addtlRmtNode != null)
                            {
                                bedt.Text = "Bank transaction no.: " + addtlRmtNode.InnerText;
                                bedt.Type = BankExportDataTextType.Notification;
                                bed.BankExportTexts.Add(bedt);
                            }
                        }
                        break;
                    case "IT":
                        addtlRmtNode = strdNode.SelectSingleNode(".//ns:RfrdDocInf/ns:Tp/ns:CdOrPrtry/ns:Prtry", nsm);
                        if (addtlRmtNode != null)
                        {
                            GetParentNode(ref addtlRmtNode, "RfrdDocInf");
                            addtlRmtNode = addtlRmtNode.SelectSingleNode(".//ns:Nb", nsm);
                            if (addtlRmtNode != null)
                            {
                                bedt.Text = "Internal Customer No.: " + addtlRmtNode.InnerText;
                                bedt.Type = BankExportDataTextType.Notification;
                                bed.BankExportTexts.Add(bedt);
                            }
                        }
                        break;
                }
            }
            // Get reference to posted invoice/credit memo
            addtlRmtNode = strdNode.SelectSingleNode(".//ns:RfrdDocInf/ns:Tp/ns:CdOrPrtry/ns:Cd", nsm);
            // Holds the RfrdDocInf type code, or empty when there is none; GetDocInfLine uses it
            // to choose between credit memo and invoice.
            string techAdvType = string.Empty;
            if (addtlRmtNode != null)
            {
                techAdvType = addtlRmtNode.InnerText;
            }

            var cdtrScorNode = strdNode.SelectSingleNode(".//ns:CdtrRefInf/ns:Tp/ns:CdOrPrtry/ns:Cd", nsm);
            // The OCR path takes precedence: a CdtrRefInf code of SCOR in any case, or an
            // OCR-marked creditor account, always produces the OCR line, even when the block also
            // carries a CINV or CREN document reference.
            if ((cdtrScorNode != null && cdtrScorNode.InnerText.Equals("SCOR", StringComparison.OrdinalIgnoreCase)) || cdtrAcctOcrExist)
            {
                GetOcrLine(ref bed, ref bedt, ref strdNode, nsm, localCreditAmount);
                scorLineFound = true;
            }
            else if (addtlRmtNode != null && typeRelevantForPostings.Any(addtlRmtNode.InnerText.Contains))
            {
                //// rose to RfrdDocInf
                GetParentNode(ref addtlRmtNode, "RfrdDocInf");
                // Reached when the RfrdDocInf type code contains CINV or CREN as a case-sensitive
                // substring. The node is first raised from Cd to its RfrdDocInf ancestor so Nb and
                // RltdDt are read there; the block's AddtlRmtInf texts follow the document line.
                GetDocInfLine(ref bed, ref bedt, ref addtlRmtNode, techAdvType, nsm, localCreditAmount);
                GetAddtlRmtInf(ref bed, ref bedt, ref strdNode, nsm);
            }
            else
            {
                // Get Doc. No.
                string addtlRmtInf = string.Empty;
                // Fallback text from RltdDt and AddtlRmtInf, whose amount slot is always empty.
                // RltdDt alone gives "Date: <date> | Amnt:  | Doc.No.: ", and nothing is added
                // when both values are empty.
                addtlRmtNode = strdNode.SelectSingleNode(".//ns:AddtlRmtInf", nsm);
                if (addtlRmtNode != null)
                {
                    addtlRmtInf = addtlRmtNode.InnerText;
                }

                // Get Date
                string txDate = string.Empty;
                addtlRmtNode = strdNode.SelectSingleNode(".//ns:RltdDt", nsm);
                if (addtlRmtNode != null)
                {
                    txDate = addtlRmtNode.InnerText;
                }

                if (!string.IsNullOrEmpty(txDate) || !string.IsNullOrEmpty(addtlRmtInf))
                {
                    bedt.Text = string.Format("Date: {0} | Amnt: {1} | Doc.No.: {2}", txDate, "", addtlRmtInf);
                    bedt.Type = BankExportDataTextType.Notification;
                    bed.BankExportTexts.Add(bedt);
                }
            }
            return scorLineFound;
        }

        /// <summary>
        /// Adds one notification text per non-empty AddtlRmtInf.
        /// </summary>
        private void GetAddtlRmtInf(ref BankExportData bed, ref BankExportDataText bedt, ref XmlNode strvAdvNode, XmlNamespaceManager nsm)
        {
            // Selects every AddtlRmtInf at any depth below the given node. Each non-empty one gets
            // a fresh text object, and because bedt is passed by ref, the caller's variable points
            // to the last object created once the loop ends.
            XmlNodeList addtlRmtAll = strvAdvNode.SelectNodes(".//ns:AddtlRmtInf", nsm);
            if (addtlRmtAll != null && addtlRmtAll.Count > 0)
            {
                foreach (XmlNode addtlRmt in addtlRmtAll)
                {
                    if (!string.IsNullOrEmpty(addtlRmt.InnerText))
                    {
                        bedt = new BankExportDataText();
                        bedt.Text = addtlRmt.InnerText;
                        bedt.Type = BankExportDataTextType.Notification;
                        bed.BankExportTexts.Add(bedt);
                    }
                }
            }
        }

        /// <summary>
        /// Handle the RfrdDocInf line
        /// </summary>
        /// <param name="docInfNode">Node with current parent RfrdDocInf</param>
        /// <param name="docTypeCd">CREN or OTHER</param>
        /// <param name="nsm">Namespace manager</param>
        private void GetDocInfLine(ref BankExportData bed, ref BankExportDataText bedt, ref XmlNode docInfNode, string docTypeCd, XmlNamespaceManager nsm, bool localCreditAmount)
        {
            // Reads the document number and related date from below the RfrdDocInf node passed in;
            // either stays empty when its element is missing.
            string docNo = string.Empty;
            var nbNode = docInfNode.SelectSingleNode(".//ns:Nb", nsm);
            if (nbNode != null)
            {
                docNo = nbNode.InnerText;
            }
            string docDate = string.Empty;
            nbNode = docInfNode.SelectSingleNode(".//ns:RltdDt", nsm);
            if (nbNode != null)
            {
                docDate = nbNode.InnerText;
            }
            // formatedDate keeps the RltdDt value because docDate is reused below for the amount
            // text: CdtNoteAmt for CREN and DuePyblAmt otherwise, prefixed with a minus for
            // credits. The amount is used as written, not parsed.
            string formatedDate = docDate;
            // RfrdDocAmt is searched under the parent of RfrdDocInf, which covers RfrdDocInf's
            // siblings and their descendants.
            XmlNode parentNode = docInfNode.ParentNode;
            // Only an exact CREN, ignoring case, counts as a credit memo here, while the caller
            // admits any type code that contains CREN or CINV.
            if (docTypeCd.Equals("CREN", StringComparison.OrdinalIgnoreCase))
            {
                nbNode = parentNode.SelectSingleNode(".//ns:RfrdDocAmt/ns:CdtNoteAmt", nsm);
                if (nbNode != null)
                {
                    docDate = nbNode.InnerText;
                    if (localCreditAmount)
                    {
                        docDate = "-" + docDate;
                    }
                }
            }
            else
            {
                nbNode = parentNode.SelectSingleNode(".//ns:RfrdDocAmt/ns:DuePyblAmt", nsm);
                if (nbNode != null)
                {
                    docDate = nbNode.InnerText;
                    if (localCreditAmount)
                    {
                        docDate = "-" + docDate;
                    }
                }
            }
            string docType = string.Empty;
            //Validate string result from docTypeCd
            if (docTypeCd.Equals("CREN", StringComparison.OrdinalIgnoreCase))
            {
                docType = "Credit Memo";
            }
            else
            {
                docType = "Invoice";
            }

            // The line is written when any of number, date or amount text is non-empty. Nb 12345
            // with DuePyblAmt 250.00 on a credit gives "Date : <RltdDt> | Invoice: 12345 | Amnt:
            // -250.00".
            if (!string.IsNullOrEmpty(docDate) || !string.IsNullOrEmpty(docNo) || !string.IsNullOrEmpty(formatedDate))
            {
                bedt.Text = string.Format("Date : {0} | {1}: {2} | Amnt: {3}", formatedDate, docType, docNo, docDate);
                bedt.Type = BankExportDataTextType.Notification;
                bed.BankExportTexts.Add(bedt);
            }
        }

        /// <summary>
        /// Always adds one Notification text, even when neither Ref nor RmtdAmt exists, which gives
        /// "OCR:  | Amt: 0". The amount is parsed with the invariant culture but concatenated with
        /// the current culture, so RmtdAmt 500.00 on a credit shows as -500.00 or -500,00 depending
        /// on that culture.
        /// </summary>
        private void GetOcrLine(ref BankExportData bed, ref BankExportDataText bedt, ref XmlNode ocrNode, XmlNamespaceManager nsm, bool localCreditAmount)
        {
            var ocrNumberNode = ocrNode.SelectSingleNode(".//ns:CdtrRefInf/ns:Ref", nsm);
            string ocrNumber = string.Empty;
            if (ocrNumberNode != null)
            {
                ocrNumber = ocrNumberNode.InnerText;
            }
            ocrNumberNode = ocrNode.SelectSingleNode(".//ns:RfrdDocAmt/ns:RmtdAmt", nsm);
            decimal ocrAmount = 0;
            if (ocrNumberNode != null)
            {
                ocrAmount = Convert.ToDecimal(ocrNumberNode.InnerText, CultureInfo.InvariantCulture);
                if (localCreditAmount)
                {
                    ocrAmount *= -1;
                }
            }
            bedt.Text = "OCR: " + ocrNumber + " | Amt: " + ocrAmount;
            bedt.Type = BankExportDataTextType.Notification;
            bed.BankExportTexts.Add(bedt);
        }

        /// <summary>
        /// Climbs upward starting from the node's parent, so the node itself is never tested. It
        /// stops at the first ancestor whose Name equals targetName, a case-sensitive comparison
        /// that includes any prefix, or at the first node that has no parent, so a missing target
        /// leaves node on that topmost node rather than on null.
        /// </summary>
        private void GetParentNode(ref XmlNode node, string targetName)
        {
            bool parentFound = false;
            while (!parentFound)
            {
                node = node.ParentNode;
                if (node.ParentNode == null)
                {
                    parentFound = true;
                }
                else if (node.Name.Equals(targetName))
                {
                    parentFound = true;
                }
            }
        }

        /// <summary>
        /// Fee may be included in the AddtlTxInf for a transaction
        /// </summary>
        private void GetFeeInfo(XmlNode txDtlsNode, ref BankExportData bed, XmlNamespaceManager nsm, bool localCreditAmount)
        {

            // Each marker is tested as a case-sensitive substring anywhere in AddtlTxInf, not only
            // at its start; the first AddtlTxInf below the transaction is the one examined.
            List<string> feeIdentifiersStartWith = new List<string>() { "AVGIFT:", "GEBYR:", "FEE:" };

            var infoNode = txDtlsNode.SelectSingleNode(".//ns:AddtlTxInf", nsm);
            if (infoNode != null)
            {
                if (infoNode != null && feeIdentifiersStartWith.Any(infoNode.InnerText.Contains))
                {
                    bed.ReferenceCodeTwo = "FEE";
                    bed.ReferenceTextTwo = infoNode.InnerText;
                    // All digits of the whole text are concatenated into one integer, so
                    // separators disappear: "FEE: 12.50" yields 1250.
                    var feeAmt = (Convert.ToDecimal(new string(infoNode.InnerText.Where(x => Char.IsDigit(x)).ToArray()), CultureInfo.InvariantCulture));
                    // The fee is accepted only if it equals |Amount| minus |OriginalAmount|, and
                    // on a first mismatch it is retried divided by 100. Example: Amount -1012.50
                    // and OriginalAmount -1000.00 give a difference of 12.50; 1250 fails, 12.50
                    // matches, and FeeAmount becomes -12.50 for a credit. With no match FeeAmount
                    // is not assigned, although ReferenceCodeTwo and ReferenceTextTwo already are.
                    if (Math.Abs(feeAmt) != Math.Abs(bed.Amount) - Math.Abs(bed.OriginalAmount))
                    {
                        feeAmt = feeAmt / 100;
                    }
                    if (Math.Abs(feeAmt) == Math.Abs(bed.Amount) - Math.Abs(bed.OriginalAmount))
                    {
                        bed.FeeAmount = feeAmt;
                        if (localCreditAmount)
                        {
                            bed.FeeAmount *= -1;
                        }
                    }
                }
            }
        }
    }
}
