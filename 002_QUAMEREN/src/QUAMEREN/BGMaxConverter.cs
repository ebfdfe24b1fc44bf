/*
 * Turns the lines of a fixed-width BGMax text file into a BGMax object and returns it serialized
 * as an XmlDocument. ConvertFile dispatches each line by its first two characters. An opening
 * record starts a header in bgMax.Lines, and payment and credit memo records add entries under the
 * most recent header. Advice and address records attach texts to the most recent entry of that
 * header. The fields msgId, index and guid carry state from line to line, so records must arrive
 * in file order: an opening before its payments, and a payment before its texts.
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
    public class BGMaxConverter
    {
        /// <summary>
        /// Set by each 01 record and copied into each header opened after it; it keeps its value
        /// across later ConvertFile calls on the same instance.
        /// </summary>
        string msgId = string.Empty;
        /// <summary>
        /// Suffix counter for entry message ids, shared by payments and credit memos and not reset
        /// per header: two payments under one header and a credit memo under the next get suffixes
        /// -1, -2 and -3.
        /// </summary>
        private int index = 1;
        private BGMax bgMax;
        private string guid;
        public XmlDocument ConvertFile(string[] lines)
        {
            try
            {
                // A fresh BGMax per call keeps earlier results out, but msgId, index and guid are
                // not reset here.
                bgMax = new BGMax();

                //for each row in .txt file
                foreach (string str in lines)
                {
                    // Any record code not listed below is skipped without error.
                    switch (str.SafeSubstring(0, 2))
                    {
                        //70 is transaction total row, not being used as of now
                        case "01":
                            SetMessageId(str);
                            break;
                        case "05":
                            BGMOpening(str);
                            break;
                        case "15":
                            BGMDate(str);
                            break;
                        case "20":
                            BGMPayment(str);
                            break;
                        case "21":
                            BGMCreditMemo(str);
                            break;
                        case "25":
                            BGMAdvice(str);
                            break;
                        case "26":
                        case "27":
                        case "28":
                        case "29":
                            BGMAddress(str);
                            break;
                    }
                }

                //serialize object
                XmlDocument doc = new XmlDocument();
                // Serializer.Serialize yields XML text that LoadXml parses; if that text is not
                // valid XML, LoadXml throws and the catch below passes the exception on.
                doc.LoadXml(Serializer.Serialize(bgMax));
                return doc;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void SetMessageId(string line)
        {
            msgId = line.SafeSubstring(24, 20);
        }
        private void BGMOpening(string line)
        {
            // Each opening record gets its own GUID as file reference, so headers from the same
            // file can be told apart.
            guid = System.Guid.NewGuid().ToString();
            BankExportData bank = new BankExportData(true);
            bank.MessageId = msgId;
            bank.FileReference = guid;
            bank.RecordType = QUAMEREN.Models.Enum.RecordType.FIKGIK;
            bank.RecordSubType = QUAMEREN.Models.Enum.RecordSubType.Header;
            bank.BankAccountNo = line.SafeSubstring(2, 10);
            bgMax.Lines.Add(bank);
        }
        private void BGMDate(string line)
        {
            // Targets the most recent header; a date record read before any opening record is
            // ignored.
            BankExportData header = bgMax.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
            if (header != null)
            {
                if (!string.IsNullOrEmpty(line.SafeSubstring(37, 8)))
                {
                    // The field must be eight characters in yyyyMMdd form; any other non-empty
                    // text makes ParseExact throw, which ends the whole conversion.
                    header.PostingDate = DateTime.ParseExact(line.SafeSubstring(37, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
                    foreach (BankExportData entry in header.Entries)
                    {
                        entry.PostingDate = header.PostingDate;
                    }
                }
            }
        }
        private void BGMPayment(string line)
        {
            // Payments read the header's date, account and id at this moment; a date arriving
            // after the payment is copied to it when the date record is read.
            BankExportData header = bgMax.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
            if (header != null)
            {
                BankExportData bank = new BankExportData(false);
                bank.RecordType = QUAMEREN.Models.Enum.RecordType.FIKGIK;
                bank.RecordSubType = QUAMEREN.Models.Enum.RecordSubType.Line;
                bank.PostingDate = header.PostingDate;
                bank.BankAccountNo = header.BankAccountNo;
                bank.MessageId = header.MessageId + "-" + index;
                index += 1;
                if (!string.IsNullOrEmpty(line.SafeSubstring(37, 18)))
                {
                    // Payments are stored negative: if the helper yields 12345, the amount is
                    // 12345 / 100 * -1 = -123.45, marked CRDT. When the amount field is empty,
                    // Amount, OriginalAmount and the identifier keep the defaults set by the
                    // constructor.
                    bank.Amount = (Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(37, 18))) / 100) * -1;
                    bank.OriginalAmount = bank.Amount;
                    bank.CreditDebitIdentifier = "CRDT";
                }
                bank.PostingDescription = line.SafeSubstring(12, 25);
                header.Entries.Add(bank);
            }
        }
        private void BGMCreditMemo(string line)
        {
            BankExportData header = bgMax.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
            if (header != null)
            {
                BankExportData bank = new BankExportData(false);
                bank.RecordType = QUAMEREN.Models.Enum.RecordType.FIKGIK;
                bank.RecordSubType = QUAMEREN.Models.Enum.RecordSubType.Line;
                bank.PostingDate = header.PostingDate;
                bank.BankAccountNo = header.BankAccountNo;
                bank.MessageId = header.MessageId + "-" + index;
                index += 1;
                if (!string.IsNullOrEmpty(line.SafeSubstring(37, 18)))
                {
                    // Same layout as a payment, but the amount stays positive and is marked DBIT:
                    // 12345 becomes 123.45.
                    bank.Amount = (Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(37, 18))) / 100);
                    bank.OriginalAmount = bank.Amount;
                    bank.CreditDebitIdentifier = "DBIT";
                }
                bank.PostingDescription = line.SafeSubstring(12, 25);
                header.Entries.Add(bank);
            }
        }
        private void BGMAdvice(string line)
        {
            // Takes the last entry of the last header, so the text belongs to the payment or
            // credit memo read just before it; with no entries yet, the record is dropped.
            BankExportData header = bgMax.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault().Entries.LastOrDefault();
            if (header != null)
            {
                BankExportDataText bankText = new BankExportDataText();
                bankText.Type = BankExportDataTextType.Notification;
                bankText.Text = line.SafeSubstring(2, 50);
                header.BankExportTexts.Add(bankText);
            }
        }
        private void BGMAddress(string line)
        {
            // As with advice records, the texts are attached to the last entry read.
            BankExportData header = bgMax.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault().Entries.LastOrDefault();
            if (header != null)
            {
                switch (line.SafeSubstring(0, 2))
                {
                    case "26":
                    case "28":
                    case "29":
                        BankExportDataText bankText1 = new BankExportDataText();
                        bankText1.Type = BankExportDataTextType.Address;
                        bankText1.Text = line.SafeSubstring(2, 35);
                        header.BankExportTexts.Add(bankText1);
                        break;
                    case "27":
                        BankExportDataText bankText1a = new BankExportDataText();
                        bankText1a.Type = BankExportDataTextType.Address;
                        bankText1a.Text = line.SafeSubstring(2, 35);
                        header.BankExportTexts.Add(bankText1a);

                        bankText1a = new BankExportDataText();
                        bankText1a.Type = BankExportDataTextType.Address;
                        // Record 27 carries two fields, characters 2 to 36 and 37 to 45, each
                        // stored as its own address text in that order.
                        bankText1a.Text = line.SafeSubstring(37, 9);
                        header.BankExportTexts.Add(bankText1a);
                        break;
                }
                
            }
        }
    }
}
