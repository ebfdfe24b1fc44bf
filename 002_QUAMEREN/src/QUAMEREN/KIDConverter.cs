/*
 * Converts fixed-width text records into an XmlDocument by building a KID object line by line and
 * then serializing it. ConvertFile reads the two characters at index 6 of each line as the record
 * type: type 10 stores a message id, type 20 opens a header, and types 30, 31 and 32 pass a
 * service-code check before adding or completing a line entry under the most recent header. Types
 * 88, 89 and any other values are ignored. The fields carry state from line to line, so a 10
 * record must come before the 20 it labels, and 31 and 32 records fill in the entry created by the
 * last 30.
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
    public class KIDConverter
    {
        /// <summary>
        /// Message id from the latest type 10 record, copied into every header opened after it;
        /// starts empty.
        /// </summary>
        private string msgId = string.Empty;
        /// <summary>
        /// Suffix for entry message ids; starts at 1 and grows with every type 30 record across all
        /// headers.
        /// </summary>
        private int index = 1;
        private KID kid;
        /// <summary>
        /// A new value is generated for each header and stored as its FileReference.
        /// </summary>
        private string guid;

        #region Exposed Methods

        /// <summary>
        /// Only kid is recreated here; msgId and index keep their values, so a second call on the
        /// same instance continues the entry numbering.
        /// </summary>
        public XmlDocument ConvertFile(string[] lines)
        {
            try
            {
                this.kid = new KID();
                foreach (var line in lines)
                {
                    switch (line.SafeSubstring(6, 2))
                    {
                        case "88":
                            break;
                        case "89":
                            break;
                        case "20":
                            this.KIDStartAssignment(line);
                            break;
                        case "30":
                            this.CheckLine(line);
                            this.KIDPaymentRecordOne(line);
                            break;
                        case "31":
                            this.CheckLine(line);
                            this.KIDPaymentRecordTwo(line);
                            break;
                        case "32":
                            this.CheckLine(line);
                            this.KIDPaymentRecordThree(line);
                            break;
                        case "10":
                            this.SetMessageId(line);
                            break;
                        default:
                            break;
                    }
                }

                var result = new XmlDocument();
                // The whole KID, with headers and their nested entries, is serialized to an XML
                // string, which LoadXml then parses.
                result.LoadXml(Serializer.Serialize(this.kid));
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        private void SetMessageId(string line)
        {
            // The seven characters from index 16 become the id for headers opened later.
            this.msgId = line.SafeSubstring(16, 7);
        }

        private void KIDStartAssignment(string line)
        {
            this.guid = Guid.NewGuid().ToString();
            var bankExportData = new BankExportData(true);
            bankExportData.MessageId = msgId;
            bankExportData.FileReference = this.guid;
            bankExportData.RecordType = RecordType.FIKGIK;
            bankExportData.RecordSubType = RecordSubType.Header;
            // The 11 characters from index 24 are the account number, which each entry copies from
            // its header.
            bankExportData.BankAccountNo = line.SafeSubstring(24, 11);
            this.kid.Lines.Add(bankExportData);
        }

        private void KIDPaymentRecordOne(string line)
        {
            // Entries attach to the last header; a 30 record with no earlier 20 finds none and
            // adds nothing.
            var bankExportData = this.kid.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
            var bankExportDataEntry = new BankExportData(false);
            if (bankExportData != null)
            {
                bankExportDataEntry.BankAccountNo = bankExportData.BankAccountNo;
                bankExportDataEntry.RecordType = RecordType.FIKGIK;
                bankExportDataEntry.RecordSubType = RecordSubType.Line;
                // For example, header id 1234567 and index 3 give 1234567-3, and index then
                // becomes 4.
                bankExportDataEntry.MessageId = bankExportData.MessageId + "-" + index;
                this.index++;
                if (!string.IsNullOrEmpty(line.SafeSubstring(32, 17)))
                {
                    // The 17-character amount field is divided by 100 on the next line, so a field
                    // value of 12345 becomes 123.45.
                    bankExportDataEntry.Amount = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(32, 17)));
                    bankExportDataEntry.Amount = bankExportDataEntry.Amount / 100;
                    // Unless position 32 (index 31) holds "-", the amount is negated and the entry
                    // is marked CRDT; a "-" keeps it positive and marks it DBIT.
                    if (!line.SafeSubstring(31, 1).Equals("-", StringComparison.OrdinalIgnoreCase))
                    {
                        bankExportDataEntry.Amount = bankExportDataEntry.Amount * -1;
                        bankExportDataEntry.CreditDebitIdentifier = "CRDT";
                    }
                    else
                    {
                        bankExportDataEntry.CreditDebitIdentifier = "DBIT";
                    }
                    // OriginalAmount is copied after the sign has been applied.
                    bankExportDataEntry.OriginalAmount = bankExportDataEntry.Amount;
                }
                // Set even when the amount field is empty.
                bankExportDataEntry.PostingDescription = line.SafeSubstring(55, 19);
                bankExportData.Entries.Add(bankExportDataEntry);
            }
        }

        private void KIDPaymentRecordTwo(string line)
        {
            var bankExportDataEntry = this.kid.Lines.Where(x => x.RecordSubType == RecordSubType.Header)
                                            .LastOrDefault().Entries.Where(x => x.RecordSubType == RecordSubType.Line).LastOrDefault();
            if (bankExportDataEntry != null)
            {
                if (!string.IsNullOrEmpty(line.SafeSubstring(41, 6)))
                {
                    // The six characters from index 41 are read as day, month and two-digit year;
                    // text that is not in that form makes ParseExact throw.
                    bankExportDataEntry.PostingDate = DateTime.ParseExact(line.SafeSubstring(41, 6), "ddMMyy", CultureInfo.InvariantCulture);
                }                
            }
        }

        private void KIDPaymentRecordThree(string line)
        {
            var bankExportDataEntry = this.kid.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault().Entries
                                                .Where(x => x.RecordSubType == RecordSubType.Line).LastOrDefault();
            if (bankExportDataEntry != null)
            {
                var notificationText = new BankExportDataText();
                notificationText.Type = BankExportDataTextType.Notification;
                // Each 32 record appends one 35-character text, so several 32 records stack their
                // texts on the same entry.
                notificationText.Text = line.SafeSubstring(15, 35);
                bankExportDataEntry.BankExportTexts.Add(notificationText);                          
            }
        }

        private void CheckLine(string line)
        {
            var servicecode = line.SafeSubstring(2, 2);
            // Only record types 30, 31 and 32 are checked. Any service code other than 09 stops
            // the whole conversion with an exception.
            if (!servicecode.Equals("09", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(string.Format("Record is not OCR. Service code should be '09' but is: {0}.", line.SafeSubstring(2, 2)));
            }
        }
    }
}
