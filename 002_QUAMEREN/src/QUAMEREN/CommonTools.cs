using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace QUAMEREN
{
    /// <summary>
    /// Shared helpers of the converters: in-house values (dates yyyyMMdd, amounts such as "1234,50",
    /// addresses "street number", advice Tekst lines, the files the ERP names) turned into what the
    /// bank formats and the in-house statements want.
    /// </summary>
    public static class CommonTools
    {
        /// <summary>
        /// An element without namespace holding the value as its text.
        /// </summary>
        public static XmlElement CreateNode(XmlDocument doc, string name, string value)
        {
            XmlElement element = doc.CreateElement(name);
            element.InnerText = value;
            return element;
        }

        /// <summary>
        /// Packs the advice Tekst lines into at most maxLines elements tagName under parent, each of
        /// at most lineLength characters: lines are joined with a space while they fit, a longer line
        /// is cut into pieces, blank lines are left out, and text past the last element is dropped.
        /// </summary>
        public static void BuildAdviceLines(int maxLines, int lineLength, string tagName, XmlNodeList adviceNodes, ref XmlElement parent, ref XmlDocument doc)
        {
            List<string> packed = new List<string>();
            foreach (XmlNode advice in adviceNodes)
            {
                string text = advice.InnerText.Trim();
                if (text.Length == 0)
                    continue;
                if (packed.Count > 0 && packed[packed.Count - 1].Length + 1 + text.Length <= lineLength)
                {
                    packed[packed.Count - 1] += " " + text;
                    continue;
                }
                for (int start = 0; start < text.Length; start += lineLength)
                    packed.Add(text.Substring(start, Math.Min(lineLength, text.Length - start)));
            }
            foreach (string line in packed.Take(maxLines))
                parent.AppendChild(CreateNode(doc, tagName, line));
        }

        /// <summary>
        /// An in-house amount ("1234,50", "1.234,50" or "1234.50") as an ISO amount ("1234.50").
        /// </summary>
        public static string GetAmount(string amount)
        {
            return ParseAmount(amount).ToString("0.00###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A fixed-width or in-house amount field ("000001234", "1234,56", " -12.50") as text that
        /// Decimal.Parse and Convert.ToDecimal read back in the running culture; a blank field is 0.
        /// </summary>
        public static string GetAmountFixedLength(string amount)
        {
            return ParseAmount(amount).ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The last ',' or '.' is the decimal mark and any other is a thousands separator.
        /// </summary>
        private static decimal ParseAmount(string amount)
        {
            string text = amount.Trim().Replace(" ", "");
            if (text.Length == 0)
                return 0;
            int mark = text.LastIndexOfAny(new[] { ',', '.' });
            if (mark >= 0)
                text = text.Substring(0, mark).Replace(",", "").Replace(".", "") + "." + text.Substring(mark + 1);
            return decimal.Parse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An in-house date (yyyyMMdd, or already yyyy-MM-dd) as an ISO date, yyyy-MM-dd.
        /// </summary>
        public static string FormatDate(string date)
        {
            return DateTime.ParseExact(date.Trim(), new[] { "yyyyMMdd", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None).ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// An ISO date or date-time (2024-03-15, 2024-03-15T10:20:30) as the in-house statement date
        /// ddMMyy (150324), as the bank text formats give it; yyMMdd is turned the same way.
        /// </summary>
        public static string FormatAccDate(string date)
        {
            string digits = GetNumbers(date.Length > 10 ? date.Substring(0, 10) : date);
            if (digits.Length == 8)
                digits = digits.Substring(2);
            return digits.Substring(4, 2) + digits.Substring(2, 2) + digits.Substring(0, 2);
        }

        /// <summary>
        /// Splits "street number" at the first word that starts with a digit, after the first word:
        /// "Vestergade 12B" gives "Vestergade" and "12B"; without a number all is the street.
        /// </summary>
        public static void SplitAddress(string address, ref string street, ref string buildingNo)
        {
            string[] words = address.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int number = Array.FindIndex(words, Math.Min(1, words.Length), word => char.IsDigit(word[0]));
            if (number < 0)
                number = words.Length;
            street = string.Join(" ", words.Take(number));
            buildingNo = string.Join(" ", words.Skip(number));
        }

        public static void SplitAddress(string address, ref XmlElement street, ref XmlElement buildingNo)
        {
            XmlNode streetNode = street, buildingNode = buildingNo;
            SplitAddress(address, ref streetNode, ref buildingNode);
        }

        public static void SplitAddress(string address, ref XmlNode street, ref XmlNode buildingNo)
        {
            string streetName = "", number = "";
            SplitAddress(address, ref streetName, ref number);
            street.InnerText = streetName;
            buildingNo.InnerText = number;
        }

        /// <summary>
        /// A message id for a file whose input has none: the time to the millisecond.
        /// </summary>
        public static string GetMsgid()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }

        /// <summary>
        /// The creation date-time of a file, ISO yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        public static string GetDateTime()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the file the ERP names into its lines, decoded as the bank files are written
        /// (Windows-1252, unless the file starts with a byte order mark), and returns their count;
        /// the empty piece after a final line break is no line.
        /// </summary>
        public static int ReadFileLine(string filePathName, ref string[] lines)
        {
            List<string> read = File.ReadAllText(filePathName, Encoding.GetEncoding(1252)).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
            if (read.Count > 0 && read[read.Count - 1].Length == 0)
                read.RemoveAt(read.Count - 1);
            lines = read.ToArray();
            return lines.Length;
        }

        /// <summary>
        /// Reads the file the ERP names into one row of fields a line, split at the separators;
        /// blank lines give no row.
        /// </summary>
        public static void ReadFileLine(string filePathName, string[] separators, ref List<string[]> rows)
        {
            string[] lines = null;
            ReadFileLine(filePathName, ref lines);
            rows = lines.Where(line => line.Trim().Length > 0).Select(line => line.Split(separators, StringSplitOptions.None)).ToList();
        }

        public static string RemoveHyphenFromString(string value)
        {
            return value.Replace("-", "");
        }

        public static bool DoesStringContainHyphen(string value)
        {
            return value.Contains("-");
        }

        /// <summary>
        /// The digits of the value, in order.
        /// </summary>
        public static string GetNumbers(string value)
        {
            return new string(value.Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// True when the value holds no other character than '0' and blanks (an account that isn't given).
        /// </summary>
        public static bool IsStringAllZero(string value)
        {
            return value.Trim().All(c => c == '0');
        }

        /// <summary>
        /// The text before the first '|' ("id|bank" gives "id"), or all of it.
        /// </summary>
        public static string GetStringBeforePipe(string value)
        {
            int pipe = value.IndexOf('|');
            return pipe < 0 ? value : value.Substring(0, pipe);
        }

        /// <summary>
        /// The text after the first '|', or "" without one.
        /// </summary>
        public static string GetStringAfterPipe(string value)
        {
            int pipe = value.IndexOf('|');
            return pipe < 0 ? "" : value.Substring(pipe + 1);
        }

        /// <summary>
        /// A number written with '.' as decimal mark (ISO amounts, fixed-width digits).
        /// </summary>
        public static decimal ConvertToInvariantCulture(string value)
        {
            return decimal.Parse(value.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A date as the bank files give it: yyMMdd, yyyyMMdd, or an ISO date or date-time.
        /// </summary>
        public static DateTime ParseDateTime(string value)
        {
            string text = value.Trim();
            if (text.Length == 6 && text.All(char.IsDigit))
                return DateTime.ParseExact(text, "yyMMdd", CultureInfo.InvariantCulture);
            if (text.Length == 8 && text.All(char.IsDigit))
                return DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture);
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        public static DateTime ParseSpecificDateStringToInvariantCulture(string value, string format)
        {
            return DateTime.ParseExact(value, format, CultureInfo.InvariantCulture);
        }
    }
}
