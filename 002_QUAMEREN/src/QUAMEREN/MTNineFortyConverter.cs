/*
 * Parses MT940 bank statement text into an MTNineForty model and returns that model serialized as
 * XML. ConvertFile creates a fresh model for each call and unwraps block-wrapped messages when the
 * text starts with a brace. It then feeds the resulting lines to ParseUnspecificMTNineForty, which
 * reads the first three characters of each line as a tag. A :25 line opens a statement header in
 * mtNineForty.Lines, :60 and :62 set that header's balances, :61 adds a statement line to the last
 * header's Entries, and :86 lines and the untagged lines after them add notification texts to the
 * last statement line. Order matters, since every tag acts on the most recent header or line
 * created before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using QUAMEREN.Common;
using QUAMEREN.Models;
using QUAMEREN.Models.Enum;

namespace QUAMEREN
{
    public class MTNineFortyConverter
    {
        /// <summary>
        /// Replaced at the start of every ConvertFile call, so results from an earlier file never
        /// carry over into the next one.
        /// </summary>
        private MTNineForty mtNineForty;
        /// <summary>
        /// A continuation line with exactly this text, compared without regard to case, is skipped
        /// instead of being stored as a notification text.
        /// </summary>
        private readonly string continuation = "CONTINUATION FROM ABOVE";

        public XmlDocument ConvertFile(string fileContent)
        {
            try
            {
                mtNineForty = new MTNineForty();
                // Splitting on both CR and LF with empty entries removed treats CRLF, LF and blank
                // lines alike. Text with no non-blank lines leaves the array empty, and lines[0]
                // then throws.
                string[] lines = fileContent.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // A leading brace marks block-wrapped messages; any other first character means
                // the text is taken as bare tag lines.
                if (lines[0].SafeSubstring(0, 1).Equals("{", StringComparison.OrdinalIgnoreCase))
                {
                    // Each text block ends at "-}". Only pieces holding "{4:" are kept, and the
                    // blocks before the text and that prefix are stripped below.
                    lines = fileContent.Split(new[] { "-}" }, StringSplitOptions.RemoveEmptyEntries).Where(x => x.Contains("{4:")).ToArray();
                    for (int i = 0; i < lines.Length; i++)
                    {
                        var fileLine = lines[i];
                        fileLine = fileLine.Substring(fileLine.IndexOf("{4:") + 3);
                        lines[i] = fileLine;
                    }
                    var tmpList = new List<string>();
                    foreach (var file in lines)
                    {
                        // The lines of each block are appended in order, so several messages in
                        // one file are parsed as one sequence in which each :25 starts a new
                        // header.
                        var linesInFile = file.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        tmpList.AddRange(linesInFile);
                    }
                    lines = tmpList.ToArray();
                    ParseUnspecificMTNineForty(lines);
                }
                else
                {
                    //Handle uspecific MTNineForty
                    ParseUnspecificMTNineForty(lines);
                }
                var result = new XmlDocument();
                // Serializer turns the model into an XML string, which is loaded so that the
                // caller gets a document; an exception from parsing or loading reaches the caller
                // unchanged.
                result.LoadXml(Serializer.Serialize(mtNineForty));
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// linie counts every line handed in and only feeds the error message; dupNo and
        /// statementNo run across the whole file and are never reset per statement. messageTag
        /// holds the last tag seen, and messageTagType records whether the last :60 or :61 line was
        /// a :61.
        /// </summary>
        private void ParseUnspecificMTNineForty(string[] lines)
        {
            int linie = 0;
            int messageTagType = 0;
            string messageTag = string.Empty;
            string msgId = string.Empty;
            BankExportData currStatement = new BankExportData(false);
            BankExportData currEntry;
            BankExportDataText currText;
            int dupNo = 1;
            int statementNo = 1;

            foreach (var line in lines)
            {
                // The tag is the first three characters, so :60F and :60M both land in the :60
                // case, and tags such as :28C fall to the default case.
                string messageTagLine = line.SafeSubstring(0, 3);

                linie++;
                switch (messageTagLine)
                {
                    case ":20":
                        messageTag = messageTagLine;
                        // For example, :20:STMT1 gives STMT1. The value is used only when the next
                        // :25 header is stamped.
                        msgId = line.Replace(messageTagLine + ":", "");
                        break;
                    case ":25":
                        messageTag = messageTagLine;
                        currStatement = new BankExportData(createEntries: true);
                        currStatement.RecordType = RecordType.AccStmnt;
                        currStatement.RecordSubType = RecordSubType.Header;
                        currStatement.CreatedDate = DateTime.Now;
                        var IBANBBAN = line.Replace(messageTagLine + ":", "");
                        currStatement.IBANBBAN = IBANBBAN;
                        //Check for duplicate msgID
                        if (mtNineForty.Lines.Any(x => x.MessageId.Equals(msgId)))
                        {
                            // Lines holds only headers, so this compares against the ids of
                            // earlier statements. dupNo is shared by the whole file: three
                            // statements that all carry :20:ABC get ABC, ABC-1 and ABC-2.
                            msgId = msgId + "-" + dupNo.ToString();
                            dupNo++;
                        }
                        currStatement.MessageId = msgId;
                        mtNineForty.Lines.Add(currStatement);
                        break;
                    case ":60":
                        // Balances go on the most recent header. With no :25 yet, continue skips
                        // the line and leaves messageTag unchanged.
                        currStatement = mtNineForty.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
                        if (currStatement == null)
                            continue;
                        messageTag = messageTagLine;
                        messageTagType = 60;
                        // Only :60F and :60M are read. In :60F:C230101EUR1234,56 the debit or
                        // credit mark is at index 5, the date at 6 to 11, the currency at 12 to
                        // 14, and the amount starts at index 15.
                        if (line.SafeSubstring(3, 1).IndexOfAny("FM".ToCharArray()) > -1)
                        {
                            // EndingBalance starts equal to the opening balance, so a statement
                            // with no :62 reports both balances as equal.
                            if (line.SafeSubstring(5, 1).Equals("D", StringComparison.OrdinalIgnoreCase))//value D = Debit
                            {
                                currStatement.StartingBalance = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(15, line.Length - 15))) * Convert.ToDecimal(-1);
                                currStatement.EndingBalance = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(15, line.Length - 15))) * Convert.ToDecimal(-1);
                            }
                            else
                            {
                                currStatement.StartingBalance = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(15, line.Length - 15)));
                                currStatement.EndingBalance = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(15, line.Length - 15)));
                            }
                        }
                        break;
                    case ":61":
                        messageTag = messageTagLine;
                        messageTagType = 61;
                        // A :25 must come first. currEntry is the last header and its MessageId is
                        // read below, so with no header currEntry is null and this throws.
                        currEntry = mtNineForty.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
                        currStatement = new BankExportData(createEntries: false);
                        currStatement.RecordType = RecordType.AccStmnt;
                        currStatement.RecordSubType = RecordSubType.Line;
                        // One counter numbers lines across the whole file: two lines under ABC get
                        // ABC-1 and ABC-2, and the first line under a later header XYZ gets XYZ-3.
                        currStatement.MessageId = currEntry.MessageId + "-" + statementNo.ToString();
                        statementNo++;
                        // In :61:2301020103C..., the value date 230102 sits at index 4 to 9. The
                        // posting date at 10 to 13 holds only month and day, 0103, so it borrows
                        // the value date's year and becomes 230103.
                        currStatement.ValueDate = DateTime.ParseExact(line.SafeSubstring(4, 2) + line.SafeSubstring(6, 2) + line.SafeSubstring(8, 2), "yyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                        currStatement.PostingDate = DateTime.ParseExact(line.SafeSubstring(4, 2) + line.SafeSubstring(10, 2) + line.SafeSubstring(12, 2), "yyMMdd", System.Globalization.CultureInfo.InvariantCulture);

                        var numbers = "0123456789".ToCharArray();
                        // The amount normally starts at index 15, right after the debit or credit
                        // mark at 14; when index 15 is not a digit, one more character is skipped
                        // and the amount starts at 16.
                        int decimalEnd = 16;
                        int actualEnd = decimalEnd;
                        var founColumn = false;

                        if (line.SafeSubstring(15, 1).IndexOfAny(numbers) > -1)
                        {
                            //No comma used. fix decimal at end
                            decimalEnd = 15;
                            actualEnd = 15;
                        }

                        var posttypes = "NFS".ToCharArray();
                        // The amount ends at the first N, F or S at or after its start, which
                        // opens the transaction type field. In
                        // :61:2301020103C1234,56NTRFREF1//BANK1, index 15 is a digit, so the
                        // amount is 1234,56 at 15 to 21, PostingType is NTRF, and the rest is
                        // REF1//BANK1.
                        while (actualEnd < line.Length && !founColumn)
                        {
                            if (line.SafeSubstring(actualEnd, 1).IndexOfAny(posttypes) > -1)
                                founColumn = true;
                            else
                                actualEnd++;
                        }
                        // Without such a letter, the whole conversion fails, and the message
                        // carries the line counter.
                        if (founColumn == false)
                            throw new Exception(string.Format("Unknown posting type in MT940 file. Linienr.: {0}", linie));

                        currStatement.Amount = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(decimalEnd, actualEnd - decimalEnd)));
                        // Only a D at index 14 makes the amount negative; anything else there,
                        // including C, leaves it positive.
                        if (line.SafeSubstring(14, 1).Equals("D", StringComparison.OrdinalIgnoreCase))
                            currStatement.Amount = currStatement.Amount * Convert.ToDecimal(-1);
                        currStatement.PostingType = line.SafeSubstring(actualEnd, 4);
                        currStatement.BankReference = line.SafeSubstring(actualEnd + 4, line.Length - (actualEnd + 4));
                        // Continuing the example, REF1//BANK1 gives PostingDescription REF1 and
                        // BankReference BANK1. Without // the whole text becomes the description
                        // and BankReference is empty.
                        if (currStatement.BankReference.Contains("//"))
                        {
                            currStatement.PostingDescription = currStatement.BankReference.SafeSubstring(0, currStatement.BankReference.IndexOf("//"));
                            currStatement.BankReference = currStatement.BankReference.SafeSubstring(currStatement.BankReference.IndexOf("//") + 2, currStatement.BankReference.Length);
                        }
                        else
                        {
                            currStatement.PostingDescription = currStatement.BankReference;
                            currStatement.BankReference = string.Empty;
                        }
                        // The same bank reference is filed as OwnReference on debits and as
                        // SenderReference on credits.
                        if (line.SafeSubstring(14, 1).Equals("D", StringComparison.OrdinalIgnoreCase))
                            currStatement.OwnReference = currStatement.BankReference;
                        else
                            currStatement.SenderReference = currStatement.BankReference;

                        // A zero-amount line is not stored, although statementNo has already
                        // advanced, so the next id skips a number. A following :86 then attaches
                        // to the previous stored line of this header.
                        if (currStatement.Amount != 0)
                        {
                            currEntry.Entries.Add(currStatement);
                        }
                        break;
                    case ":62":
                        messageTag = messageTagLine;
                        currStatement = mtNineForty.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
                        if (currStatement == null)
                            continue;
                        // :62F and :62M alike overwrite the EndingBalance set by :60, using the
                        // same layout: sign at index 5 and amount from index 15.
                        currStatement.EndingBalance = Convert.ToDecimal(CommonTools.GetAmountFixedLength(line.SafeSubstring(15, line.Length - 15)));
                        if (line.SafeSubstring(5, 1).Equals("D", StringComparison.OrdinalIgnoreCase))//value D = Debit
                            currStatement.EndingBalance = currStatement.EndingBalance * Convert.ToDecimal(-1);
                        break;
                    case ":64":
                        // Setting messageTag here ends the run of continuation lines for the last
                        // statement line, so untagged lines after a :64 are ignored.
                        messageTag = messageTagLine;
                        break;
                    case ":86":
                        // messageTagType is changed only by :60 and :61, so an :86 after a :62
                        // still counts as following a statement line.
                        if (messageTagType == 61)
                        {
                            messageTag = messageTagLine;
                        }
                        // The text attaches to the last stored line of the last header. When that
                        // header has no lines yet, as for an :86 right after :60, the line is
                        // skipped. With no header at all, the first LastOrDefault yields null and
                        // reading Entries throws.
                        currEntry = mtNineForty.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault().Entries.Where(x => x.RecordSubType == RecordSubType.Line).LastOrDefault();
                        if (currEntry == null)
                            continue;
                        currText = new BankExportDataText();
                        currText.Type = BankExportDataTextType.Notification;
                        // The text starts at index 4, after the :86: prefix.
                        currText.Text = line.SafeSubstring(4, line.Length - 4);
                        currEntry.BankExportTexts.Add(currText);
                        break;
                    default:
                        // An untagged line is stored as more text for the current statement line
                        // only while the last tag was :86 or :61 and the later of :60 and :61 was
                        // :61. All other untagged lines are dropped.
                        if (messageTag.Equals(":86") || messageTag.Equals(":61"))
                        {
                            if (messageTagType == 61)
                            {
                                currEntry = mtNineForty.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault().Entries.Where(x => x.RecordSubType == RecordSubType.Line).LastOrDefault();
                                if (currEntry != null)
                                {
                                    currText = new BankExportDataText();
                                    currText.Type = BankExportDataTextType.Notification;
                                    currText.Text = line.SafeSubstring(0, line.Length);
                                    if (!currText.Text.Equals(continuation, StringComparison.OrdinalIgnoreCase))
                                        currEntry.BankExportTexts.Add(currText);
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// An all-digit string is split after its fourth character, so 12345678901 gives 1234 and
        /// 5678901. An empty string also passes, since All is true when there are no characters.
        /// Any other input leaves result untouched and returns false.
        /// </summary>
        private bool IsAccount(string accountString, ref string[] result)
        {
            if (accountString.All(char.IsDigit))
            {
                result = new string[2];
                result[0] = accountString.SafeSubstring(0, 4);
                result[1] = accountString.SafeSubstring(4, accountString.Length - 4);
                return true;
            }

            return false;
        }

        private bool IsSwift(string accountString, ref string[] result)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"/[A-Z]{6}[A-Z0-9]{2}([A-Z0-9]{3})?/i");
            var match = re.Match(accountString);
            if (match.Success)
            {
                result = new string[2];
                result[0] = match.Value;
                result[1] = accountString.SafeSubstring(match.Length + 1, accountString.Length - (match.Length - 1));
                return true;
            }

            return false;
        }
    }
}
