/*
 * Converts between a bank's comma-separated, double-quoted text records and XML. ConvertStatusFile
 * reads an incoming status file into a QUAMEREN.Models.DBTS model and serializes that model into
 * an XmlDocument. Each Create…Transfer method instead turns one payment XmlNode into a single
 * outgoing record string. The status path keeps its model in the static dbts field:
 * ConvertStatusFile replaces it, CreateHeader appends one header entry to dbts.Lines, and
 * CreateLine hangs each line's data entry under the last entry of Lines, so CreateHeader has to
 * run first. The record builders overwrite their ref string with a quoted record code, then append
 * one field per position, reading child elements by name and writing empty fields for unused
 * positions so later fields keep their places; FormatDate, Left and TrimPostnrBy reshape dates,
 * names and postal codes for them.
 */
using System;
using System.Linq;
using System.Xml;

namespace DBTS01
{
    /// <summary>
    /// All members are static, so the class is used without instances. Only the status-file side
    /// keeps state, in one static field; the record builders depend only on their two arguments and
    /// keep nothing between calls.
    /// </summary>
    internal class Utility
    {
        /// <summary>
        /// Model filled by the current ConvertStatusFile call. It is replaced with a new instance
        /// at the start of each call, CreateHeader adds its header entry to Lines, and CreateLine
        /// reads that entry back. Because the field is static, every call in the process works on
        /// the same instance.
        /// </summary>
        private static QUAMEREN.Models.DBTS dbts;

        /// <summary>
        /// Convert a incoming DBTS status file into the right xml
        /// </summary>
        /// <param name="statusFile"></param>
        /// <param name="resultXml"></param>
        /// <returns></returns>
        internal static bool ConvertStatusFile(string statusFile, ref System.Xml.XmlDocument resultXml)
        {
            // A fresh model for every call, so entries from an earlier file never appear in this
            // file's XML.
            dbts = new QUAMEREN.Models.DBTS();
            // Splitting on both '\r' and '\n' with RemoveEmptyEntries handles CRLF, LF and blank
            // lines alike and leaves only non-empty lines; "A\r\n\r\nB" gives the two entries A
            // and B. A line holding only spaces is not empty and is kept.
            var lines = statusFile.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Input made only of line breaks gives zero entries, reaches the else branch and
            // throws rather than producing an empty document.
            if (lines != null && lines.Count() > 0)
            {
                // The first line is split on every comma with no regard for quotes, so a comma
                // inside a quoted value splits that value in two and moves the index of every
                // later field up by one.
                string[] str = lines[0].Split(',');
                // Quotes are stripped after the split, so a field written with surrounding quotes
                // compares by its bare text in the check below.
                RemoveUnwantedCharacters(ref str);

                // The first field of the first line identifies the file kind. The comparison
                // ignores case, so lower-case input passes too; any other value stops the
                // conversion before the header is built.
                if (!str[0].Equals("KOMMAMFB", StringComparison.OrdinalIgnoreCase))
                {
                    // The exception is a plain System.Exception, so a caller can tell this case
                    // from an empty file only by its message, not by its type.
                    throw new Exception("Wrong format detected");
                }

                // Has to run before the loop: CreateLine finds its parent with LastOrDefault on
                // dbts.Lines and throws when nothing has been added yet.
                CreateHeader(str);


                // Every line, the first one included, goes through CreateLine, so the first line
                // gives both the header entry and a data entry under it. Each line needs at least
                // ten comma-separated fields, or CreateLine throws IndexOutOfRangeException.
                foreach (var l in lines)
                {
                    CreateLine(l);
                }

                // The model is serialized to an XML string by the project's serializer, and
                // LoadXml replaces whatever resultXml held before. resultXml must already be an
                // instance, since LoadXml is called on it; a string that is not well-formed XML
                // makes LoadXml throw XmlException.
                resultXml.LoadXml(QUAMEREN.Common.Serializer.Serialize<QUAMEREN.Models.DBTS>(dbts));

                // Every failure path throws, so a false result never comes from this method.
                return true;
            }
            else
            {
                // Reached when the split yields no entries, for example an empty string or one
                // made only of carriage returns and line feeds.
                throw new Exception("File contains no entries");
            }
        }

        /// <summary>
        /// Create the header of the status file
        /// </summary>
        /// <param name="line"></param>
        private static void CreateHeader(string[] line)
        {
            // Builds the single header entry from the fields of the first line. The constructor
            // receives true here, while CreateLine builds its entries with false.
            var ent = new QUAMEREN.Models.BankExportData(true);

            ent.RecordType = QUAMEREN.Models.Enum.RecordType.Status;
            ent.RecordSubType = QUAMEREN.Models.Enum.RecordSubType.Header;

            // The message id prefers field index 3 and falls back to index 1 when index 3 is
            // empty. The line therefore needs at least four fields; with fewer, indexing throws
            // IndexOutOfRangeException before the fallback is reached.
            ent.MessageId = line[3]; //AFDN
            // IsNullOrEmpty matches a field that was only a pair of quotes, since it is the empty
            // string after quote removal. A field of spaces is not empty and is kept as the id.
            if (string.IsNullOrEmpty(ent.MessageId))
            {
                ent.MessageId = line[1]; //BTN
            }

            // Adding to Lines makes this the entry CreateLine finds with LastOrDefault, because
            // nothing else in this class adds to Lines.
            dbts.Lines.Add(ent);
        }

        /// <summary>
        /// Create lines
        /// </summary>
        /// <param name="line"></param>
        private static void CreateLine(string line)
        {
            // The parent is whichever entry was added to Lines last. Within ConvertStatusFile that
            // is always the header from CreateHeader, because data entries go into the header's
            // Entries list and never into Lines.
            var header = dbts.Lines.LastOrDefault();
            if (header == null)
            {
                // Only reachable if CreateLine runs before CreateHeader has added an entry to the
                // current model.
                throw new Exception("No header found");
            }

            // Same comma split and quote removal as the header line, so field positions count the
            // commas of the raw line.
            string[] dataLine = line.Split(',');
            RemoveUnwantedCharacters(ref dataLine);

            // Field positions read below are 8 for the status code, 1 for the message id, 2 for
            // the creation time, 4 for the own reference and 9 for an optional text. Index 9 is
            // the highest, so a line with fewer than ten fields throws IndexOutOfRangeException
            // before anything is attached to the header.
            var dataline = new QUAMEREN.Models.BankExportData(false);
            dataline.RecordType = QUAMEREN.Models.Enum.RecordType.Status;
            dataline.RecordSubType = QUAMEREN.Models.Enum.RecordSubType.Line;
            dataline.StatusCode = dataLine[8];
            dataline.MessageId = dataLine[1];
            // The creation time is parsed with the pattern yyyyMMddHHmm, twelve characters for
            // year, month, day, hour and minute, as required by the helper it is passed to.
            dataline.CreatedDate = QUAMEREN.CommonTools.ParseSpecificDateStringToInvariantCulture(dataLine[2], "yyyyMMddHHmm");
            dataline.OwnReference = dataLine[4];

            //Create bank texts
            if (!string.IsNullOrEmpty(dataLine[9]))
            {
                // A text entry is attached only when field 9 still holds something after quote
                // removal; an empty field leaves BankExportTexts without an entry for this line.
                var txt = new QUAMEREN.Models.BankExportDataText();
                txt.Type = QUAMEREN.Models.Enum.BankExportDataTextType.Message;
                txt.Text = dataLine[9];
                dataline.BankExportTexts.Add(txt);
            }

            // The new entry goes under the header, not into dbts.Lines, which keeps the header as
            // the last element of Lines for the next line.
            header.Entries.Add(dataline);
        }

        /// <summary>
        /// Remove " 
        /// </summary>
        /// <param name="lines"></param>
        private static void RemoveUnwantedCharacters(ref string[] lines)
        {
            // Rewrites each array element in place and drops every double quote wherever it
            // occurs, not only at the ends: a field written as "ab" becomes ab, and a quote in the
            // middle of a value is removed as well. Count() is the LINQ extension on the array and
            // equals its Length.
            for (int i = 0; i < lines.Count(); i++)
            {
                var temp = lines[i];
                temp = temp.Replace("\"", string.Empty);
                lines[i] = temp;
            }
        }

        /// <summary>
        /// Domestic account transfer CMBO
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateDomesticAccountTransfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds one CMBO record for an account transfer. strDE is a comma followed by a
            // double quote (code point 34) and str34 a lone double quote, so each append of strDE
            // + value + str34 adds one quoted field: value ABC adds ,"ABC". Values go in exactly
            // as read from InnerText, with no escaping of quotes or commas inside them.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            // Holds the Kanal value once it matched UKA, ULA or UUA, and stays empty for any other
            // Kanal; later sections test this variable instead of reading Kanal again.
            string strConverted = "";
            int intCount;

            // The record starts with the quoted code and no leading comma. This assignment
            // discards whatever the caller passed in strBetaling.
            strBetaling = str34 + "CMBO" + str34;
            // Sender account is registration number and account number joined with no separator,
            // so 1234 and 567890 give 1234567890 in one field. Every objNode[...] lookup without a
            // null check must find its child element, otherwise reading InnerText throws
            // NullReferenceException.
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;

            // The receiver field comes from the first non-empty identifier in a fixed order:
            // account number, CPRnr, Pnr, SEnr, MobilePaynr, and last Modtagernummer. A non-empty
            // Modtagerbankkontonr wins even when the other identifiers are also filled.
            if (objNode["Modtagerbankkontonr"].InnerText != "")
            {
                strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;
            }
            else
            {
                // CPRnr is read only when the account number is empty, but on that path the
                // element has to exist; its value follows the prefix NKC+.
                if (objNode["CPRnr"].InnerText != "")
                {
                    strBetaling = strBetaling + strDE + "NKC+" + objNode["CPRnr"].InnerText + str34;
                }
                else
                {
                    // With a Pnr the field joins Modtagernummer and Pnr as NKP+number/Pnr, so
                    // Modtagernummer 12 and Pnr 345 give NKP+12/345.
                    if (objNode["Pnr"].InnerText != "")
                    {
                        strBetaling = strBetaling + strDE + "NKP+" + objNode["Modtagernummer"].InnerText + "/" + objNode["Pnr"].InnerText + str34;
                    }
                    else
                    {
                        // For an SEnr the prefix depends on Modtagernummer: with one the field is
                        // NKR+number/SEnr, without one it is NKS+SEnr alone.
                        if (objNode["SEnr"].InnerText != "")
                        {
                            if (objNode["Modtagernummer"].InnerText != "")
                            {
                                strBetaling = strBetaling + strDE + "NKR+" + objNode["Modtagernummer"].InnerText + "/" + objNode["SEnr"].InnerText + str34;
                            }
                            else
                            {
                                strBetaling = strBetaling + strDE + "NKS+" + objNode["SEnr"].InnerText + str34;
                            }
                        }
                        else
                        {
                            // MobilePaynr is the only element in this chain checked for null, so a
                            // node without it falls through to NKV+ instead of throwing; a present
                            // but empty MobilePaynr does the same.
                            if (objNode["MobilePaynr"] != null && objNode["MobilePaynr"].InnerText != "")
                            {
                                strBetaling = strBetaling + strDE + "MPO+" + objNode["MobilePaynr"].InnerText + str34;
                            }
                            else
                            {
                                // Used when every identifier above is empty: NKV+ followed by
                                // Modtagernummer, which may itself be empty and then yields just
                                // NKV+.
                                strBetaling = strBetaling + strDE + "NKV+" + objNode["Modtagernummer"].InnerText + str34;
                            }
                        }
                    }
                }
            }

            // From here the fields follow in a fixed order: amount, payment date, currency code
            // and Kanal2, each copied as read except the date.
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            // FormatDate reorders an eight-character yyyyMMdd value into ddMMyyyy; a Betalingsdato
            // shorter than eight characters makes Substring throw ArgumentOutOfRangeException.
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kanal2"].InnerText + str34;



            // Kanal maps to a one-letter flag, UKA to N, ULA to S and UUA to U, and is kept in
            // strConverted. A Kanal outside these three writes no field at this position, so every
            // later field moves one place left, and strConverted stays empty.
            switch (objNode["Kanal"].InnerText)
            {
                case "UKA":
                    strConverted = "UKA";
                    strBetaling = strBetaling + strDE + "N" + str34;
                    break;
                case "ULA":
                    strConverted = "ULA";
                    strBetaling = strBetaling + strDE + "S" + str34;
                    break;
                case "UUA":
                    strConverted = "UUA";
                    strBetaling = strBetaling + strDE + "U" + str34;
                    break;
            }

            // Four empty fields, each adding a comma and two quotes, keep the following sender
            // advice at its position.
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;



            // Sender advice text, then six empty fields, then the sender reference.
            strBetaling = strBetaling + strDE + objNode["Afsenderadvis"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            // The receiver name is cut to at most 24 characters by Left; shorter names pass
            // unchanged.
            strBetaling = strBetaling + strDE + Left(objNode["Modtagernavn"].InnerText, 24) + str34;

            // Only ULA replaces the receiver reference with an empty field. Every other value of
            // strConverted, including the empty one from an unmatched Kanal, writes
            // Modtagerreference.
            if (strConverted != "ULA")
            {
                strBetaling = strBetaling + strDE + objNode["Modtagerreference"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            // UKA writes two empty fields where other cases write the sender customer number and
            // the document reference, so both branches add exactly two fields.
            if (strConverted != "UKA")
            {
                strBetaling = strBetaling + strDE + objNode["Afsenderkundenummer"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Dokumentreference"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
                strBetaling = strBetaling + strDE + str34;
            }

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            // Outside UKA the advice block is n Tekst children followed by 41 - n empty fields, so
            // 3 texts give 3 + 38. More than 41 texts are all written with no padding, which
            // lengthens the record. UKA skips the texts and writes 41 empty fields, so Advisering
            // is only read, and only has to exist, outside UKA.
            if (strConverted != "UKA")
            {
                //Tekst
                objNodelist = objNode["Advisering"].SelectNodes("Tekst");
                if (objNodelist.Count > 0)
                {
                    for (intCount = 0; intCount < objNodelist.Count; intCount++)
                    {
                        objNodeNew = objNodelist.Item(intCount);
                        strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                    }
                    if (objNodelist.Count < 41)
                    {
                        for (intCount = 0; intCount < 41 - objNodelist.Count; intCount++)
                        {
                            strBetaling = strBetaling + strDE + str34;

                        }
                    }
                }
                else
                {
                    // No Tekst children at all: the block is 41 empty fields, the same length as a
                    // block holding texts.
                    for (intCount = 0; intCount < 41; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 41; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            // Outside UKA the sender's four address lines and a combined postal code and city are
            // written; UKA writes five empty fields instead, so the block is five fields either
            // way.
            if (strConverted != "UKA")
            {
                strBetaling = strBetaling + strDE + objNode["Afsender1"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Afsender2"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Afsender3"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Afsender4"].InnerText + str34;
                // TrimPostnrBy joins postal code and city with one space and turns a
                // three-character postal code into four with a leading zero.
                strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Afsenderpostnr"].InnerText, objNode["Afsenderby"].InnerText) + str34;
            }
            else
            {
                for (intCount = 0; intCount < 5; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            // Eight empty fields, then two more, lead up to the technical reference and receipt
            // request that close the record.
            for (intCount = 0; intCount < 8; intCount++)
            {
                strBetaling = strBetaling + strDE + str34;

            }
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// Domestic paymentform transfer CMBO
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateDomesticPaymentformTransfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMBO record for a payment form. strDE opens each field with a comma and a
            // quote and str34 closes it, as in the other builders.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            // Starts a new record with CMBO as its first quoted field, overwriting the caller's
            // string.
            strBetaling = str34 + "CMBO" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            // The receiver position holds the literal IK directly followed by the creditor number,
            // so 12345678 gives IK12345678.
            strBetaling = strBetaling + strDE + "IK" + objNode["Kreditornummer"].InnerText + str34;

            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            // Kanal 01, 73 and 75 set the flag J; any other Kanal, 41 included, writes an empty
            // field, so this position is always filled.
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "73" || objNode["Kanal"].InnerText == "75")
            {
                strBetaling = strBetaling + strDE + "J" + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderadvis"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + Left(objNode["Modtagernavn"].InnerText, 24) + str34;
            strBetaling = strBetaling + strDE + str34;
            // The raw Kanal value is written as its own field, followed by the debtor
            // identification and two empty fields.
            strBetaling = strBetaling + strDE + objNode["Kanal"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Debitoridentifikation"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;


            //Tekst
            intCount = 0;
            // Kanal 01, 41, 73 and 75 carry advice texts: the Tekst children of Advisering, then
            // empty fields up to 41, so 5 texts give 5 + 36 fields. For any other Kanal the
            // Advisering element is not read at all.
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "41" || objNode["Kanal"].InnerText == "73" || objNode["Kanal"].InnerText == "75")
            {
                XmlNodeList objNodelist;
                objNodelist = objNode["Advisering"].SelectNodes("Tekst");
                if (objNodelist.Count > 0)
                {
                    for (intCount = 0; intCount < objNodelist.Count; intCount++)
                    {
                        XmlNode objNodeNew;
                        objNodeNew = objNodelist.Item(intCount);
                        strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                    }
                    if (objNodelist.Count < 41)
                    {
                        for (intCount = 0; intCount < 41 - objNodelist.Count; intCount++)
                        {
                            strBetaling = strBetaling + strDE + str34;

                        }
                    }
                }
                else
                {
                    for (intCount = 0; intCount < 41; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                // intCount was set to 0 just before the branch, so this path always writes 41
                // empty fields, the same length as the text block.
                if (intCount < 41)
                {
                    for (; intCount < 41; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }

            // The sender address block is written for Kanal 01, 41 and 73 but not for 75, which
            // gets texts above yet five empty fields here.
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "41" || objNode["Kanal"].InnerText == "73")
            {

                strBetaling = strBetaling + strDE + objNode["Afsender1"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Afsender2"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Afsender3"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Afsender4"].InnerText + str34;
                strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Afsenderpostnr"].InnerText, objNode["Afsenderby"].InnerText) + str34;
            }
            else
            {
                for (intCount = 0; intCount < 5; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            // Eight empty fields, two more, then the technical reference and receipt request end
            // the record, the same tail as CreateDomesticAccountTransfer.
            for (intCount = 0; intCount < 8; intCount++)
            {
                strBetaling = strBetaling + strDE + str34;

            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// Domestic erhvervsservice transfer CMBO
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateDomesticErhvervsserviceTransfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMBO record for this service type. As written it emits the same fields, in
            // the same order and with the same Kanal rules, as CreateDomesticPaymentformTransfer;
            // the two are separate copies, so a change to one layout does not reach the other.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMBO" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            // IK followed by the creditor number fills the receiver position, as in the payment
            // form record.
            strBetaling = strBetaling + strDE + "IK" + objNode["Kreditornummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            // Kanal 01, 73 and 75 give J, everything else an empty field.
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "73" || objNode["Kanal"].InnerText == "75")
            {
                strBetaling = strBetaling + strDE + "J" + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderadvis"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + Left(objNode["Modtagernavn"].InnerText, 24) + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kanal"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Debitoridentifikation"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;



            intCount = 0;
            // Texts for Kanal 01, 41, 73 and 75, padded to 41 fields. The else-if only runs for
            // other Kanal values, and since intCount is 0 there it writes 41 empty fields.
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "41" || objNode["Kanal"].InnerText == "73" || objNode["Kanal"].InnerText == "75")
            {
                XmlNodeList objNodelist;
                objNodelist = objNode["Advisering"].SelectNodes("Tekst");
                if (objNodelist.Count > 0)
                {
                    for (intCount = 0; intCount < objNodelist.Count; intCount++)
                    {
                        XmlNode objNodeNew;
                        objNodeNew = objNodelist.Item(intCount);
                        strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;
                    }
                    if (objNodelist.Count < 41)
                    {
                        for (intCount = 0; intCount < 41 - objNodelist.Count; intCount++)
                        {
                            strBetaling = strBetaling + strDE + str34;

                        }
                    }
                }
                else
                {
                    for (intCount = 0; intCount < 41; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else if (intCount < 41)
            {
                for (; intCount < 41; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            // Sender address only for Kanal 01, 41 and 73; other values get five empty fields.
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "41" || objNode["Kanal"].InnerText == "73")
            {
                strBetaling = strBetaling + strDE + objNode["Afsender1"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Afsender2"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Afsender3"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Afsender4"].InnerText + str34;
                strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Afsenderpostnr"].InnerText, objNode["Afsenderby"].InnerText) + str34;
            }
            else
            {
                for (intCount = 0; intCount < 5; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            for (intCount = 0; intCount < 8; intCount++)
            {
                strBetaling = strBetaling + strDE + str34;

            }
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// Domestic giro transfer CMBO
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateDomesticGiroTransfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMBO record for a giro payment. The second field holds GIRO followed by the
            // sender account number without registration number, and the third holds the
            // receiver's registration and account numbers joined.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMBO" + str34;
            // GIRO plus Afsenderbankkontonr, so 1234567 gives GIRO1234567; Afsenderbankregnr is
            // not read for this record.
            strBetaling = strBetaling + strDE + "GIRO" + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + str34;

            // Only the exact value ALM gives A; any other Kanal, empty included, gives S, so this
            // position is always written.
            if (objNode["Kanal"].InnerText == "ALM")
            {
                strBetaling = strBetaling + strDE + "A" + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + "S" + str34;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderadvis"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            // Receiver name capped at 24 characters, then five empty fields.
            strBetaling = strBetaling + strDE + Left(objNode["Modtagernavn"].InnerText, 24) + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            // Counts the texts written so the padding below knows where to continue; it stays 0
            // when no texts are written, and then all 41 fields are padding.
            intCount = 0;
            // Advice texts are written only when Kanal2 is empty. With any Kanal2 value the
            // Advisering element is not read and the block is 41 empty fields.
            if (objNode["Kanal2"].InnerText == "")
            {

                XmlNodeList objNodelist;
                objNodelist = objNode["Advisering"].SelectNodes("Tekst");
                if (objNodelist.Count > 0)
                {
                    // The do-while is entered only after the Count check, so Item is never asked
                    // for index 0 of an empty list; on exit intCount equals the number of texts.
                    do
                    {
                        XmlNode objNodeNew;
                        objNodeNew = objNodelist.Item(intCount);
                        strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                        intCount += 1;
                    }
                    while (intCount < objNodelist.Count);
                }
            }

            // Pads from the text count up to 41; 41 or more texts get no padding and all of them
            // stay in the record.
            if (intCount < 41)
            {
                for (; intCount < 41; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            // Thirteen empty fields, as many as the five sender-address fields plus eight empties
            // that the account transfer writes at this point.
            for (intCount = 0; intCount < 13; intCount++)
            {
                strBetaling = strBetaling + strDE + str34;

            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// Domestic check transfer CMBO
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateDomesticCheckTransfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMBO record for a cheque: the literal CHECK fills the receiver account
            // position, and the receiver's name and postal address are written out.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMBO" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + "CHECK" + str34;
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            // Kanal UUA gives J, every other value N; the same Kanal test later decides whether
            // advice texts are included.
            if (objNode["Kanal"].InnerText == "UUA")
            {
                strBetaling = strBetaling + strDE + "J" + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + "N" + str34;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderadvis"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            // The full receiver name goes here uncut; the position after the sender reference gets
            // the name cut to 24 characters.
            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;


            // The address always takes two fields: without a second address line it is postal code
            // with city then an empty field, with one it is the second line then postal code with
            // city.
            if (objNode["Modtageradresse2"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
                strBetaling = strBetaling + strDE + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modtageradresse2"].InnerText + str34;
                strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
            }

            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + Left(objNode["Modtagernavn"].InnerText, 24) + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            // Counts written texts; it stays 0 when Kanal is not UUA, so the padding below then
            // writes all 41 fields.
            intCount = 0;
            // Only UUA includes the Advisering texts; other Kanal values do not read Advisering.
            if (objNode["Kanal"].InnerText == "UUA")
            {
                XmlNodeList objNodelist;
                objNodelist = objNode["Advisering"].SelectNodes("Tekst");
                if (objNodelist.Count > 0)
                {
                    do
                    {
                        XmlNode objNodeNew;
                        objNodeNew = objNodelist.Item(intCount);
                        strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                        intCount += 1;
                    }
                    while (intCount < objNodelist.Count);
                }
            }

            // Pads to 41 fields: 10 texts are followed by 31 empties, and 41 or more texts get
            // none.
            if (intCount < 41)
            {
                for (; intCount < 41; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }
            // Thirteen empty fields, then two more before the technical reference and receipt
            // request.
            for (intCount = 0; intCount < 13; intCount++)
            {
                strBetaling = strBetaling + strDE + str34;

            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// Foreign account transfer CMUO
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMUO record from the node: sender and receiver accounts, a currency,
            // amount, currency triple, the payment date, a digit mapped from Kanal, the receiver's
            // and receiving bank's names and addresses, the cost code, four advice fields, bank
            // messages and further fields read by name.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMUO" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;
            // The currency fields around the amount depend on Modvaerdivalutakode. Empty:
            // Valutakode, amount, then an empty field, e.g. USD, 100, "". Filled with EUR: EUR,
            // amount, Valutakode, e.g. EUR, 100, USD. The third field reads Modvaerdivalutakode
            // only when it is empty, so in that branch it always comes out empty.
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }

            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;

            // ALO, TE, EXP, EUR and KON map to 1 through 5; any other Kanal writes nothing here,
            // and every later field moves one place left.
            switch (objNode["Kanal"].InnerText)
            {
                case "ALO":
                    strBetaling = strBetaling + strDE + "1" + str34;
                    break;
                case "TE":
                    strBetaling = strBetaling + strDE + "2" + str34;
                    break;
                case "EXP":
                    strBetaling = strBetaling + strDE + "3" + str34;
                    break;
                case "EUR":
                    strBetaling = strBetaling + strDE + "4" + str34;
                    break;
                case "KON":
                    strBetaling = strBetaling + strDE + "5" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse2"].InnerText + str34;
            // TrimPostnrBy joins postal code and city into one field, for the receiver here and
            // for the receiving bank three fields later.
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankadresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankland"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;


            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;

            // Advice texts are padded to exactly four fields: 2 texts give 2 + 2, none gives four
            // empty fields, and more than four are all written without padding.
            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                }
                if (objNodelist.Count < 4)
                {
                    for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            // Three bank message fields, then category code, the Indforsel value, the exchange
            // agreement number and the sender number.
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse3"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kategorikode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Indforsel"].InnerText + str34;
            // Kursaftalenummer is written twice, filling two consecutive positions with the same
            // value.
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendernummer"].InnerText + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse3"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse4"].InnerText + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kurstype"].InnerText + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            // Receiving bank identifiers close the record: SWIFT, bank code, bank number and
            // country code, one empty field, the receiver's home-country code, then the technical
            // reference and receipt request.
            strBetaling = strBetaling + strDE + objNode["Modtagerbankswift"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankkode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanklandekode"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + objNode["Modtagerhjemlandskode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// Foreign check transfer CMUO
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateForeignCheckTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMUO record for a cheque. CHECK fills the receiver account position, the
            // currency triple follows the same rule as the account variant, and Kanal DFA, DFF or
            // DFM decides which address and advice fields are filled.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMUO" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + "CHECK" + str34;

            // Modvaerdivalutakode empty: Valutakode, amount, empty field; otherwise
            // Modvaerdivalutakode, amount, Valutakode.
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }

            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;

            // Only DFM writes postal code with city and the receiver country; every other Kanal
            // writes two empty fields so the positions stay aligned.
            if (objNode["Kanal"].InnerText == "DFM")
            {
                strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
                strBetaling = strBetaling + strDE + objNode["Modtagerland"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
                strBetaling = strBetaling + strDE + str34;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;

            // Advice texts, padded to four fields, are also written only for DFM; for other Kanal
            // values the Advisering element is not read.
            if (objNode["Kanal"].InnerText == "DFM")
            {
                objNodelist = objNode["Advisering"].SelectNodes("Tekst");

                if (objNodelist.Count > 0)
                {
                    for (intCount = 0; intCount < objNodelist.Count; intCount++)
                    {
                        objNodeNew = objNodelist.Item(intCount);
                        strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                    }
                    if (objNodelist.Count < 4)
                    {
                        for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                        {
                            strBetaling = strBetaling + strDE + str34;

                        }
                    }
                }
                else
                {
                    for (intCount = 0; intCount < 4; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kategorikode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Indforsel"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendernummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerlandekode"].InnerText + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse3"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse4"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            // Betalingsmetode MTC sets the flag X; any other method writes an empty field.
            if (objNode["Betalingsmetode"].InnerText == "MTC")
            {
                strBetaling = strBetaling + strDE + "X" + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            // DFA, DFF and DFM map to 1, 2 and 3; another Kanal writes no field and moves later
            // fields left.
            switch (objNode["Kanal"].InnerText)
            {
                case "DFA":
                    strBetaling = strBetaling + strDE + "1" + str34;
                    break;
                case "DFF":
                    strBetaling = strBetaling + strDE + "2" + str34;
                    break;
                case "DFM":
                    strBetaling = strBetaling + strDE + "3" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kurstype"].InnerText + str34;

            // For DFF the sender's registration number is written again on its own; other Kanal
            // values leave the field empty.
            if (objNode["Kanal"].InnerText == "DFF")
            {
                strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendertekst1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendertekst2"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerhjemlandskode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// NO Local Foreign Currency CMNI
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateNoLocalForeignTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMNI record. Betalingsmetode NLK selects the account form with the receiver
            // account and flag F; any other method leaves the account field empty and writes flag
            // K.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMNI" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;

            // NLK writes receiver registration and account joined; any other method writes an
            // empty field, so the position is always filled.
            if (objNode["Betalingsmetode"].InnerText == "NLK")
            {
                strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;

            // The same Betalingsmetode test gives F for NLK and K for everything else.
            if (objNode["Betalingsmetode"].InnerText == "NLK")
            {
                strBetaling = strBetaling + strDE + "F" + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + "K" + str34;
            }

            // NKU and NUU both map to U, NKM to M and NKR to R; another Kanal writes no field.
            switch (objNode["Kanal"].InnerText)
            {
                case "NKU":
                    strBetaling = strBetaling + strDE + "U" + str34;
                    break;
                case "NKM":
                    strBetaling = strBetaling + strDE + "M" + str34;
                    break;
                case "NKR":
                    strBetaling = strBetaling + strDE + "R" + str34;
                    break;
                case "NUU":
                    strBetaling = strBetaling + strDE + "U" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderadvis"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendertekst1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendertekst2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;

            // Postal code and city go into two separate fields here, copied as read, without the
            // zero padding TrimPostnrBy would add.
            strBetaling = strBetaling + strDE + objNode["Modtagerpostnr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerby"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;

            // NLK leaves this field empty; other methods get the receiver name cut to 24
            // characters.
            if (objNode["Betalingsmetode"].InnerText == "NLK")
            {
                strBetaling = strBetaling + strDE + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + Left(objNode["Modtagernavn"].InnerText, 24) + str34;
            }

            strBetaling = strBetaling + strDE + objNode["Modtagerreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Debitoridentifikation"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;

            // Advice texts are padded to twelve fields in this record: 5 texts give 5 + 7, none
            // gives twelve empty fields.
            objNodelist = objNode["Advisering"].SelectNodes("Tekst");

            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                }

                if (objNodelist.Count < 12)
                {
                    for (intCount = 0; intCount < 12 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 12; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            // Category code, receiver country code, two supplementary fields, receiver number and
            // sender number follow the texts in this order.
            strBetaling = strBetaling + strDE + objNode["Kategorikode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerlandekode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagernummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendernummer"].InnerText + str34;

            // Twenty-nine empty fields separate the sender number from the technical reference and
            // receipt request at the end.
            for (intCount = 0; intCount < 29; intCount++)
            {
                strBetaling = strBetaling + strDE + str34;

            }

            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// NO Foreign account transfer CMUONO
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateNoForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMUONO account record. The head follows CreateForeignAccountTranfer, except
            // that the receiver country comes after postal code and city where that record has a
            // second address line before them, and the category code moves near the end.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMUONO" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;

            // With no Modvaerdivalutakode the triple is Valutakode, amount, empty field; with one
            // it is Modvaerdivalutakode, amount, Valutakode.
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }


            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;

            // ALO, TE, EXP, EUR and KON map to 1 to 5; unmatched values add no field.
            switch (objNode["Kanal"].InnerText)
            {
                case "ALO":
                    strBetaling = strBetaling + strDE + "1" + str34;
                    break;
                case "TE":
                    strBetaling = strBetaling + strDE + "2" + str34;
                    break;
                case "EXP":
                    strBetaling = strBetaling + strDE + "3" + str34;
                    break;
                case "EUR":
                    strBetaling = strBetaling + strDE + "4" + str34;
                    break;
                case "KON":
                    strBetaling = strBetaling + strDE + "5" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerland"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankadresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankland"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;

            // Four advice fields: texts first, then empty fields up to four.
            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                }
                if (objNodelist.Count < 4)
                {
                    for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }


            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse3"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            // The exchange agreement number fills two consecutive fields.
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendernummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            // Receiver name cut to 24 characters, right after the sender reference.
            strBetaling = strBetaling + strDE + Left(objNode["Modtagernavn"].InnerText, 24) + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kurstype"].InnerText + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + objNode["Modtagerbankswift"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankkode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanklandekode"].InnerText + str34;
            // Category code comes after the receiving bank's identifiers here, just before the
            // home-country code.
            strBetaling = strBetaling + strDE + objNode["Kategorikode"].InnerText + str34;

            strBetaling = strBetaling + strDE + objNode["Modtagerhjemlandskode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// No foreign check transfer CMUONO
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateNoForeignCheckTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMUONO record for a cheque: CHECK in the receiver account position,
            // receiver name, address, postal code with city and country, four advice fields, and
            // flags taken from Betalingsmetode and Kanal.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMUONO" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;

            strBetaling = strBetaling + strDE + "CHECK" + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }



            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerland"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;

            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                }
                if (objNodelist.Count < 4)
                {
                    for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse3"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendernummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerlandekode"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Suppanmeldelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + Left(objNode["Modtagernavn"].InnerText, 24) + str34;
            strBetaling = strBetaling + strDE + str34;

            // Betalingsmetode NTC gives X, otherwise an empty field.
            if (objNode["Betalingsmetode"].InnerText == "NTC")
            {
                strBetaling = strBetaling + strDE + "X" + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            // This test always writes a field: DFA gives 1 and every other Kanal, including an
            // empty one, gives 3.
            if (objNode["Kanal"].InnerText == "DFA")
            {
                strBetaling = strBetaling + strDE + "1" + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + "3" + str34;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kurstype"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            // Cost code placed after Kurstype and one empty field.
            strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kategorikode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerhjemlandskode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// SE Local foreign CMSI
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateSeLocalForeignTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMSI record. Betalingsmetode decides both the receiver field and a
            // one-letter type, Kanal adds another letter, and up to 30 advice texts precede the
            // technical reference and receipt request.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMSI" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;

            // SLK writes registration and account joined, SLU an empty field, SLG and SLP the
            // creditor number; any other method writes nothing and moves later fields left.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "SLK":
                    strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;
                    break;
                case "SLU":
                    strBetaling = strBetaling + strDE + str34;
                    break;
                case "SLG":
                    strBetaling = strBetaling + strDE + objNode["Kreditornummer"].InnerText + str34;
                    break;
                case "SLP":
                    strBetaling = strBetaling + strDE + objNode["Kreditornummer"].InnerText + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;

            // The same method value maps to K, U, G or P.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "SLK":
                    strBetaling = strBetaling + strDE + "K" + str34;
                    break;
                case "SLU":
                    strBetaling = strBetaling + strDE + "U" + str34;
                    break;
                case "SLG":
                    strBetaling = strBetaling + strDE + "G" + str34;
                    break;
                case "SLP":
                    strBetaling = strBetaling + strDE + "P" + str34;
                    break;
            }

            // SKM writes an empty field; SKU, SUU and SGU give U, SGM gives M and SGR R; an
            // unknown Kanal writes no field.
            switch (objNode["Kanal"].InnerText)
            {
                case "SKM":
                    strBetaling = strBetaling + strDE + str34;
                    break;
                case "SKU":
                    strBetaling = strBetaling + strDE + "U" + str34;
                    break;
                case "SUU":
                    strBetaling = strBetaling + strDE + "U" + str34;
                    break;
                case "SGM":
                    strBetaling = strBetaling + strDE + "M" + str34;
                    break;
                case "SGU":
                    strBetaling = strBetaling + strDE + "U" + str34;
                    break;
                case "SGR":
                    strBetaling = strBetaling + strDE + "R" + str34;
                    break;
            }


            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderadvis"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendertekst1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendertekst2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerpostnr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerby"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Debitoridentifikation"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;

            objNodelist = objNode["Advisering"].SelectNodes("Tekst");

            // Set before the Count check so that, with no texts, the padding loop starts at 0 and
            // writes all 30 fields.
            intCount = 0;
            if (objNodelist.Count > 0)
            {
                do
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                    intCount += 1;
                }
                while (intCount < objNodelist.Count);
            }

            // Pads to 30 fields: 12 texts get 18 empties; 30 or more texts get no padding.
            if (intCount < 30)
            {
                for (; intCount < 30; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// SE foreign account transfer CMUOSE
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateSeForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMUOSE account record. Apart from the record code it writes the same
            // sequence as CreateNoForeignAccountTranfer, except that the positions where that
            // builder writes Suppanmeldelse1 and Suppanmeldelse2 are empty here.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMUOSE" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;

            // With no Modvaerdivalutakode the triple is Valutakode, amount, empty field; otherwise
            // Modvaerdivalutakode, amount, Valutakode.
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }

            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;

            // ALO, TE, EXP, EUR and KON map to 1 to 5; other values write nothing.
            switch (objNode["Kanal"].InnerText)
            {
                case "ALO":
                    strBetaling = strBetaling + strDE + "1" + str34;
                    break;
                case "TE":
                    strBetaling = strBetaling + strDE + "2" + str34;
                    break;
                case "EXP":
                    strBetaling = strBetaling + strDE + "3" + str34;
                    break;
                case "EUR":
                    strBetaling = strBetaling + strDE + "4" + str34;
                    break;
                case "KON":
                    strBetaling = strBetaling + strDE + "5" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerland"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankadresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankland"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;

            // Four advice fields, texts first and then empty fields.
            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                }
                if (objNodelist.Count < 4)
                {
                    for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse3"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendernummer"].InnerText + str34;
            // Nine empty fields lead up to the sender reference.
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + Left(objNode["Modtagernavn"].InnerText, 24) + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kurstype"].InnerText + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankswift"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankkode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanklandekode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kategorikode"].InnerText + str34;

            strBetaling = strBetaling + strDE + objNode["Modtagerhjemlandskode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// SE foreign check transfer CMUOSE
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateSeForeignCheckTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMUOSE cheque record. Compared with CreateNoForeignCheckTranfer it leaves
            // the Suppanmeldelse positions empty, takes its flag from STC or S23, and writes a
            // Kanal digit only for DFA or DFM.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMUOSE" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;

            strBetaling = strBetaling + strDE + "CHECK" + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }

            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerland"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;

            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                }
                if (objNodelist.Count < 4)
                {
                    for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse3"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendernummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerlandekode"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + Left(objNode["Modtagernavn"].InnerText, 24) + str34;

            strBetaling = strBetaling + strDE + str34;

            // STC gives X and S23 an empty field; any other method writes no field, so the rest of
            // the record moves left.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "STC":
                    strBetaling = strBetaling + strDE + "X" + str34;
                    break;
                case "S23":
                    strBetaling = strBetaling + strDE + str34;
                    break;
            }

            // DFA gives 1 and DFM 3; other Kanal values, DFF included, write nothing here.
            switch (objNode["Kanal"].InnerText)
            {
                case "DFA":
                    strBetaling = strBetaling + strDE + "1" + str34;
                    break;
                case "DFM":
                    strBetaling = strBetaling + strDE + "3" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kurstype"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kategorikode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerhjemlandskode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// DE Local foreign transfer CMDE
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateDeLocalForeignTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMDE record. The sender account is the IBAN when one is given, the receiver
            // account is empty for method DEC, the method is also written as a letter, and up to
            // four advice texts precede the closing references.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMDE" + str34;

            // Afsenderbankiban may be absent; a missing or empty element falls back to
            // registration and account number joined.
            if (objNode["Afsenderbankiban"] != null && objNode["Afsenderbankiban"].InnerText != "")
            {
                strBetaling = strBetaling + strDE + objNode["Afsenderbankiban"].InnerText + str34;

            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            }

            // DEC writes an empty receiver account; every other method, unknown ones included,
            // writes registration and account joined.
            if (objNode["Betalingsmetode"].InnerText == "DEC")
            {
                strBetaling = strBetaling + strDE + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;
            }

            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;

            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "DEO":
                    strBetaling = strBetaling + strDE + "N" + str34;
                    break;
                case "DEE":
                    strBetaling = strBetaling + strDE + "E" + str34;
                    break;
                case "DEI":
                    strBetaling = strBetaling + strDE + "I" + str34;
                    break;
                case "DEC":
                    strBetaling = strBetaling + strDE + "C" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + objNode["Modtagerbankswift"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;

            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerland"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;

            // Texts are written in a do-while after the Count check; intCount then equals the text
            // count and the padding below fills up to four, so 1 text gets 3 empties.
            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            intCount = 0;
            if (objNodelist.Count > 0)
            {
                do
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                    intCount += 1;
                }
                while (intCount < objNodelist.Count);
            }

            // With four or more texts no padding is written and every text stays in the record.
            if (intCount < 4)
            {
                for (; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// Great britain local foreign transfer CMGB
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateGbLocalForeignTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMGB record with a literal 1.0 as its second field and a shorter layout
            // than the other builders, ending with the company name, the two references and one
            // trailing empty field. The receiver account is Modtagerbanknummer joined with the
            // account number.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);

            strBetaling = str34 + "CMGB" + str34;
            strBetaling = strBetaling + strDE + "1.0" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknummer"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;

            // ULB, ULC and ULF map to B, C and F; any other method writes nothing at this
            // position.
            string strTmp = objNode["Betalingsmetode"].InnerText;

            switch (strTmp)
            {
                case "ULB":
                    strBetaling = strBetaling + strDE + "B" + str34;
                    break;
                case "ULC":
                    strBetaling = strBetaling + strDE + "C" + str34;
                    break;
                case "ULF":
                    strBetaling = strBetaling + strDE + "F" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;

            // The receiver reference goes into one of two adjacent fields: the first for any
            // method but ULC, the second for ULC; the other field is empty, so both cases add two
            // fields.
            if (objNode["Betalingsmetode"].InnerText != "ULC")
            {
                strBetaling = strBetaling + strDE + objNode["Modtagerreference"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            if (objNode["Betalingsmetode"].InnerText != "ULC")
            {
                strBetaling = strBetaling + strDE + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modtagerreference"].InnerText + str34;
            }

            // The loop runs for j = 14, 15 and 16, three empty fields; j is only a counter.
            for (int j = 14; j <= 16; j++)
            {
                strBetaling = strBetaling + strDE + str34;
            }

            strBetaling = strBetaling + strDE + objNode["Firmanavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
            // A last empty field after the receipt request; no other record in this class ends
            // with one.
            strBetaling = strBetaling + strDE + str34;
        }

        /// <summary>
        /// Sub local account transfer CMFI
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateSuLocalForeignTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMFI record. Kanal gives a one-letter code and also decides the block
            // before the closing references: FKS writes customer number, document reference and
            // document date plus nine empties, FKM writes advice texts padded to twelve, and FKR
            // writes nothing there.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMFI" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            // Kanal2 is copied as read, ahead of the letter derived from Kanal.
            strBetaling = strBetaling + strDE + objNode["Kanal2"].InnerText + str34;

            // FKS gives S, FKM U and FKR R; another Kanal writes no field.
            switch (objNode["Kanal"].InnerText)
            {
                case "FKS":
                    strBetaling = strBetaling + strDE + "S" + str34;
                    break;
                case "FKM":
                    strBetaling = strBetaling + strDE + "U" + str34;
                    break;
                case "FKR":
                    strBetaling = strBetaling + strDE + "R" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderadvis"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendertekst1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendertekst2"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Debitoridentifikation"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;

            switch (objNode["Kanal"].InnerText)
            {
                case "FKS":
                    strBetaling = strBetaling + strDE + objNode["Afsenderkundenummer"].InnerText + str34;
                    strBetaling = strBetaling + strDE + objNode["Dokumentreference"].InnerText + str34;
                    // Dokumentdato goes through FormatDate like the payment date, so it needs at
                    // least eight characters in yyyyMMdd order.
                    strBetaling = strBetaling + strDE + FormatDate(objNode["Dokumentdato"].InnerText) + str34;
                    // The three fields above plus nine empties make the FKS block twelve fields,
                    // the same as the FKM text block.
                    for (intCount = 0; intCount < 9; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                    break;
                case "FKM":
                    objNodelist = objNode["Advisering"].SelectNodes("Tekst");
                    intCount = 0;
                    if (objNodelist.Count > 0)
                    {
                        do
                        {
                            objNodeNew = objNodelist.Item(intCount);
                            strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                            intCount += 1;
                        }
                        while (intCount < objNodelist.Count);
                    }
                    // Pads to twelve: 4 texts get 8 empties; twelve or more get none.
                    if (intCount < 12)
                    {
                        for (; intCount < 12; intCount++)
                        {
                            strBetaling = strBetaling + strDE + str34;

                        }
                    }
                    break;
            }
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// Sub foreign account transfer CMUOFI
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateSuForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMUOFI account record with the usual head (accounts, currency triple,
            // amount, date, Kanal digit, receiver and bank addresses, cost code, four advice
            // fields) but without category code, Indforsel, sender number or home-country fields.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMUOFI" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;
            // Currency triple: Valutakode, amount, empty field when Modvaerdivalutakode is empty;
            // otherwise Modvaerdivalutakode, amount, Valutakode.
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }


            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;

            // ALO, TE, EXP, EUR and KON map to 1 to 5; other values write nothing.
            switch (objNode["Kanal"].InnerText)
            {
                case "ALO":
                    strBetaling = strBetaling + strDE + "1" + str34;
                    break;
                case "TE":
                    strBetaling = strBetaling + strDE + "2" + str34;
                    break;
                case "EXP":
                    strBetaling = strBetaling + strDE + "3" + str34;
                    break;
                case "EUR":
                    strBetaling = strBetaling + strDE + "4" + str34;
                    break;
                case "KON":
                    strBetaling = strBetaling + strDE + "5" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerland"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankadresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankland"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;

            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                }
                if (objNodelist.Count < 4)
                {
                    for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse3"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            // Ten empty fields lead up to the sender reference in this record.
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kurstype"].InnerText + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankswift"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankkode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanklandekode"].InnerText + str34;

            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// Sub foreign check transfer CMUOFI
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateSuForeignCheckTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMUOFI cheque record: CHECK in the receiver account position, receiver
            // address and country, four advice fields, then category code, Indforsel, two copies
            // of the exchange agreement number, sender number and receiver country code.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMUOFI" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;

            strBetaling = strBetaling + strDE + "CHECK" + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }

            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerland"].InnerText + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;

            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                }
                if (objNodelist.Count < 4)
                {
                    for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse3"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kategorikode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Indforsel"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsendernummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerlandekode"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            // FTC gives X and F23 an empty field; other methods write nothing.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "FTC":
                    strBetaling = strBetaling + strDE + "X" + str34;
                    break;
                case "F23":
                    strBetaling = strBetaling + strDE + str34;
                    break;
            }

            // DFA gives 1 and DFM 3; other Kanal values write nothing.
            switch (objNode["Kanal"].InnerText)
            {
                case "DFA":
                    strBetaling = strBetaling + strDE + "1" + str34;
                    break;
                case "DFM":
                    strBetaling = strBetaling + strDE + "3" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Kurstype"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// DE foreign account transfer CMUODE
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateDeForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMUODE account record. After the four advice fields come seventeen empty
            // fields, the sender reference, eleven more empties, and the receiving bank's SWIFT,
            // code and number.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMUODE" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }


            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;

            // Only ALO, EXP and KON are mapped, to 1, 3 and 5; TE and EUR, mapped by the other
            // account builders, write nothing here.
            switch (objNode["Kanal"].InnerText)
            {
                case "ALO":
                    strBetaling = strBetaling + strDE + "1" + str34;
                    break;
                case "EXP":
                    strBetaling = strBetaling + strDE + "3" + str34;
                    break;
                case "KON":
                    strBetaling = strBetaling + strDE + "5" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerland"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankadresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankland"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;

            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                }
                if (objNodelist.Count < 4)
                {
                    for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + objNode["Modtagerbankswift"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankkode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;

            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// Great britain foreign account transfer CMUOGB
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateGbForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMUOGB record whose layout depends mostly on whether Kanal is UUK. UUK
            // writes receiver and bank details as separate fields and fills the bank identifiers;
            // other Kanal values put name and address into two combined fields and leave those
            // identifiers empty.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMUOGB" + str34;
            strBetaling = strBetaling + strDE + "1.0" + str34;

            // IBANs take precedence on both sides; a missing or empty IBAN element falls back to
            // registration and account number joined. The receiver element is named
            // ModtagerbankIBAN, capitalised unlike Afsenderbankiban, and element lookups are
            // case-sensitive.
            if (objNode["Afsenderbankiban"] != null && objNode["Afsenderbankiban"].InnerText != "")
            {
                strBetaling = strBetaling + strDE + objNode["Afsenderbankiban"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            }

            if (objNode["ModtagerbankIBAN"] != null && objNode["ModtagerbankIBAN"].InnerText != "")
            {
                strBetaling = strBetaling + strDE + objNode["ModtagerbankIBAN"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;
            }

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;

            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strDE + objNode["Modvaerdivalutakode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            }

            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;

            // An empty Kanal counts as ALO and gives 1; EXP gives 2, UTC and U23 give 3, KON gives
            // 4. UUK has no case here, so for UUK no field is written at this position.
            switch (objNode["Kanal"].InnerText)
            {
                case "ALO":
                case "":
                    strBetaling = strBetaling + strDE + "1" + str34;
                    break;
                case "EXP":
                    strBetaling = strBetaling + strDE + "2" + str34;
                    break;
                case "UTC":
                case "U23":
                    strBetaling = strBetaling + strDE + "3" + str34;
                    break;
                case "KON":
                    strBetaling = strBetaling + strDE + "4" + str34;
                    break;
            }

            // With at most four texts both branches add thirteen fields: UUK writes nine detail
            // fields and four advice fields, the others two combined fields and eleven empties.
            if (objNode["Kanal"].InnerText == "UUK")
            {
                strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
                strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
                strBetaling = strBetaling + strDE + objNode["Modtagerland"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Modtagerbanknavn"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Modtagerbankadresse"].InnerText + str34;
                strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + str34;
                strBetaling = strBetaling + strDE + objNode["Modtagerbankland"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;

                XmlNodeList objNodelist;
                XmlNode objNodeNew;
                intCount = 0;

                objNodelist = objNode["Advisering"].SelectNodes("Tekst");
                if (objNodelist.Count > 0)
                {
                    for (intCount = 0; intCount < objNodelist.Count; intCount++)
                    {
                        objNodeNew = objNodelist.Item(intCount);
                        strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                    }
                    if (objNodelist.Count < 4)
                    {
                        for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                        {
                            strBetaling = strBetaling + strDE + str34;

                        }
                    }
                }
                else
                {
                    for (intCount = 0; intCount < 4; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                // Name N and address A become one field "N, A"; postal code P, city C and country
                // L become "P C, L". City and country are read with ?., so a missing element gives
                // empty text, but name, address and postal code must exist.
                strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + ", " + objNode["Modtageradresse"].InnerText + str34;
                strBetaling = strBetaling + strDE + objNode["Modtagerpostnr"].InnerText + " " + objNode["Modtagerby"]?.InnerText + ", " + objNode["Modtagerland"]?.InnerText + str34;

                // k runs from 12 to 22 inclusive, eleven empty fields.
                for (int k = 12; k <= 22; k++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse3"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kursaftalenummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;

            // Kanal UTC sets X; U23, which gives the same digit above, gets an empty field here.
            if (objNode["Kanal"].InnerText == "UTC")
            {
                strBetaling = strBetaling + strDE + "X" + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            // For every Kanal but UUK, Kanal2 DMA gives 1 and anything else 2; UUK writes an empty
            // field.
            if (objNode["Kanal"].InnerText != "UUK")
            {
                if (objNode["Kanal2"].InnerText == "DMA")
                {
                    strBetaling = strBetaling + strDE + "1" + str34;
                }
                else
                {
                    strBetaling = strBetaling + strDE + "2" + str34;
                }
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }


            // Kurstype is written here for every Kanal and read with ?., so a missing element
            // gives an empty field. For non-UUK Kanal the next field repeats it, read without ?.,
            // so there the element must exist.
            strBetaling = strBetaling + strDE + objNode["Kurstype"]?.InnerText + str34;

            if (objNode["Kanal"].InnerText != "UUK")
            {
                strBetaling = strBetaling + strDE + objNode["Kurstype"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            if (objNode["Kanal"].InnerText == "UUK")
            {
                strBetaling = strBetaling + strDE + objNode["Modtagerbankswift"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            // Bank code and bank number are written only for UUK with a non-empty
            // Modtagerbanknummer; otherwise both fields are empty.
            if (objNode["Kanal"].InnerText == "UUK" && objNode["Modtagerbanknummer"].InnerText != "")
            {
                strBetaling = strBetaling + strDE + objNode["Modtagerbankkode"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }

            if (objNode["Kanal"].InnerText == "UUK" && objNode["Modtagerbanknummer"].InnerText != "")
            {
                strBetaling = strBetaling + strDE + objNode["Modtagerbanknummer"].InnerText + str34;
            }
            else
            {
                strBetaling = strBetaling + strDE + str34;
            }


            // This bank code field is written for every Kanal, independent of the two conditional
            // fields above.
            strBetaling = strBetaling + strDE + objNode["Modtagerbankkode"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;

            // The technical reference is cut to 24 characters in this record; no other builder
            // here shortens it.
            strBetaling = strBetaling + strDE + Left(objNode["TekniskReference"].InnerText, 24) + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// US Local-transfer CMUS
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateUSLocalAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMUS record: receiver account number alone, the raw Kanal, a letter from
            // Omkostningskode1, receiver and bank details and four advice fields. It ends with the
            // receiving bank's country and, unlike the other builders, writes neither
            // TekniskReference nor KvitteringsAnmodning.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMUS" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            // Only the account number is written for the receiver; Modtagerbankregnr is not read.
            strBetaling = strBetaling + strDE + objNode["Modtagerbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Kanal"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            // Omkostningskode1 1 gives D and 2 gives A; any other value, empty included, writes no
            // field and moves the rest left.
            switch (objNode["Omkostningskode1"].InnerText)
            {
                case "1":
                    strBetaling = strBetaling + strDE + "D" + str34;
                    break;
                case "2":
                    strBetaling = strBetaling + strDE + "A" + str34;
                    break;
            }

            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerland"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            // Receiver name cut to 24 characters after one empty field.
            strBetaling = strBetaling + strDE + Left(objNode["Modtagernavn"].InnerText, 24) + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;

            // Four advice fields, texts first, then empty fields.
            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;

                }
                if (objNodelist.Count < 4)
                {
                    for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;

                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }
            // Receiving bank block: SWIFT, number, name, address, postal code with city, then
            // country.
            strBetaling = strBetaling + strDE + objNode["Modtagerbankswift"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankadresse"].InnerText + str34;

            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankland"].InnerText + str34;
        }

        /// <summary>
        /// USD CMOO Transfer
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateAbroadAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMOO account record. Here the currency comes before the amount, the payment
            // date is written twice, and Kanal, Omkostningskode1 and the fee account are copied
            // unchanged.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMOO" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + str34;
            // Currency then amount, with no Modvaerdivalutakode handling in this record.
            strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            // Two consecutive fields get the same formatted Betalingsdato.
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Kanal"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Gebyrkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;
            // Advice texts padded to four fields, as in the other foreign records.
            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;
                }
                if (objNodelist.Count < 4)
                {
                    for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;
                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }
            strBetaling = strBetaling + strDE + objNode["Modtagerbankswift"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankkode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknummer"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbanknavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankadresse"].InnerText + str34;

            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagerbankland"].InnerText + str34;
            // Three bank messages, four empty fields, then the technical reference and receipt
            // request.
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Bankmeddelelse3"].InnerText + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + str34;
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// USD checktransfer CMOO
        /// </summary>
        /// <param name="strBetaling"></param>
        /// <param name="objNode"></param>
        internal static void CreateAbroadCheckTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Builds a CMOO cheque record with the same opening as the account variant but CHECK
            // in the receiver account position.
            string strDE = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            int intCount;

            strBetaling = str34 + "CMOO" + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + "CHECK" + str34;
            strBetaling = strBetaling + strDE + objNode["Valutakode"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Belob"].InnerText + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + FormatDate(objNode["Betalingsdato"].InnerText) + str34;
            strBetaling = strBetaling + strDE + objNode["Kanal"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Omkostningskode1"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Gebyrkontonr"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Afsenderreference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtagernavn"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["Modtageradresse2"].InnerText + str34;
            strBetaling = strBetaling + strDE + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + str34;

            XmlNodeList objNodelist;
            XmlNode objNodeNew;
            intCount = 0;
            objNodelist = objNode["Advisering"].SelectNodes("Tekst");
            if (objNodelist.Count > 0)
            {
                for (intCount = 0; intCount < objNodelist.Count; intCount++)
                {
                    objNodeNew = objNodelist.Item(intCount);
                    strBetaling = strBetaling + strDE + objNodeNew.InnerText + str34;
                }
                if (objNodelist.Count < 4)
                {
                    for (intCount = 0; intCount < 4 - objNodelist.Count; intCount++)
                    {
                        strBetaling = strBetaling + strDE + str34;
                    }
                }
            }
            else
            {
                for (intCount = 0; intCount < 4; intCount++)
                {
                    strBetaling = strBetaling + strDE + str34;

                }
            }
            // Fourteen empty fields, as many as the account variant's bank details, messages and
            // empties written at this point.
            for (intCount = 0; intCount < 14; intCount++)
            {
                strBetaling = strBetaling + strDE + str34;
            }
            strBetaling = strBetaling + strDE + objNode["TekniskReference"].InnerText + str34;
            strBetaling = strBetaling + strDE + objNode["KvitteringsAnmodning"].InnerText + str34;
        }

        /// <summary>
        /// Joins a postal code and a city into one field with a single space, turns a
        /// three-character code into four by a leading zero, and appends spaces when the untrimmed
        /// code was wider than the final code plus one. A null strPostnr throws
        /// NullReferenceException.
        /// </summary>
        private static string TrimPostnrBy(string strPostnr, string strBy)
        {
            //Postnr i DBTS skal være 4 cifre
            int intCount = 0;
            string strTrim = "";
            string tmpStr = "";
            int l = 0;

            // n is the length before trimming, so spaces around the input decide how much trailing
            // padding the result gets.
            int n = strPostnr.Length;

            // Only exactly three characters after trimming get the zero; 2 or 5 characters pass
            // unchanged, so 12 stays 12 and 123 becomes 0123.
            if (strPostnr.Trim().Length == 3)
            {
                strTrim = "0" + strPostnr.Trim();
            }
            else
            {
                strTrim = strPostnr.Trim();
            }

            intCount = strTrim.Length;

            // l is the untrimmed length minus the final code length minus one. For "123" it is 3 -
            // 4 - 1 = -2, no padding; for "1234" followed by three spaces it is 7 - 4 - 1 = 2, two
            // spaces.
            l = n - intCount - 1;

            if (l > 0)
            {
                // PadRight on the empty tmpStr yields l spaces, which go after the city.
                return strTrim + " " + strBy + tmpStr.PadRight(l);
            }
            else
            {
                return strTrim + " " + strBy;
            }
        }

        /// <summary>
        /// Returns the first p_2 characters of p, or all of p when shorter: ABCDEFGH with 4 gives
        /// ABCD, AB with 4 gives AB. A null p throws NullReferenceException, and a negative p_2
        /// makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private static string Left(string p, int p_2)
        {
            if (p.Length < p_2)
            {
                return p.Substring(0, p.Length);
            }
            else
            {
                return p.Substring(0, p_2);
            }
        }

        /// <summary>
        /// Reorders an eight-character year-month-day string into day-month-year by slicing
        /// characters 6-7, then 4-5, then 0-3, so abcdefgh becomes ghefabcd. Characters after the
        /// eighth are dropped, and a string shorter than eight throws ArgumentOutOfRangeException.
        /// </summary>
        private static string FormatDate(string strDate)
        {
            return strDate.Substring(6, 2) + strDate.Substring(4, 2) + strDate.Substring(0, 4);
        }

        /// <summary>
        /// Add a functional error
        /// </summary>
        /// <param name="resultXml"></param>
        /// <param name="strError"></param>
        /// <param name="lineno"></param>
        private static void AddError(ref XmlDocument resultXml, string strError, string lineno)
        {
            // Appends an error element with a lineno child and then a tekst child to the root of
            // resultXml. The document must already have a root; otherwise DocumentElement is null
            // and AppendChild throws.
            XmlElement root = resultXml.DocumentElement;
            // Nodes are created with an empty namespace URI, so they belong to no namespace even
            // under a root that declares a default one.
            XmlNode errNode = resultXml.CreateNode(XmlNodeType.Element, "error", "");
            XmlNode lineNode = resultXml.CreateNode(XmlNodeType.Element, "lineno", "");
            lineNode.InnerText = lineno;
            errNode.AppendChild(lineNode);
            // lineNode is reused for the second child after the first has been appended, so both
            // children end up under errNode.
            lineNode = resultXml.CreateNode(XmlNodeType.Element, "tekst", "");
            lineNode.InnerText = strError;
            errNode.AppendChild(lineNode);
            root.AppendChild(errNode);
        }
    }
}
