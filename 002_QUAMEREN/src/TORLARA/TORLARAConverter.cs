/*
 * Converts between XML and colon-tagged bank text for the TORLARA channel, and is exported as an
 * IConverter so MEF can pick it by its Channel metadata. ConvertAccountStatement reads a statement
 * file line by line and switches on the first three characters of each line. It builds one
 * Kontoudtog element per :20 line, with balances and Postering elements, and uses GetTransCodePos,
 * GetBankrefPos, ConvertChar and InitAccXMLTags to cut and name the fields of each posting.
 * ConvertPayment goes the other way: it joins the records that Utility.CreateRequestForTranfer
 * builds for every Betaling into one text block, puts that block in CDATA and logs each payment.
 * The other members return fixed XML, delegate to NETS, or throw.
 */
using System;
using System.Text;
using QUAMEREN;
using System.Xml;
using System.ComponentModel.Composition;

namespace TORLARA
{
    /// <summary>
    /// Found through MEF as an IConverter under channel "TORLARA".
    /// </summary>
    [Export(typeof(IConverter))]
    [ExportMetadata("Channel", "TORLARA")]
    [ExportMetadata("Description", "Torlara DE")]
    [ExportMetadata("Bank", "")]
    public class TORLARAConverter : IConverter
    {
        #region IConverter Members

        /// <summary>
        /// LoadXml replaces whatever resultXml held, so the caller's document ends up as one result
        /// element with a single methods child. The values are fixed, nothing is read from input,
        /// and the method always returns true.
        /// </summary>
        bool IConverter.GetPaymentMethods(ref XmlDocument resultXml)
        {
            #region Create XML

            resultXml.LoadXml("<result></result>");

            XmlNode methodsNode;
            methodsNode = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            // Assigning InnerXml parses the joined string into seven child elements, so the
            // fragment must stay well-formed XML or the assignment throws.
            methodsNode.InnerXml = "<paymentmethod>1110200</paymentmethod>" +
                "<branchcode>HB01</branchcode>" +
                "<maxadvis>4</maxadvis>" +
                "<method></method>" +
                "<channel>DDK01</channel>" +
                "<channel2></channel2>" +
                "<description>Dansk indenlandsk almindelig betaling</description>";

            resultXml.DocumentElement.AppendChild(methodsNode);

            #endregion

            return true;
        }

        /// <summary>
        /// Runs a single pass, and the handled tags depend on order. A :20 line creates the current
        /// Kontoudtog, :25 and :60 fill it, each :61 adds a Postering with an empty Advisering, :86
        /// and its following lines fill that Advisering, and :62 rewrites the closing balance. A
        /// :25, :60 or :61 before any :20, a :62 before any :60, or a :86 before any :61 works on a
        /// null node. Returns true once every line is processed.
        /// </summary>
        bool IConverter.ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
            // Oprid Xml-dokument til resultat
            #region Create XML

            int Lines = 0;
            string[] arrLine = null;
            int intTekst = 0;
            // Holds the last handled tag; untagged continuation lines check it to know they belong
            // to a preceding :86. intTekst counts the Tekst lines of the current :86 group.
            string strMsg86Type = "";

            XmlNode rootNode = null;
            XmlNode objNode;
            XmlNode postNode;
            // These nodes carry state across loop iterations: accountNode is the current
            // Kontoudtog, slutSaldoNode is the closing balance that :62 rewrites, and
            // adviseringNode is the Advisering of the latest posting, where :86 text is added.
            XmlNode accountNode = null;
            XmlNode slutSaldoNode = null;
            XmlNode adviseringNode = null;

            // Load filen
            Lines = CommonTools.ReadFileLine(accountStatement, ref arrLine);
            // ReadFileLine returns the line count and fills arrLine, and the loop reads exactly
            // that many entries. LoadXml discards any earlier content of resultXml, so the fixed
            // Bank element comes before every Kontoudtog.
            resultXml.LoadXml("<result>" +
                            "<Bank>HB</Bank>" +
                            "</result>");

            // Behandl alle linier
            for (int i = 0; i < Lines; i++)
            {
                string xType;

                // Hent type
                if (arrLine[i].Length >= 3)
                {
                    // Only the first three characters count, so ':60F:' and ':60M:' both match
                    // ':60', and ':62F:' matches ':62'.
                    xType = arrLine[i].Substring(0, 3);
                }
                else
                {
                    // A line shorter than three characters gets an empty type and falls to the
                    // default branch.
                    xType = string.Empty;
                }

                // Switch df. alle muligheder
                switch (xType)
                {
                    case ":20":

                        strMsg86Type = ":20";
                        // Each :20 appends a new Kontoudtog under result and makes it both
                        // rootNode and accountNode, so a file with several statements gives
                        // several Kontoudtog elements in file order.
                        rootNode = resultXml.DocumentElement;
                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", "");
                        rootNode.AppendChild(objNode);
                        rootNode = objNode;

                        // Tilføj Postering til Kontoudtog
                        accountNode = rootNode;
                        break;

                    case ":25":

                        strMsg86Type = ":25";

                        // Dannelsestidspunkt is always written empty.
                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", "");
                        objNode.InnerText = "";
                        rootNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", "");
                        // Fixed positions: after the four-character tag, four characters become
                        // Regnummer and the rest becomes Kontonummer. For ':25:12345678901' that
                        // gives '1234' and '5678901'. A line shorter than eight characters makes
                        // Substring throw.
                        objNode.InnerText = arrLine[i].Substring(4, 4);
                        rootNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", "");
                        objNode.InnerText = arrLine[i].Substring(8);
                        rootNode.AppendChild(objNode);

                        break;

                    case ":60":

                        strMsg86Type = ":60";

                        string strSign;

                        // Position 5 is the mark right after ':60F:', and 'D' makes the balance
                        // negative. The amount is read from position 15 onward, so
                        // ':60F:D240115DKK1000,00' gives '-1000,00'.
                        if (arrLine[i].Substring(5, 1) == "D")
                        {
                            strSign = "-";
                        }
                        else
                        {
                            strSign = "";
                        }

                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", "");
                        objNode.InnerText = strSign + arrLine[i].Substring(15);
                        rootNode.AppendChild(objNode);

                        // Slutsaldo starts as a copy of the opening balance, so the element exists
                        // even when no :62 line follows; :62 later overwrites its text.
                        slutSaldoNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", "");
                        slutSaldoNode.InnerText = strSign + arrLine[i].Substring(15);
                        rootNode.AppendChild(slutSaldoNode);
                        break;

                    case ":61":

                        string[] strXMLTags;

                        // Sized to hold the 36 names that InitAccXMLTags fills.
                        strXMLTags = new string[36];

                        string strPosteringsDato;
                        string strRentedato;
                        string strPosteringsTekst;
                        string strPosterngsSign;
                        int intTransCodePos;
                        int intBankRefPos;
                        string strPosteringsBelob;
                        string strTransCode;
                        string strBankRef;
                        string strBelobeDebet = "";
                        string strBelobCredit = "";
                        strMsg86Type = ":61";
                        // Worked example for ':61:2401150116D1234,56NTRFtext//ref': positions 4–9
                        // give strPosteringsDato '240115', and strRentedato joins the first two of
                        // those, '24', with positions 10–13, '0116', to give '240116'.
                        string tempDate = arrLine[i].Substring(4, 2);
                        strPosteringsDato = arrLine[i].Substring(4, 6);
                        strRentedato = tempDate + arrLine[i].Substring(10, 4);
                        strPosterngsSign = "";

                        // In the example, GetTransCodePos stops at index 22, the 'N'. The amount
                        // is positions 15 to 21, '1234,56', and the next three characters, 'TRF',
                        // are the code. The text runs from index 26 to the '//' that GetBankrefPos
                        // finds at 30, giving 'text', and the bank reference is everything after
                        // the two slashes, 'ref'.
                        intTransCodePos = GetTransCodePos(arrLine[i]);
                        intBankRefPos = GetBankrefPos((intTransCodePos + 4), arrLine[i]);
                        strPosteringsBelob = arrLine[i].Substring(15, (intTransCodePos - 15));
                        strTransCode = arrLine[i].Substring(intTransCodePos + 1, 3);
                        strPosteringsTekst = arrLine[i].Substring(intTransCodePos + 4, intBankRefPos - (intTransCodePos + 4));
                        // With no '//', GetBankrefPos returns the line length, so the text runs to
                        // the end of the line and the bank reference is empty.
                        strBankRef = intBankRefPos < arrLine[i].Length ? arrLine[i].Substring(intBankRefPos + 2) : "";

                        InitAccXMLTags(ref strXMLTags);
                        // rootNode is reset to the document element here, so a :25 or :60 that
                        // follows a :61 without a new :20 is appended to result instead of to the
                        // Kontoudtog. The posting itself goes under accountNode.
                        rootNode = resultXml.DocumentElement;
                        objNode = accountNode;
                        postNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", "");
                        objNode.AppendChild(postNode);
                        objNode = postNode;

                        // Position 14 holds the mark for postings, and 'D' makes the amount
                        // negative.
                        if (arrLine[i].Substring(14, 1) == "D")
                        {
                            strPosterngsSign = "-";
                        }
                        else
                        {
                            strPosterngsSign = "";
                        }

                        // The posting text is copied into Egenreference for debit postings and
                        // into Afsenderreference otherwise; the other of the two stays empty.
                        if (strPosterngsSign == "-")
                        {
                            strBelobeDebet = strPosteringsTekst;
                        }
                        else
                        {
                            strBelobCredit = strPosteringsTekst;
                        }

                        // Children are appended in index order, so InitAccXMLTags fixes the
                        // element order in each Postering. Only indexes 0, 1, 2, 5, 6, 7, 8 and 9
                        // get values; the rest are written empty.
                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[0], "");
                        objNode.InnerText = strTransCode;
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[1], "");
                        objNode.InnerText = strRentedato;
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[2], "");
                        objNode.InnerText = strPosteringsDato;
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[3], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[4], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[5], "");
                        objNode.InnerText = strPosterngsSign + strPosteringsBelob;
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[6], "");
                        objNode.InnerText = strPosteringsTekst;
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[7], "");
                        objNode.InnerText = strBelobeDebet;
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[8], "");
                        objNode.InnerText = strBelobCredit;
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[9], "");
                        objNode.InnerText = strBankRef;
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[10], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        // Index 11, Tekst, is skipped here; posting text lines go under Advisering
                        // instead.
                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[12], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[13], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[14], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[15], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[16], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[17], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[18], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[19], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[20], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[21], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[22], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[23], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[24], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[25], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[26], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[27], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[28], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[29], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[30], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[31], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[32], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[33], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[34], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        objNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[35], "");
                        objNode.InnerText = "";
                        postNode.AppendChild(objNode);

                        // Advisering is appended last and kept in adviseringNode, so the :86 lines
                        // that follow add their Tekst children to this posting.
                        adviseringNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", "");
                        adviseringNode.InnerText = "";
                        postNode.AppendChild(adviseringNode);

                        break;

                    case ":86":
                        strMsg86Type = ":86";
                        // Starts a new text group. The first line's text begins after the
                        // four-character ':86:' tag and passes through ConvertChar.
                        intTekst = 1;
                        // Tekst
                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", "");
                        objNode.InnerText = ConvertChar(arrLine[i].Substring(4));
                        adviseringNode.AppendChild(objNode);
                        break;

                    case ":62":
                        strMsg86Type = ":62";

                        if (arrLine[i].Substring(5, 1) == "D")
                        {
                            strSign = "-";
                        }
                        else
                        {
                            strSign = "";
                        }

                        // Uses the same sign position and amount position as :60 and overwrites
                        // the Slutsaldo text, so only the last :62 seen for a statement remains.
                        slutSaldoNode.InnerText = strSign + arrLine[i].Substring(15);
                        break;

                    case ":64":
                        // Recorded only so that it ends an open :86 group; nothing is written.
                        strMsg86Type = ":64";
                        break;

                    default:
                        // While the last handled tag is :86, any line not matched above becomes
                        // another Tekst under the current Advisering. That includes short lines
                        // and unhandled tags such as ':28'. The whole line is kept, because there
                        // is no tag to strip.
                        if (strMsg86Type == ":86")
                        {
                            // Tekst
                            if (intTekst >= 1)
                            {
                                intTekst++;
                                objNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", "");
                                objNode.InnerText = ConvertChar(arrLine[i]);
                                adviseringNode.AppendChild(objNode);
                            }
                        }

                        break;
                }
            }

            #endregion

            return true;
        }

        bool IConverter.ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            // Always throws; this channel has no currency list conversion.
            throw new Exception("Convertion of currency list is not supported");
        }

        bool IConverter.ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml)
        {
            // Hands the whole conversion to NETS.ConvertStandardFormat and returns its result.
            // Both arguments are passed by reference, so that call may replace either one.
            return (new NETS().ConvertStandardFormat(ref paymentForm, ref resultXml));
        }

        /// <summary>
        /// Builds one text block: an opening '{-' header, one record per Betaling from
        /// Utility.CreateRequestForTranfer, and a closing '-}'. The block is stored as CDATA under
        /// result/payments. Each payment also extends commaSeparated, which is passed in a single
        /// ExecuteTransactionFromString call after the loop. If any step throws, the handler is
        /// called and the exception is rethrown, so no result XML is built. With no Betaling
        /// elements, nothing is logged and payments holds an empty CDATA.
        /// </summary>
        bool IConverter.ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            XmlNodeList nodeList;
            XmlNode node;
            string strXML1 = "";
            string strXML2 = "";
            string strBetaling;
            int i;
            int intCounter;
            System.Text.StringBuilder sbTransFile = new System.Text.StringBuilder();
            string commaSeparated = "";
            int counter = 0;

            #region get messageID

            // This message id goes into every transaction log row built below.
            string messageId = QUAMEREN.LoggingCommenTools.ReturnMessageId(paymentXml);
            string now;
            string endTime = "";

            #endregion

            // CR LF, placed between the header lines.
            string strLB = Char.ConvertFromUtf32(13) + Char.ConvertFromUtf32(10);

            // Oprettelse af indbetaling
            nodeList = paymentXml.GetElementsByTagName("Betaling");

            if (nodeList.Count > 0)
            {
                try
                {
                    i = 0;
                    intCounter = -1;

                    foreach (XmlNode node2 in nodeList)
                    {
                        // now and endTime bracket the work on one payment and go into that
                        // payment's log row.
                        now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        node = node2;

                        // The header is written once and takes Afsenderbankswift from the first
                        // Betaling only, with line breaks turned into spaces.
                        if (i == 0)
                        {
                            strXML1 = "{-";
                            strXML1 = strXML1 + strLB + "HYVEDEMMGAT";
                            strXML1 = strXML1 + strLB + node.SelectSingleNode("Afsenderbankswift").InnerText.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
                            strXML1 = strXML1 + strLB + "101";

                            sbTransFile.AppendLine(strXML1);
                        }

                        strBetaling = "";

                        // i is 0 only for the first payment, which makes CreateRequestForTranfer
                        // put the shared header fields first; later payments get only their own
                        // fields.
                        Utility.CreateRequestForTranfer(ref strBetaling, ref node, i);

                        intCounter = intCounter + 1;
                        i = i + 1;

                        sbTransFile.AppendLine(strBetaling);
                        if (node2.SelectSingleNode("Betalingsmetode").InnerText != "" && node2.SelectSingleNode("Betalingsmetode") != null)
                        {
                            string paymentMethod = node2.SelectSingleNode("Betalingsmetode").InnerText;

                        }
                        endTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // The previous value is passed in and the return value replaces it, so the
                        // log values build up over the loop.
                        commaSeparated = QUAMEREN.DBConnection.GenerateColumnValuesForTransactionLog(commaSeparated, messageId, QUAMEREN.EnumTransactionType.Main(QUAMEREN.TransactionType.CommaSeparated), usedChannel, now, endTime, node2);
                        // Incremented only after a payment's log values are built, so in the catch
                        // block it equals the number of payments fully processed before the
                        // failure.
                        counter = counter + 1;

                    }

                    strXML2 = "-}";

                    sbTransFile.AppendLine(strXML2);

                    // Reached only when every payment succeeded; all log values go in this one
                    // call.
                    QUAMEREN.DBConnection.ExecuteTransactionFromString(commaSeparated);
                }
                catch (Exception ex)
                {
                    QUAMEREN.CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, ex, nodeList, counter);
                    throw ex;
                }
            }

            // Opret ResultXml
            #region Create XML

            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // LoadXml replaces any earlier content of resultXml.
            resultXml.LoadXml("<result></result>");

            XmlElement resultRootNode = resultXml.DocumentElement;
            XmlNode nPayments;
            XmlNode nCdata;

            nPayments = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            // The CDATA node keeps the CR LF breaks and any markup characters of the text block
            // unescaped in the result.
            nCdata = resultXml.CreateNode(XmlNodeType.CDATA, "", "");

            nPayments.AppendChild(nCdata);
            nCdata.InnerText = sbTransFile.ToString();
            resultRootNode.AppendChild(nPayments);

            #endregion

            return true;
        }

        /// <summary>
        /// Replaces resultXml with a fixed version string and returns true.
        /// </summary>
        bool IConverter.Version(ref XmlDocument resultXml)
        {
            // Oprid Xml-dokument til resultat
            #region Create XML

            resultXml.LoadXml("<result>" +
                                "<version>Dalrodex Handelsbanke Converter 1.00.10 (HB01)</version>" +
                                "</result>");

            #endregion

            return true;
        }

        #endregion

        #region Various methods

        /// <summary>
        /// Scans forward from intPos + 1 for "//". If it is absent, the line length is returned.
        /// Otherwise returns the index of the first slash.
        /// </summary>
        private int GetBankrefPos(int intPos, string strDocument)
        {
            int intCounter;
            bool blnFound = false;

            intCounter = intPos;

            while (blnFound == false)
            {
                intCounter++;

                // The bounds test comes first, so Substring never reads past the end when the
                // counter sits on the last character.
                if (intCounter + 1 < strDocument.Length && strDocument.Substring(intCounter, 1) == "/" && strDocument.Substring(intCounter + 1, 1) == "/")
                {
                    blnFound = true;
                }

                // Once no full pair can fit, the counter is set to the line length; the caller
                // reads that value as "no bank reference".
                if (intCounter + 1 >= strDocument.Length)
                {
                    intCounter = strDocument.Length;
                    blnFound = true;
                }
            }

            return intCounter;
        }

        /// <summary>
        /// Returns the index of the first 'S', 'N' or 'F' found from index 17 on. The counter is
        /// incremented before each test, so index 16 is never examined. The amount that starts at
        /// 15 therefore needs at least two characters, and none of them may be one of those
        /// letters.
        /// </summary>
        private int GetTransCodePos(string strDocument)
        {
            int intCounter;
            bool blnFound = false;

            intCounter = 16;

            while (blnFound == false)
            {
                intCounter++;

                string transCode = strDocument.Substring(intCounter, 1);

                if ((transCode == "S") || (transCode == "N") || (transCode == "F"))
                {
                    blnFound = true;
                }

                if (intCounter == strDocument.Length)
                {
                    blnFound = true;
                }
            }

            return intCounter;
        }

        /// <summary>
        /// Replaces each of six specific characters with æ, ø, å, Æ, Ø and Å in that order and
        /// leaves every other character unchanged. Only :86 text passes through it.
        /// </summary>
        private string ConvertChar(string strText)
        {
            string strRet = "";
            strRet = strText.Replace("‘", "æ").Replace("›", "ø").Replace("†", "å").Replace("’", "Æ").Replace("\u009D", "Ø").Replace("\u008F", "Å");
            return strRet;
        }

        /// <summary>
        /// Fills the 36 element names for a Postering. ConvertAccountStatement picks each name by
        /// its index, so reordering this list changes which value lands in which element.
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
}
