/*
 * Turns bank statement files into XML, and payment XML into tagged transfer text, for one payment
 * channel; the class is registered through MEF export metadata as an IConverter.
 * ConvertAccountStatement walks the statement line by line and switches on each line's
 * three-character tag. It keeps the current statement, entry and advice nodes in locals, so later
 * lines attach under earlier ones. The private helpers find the transaction code and bank
 * reference inside a :61 line, name the entry elements and map single characters to Danish
 * letters. ConvertPayment passes each Betaling element to Utility.CreateRequestForTranfer,
 * collects the resulting texts for the reply and runs one batch of transaction-log inserts after
 * its loop.
 */
using System.Xml;
using System;
using System.Text;
using System.ComponentModel.Composition;
using QUAMEREN;

namespace HBMT101H
{
    /// <summary>
    /// MEF consumers can filter exported IConverter implementations on the Channel and Description
    /// metadata. The class has no fields, so every call works only on its own arguments.
    /// </summary>
    [Export(typeof(IConverter))]
    [ExportMetadata("Channel", "HB-MT101-N")]
    [ExportMetadata("Description", "Handelsbanken Noli")]
    public class HBConverter : IConverter
    {

        /// <summary>
        /// Overwrites resultXml in place with a &lt;result&gt; root that holds a single
        /// &lt;methods&gt; element built from fixed literal values, and always returns true.
        /// </summary>
        bool IConverter.GetPaymentMethods(ref System.Xml.XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");
            XmlNode resultNode = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            // Setting InnerXml parses the literal into seven sibling child elements under
            // <methods>, all in no namespace.
            resultNode.InnerXml = "<paymentmethod>1110200</paymentmethod><branchcode>HB01</branchcode><maxadvis>4</maxadvis><method></method><channel>DDK01</channel><channel2></channel2><description>Dansk indenlandsk almindelig betaling</description>";
            resultXml.DocumentElement.AppendChild(resultNode);
            return true;
        }
        
        /// <summary>
        /// Reads the text as lines through CommonTools.ReadFileLine and builds
        /// &lt;result&gt;&lt;Bank&gt;HB&lt;/Bank&gt;, then one Kontoudtog per :20 line. Each :61
        /// adds a Postering under the latest Kontoudtog, and each :86 line and its continuation
        /// lines add Tekst under that entry's Advisering. Always returns true; a malformed line
        /// raises an exception from Substring or from a null parent node.
        /// </summary>
        bool IConverter.ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
            int iLine;
            string[] arrFile = { };

            int iLoop;
            string sTag;
            // Holds the last recognized tag and is overwritten by every recognized tag. Untagged
            // lines count as advice text only while this is :86.
            string sPrevTag = "";
            string sText = "";
            string colValue;
            // Current parent for :25 and :60 fields. A :20 points it at the new Kontoudtog and a
            // :61 resets it to the root, so a :25 or :60 that follows an entry lands directly
            // under <result>.
            XmlNode newNode = null;
            // A :86 resets this counter to 1 and each continuation line adds one. The continuation
            // branch can only be reached after a :86 has set it, so its test always passes there.
            int iMedtellelser = 0;
            // Latest Kontoudtog element. Every Postering is appended here, so a :61 before any :20
            // fails on a null parent.
            XmlNode kundeNode = null;
            XmlNode statusNode;
            // Created by :60 with the opening balance and overwritten by :62, so :60 must come
            // before :62.
            XmlNode slutsaldo = null;
            // Advisering element of the most recent entry. :86 text and its continuation lines go
            // here, so they need a preceding :61.
            XmlNode poster = null;
            XmlNode meddelelser;

            // ReadFileLine fills arrFile and returns the number of lines. The loop uses that
            // count, not arrFile.Length.
            iLine = CommonTools.ReadFileLine(accountStatement, ref arrFile);

            // LoadXml discards whatever the caller's document held before.
            resultXml.LoadXml("<result><Bank>HB</Bank></result>");
            
            for (iLoop = 0; iLoop < iLine; iLoop++)
            {
                // A line shorter than three characters gets an empty tag and falls to default.
                // There it becomes advice text only if the previous tag was :86.
                if (arrFile[iLoop].Length >= 3)
                    sTag = arrFile[iLoop].Substring(0, 3);
                else
                    sTag = string.Empty;
                switch (sTag)
                {
                    case ":20":
                        
                        sPrevTag = ":20";
                        newNode = resultXml.DocumentElement;
                        // Each :20 starts a new Kontoudtog under the root. The :25, :60 and :61
                        // lines that follow use it as their target.
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", sText);
                        newNode.AppendChild(statusNode);
                        newNode = statusNode;
                        kundeNode = newNode;
                        break;
                    
                    case ":25":
                        
                        sPrevTag = ":25";
                        // Dannelsestidspunkt is always written empty; the :25 line supplies only
                        // the two account fields.
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", sText);
                        statusNode.InnerText = "";
                        newNode.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", sText);
                        // For ":25:12345678901234", Regnummer is "1234" (characters 4 to 7) and
                        // Kontonummer is "5678901234" (from character 8 on). A line shorter than
                        // eight characters throws.
                        statusNode.InnerText = arrFile[iLoop].Substring(4, 4);
                        newNode.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", sText);
                        statusNode.InnerText = arrFile[iLoop].Substring(8);
                        newNode.AppendChild(statusNode);
                        break;
                    
                    case ":60":
                        
                        sPrevTag = ":60";
                        // For ":60F:CYYMMDDDKK1234,56", character 5 is the mark 'C', so there is
                        // no sign, and the text from character 15 gives "1234,56". With 'D' the
                        // value would be "-1234,56".
                        if (arrFile[iLoop].Substring(5, 1) == "D")
                            colValue = "-";
                        else
                            colValue = "";
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", sText);
                        statusNode.InnerText = colValue + arrFile[iLoop].Substring(15);
                        newNode.AppendChild(statusNode);
                        // Slutsaldo starts as a copy of the opening balance, so a statement
                        // without :62 still has a closing balance.
                        slutsaldo = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", sText);
                        slutsaldo.InnerText = colValue + arrFile[iLoop].Substring(15);
                        newNode.AppendChild(slutsaldo);
                        break;
                    
                    case ":61":
                        
                        string[] arrPostTags = new string[36];
                        // Worked example ":61:YYMMDDMMDDD1234,56NTRF12345//REF99". The six
                        // characters from index 4 form posteringsdato. renteDato joins the first
                        // two of those with the four characters at index 10, so it carries the
                        // same year prefix.
                        string posteringsaar = arrFile[iLoop].Substring(4, 2);
                        string posteringsdato = arrFile[iLoop].Substring(4, 6);
                        string renteDato = posteringsaar + arrFile[iLoop].Substring(10, 4);
                        string sDebCred = "";
                        int iTransCodePos = 0;
                        // GetTransCodePos returns 22 for the example, the index of 'N' after the
                        // amount. The amount, type, text and bank reference below are all cut
                        // relative to it.
                        iTransCodePos = GetTransCodePos(arrFile[iLoop]);
                        // Searches from four characters past the transaction-code letter for a
                        // "//" pair. The text between is the entry text and the remainder after
                        // "//" is the bank reference. Without "//", the scan runs to the end of
                        // the line and the bank reference stays empty.
                        var iBankrefPos = GetBankrefPos(iTransCodePos + 4, arrFile[iLoop]);
                        // The amount runs from index 15 up to the code letter: Substring(15, 22 -
                        // 15) gives "1234,56". The sign comes separately from index 14.
                        string belob = arrFile[iLoop].Substring(15, iTransCodePos - 15);
                        // The three characters after the code letter, "TRF" in the example.
                        string posteringstype = arrFile[iLoop].Substring(iTransCodePos + 1, 3);
                        // GetBankrefPos(26, …) returns 31, so this is Substring(26, 5), which
                        // gives "12345".
                        string akontonummer = arrFile[iLoop].Substring(iTransCodePos + 4, iBankrefPos - iTransCodePos - 4);
                        // Takes everything after "//", "REF99" here. When no "//" exists,
                        // iBankrefPos equals the line length, the test fails and the reference
                        // stays empty.
                        string banknummer = iBankrefPos + 2 <= arrFile[iLoop].Length ? arrFile[iLoop].Substring(iBankrefPos + 2) : "";
                        string egenReferenfor = "";
                        string afsenderReferencefor = "";
                        sPrevTag = ":61";
                        
                        InitAccXMLTags(ref arrPostTags);
                        
                        newNode = resultXml.DocumentElement;
                        // Entries hang under the latest Kontoudtog, not under newNode, which this
                        // case has just pointed at the root.
                        meddelelser = kundeNode;
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", sText);
                        meddelelser.AppendChild(statusNode);
                        meddelelser = statusNode;
                        // Character 14 is the debit/credit mark. A debit gets a leading minus on
                        // the amount and copies the entry text into Egenreference; otherwise the
                        // text goes to Afsenderreference. Exactly one of the two is filled.
                        if (arrFile[iLoop].Substring(14, 1) == "D")
                            sDebCred = "-";
                        else
                            sDebCred = "";
                        
                        if (sDebCred == "-")
                        {
                            egenReferenfor = akontonummer;
                        }
                        else
                        {
                            afsenderReferencefor = akontonummer;
                        }

                        // Elements are written by fixed array index, 0 to 10 and then 12 to 35.
                        // Index 11 is never emitted here; :86 text ends up in Tekst children of
                        // Advisering instead.
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[0], sText);
                        statusNode.InnerText = posteringstype;
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[1], sText);
                        statusNode.InnerText = renteDato;
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[2], sText);
                        statusNode.InnerText = posteringsdato;
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[3], sText);
                        // Valutakode, Valutakurs and every field from index 10 on are written
                        // empty, so every Postering has the same element set.
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[4], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[5], sText);
                        statusNode.InnerText = sDebCred + belob;
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[6], sText);
                        statusNode.InnerText = akontonummer;
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[7], sText);
                        statusNode.InnerText = egenReferenfor;
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[8], sText);
                        statusNode.InnerText = afsenderReferencefor;
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[9], sText);
                        statusNode.InnerText = banknummer;
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[10], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[12], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[13], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[14], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[15], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[16], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[17], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[18], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[19], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[20], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[21], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[22], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[23], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[24], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[25], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[26], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[27], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[28], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[29], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[30], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[31], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[32], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[33], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[34], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, arrPostTags[35], sText);
                        statusNode.InnerText = "";
                        meddelelser.AppendChild(statusNode);
                        // Advisering is created empty for every entry and kept in poster, so the
                        // :86 lines that follow attach their text to it.
                        poster = resultXml.CreateNode(XmlNodeType.Element, "Advisering", sText);
                        poster.InnerText = "";
                        meddelelser.AppendChild(poster);
                        break;
                    case ":86":
                        sPrevTag = ":86";
                        meddelelser = poster;
                        iMedtellelser = 1;
                        statusNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", sText);
                        // :86 text starts after the four-character tag prefix and passes through
                        // ConvertChar before it is stored.
                        statusNode.InnerText = ConvertChar(arrFile[iLoop].Substring(4));
                        meddelelser.AppendChild(statusNode);
                        break;
                    case ":62":
                        sPrevTag = ":62";
                        // :62 uses the same layout as :60 (mark at 5, amount from 15) and
                        // overwrites the Slutsaldo text. A :62 with no earlier :60 fails on a null
                        // slutsaldo.
                        if (arrFile[iLoop].Substring(5, 1) == "D")
                            colValue = "-";
                        else
                            colValue = "";
                        slutsaldo.InnerText = colValue + arrFile[iLoop].Substring(15);
                        break;
                    case ":64":
                        // :64 only moves sPrevTag off :86, so lines after it are no longer taken
                        // as advice text.
                        sPrevTag = ":64";
                        break;
                    default:
                        // The whole untagged line is converted with no prefix stripped and becomes
                        // one more Tekst under the current Advisering.
                        if (sPrevTag == ":86")
                        {
                            meddelelser = poster;
                            if (iMedtellelser >= 1)
                            {
                                iMedtellelser += 1;
                                statusNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", sText);
                                statusNode.InnerText = ConvertChar(arrFile[iLoop]);
                                meddelelser.AppendChild(statusNode);
                            }
                        }
                        break;
                }
            }

            return true;
        }

        bool IConverter.ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            // Always throws, so callers get an exception for currency lists rather than a false
            // return.
            throw new Exception("Convertion of currency list is not supported");
        }
        
        bool IConverter.ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml)
        {
            // Conversion of payment forms is handed entirely to QUAMEREN.NETS.
            var nets = new QUAMEREN.NETS();
            // resultXml is forwarded by reference, so a document assigned inside
            // ConvertStandardFormat reaches the caller. Its bool result is passed through
            // unchanged.
            return nets.ConvertStandardFormat(ref paymentForm, ref resultXml);
        }
        
        /// <summary>
        /// Builds text with CreateRequestForTranfer only when Betalingsmetode is CHQB, URGP,
        /// OTHR/EKON or empty. Other methods leave str empty, which adds a blank line to the reply,
        /// but every payment still gets a log row. The insert batch runs once after the loop, so it
        /// is never executed if any payment throws first.
        /// </summary>
        bool IConverter.ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            XmlNodeList nodelist;
            XmlNode node;
            string channel = "";
            string str;
            int iPos;
            int count;
            var sLogRequest = new System.Text.StringBuilder();
            var AllInserts = "";
            var AccountStatement = "";
            string time = "";
            int NoOfBetalinger = 0;
            // This one MessageId is passed to every log row built in the loop.
            string MessageId = LoggingCommenTools.ReturnMessageId(paymentXml);
            nodelist = paymentXml.GetElementsByTagName("Betaling");
            
            if (nodelist.Count > 0)
            {
                try
                {
                    str = "";
                    // count numbers payments from 0 and becomes the suffix of each message's :20
                    // reference.
                    count = 0;
                    iPos = -1;
                    
                    foreach (XmlNode _node in nodelist)
                    {
                        str = "";
                        // A Betaling without a Betalingsmetode child throws here; the catch below
                        // reports the exception and rethrows it.
                        channel = _node.SelectSingleNode("Betalingsmetode").InnerText;

                        node = _node;
                        switch (channel)
                        {
                            case "CHQB":
                                // All four accepted methods build the message the same way; a
                                // non-empty method is written into :23E by the builder.
                                Utility.CreateRequestForTranfer(ref str, ref node, count);
                                break;
                            case "URGP":
                                Utility.CreateRequestForTranfer(ref str, ref node, count);
                                break;
                            case "":
                                Utility.CreateRequestForTranfer(ref str, ref node, count);
                                break;
                            case "OTHR/EKON":
                                Utility.CreateRequestForTranfer(ref str, ref node, count);
                                break;
                        }

                        iPos += 1;
                        count += 1;
                        // AppendLine adds a line break after each message, which separates the
                        // messages in the returned text.
                        sLogRequest.AppendLine(str);

                        //2013-06-04 15:24:17.381
                        time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // The accumulated insert text is passed in and replaced by the returned
                        // value on each pass. AccountStatement is always empty here.
                        AllInserts = DBConnection.GenerateColumnValuesForTransactionLog(AllInserts, MessageId, EnumTransactionType.Main(TransactionType.CommaSeparated), usedChannel, AccountStatement, time, _node);
                        // Counts only fully processed payments and is passed to the exception
                        // handler, so it shows how many finished before a failure.
                        NoOfBetalinger++;
                    }
                    DBConnection.ExecuteTransactionFromString(AllInserts);
                }
                catch (Exception exInner)
                {
                    // Reports the failure with the full node list and the processed count, then
                    // rethrows so the caller still sees the exception.
                    CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, exInner, nodelist, NoOfBetalinger);

                    throw exInner;
                }
            }


            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // LoadXml replaces the caller's document, so the result holds only <result><payments>.
            resultXml.LoadXml("<result></result>");

            //Set Return VAlue
            XmlElement resultnode = resultXml.DocumentElement;
            var payments = resultXml.CreateNode(XmlNodeType.Element, "payments", "");

            // A CDATA section carries the messages, so characters such as < or & in payment text
            // need no entity escaping.
            var cDataChild = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            payments.AppendChild(cDataChild);
            cDataChild.InnerText = sLogRequest.ToString();

            resultnode.AppendChild(payments);

            return true;
        }

        

        /// <summary>
        /// Overwrites resultXml with a fixed version string and always returns true.
        /// </summary>
        bool IConverter.Version(ref XmlDocument resultXml)
        {

            resultXml.LoadXml("<result><version>Dalrodex Handelsbanke Converter 1.00.10 (HB01)</version></result>");
            return true;
        }

        #region Function

        /// <summary>
        /// Returns the index of the first "//" at or after intPos+1. If there is none, it returns
        /// the string length.
        /// </summary>
        private int GetBankrefPos(int intPos, string strDocument)
        {
            // For the :61 example, intPos 26 makes the first tested index 27, and the scan stops
            // at 31, where "//" begins.
            int retValue = intPos;
            bool boShow = false;
            while (!boShow)
            {
                retValue += 1;
                // The bounds test runs first, so Substring(retValue + 1, 1) stays inside the
                // string. A single '/' at the last index is no match, and the result becomes the
                // length.
                if (retValue + 1 < strDocument.Length && strDocument.Substring(retValue, 1) == "/" && strDocument.Substring(retValue + 1, 1) == "/")
                {
                    boShow = true;
                }
                else if (retValue + 1 >= strDocument.Length)
                {
                    retValue = strDocument.Length;
                    boShow = true;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Scans from index 17 for the first S, N or F and returns its index; indexes 15 and 16 are
        /// never tested. One of these letters must occur at index 17 or later, because the read at
        /// the string's length comes before the length test and raises ArgumentOutOfRangeException.
        /// </summary>
        private int GetTransCodePos(string strDocument)
        {
            int retValue;
            bool boShow = false;
            retValue = 16;
            while (!boShow)
            {
                retValue += 1;
                string temp = strDocument.Substring(retValue, 1);
                if (temp == "S" || temp == "N" || temp == "F")
                {
                    boShow = true;
                }
                if (retValue == strDocument.Length)
                {
                    boShow = true;
                }
            }
            return retValue;
        }
        /// <summary>
        /// Maps six single characters to æ, ø, å, Æ, Ø and Å, one Replace pass each. No replacement
        /// produces a later source character, so the order of the passes does not change the
        /// outcome.
        /// </summary>
        private string ConvertChar(string strText)
        {
            string retValue;
            //corresponds to a
            retValue = strText.Replace("‘", "æ");
            //corresponds to o
            retValue = retValue.Replace("›", "ø");
            //corresponds to a o
            retValue = retValue.Replace("†", "å");

            //corresponds to A
            retValue = retValue.Replace("’", "Æ");
            //corresponds to O
            retValue = retValue.Replace("\x9D", "Ø");
            //corresponds to A o
            retValue = retValue.Replace("\x8F", "Å");
            return retValue;
        }

        /// <summary>
        /// Fills the 36 element names for a Postering. ConvertAccountStatement reads them by index,
        /// so positions must not shift, and the array passed in needs at least 36 slots.
        /// </summary>
        private void InitAccXMLTags(ref string[] xmlTags)
        {
            xmlTags[0] = "Posteringstype";
            xmlTags[1] = "Posteringsdato";
            xmlTags[2] = "Rentedato";
            xmlTags[3] = "Valutakode";
            xmlTags[4] = "Valutakurs";
            xmlTags[5] = "Belob";
            xmlTags[6] = "Posteringstekst";
            xmlTags[7] = "Egenreference";
            xmlTags[8] = "Afsenderreference";
            xmlTags[9] = "Bankreference";
            xmlTags[10] = "Saldo";
            xmlTags[11] = "Tekst";
            xmlTags[12] = "Kontonavn";
            xmlTags[13] = "IBAN";
            xmlTags[14] = "Tilbageforsel";
            xmlTags[15] = "Indbetaler1";
            xmlTags[16] = "Indbetaler2";
            xmlTags[17] = "Indbetaler3";
            xmlTags[18] = "Indbetaler4";
            xmlTags[19] = "Indbetaler5";
            xmlTags[20] = "Debitorident";
            xmlTags[21] = "Refprimdok";
            xmlTags[22] = "Meddelelsesnr";
            xmlTags[23] = "Arkivopl";
            xmlTags[24] = "Refkode1";
            xmlTags[25] = "Reftekst1";
            xmlTags[26] = "Refkode2";
            xmlTags[27] = "Reftekst2";
            xmlTags[28] = "Refkode3";
            xmlTags[29] = "Reftekst3";
            xmlTags[30] = "Refkode4";
            xmlTags[31] = "Reftekst4";
            xmlTags[32] = "Refkode5";
            xmlTags[33] = "Reftekst5";
            xmlTags[34] = "Refkode6";
            xmlTags[35] = "Reftekst6";
        }

        #endregion
    }

    /// <summary>
    /// Static holder for the transfer-message builder; it keeps no state.
    /// </summary>
    internal class Utility
    {
                
        /// <summary>
        /// Builds one payment message as CRLF-separated lines, each field opened by a
        /// colon-delimited tag and read from objNode's children by name. Every child element read
        /// on the chosen branches must exist, or InnerText on a null node throws
        /// NullReferenceException. strBetaling is replaced, not appended to; objNode is never
        /// reassigned.
        /// </summary>
        internal static void CreateRequestForTranfer(ref string strBetaling, ref XmlNode objNode, int count)
        {
            var strTelefonnr = "";
            // Set when a DNL03 or DNL05 payment has already opened :70, so the advice lines later
            // continue that field instead of opening another.
            bool BoBetInfo = false;
            var NewLine = char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
            // A twelve-digit ddMMyyHHmmss timestamp plus "_" and count, so payments built within
            // the same second in one call still get distinct references.
            strBetaling = ":20:" + DateTime.Now.ToString("ddMMyyHHmmss") + "_" + count.ToString();
            strBetaling += NewLine + ":21R:NOLI";
            // The sender registration number and account number are joined after "/". The
            // agreement number follows on its own line within the same field.
            strBetaling += NewLine + ":50H:/" + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
            strBetaling += NewLine + objNode.SelectSingleNode("Bankaftalenummer").InnerText;
            strBetaling += NewLine + ":52A:" + objNode.SelectSingleNode("Afsenderbankswift").InnerText;
            // Keeps the last six characters of Betalingsdato: an eight-character value loses its
            // first two, and a value shorter than six throws.
            strBetaling += NewLine + ":30:" + objNode.SelectSingleNode("Betalingsdato").InnerText.Substring(objNode.SelectSingleNode("Betalingsdato").InnerText.Length - 6, 6);
            strBetaling += NewLine + ":21:" + objNode.SelectSingleNode("Afsenderreference").InnerText;
            // :21F is written only with a rate agreement number; the same test later adds :36 for
            // F channels.
            if (objNode.SelectSingleNode("Kursaftalenummer").InnerText != "")
            {
                strBetaling += NewLine + ":21F:" + objNode.SelectSingleNode("Kursaftalenummer").InnerText;
            }

            if (objNode.SelectSingleNode("Betalingsmetode").InnerText != "")
            {
                strBetaling += NewLine + ":23E:" + objNode.SelectSingleNode("Betalingsmetode").InnerText;
            }
            // A non-empty Betalingsmetode and a Kanal2 of INTC each add a :23E line, so both can
            // appear in one message.
            if (objNode.SelectSingleNode("Kanal2").InnerText == "INTC")
            {
                strBetaling += NewLine + ":23E:" + objNode.SelectSingleNode("Kanal2").InnerText;
            }

            // The currency code is directly followed by the amount text as given: "DKK" and
            // "100,00" give ":32B:DKK100,00".
            strBetaling += NewLine + ":32B:" + objNode.SelectSingleNode("Valutakode").InnerText + objNode.SelectSingleNode("Belob").InnerText;

            //Hvis det er en international betaling med BB, da skal feltet 57 udfyldes med den modtagende banks swift kode. Ved indenlands betalinger skal feltet ikke udfyldes. Dog er det ikke et krav at feltet udelades fra beskeden, så en tom post vil ikke forkaste beskeden.

            if (objNode.SelectSingleNode("Betalingsmetode").InnerText != "CHQB")
            {
                // Reached only when Betalingsmetode is not CHQB. DDK01 to DDK07 add no :57 line,
                // DSE03 to DSE06 get fixed :57C values, and other channels derive the line from
                // the receiving-bank fields.
                switch (objNode.SelectSingleNode("Kanal").InnerText)
                {
                    case "DDK01":
                    case "DDK02":
                    case "DDK03":
                    case "DDK04":
                    case "DDK05":
                    case "DDK06":
                    case "DDK07":
                        break;
                    case "DSE03":
                    case "DSE04":
                        //'Sverige
                        strBetaling += NewLine + ":57C://SE9900";
                        break;
                    case "DSE05":
                    case "DSE06":
                        //'Sverige
                        strBetaling += NewLine + ":57C://SE9500";
                        break;
                    default:
                        // With both bank code and Modtagerbankswift present, :57A carries "//",
                        // the code and the bank number, with the Modtagerbankswift value on the
                        // next line. That value alone gives :57A with just it; the code alone
                        // gives :57C with "//", code and number; with neither, no :57 line is
                        // written.
                        if (objNode.SelectSingleNode("Modtagerbankkode").InnerText != "" && objNode.SelectSingleNode("Modtagerbankswift").InnerText != "")
                        {
                            strBetaling += NewLine + ":57A://" + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText + NewLine + objNode.SelectSingleNode("Modtagerbankswift").InnerText;
                        }
                        else
                        {
                            if (objNode.SelectSingleNode("Modtagerbankswift").InnerText != "")
                            {
                                strBetaling += NewLine + ":57A:" + objNode.SelectSingleNode("Modtagerbankswift").InnerText;
                            }
                            else
                            {
                                if (objNode.SelectSingleNode("Modtagerbankkode").InnerText != "")
                                {

                                    strBetaling += NewLine + ":57C://" + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText;
                                }
                            }
                        }
                        break;
                }
            }

            // :59 depends on Kanal. The first group writes name, two address lines and a
            // postcode/city/country line; DDK02 to DDK07 prefix the creditor number; DSE channels
            // always write the creditor number. All other channels prefer IBAN over registration
            // and account number.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "FSE03":
                case "DNO02":
                case "DGB03":
                case "FGB03":
                case "FLU03":
                case "DHK02":
                case "DSG02":
                    // The :59: tag is attached to the name line, so when the name is empty the
                    // address lines that follow carry no tag.
                    if (objNode.SelectSingleNode("Modtagernavn").InnerText != "")
                    {
                        strBetaling += NewLine + ":59:" + objNode.SelectSingleNode("Modtagernavn").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtageradresse").InnerText != "")
                    {
                        strBetaling += NewLine + objNode.SelectSingleNode("Modtageradresse").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtageradresse2").InnerText != "")
                    {
                        strBetaling += NewLine + objNode.SelectSingleNode("Modtageradresse2").InnerText;
                    }
                    // Postcode, city and country are joined by single spaces; if all three are
                    // empty the text is exactly two spaces and the line is skipped. For example
                    // "1000", "X" and "" give "1000 X ", which is cut to at most 35 characters and
                    // trimmed to "1000 X".
                    strTelefonnr = objNode.SelectSingleNode("Modtagerpostnr").InnerText + " " + objNode.SelectSingleNode("Modtagerby").InnerText + " " + objNode.SelectSingleNode("Modtagerland").InnerText;
                    if (strTelefonnr != "  ")
                    {
                        // Truncation happens before Trim, so a value cut at 35 characters can end
                        // up shorter. The else branch keeps the string whole.
                        if (strTelefonnr.Length > 35)
                        {
                            strTelefonnr = strTelefonnr.Substring(0, 35);
                        }
                        else
                        {
                            strTelefonnr = strTelefonnr.Substring(0, strTelefonnr.Length);
                        }
                        strTelefonnr = strTelefonnr.Trim();

                        strBetaling += NewLine + strTelefonnr;
                    }
                    break;
                case "DDK02":
                case "DDK03":
                case "DDK04":
                    // DDK02 to DDK04 put "/GIRO" before the creditor number. Without one, the name
                    // line is written with no :59: tag.
                    if (objNode.SelectSingleNode("Kreditornummer").InnerText != "")
                    {
                        strBetaling += NewLine + ":59:/GIRO" + objNode.SelectSingleNode("Kreditornummer").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtagernavn").InnerText != "")
                    {
                        strBetaling += NewLine + objNode.SelectSingleNode("Modtagernavn").InnerText;
                    }
                    break;
                case "DDK05":
                case "DDK06":
                case "DDK07":
                    if (objNode.SelectSingleNode("Kreditornummer").InnerText != "")
                    {
                        // DDK05 to DDK07 use the same layout with "/FI" as the prefix.
                        strBetaling += NewLine + ":59:/FI" + objNode.SelectSingleNode("Kreditornummer").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtagernavn").InnerText != "")
                    {
                        strBetaling += NewLine + objNode.SelectSingleNode("Modtagernavn").InnerText;
                    }
                    break;
                case "DSE03":
                case "DSE04":
                case "DSE05":
                case "DSE06":
                case "DSE14":
                case "DSE15":
                case "DSE16":
                    // DSE channels always open :59:/ even when Kreditornummer is empty. The
                    // postcode and city line is skipped only when both are empty, leaving a single
                    // space.
                    strBetaling += NewLine + ":59:/" + objNode.SelectSingleNode("Kreditornummer").InnerText;
                    if (objNode.SelectSingleNode("Modtagernavn").InnerText != "")
                    {
                        strBetaling += NewLine + objNode.SelectSingleNode("Modtagernavn").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtageradresse").InnerText != "")
                    {
                        strBetaling += NewLine + objNode.SelectSingleNode("Modtageradresse").InnerText;
                    }
                    strTelefonnr = objNode.SelectSingleNode("Modtagerpostnr").InnerText + " " + objNode.SelectSingleNode("Modtagerby").InnerText;
                    if (strTelefonnr != " ")
                    {
                        if (strTelefonnr.Length > 35)
                        {
                            strTelefonnr = strTelefonnr.Substring(0, 35);
                        }
                        else
                        {
                            strTelefonnr = strTelefonnr.Substring(0, strTelefonnr.Length);
                        }
                        strTelefonnr = strTelefonnr.Trim();
                        strBetaling += NewLine + strTelefonnr;
                    }
                    break;
                default:
                    // Concatenated registration and account number are used only when IBAN is
                    // empty and either number is present. With none of the three, the name line
                    // follows without a :59: tag.
                    if (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText != "")
                    {
                        strBetaling += NewLine + ":59:/" + objNode.SelectSingleNode("ModtagerbankIBAN").InnerText;
                    }
                    else if (objNode.SelectSingleNode("Modtagerbankregnr").InnerText != "" || objNode.SelectSingleNode("Modtagerbankkontonr").InnerText != "")
                    {
                        strBetaling += NewLine + ":59:/" + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtagernavn").InnerText != "")
                    {
                        strBetaling += NewLine + objNode.SelectSingleNode("Modtagernavn").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtageradresse").InnerText != "")
                    {
                        strBetaling += NewLine + objNode.SelectSingleNode("Modtageradresse").InnerText;
                    }
                    strTelefonnr = objNode.SelectSingleNode("Modtagerpostnr").InnerText + " " + objNode.SelectSingleNode("Modtagerby").InnerText;
                    if (strTelefonnr != " ")
                    {
                        if (strTelefonnr.Length > 35)
                        {
                            strTelefonnr = strTelefonnr.Substring(0, 35);
                        }
                        else
                        {
                            strTelefonnr = strTelefonnr.Substring(0, strTelefonnr.Length);
                        }
                        strTelefonnr = strTelefonnr.Trim();
                        strBetaling += NewLine + strTelefonnr;
                    }
                    break;
            }
            BoBetInfo = false;

            // DNL03 and DNL05 open :70 with Kanal2 directly followed by Debitoridentifikation and
            // set the flag. They reach the default branch below, where the advice text continues
            // this field.
            if ((objNode.SelectSingleNode("Kanal").InnerText == "DNL03") || (objNode.SelectSingleNode("Kanal").InnerText == "DNL05"))
            {
                strBetaling += NewLine + ":70:" + objNode.SelectSingleNode("Kanal2").InnerText + objNode.SelectSingleNode("Debitoridentifikation").InnerText;
                BoBetInfo = true;
            }
            XmlNodeList nodes;
            XmlNode node;
            int iPos = 0;
            // The channel lists take Debitoridentifikation, Modtagerreference, or Kanal2 plus
            // Debitoridentifikation. Every other channel uses the Tekst children of Advisering,
            // which must then exist.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "DSE03":
                case "DSE05":
                case "DNO03":
                case "DFI02":
                case "DSE15":
                    strBetaling += NewLine + ":70:" + objNode.SelectSingleNode("Debitoridentifikation").InnerText;
                    break;
                case "DGB01":
                    strBetaling += NewLine + ":70:" + objNode.SelectSingleNode("Modtagerreference").InnerText;
                    break;
                case "DDK03":
                case "DDK04":
                case "DDK05":
                case "DDK07":
                case "DNL02":
                case "DNL04":
                    strBetaling += NewLine + ":70:" + objNode.SelectSingleNode("Kanal2").InnerText + objNode.SelectSingleNode("Debitoridentifikation").InnerText;
                    break;
                default:
                    nodes = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
                    if (nodes.Count > 0)
                    {
                        iPos = 0;
                        if (!BoBetInfo)
                        {
                            strBetaling += NewLine + ":70:";
                        }
                        // The do-while runs at least once, which the Count check above makes
                        // valid.
                        do
                        {
                            node = nodes.Item(iPos);
                            if (node.InnerText != "")
                            {
                                // Without an earlier :70, the first text goes on the ":70:" line
                                // itself and later ones start new lines; with BoBetInfo, every
                                // text starts a new line. Empty texts are skipped. If the first
                                // one is empty, the next text still starts a new line and leaves
                                // ":70:" alone.
                                if (!BoBetInfo && iPos == 0)
                                {
                                    strBetaling += node.InnerText;
                                }
                                else
                                {
                                    strBetaling += NewLine + node.InnerText;
                                }
                            }
                            iPos += 1;
                        } while (iPos < nodes.Count);
                    }
                    break;
            }

            // Channels whose name starts with F add :77B, :71A and :36. Kanal needs at least one
            // character here, or Substring(0, 1) throws.
            if (objNode.SelectSingleNode("Kanal").InnerText.Substring(0, 1) == "F")
            {
                if (objNode.SelectSingleNode("Kategorikode").InnerText != "")
                {
                    // With a category code, category "K" and country "DE" give ":77B:/K/DE", plus
                    // "//" and the supplementary text when present. Without a category code the
                    // field is "//" followed by the country code.
                    strBetaling += NewLine + ":77B:/" + objNode.SelectSingleNode("Kategorikode").InnerText + "/" + objNode.SelectSingleNode("Modtagerlandekode").InnerText;
                    if (objNode.SelectSingleNode("Suppanmeldelse1").InnerText != "")
                    {
                        strBetaling += "//" + objNode.SelectSingleNode("Suppanmeldelse1").InnerText;
                    }

                }
                else
                {
                    strBetaling += NewLine + ":77B://" + objNode.SelectSingleNode("Modtagerlandekode").InnerText;
                }

                if (objNode.SelectSingleNode("Omkostningskode1").InnerText != "")
                {
                    strBetaling += NewLine + ":71A:" + objNode.SelectSingleNode("Omkostningskode1").InnerText;
                }

                if (objNode.SelectSingleNode("Kursaftalenummer").InnerText != "")
                {
                    // :36 carries Kurs but is gated on Kursaftalenummer, the same test as :21F, so
                    // a rate appears only with a rate agreement number.
                    strBetaling += NewLine + ":36:" + objNode.SelectSingleNode("Kurs").InnerText;
                }
            }
        }

    }
}
