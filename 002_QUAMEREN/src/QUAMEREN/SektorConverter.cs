/*
 * Turns the lines of a fixed-width bank file into an XmlDocument by building a Sektor model and
 * serializing it. The record type in characters 2 to 4 of each line picks its handler. 010 sets a
 * message id, and 020 opens a header. 030 adds a payment under the latest header, and 040 and 041
 * attach address and message texts to that header's latest payment. The handlers share the model,
 * the current message id and a running counter through fields, so the lines must arrive in file
 * order, with a 020 before any payment.
 */
using QUAMEREN.Common;
using QUAMEREN.Models;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace QUAMEREN
{
    public class SektorConverter
    {
        /// <summary>
        /// Rebuilt on every ConvertFile call; messageId and index are not reset there, so they
        /// carry over when one instance converts several files.
        /// </summary>
        private Sektor sektor;
        private string messageId;
        /// <summary>
        /// Numbers payment lines across all headers of a file, not per header.
        /// </summary>
        private int index = 1;

        public XmlDocument ConvertFile(string[] lines)
        {
            try
            {
                sektor = new Sektor();
                foreach (var line in lines)
                {
                    // Codes 080 and 090 and any unknown code fall through, and nothing is recorded
                    // for them.
                    switch (line.SafeSubstring(2, 3))
                    {
                        case "080":
                            continue;
                        case "090":
                            continue;
                        case "020":
                            {
                                SectionStart(line);
                                continue;
                            }
                        case "030":
                            {
                                PaymentRecord(line);
                                continue;
                            }
                        case "040":
                            {
                                PaymentRecordAddress(line);
                                continue;
                            }
                        case "041":
                            {
                                PaymentRecordMessage(line);
                                continue;
                            }
                        case "010":
                            {
                                SetMessageId(line);
                                continue;
                            }
                        default:
                            {
                                continue;
                            }
                    }


                }

                var xml = new XmlDocument();
                xml.LoadXml(Serializer.Serialize(sektor));
                return xml;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void SetMessageId(string line)
        {
            // Characters 23 to 54. Each header copies whatever id was set last, so a header read
            // before any 010 line gets null.
            messageId = line.SafeSubstring(23, 32);
        }

        private void SectionStart(string line)
        {
            // A header holds its payment lines as entries; a payment line holds none.
            var bed = new BankExportData(createEntries: true);
            bed.RecordType = Models.Enum.RecordType.FIKGIK;
            bed.RecordSubType = Models.Enum.RecordSubType.Header;

            bed.MessageId = messageId;
            // Fixed 14-character slices at offsets 13 and 27; every payment under this header
            // copies both values.
            bed.BankAccountNo = line.SafeSubstring(13, 14);
            bed.FeeAccountNo = line.SafeSubstring(27, 14);

            sektor.Lines.Add(bed);
        }

        private void PaymentRecord(string line)
        {
            // The newest header owns this payment, so a 020 line must already have been read,
            // since the payment is added to that header's entries.
            var header = sektor.Lines.Where(x => x.RecordSubType == Models.Enum.RecordSubType.Header).LastOrDefault();

            var bed = new BankExportData(createEntries: false);
            bed.RecordType = Models.Enum.RecordType.FIKGIK;
            bed.RecordSubType = Models.Enum.RecordSubType.Line;

            // With header id "ABC" and index at 3, the line gets "ABC-3". A later header with the
            // same id would then start at "ABC-4".
            bed.MessageId = header != null ? header.MessageId + "-" + index : "";
            index++;
            bed.BankAccountNo = header != null ? header.BankAccountNo : "";
            bed.FeeAccountNo = header != null ? header.FeeAccountNo : "";

            // Both dates are yyyyMMdd in the invariant culture. ParseExact throws FormatException
            // on any other non-empty text, and ConvertFile passes that exception to its caller.
            if (!String.IsNullOrEmpty(line.SafeSubstring(56, 8)))
                bed.PostingDate = DateTime.ParseExact(line.SafeSubstring(56, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
            if (!String.IsNullOrEmpty(line.SafeSubstring(5, 8)))
                bed.ValueDate = DateTime.ParseExact(line.SafeSubstring(5, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
            if (!String.IsNullOrEmpty(line.SafeSubstring(64, 15)))
            {
                // The amount is read in hundredths and stored negated. If GetAmountFixedLength
                // yields 12345, Amount and OriginalAmount both become -123.45.
                bed.Amount = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(64, 15)));
                bed.Amount = (bed.Amount / 100.00m) * -1;
                bed.OriginalAmount = bed.Amount;
            }
            bed.DocumentNo = line.SafeSubstring(13, 2);
            bed.PostingDescription = line.SafeSubstring(15, 19);
            bed.FeeType = line.SafeSubstring(101, 2);
            if (!String.IsNullOrEmpty(line.SafeSubstring(103, 9)))
                bed.FeeAmount = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(103, 9)));

            header.Entries.Add(bed);
        }

        private void PaymentRecordAddress(string line)
        {
            var header = sektor.Lines.Where(x => x.RecordSubType == Models.Enum.RecordSubType.Header).LastOrDefault();
            // The text goes to the latest payment of the latest header. If that header has no
            // payment yet, the line is dropped.
            var entry = header.Entries.Where(x => x.RecordSubType == Models.Enum.RecordSubType.Line).LastOrDefault();

            if (entry != null)
            {
                var addr = new BankExportDataText();
                addr.Type = Models.Enum.BankExportDataTextType.Address;
                addr.Text = line.SafeSubstring(31, 35);

                entry.BankExportTexts.Add(addr);
            }
        }

        private void PaymentRecordMessage(string line)
        {
            var header = sektor.Lines.Where(x => x.RecordSubType == Models.Enum.RecordSubType.Header).LastOrDefault();
            var entry = header.Entries.Where(x => x.RecordSubType == Models.Enum.RecordSubType.Line).LastOrDefault();

            if (entry != null)
            {
                var message = new BankExportDataText();
                message.Type = Models.Enum.BankExportDataTextType.Notification;
                // Same slice as the address text; only the text type differs.
                message.Text = line.SafeSubstring(31, 35);

                entry.BankExportTexts.Add(message);
            }
        }
    }
}
