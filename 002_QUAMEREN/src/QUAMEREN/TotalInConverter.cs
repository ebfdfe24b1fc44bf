/*
 * Parses a fixed-width bank file into a TotalIn object and returns it serialized as XML. The first
 * two characters of each line select a handler. A 00 record sets a message id, a 10 record opens a
 * section header, and 20 and 25 records add payment lines under the latest header. 30, 40, 50 to
 * 52 and 70 records add detail to the latest payment line, while 90, 99 and unknown codes are
 * ignored. Handlers share state through the fields, so lines must come in file order, with a 10
 * record before the records that belong to it.
 */
using System;
using System.Linq;
using System.Xml;
using QUAMEREN.Common;
using QUAMEREN.Models;
using QUAMEREN.Models.Enum;
using System.Globalization;

namespace QUAMEREN
{
    public class TotalInConverter
    {
        /// <summary>
        /// Running number used for MessageId suffixes; it is never reset, so it keeps counting
        /// across sections and across ConvertFile calls on the same instance.
        /// </summary>
        private int index = 1;
        private TotalIn totalIn;
        /// <summary>
        /// Set by a 00 record and copied into each later header; it stays empty if no 00 record
        /// arrives, and it carries over between calls.
        /// </summary>
        private string msgId = string.Empty;
        private string guid;

        public XmlDocument ConvertFile(string[] lines)
        {
            try
            {
                // A fresh result is created for each call; only totalIn is reset here.
                totalIn = new TotalIn();

                foreach (var line in lines)
                {
                    switch (line.SafeSubstring(0, 2))
                    {
                        case "00":
                            SetMessageId(line);
                            break;
                        case "10":
                            TISectionStart(line);
                            break;
                        case "20":
                            TIPaymentRecord(line);
                            break;
                        case "25":
                            TIPaymentRecord(line);
                            break;
                        case "30":
                            TIPaymentRecordExtraRef(line);
                            break;
                        case "40":
                            TIPaymentRecordMessage(line);
                            break;
                        case "50":
                            TIPaymentRecordAddress(line);
                            break;
                        case "51":
                            TIPaymentRecordAddress(line);
                            break;
                        case "52":
                            TIPaymentRecordAddress(line);
                            break;
                        case "70":
                            TIPaymentForeign(line);
                            break;
                        case "90":
                            break;
                        case "99":
                            break;
                        default:
                            break;
                    }
                }

                var xmlDoc = new XmlDocument();
                // The object graph is serialized to an XML string and loaded back, so the caller
                // gets an XmlDocument.
                xmlDoc.LoadXml(Serializer.Serialize(totalIn));

                return xmlDoc;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void SetMessageId(string line)
        {
            // Takes 22 characters starting at offset 14 of the 00 record as the message id.
            msgId = line.SafeSubstring(14, 22);
        }

        private void TISectionStart(string line)
        {
            // A fresh GUID for each section becomes that header's FileReference.
            guid = Guid.NewGuid().ToString();

            BankExportData bankExportData = new BankExportData(true);
            bankExportData.MessageId = msgId;
            bankExportData.FileReference = guid;
            bankExportData.RecordType = RecordType.FIKGIK;
            bankExportData.RecordSubType = RecordSubType.Header;
            // Zero-based fixed offsets: the account is at 2 (36 characters), the currency at 38
            // (3) and the posting date at 41 (8, as yyyyMMdd).
            bankExportData.BankAccountNo = line.SafeSubstring(2, 36);
            bankExportData.CurrencyCode = line.SafeSubstring(38, 3);
            if (!string.IsNullOrEmpty(line.SafeSubstring(41, 8)))
            {
                // ParseExact throws unless the field is eight digits forming a valid date, and
                // ConvertFile passes that exception on.
                bankExportData.PostingDate = DateTime.ParseExact(line.SafeSubstring(41, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
            }

            totalIn.Lines.Add(bankExportData);
        }

        private void TIPaymentRecord(string line)
        {
            // Payment lines attach to the last header added. Only TISectionStart adds to Lines, so
            // this is the current section; if no header exists yet, the record is dropped.
            var tiHeader = totalIn.Lines.LastOrDefault();

            BankExportData bankExportData = new BankExportData(false);
            bankExportData.RecordType = RecordType.FIKGIK;
            bankExportData.RecordSubType = RecordSubType.Line;
            if (tiHeader != null)
            {
                // The line id is the header's id plus the running index; for example, message id
                // ABC gives ABC-1 and ABC-2 for the next two payments.
                bankExportData.MessageId = tiHeader.MessageId + "-" + index;
                index++;

                if (!string.IsNullOrEmpty(line.SafeSubstring(37, 15)))
                {
                    // The field holds minor units, so a parsed value of 12345 gives an amount of
                    // 123.45.
                    bankExportData.Amount = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(37, 15))) / 100;
                    // A 20 record becomes a negative CRDT amount, -123.45 in that example, while a
                    // 25 record stays positive and is marked DBIT. OriginalAmount copies the
                    // signed value.
                    if (line.SafeSubstring(0, 2).Equals("20", StringComparison.OrdinalIgnoreCase))
                    {
                        bankExportData.Amount = bankExportData.Amount * -1;
                        bankExportData.CreditDebitIdentifier = "CRDT";
                    }
                    else
                    {
                        bankExportData.CreditDebitIdentifier = "DBIT";
                    }
                    bankExportData.OriginalAmount = bankExportData.Amount;
                }

                bankExportData.PostingDescription = line.SafeSubstring(2, 35);

                tiHeader.Entries.Add(bankExportData);
            }
        }

        private void TIPaymentRecordExtraRef(string line)
        {
            // Requires an existing header: with no 10 record, LastOrDefault returns null and
            // reading Entries throws. With a header but no payment line, the record is ignored.
            var tiLine = totalIn.Lines.LastOrDefault().Entries.LastOrDefault();
            if (tiLine != null)
            {
                // There are two 35-character slots, at offsets 2 and 37, and each non-empty slot
                // becomes its own Notification text, so one record adds zero, one or two texts.
                if (!string.IsNullOrEmpty(line.SafeSubstring(2, 35)))
                {
                    BankExportDataText bankExportDataText = new BankExportDataText();
                    bankExportDataText.Type = BankExportDataTextType.Notification;
                    bankExportDataText.Text = line.SafeSubstring(2, 35);

                    tiLine.BankExportTexts.Add(bankExportDataText);
                }

                if (!string.IsNullOrEmpty(line.SafeSubstring(37, 35)))
                {
                    BankExportDataText bankExportDataText = new BankExportDataText();
                    bankExportDataText.Type = BankExportDataTextType.Notification;
                    bankExportDataText.Text = line.SafeSubstring(37, 35);

                    tiLine.BankExportTexts.Add(bankExportDataText);
                }
            }
        }

        private void TIPaymentRecordMessage(string line)
        {
            // Handled exactly like a 30 record, with the same header precondition, the same two
            // slots and the same Notification type.
            var tiLine = totalIn.Lines.LastOrDefault().Entries.LastOrDefault();
            if (tiLine != null)
            {
                if (!string.IsNullOrEmpty(line.SafeSubstring(2, 35)))
                {
                    BankExportDataText bankExportDataText = new BankExportDataText();
                    bankExportDataText.Type = BankExportDataTextType.Notification;
                    bankExportDataText.Text = line.SafeSubstring(2, 35);

                    tiLine.BankExportTexts.Add(bankExportDataText);
                }

                if (!string.IsNullOrEmpty(line.SafeSubstring(37, 35)))
                {
                    BankExportDataText bankExportDataText = new BankExportDataText();
                    bankExportDataText.Type = BankExportDataTextType.Notification;
                    bankExportDataText.Text = line.SafeSubstring(37, 35);

                    tiLine.BankExportTexts.Add(bankExportDataText);
                }
            }
        }

        private void TIPaymentRecordAddress(string line)
        {
            var tiLine = totalIn.Lines.LastOrDefault().Entries.LastOrDefault();
            if (tiLine != null)
            {
                string redcordType = line.SafeSubstring(0, 2);
                // 50 and 51 records hold two 35-character address slots; the first is added even
                // when empty, and the second only when it is non-empty.
                if (redcordType.Equals("50", StringComparison.OrdinalIgnoreCase) | redcordType.Equals("51", StringComparison.OrdinalIgnoreCase))
                {
                    BankExportDataText bankExportDataText = new BankExportDataText();
                    bankExportDataText.Type = BankExportDataTextType.Address; 
                    bankExportDataText.Text = line.SafeSubstring(2, 35);

                    tiLine.BankExportTexts.Add(bankExportDataText);

                    if (!string.IsNullOrEmpty(line.SafeSubstring(37, 35)))
                    {
                        bankExportDataText = new BankExportDataText();
                        bankExportDataText.Type = BankExportDataTextType.Address;
                        bankExportDataText.Text = line.SafeSubstring(37, 35);

                        tiLine.BankExportTexts.Add(bankExportDataText);
                    }
                }
                else
                {
                    BankExportDataText bankExportDataText = new BankExportDataText();
                    bankExportDataText.Type = BankExportDataTextType.Address;
                    // A 52 record joins 9 characters at offset 2 and 35 characters at offset 11
                    // with one space. It then adds the 2-character field at offset 46 as a
                    // separate text when that field is present.
                    bankExportDataText.Text = line.SafeSubstring(2, 9) + " " + line.SafeSubstring(11, 35);

                    tiLine.BankExportTexts.Add(bankExportDataText);

                    if (!string.IsNullOrEmpty(line.SafeSubstring(46, 2)))
                    {
                        bankExportDataText = new BankExportDataText();
                        bankExportDataText.Type = BankExportDataTextType.Address;
                        bankExportDataText.Text = line.SafeSubstring(46, 2);

                        tiLine.BankExportTexts.Add(bankExportDataText);
                    }
                }
            }
        }

        private void TIPaymentForeign(string line)
        {
            // Same header precondition as the 30 handler; the values are set on the latest payment
            // line.
            var tiLine = totalIn.Lines.LastOrDefault().Entries.LastOrDefault();
            if (tiLine != null)
            {
                if (!string.IsNullOrEmpty(line.SafeSubstring(37, 15)))
                {
                    tiLine.TransferredAmount = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(37, 15)));
                    // A positive value is scaled from minor units and negated, so 12345 gives
                    // -123.45; zero or a negative value is only divided by 100.
                    if (tiLine.TransferredAmount > 0)
                    {
                        tiLine.TransferredAmount = (tiLine.TransferredAmount / 100) * -1;
                    }
                    else
                    {
                        tiLine.TransferredAmount = tiLine.TransferredAmount / 100;
                    }
                }



                if (!string.IsNullOrEmpty(line.SafeSubstring(52, 3)))
                {
                    // The currency code for TransferredAmount, 3 characters at offset 52, is set
                    // only when present.
                    tiLine.TransAmtCurrCode = line.SafeSubstring(52, 3);
                }
            }
        }
    }
}
