/*
 * Turns the text of a fixed-length bank file into an XmlDocument. The input is split into
 * non-blank lines, the start of the first line picks a format, and for some prefixes a fixed
 * column slice narrows it further. All lines are then handed to the matching converter class. An
 * unrecognised first line, a first line recognised as a format that is refused, or any exception
 * yields a document whose root is a single error element carrying a message.
 */
using QUAMEREN.Common;
using System;
using System.Linq;
using System.Xml;

namespace QUAMEREN
{
    public class FixedLengthFormatConverter
    {
        public XmlDocument Convert(string input)
        {
            try
            {
                bool formatFound = false;
                string format = string.Empty;
                XmlDocument doc = new XmlDocument();

                // Splitting on both '\r' and '\n' with RemoveEmptyEntries treats CRLF as one break
                // and drops blank lines, so lines[0] is the first non-blank line.
                string[] lines = input.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                if (lines != null && lines.Length > 0)
                {
                    string line = lines[0];

                    // Substring(0, 3) throws for a first line shorter than three characters; the
                    // catch below turns that into an error document, so such input never reaches a
                    // converter.
                    if (line.Substring(0, 3).Equals("CMM", StringComparison.OrdinalIgnoreCase))
                    {
                        return CreateErrorXmlDocument("The file chosen, is 'DanskeBank TeleService format'.");
                    }
                    else if (line.Substring(0, 2).Equals("00", StringComparison.OrdinalIgnoreCase))
                    {
                        // Within the "00" prefix the column checks run in order and the first
                        // match wins; if none match, formatFound stays false and the input is
                        // reported as unsupported.
                        if (line.SafeSubstring(71, 80).Trim().Equals("BANKGIROT", StringComparison.OrdinalIgnoreCase))
                        {
                            format = "BANKGIROT";
                            formatFound = true;
                        }
                        else if (line.SafeSubstring(39, 7).Trim().Equals("TOTALIN", StringComparison.OrdinalIgnoreCase))
                        {
                            format = "TOTALIN";
                            formatFound = true;
                        }
                        else if (line.SafeSubstring(39, 9).Trim().Equals("TOTALIN-T", StringComparison.OrdinalIgnoreCase))
                        {
                            format = "TOTALIN-T";
                            formatFound = true;
                        }
                    }
                    else if (line.Substring(0, 2).Equals("NY", StringComparison.OrdinalIgnoreCase))
                    {
                        format = "KID";
                        formatFound = true;
                    }
                    else if (line.Substring(0, 2).Equals("01", StringComparison.OrdinalIgnoreCase))
                    {
                        if (line.SafeSubstring(2, 5).Trim().Equals("BGMAX", StringComparison.OrdinalIgnoreCase))
                        {
                            format = "BGMAX";
                            formatFound = true;
                        }
                    }
                    else if (line.Substring(0, 2).Equals("FI", StringComparison.OrdinalIgnoreCase))
                    {
                        format = "SEKTOR";
                        formatFound = true;
                    }

                    if (formatFound)
                    {
                        switch (format)
                        {
                            case "BANKGIROT":
                                {
                                    BankGirotConverter converter = new BankGirotConverter();
                                    // Each converter receives the whole line array, including the
                                    // first line that was used for detection.
                                    doc = converter.ConvertFile(lines);
                                    break;
                                }
                            case "TOTALIN":
                                {
                                    TotalInConverter converter = new TotalInConverter();
                                    doc = converter.ConvertFile(lines);
                                    break;
                                }
                            // TOTALIN-T uses the same TotalInConverter as TOTALIN, so telling the
                            // two apart does not change the output.
                            case "TOTALIN-T":
                                {
                                    TotalInConverter converter = new TotalInConverter();
                                    doc = converter.ConvertFile(lines);
                                    break;
                                }
                            case "KID":
                                {
                                    KIDConverter converter = new KIDConverter();
                                    doc = converter.ConvertFile(lines);
                                    break;
                                }
                            case "BGMAX":
                                {
                                    BGMaxConverter converter = new BGMaxConverter();
                                    doc = converter.ConvertFile(lines);
                                    break;
                                }

                            case "SEKTOR":
                                {
                                    SektorConverter converter = new SektorConverter();
                                    doc = converter.ConvertFile(lines);
                                    break;
                                }
                        }
                    }
                    else
                    {
                        return CreateErrorXmlDocument("No supported format was found");
                    }
                }

                // When input is empty or holds only line breaks, no branch runs and the freshly
                // created XmlDocument is returned with no root element.
                return doc;
            }
            catch (Exception exception)
            {
                // A null input also ends here, since Split is called on it; the message text
                // includes the stack trace.
                return CreateErrorXmlDocument(exception.Message + " StackTrace: " + exception.StackTrace);
            }
        }

        private XmlDocument CreateErrorXmlDocument(string message)
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);

            // The document is new, so DocumentElement is null and InsertBefore with a null
            // reference node appends the declaration as the first child, ahead of the error
            // element added next.
            XmlElement root = doc.DocumentElement;
            doc.InsertBefore(xmldecl, root);

            XmlElement node = doc.CreateElement("error");
            XmlText text = doc.CreateTextNode(message);
            node.AppendChild(text);

            // The error element becomes the document's root, so callers can detect failure by a
            // root named "error".
            doc.AppendChild(node);

            return doc;
        }
    }
}
