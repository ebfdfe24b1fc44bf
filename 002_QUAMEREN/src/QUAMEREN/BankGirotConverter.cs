/*
 * Turns the lines of a fixed-width text file into an XML document. A record code read with
 * SafeSubstring(2, 3) picks how each line is handled. "030" lines add a header entry to the shared
 * bankGirot, and "040" lines become entries of the most recent header, so line order matters.
 * Other codes do nothing, and the filled object is serialized only after every line is read.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using QUAMEREN.Common;
using QUAMEREN.Models;
using QUAMEREN.Models.Enum;

namespace QUAMEREN
{
    public class BankGirotConverter
    {
        private string guid { get; set; }

        private BankGirot bankGirot { get; set; }

        public XmlDocument ConvertFile(string[] lines)
        {
            try
            {
                // Replaced on every call, so one conversion's entries never carry into the next.
                bankGirot = new BankGirot();
                foreach (string line in lines)
                {
                    switch (line.SafeSubstring(2, 3))
                    {
                        case "00":
                            //Information Record Start
                            break;
                        case "20":
                            //Payment Recipient Record Start
                            break;
                        case "030":
                            //Payment Date Record Start
                            PGPaymentDateRecord(line);
                            break;
                        case "040":
                            //Payment Transaction Record
                            PGPaymentTransactionRecord(line);
                            break;
                        case "50":
                            //Information Record Continue
                            break;
                        case "90":
                            //Record End
                            break;
                        default:
                            break;
                    }

                }
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(Serializer.Serialize(bankGirot));
                return xml;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void PGPaymentDateRecord(string line)
        {
            // Each header gets a fresh identifier as its file reference.
            guid = Guid.NewGuid().ToString();
            BankExportData bankexportdata = new BankExportData(true);
            bankexportdata.FileReference = guid;
            bankexportdata.RecordType = RecordType.FIKGIK;
            bankexportdata.RecordSubType = RecordSubType.Header;
            bankexportdata.BankAccountNo = line.SafeSubstring(8, 10);
            // Six characters at offset 18 must match yyMMdd, or ParseExact throws and ConvertFile
            // rethrows the exception to the caller.
            if (!string.IsNullOrEmpty(line.SafeSubstring(18, 6)))
            {
                bankexportdata.PostingDate = DateTime.ParseExact(line.SafeSubstring(18, 6), "yyMMdd", CultureInfo.InvariantCulture);
            }
            bankGirot.Lines.Add(bankexportdata);
        }

        private void PGPaymentTransactionRecord(string line)
        {
            // Taking the last header attaches this transaction to the nearest "030" line before
            // it.
            BankExportData bankexportdataparent = bankGirot.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
            BankExportData bankexportdata = new BankExportData(false);
            bankexportdata.RecordType = RecordType.FIKGIK;
            bankexportdata.RecordSubType = RecordSubType.Line;
            // With no earlier header, the new entry is dropped and the line leaves no trace in the
            // output.
            if (bankexportdataparent != null)
            {
                bankexportdata.BankAccountNo = bankexportdataparent.BankAccountNo;
                bankexportdata.PostingDate = bankexportdataparent.PostingDate;
                if (!string.IsNullOrEmpty(line.SafeSubstring(39, 1)))
                {
                    // Offset 39 is the last character of the 13-character amount at offset 27. A
                    // digit there means the amount is read directly, scaled by 100 and negated, so
                    // "0000000012550" gives -125.50, marked CRDT.
                    if (line.SafeSubstring(39, 1).IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' }) > -1)
                    {
                        bankexportdata.Amount = Convert.ToDecimal(line.SafeSubstring(27, 13));
                        bankexportdata.Amount = bankexportdata.Amount / 100 * -1;
                        bankexportdata.CreditDebitIdentifier = "CRDT";

                    }
                    else
                    {
                        // Otherwise the text first goes through CommonTools.GetAmountFixedLength
                        // and stays positive, marked DBIT.
                        bankexportdata.Amount = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(27, 13)));
                        bankexportdata.Amount = bankexportdata.Amount / 100;
                        bankexportdata.CreditDebitIdentifier = "DBIT";
                    }
                    // Set only when the amount column is present.
                    bankexportdata.OriginalAmount = bankexportdata.Amount;
                }
                if (!string.IsNullOrEmpty(line.SafeSubstring(8, 19)))
                {
                    bankexportdata.PostingDescription = line.SafeSubstring(8, 19);
                }
                // Stored under its header rather than in the top-level list.
                bankexportdataparent.Entries.Add(bankexportdata);
            }
        }
    }
}
