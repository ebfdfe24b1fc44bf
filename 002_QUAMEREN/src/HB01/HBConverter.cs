/*
 * Converts between tagged bank text and the host's XML. It parses a line-based account statement
 * into a Kontoudtog/Postering tree, turns XML payment orders into one tagged text request per
 * payment, and answers fixed queries for payment methods and a version string. The class is
 * exported through MEF as an IConverter, and each interface method that produces output loads a
 * fresh document into the caller's resultXml. Statement parsing keeps the current statement,
 * posting, Advisering and closing-balance nodes in locals, so :62, :86 and untagged continuation
 * lines attach to nodes made by earlier lines, and line order matters. Payment conversion flattens
 * each payment's text values, hands the copy to Utility.CreateRequestForTranfer, and sends all
 * transaction-log rows in one call after the loop.
 */
using System;
using System.Xml;
using System.ComponentModel.Composition;
using QUAMEREN;

namespace HB01
{
    /// <summary>
    /// The MEF attributes register the class under the IConverter contract, with Channel,
    /// Description and Bank metadata that an importing host can read without creating the instance.
    /// </summary>
    [Export(typeof(IConverter))]
    [ExportMetadata("Channel", "HB01")]
    [ExportMetadata("Description", "Handelsbanken")]
    [ExportMetadata("Bank", "")]
    public class HBConverter : IConverter
    {
		#region IConverter

        /// <summary>
        /// Returns one fixed methods block built from literal text, so the result never depends on
        /// input and the method always reports true.
        /// </summary>
        bool IConverter.GetPaymentMethods(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");
            XmlNode resultSpecific = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            resultSpecific.InnerXml = "<paymentmethod>1110200</paymentmethod><branchcode>HB01</branchcode><maxadvis>4</maxadvis><method></method><channel>DDK01</channel><channel2></channel2><description>Dansk indenlandsk almindelig betaling</description>";
            resultXml.DocumentElement.AppendChild(resultSpecific);

            return true;

        }
        /// <summary>
        /// Reads the lines with CommonTools.ReadFileLine and dispatches each one on its first three
        /// characters, so ':60F' and ':60M' both reach the ':60' case, and lines shorter than three
        /// characters fall to the default case. strTranslateTag remembers the last tag seen, which
        /// is how untagged lines are recognised as continuations of a ':86' text. Every element is
        /// created with strDepartment, which stays empty, as its namespace.
        /// </summary>
        bool IConverter.ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
            int Lines = 0;
            string[] strTxtRow = null;
            int intCount = 0;
            string strTranslateTag = "";
            string strDepartment = "";

            XmlNode nodeParent = null;
            XmlNode nodeChild = null;
            XmlNode nodeStatement = null;
            XmlNode node = null;
            XmlNode node2 = null;
            XmlNode nodePosting = null;

            // The loop below uses the returned count as the number of entries of strTxtRow to
            // read.
            Lines = CommonTools.ReadFileLine(accountStatement, ref strTxtRow);
            resultXml.LoadXml("<result><Bank>HB</Bank></result>");

            for (Int32 i = 0; (i <= (Lines - 1)); i++)
            {
                string Title;
                if (strTxtRow[i].Length >= 3) { Title = strTxtRow[i].Substring(0, 3); } else { Title = String.Empty; };
                switch (Title)
                {
                    case ":20":
                        strTranslateTag = ":20";
                        // Each ':20' line opens a new Kontoudtog under the root. It becomes
                        // nodeParent for the following ':25' and ':60' elements and nodeStatement,
                        // to which ':61' postings attach.
                        nodeParent = resultXml.DocumentElement;
                        node = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", strDepartment);
                        nodeParent.AppendChild(node);

                        nodeParent = node;
                        nodeStatement = nodeParent;
                        break;
                    case ":25":
                        strTranslateTag = ":25";
                        // Dannelsestidspunkt is always empty. For ':25:12345678901' the next two
                        // elements get '1234' (characters 4-7) and '5678901' (from character 8). A
                        // line shorter than 8 characters makes Substring throw.
                        node = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", strDepartment);
                        node.InnerText = "";
                        nodeParent.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", strDepartment);
                        node.InnerText = strTxtRow[i].Substring(4, 4);
                        nodeParent.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", strDepartment);
                        node.InnerText = strTxtRow[i].Substring(8);
                        nodeParent.AppendChild(node);
                        break;
                    case ":60":
                        strTranslateTag = ":60";
                        string sign;
                        // Character 5 decides the sign and the amount runs from character 15 to
                        // the end, so ':60F:D230101DKK1234,56' gives '-1234,56'. Slutsaldo starts
                        // with the same value, and node2 keeps it so that a later ':62' line can
                        // overwrite it.
                        if (strTxtRow[i].Substring(5, 1) == "D") { sign = "-"; } else { sign = ""; };
                        node = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", strDepartment);
                        node.InnerText = sign + strTxtRow[i].Substring(15);
                        nodeParent.AppendChild(node);
                        node2 = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", strDepartment);
                        node2.InnerText = sign + strTxtRow[i].Substring(15);
                        nodeParent.AppendChild(node2);
                        break;
                    case ":61":
                        // The line is cut by position. For ':61:2301050105D500,00NTRFref//bank'
                        // the value date is characters 4-9 ('230105'), and the posting date joins
                        // characters 4-5 with 10-13 ('23'+'0105'). Character 14 is the debit mark.
                        // GetTransCodePos finds 'N' at 21, so s5 is '500,00' and the type is
                        // 'TRF'. GetBankrefPos finds '//' at 28, so sText is 'ref' and sOurRef is
                        // 'bank'.
                        string[] strXml = new string[36];
                        string sEntryDate = strTxtRow[i].Substring(4, 2);
                        string sValueDate = strTxtRow[i].Substring(4, 6);
                        string sTheDate = sEntryDate + strTxtRow[i].Substring(10, 4);
                        string sSign = "";
                        int intTransCodePos = GetTransCodePos(strTxtRow[i]);
                        int intBankrefPos = GetBankrefPos(intTransCodePos + 4, strTxtRow[i]);
                        string s5 = strTxtRow[i].Substring(15, intTransCodePos - 15);
                        string sTransType = strTxtRow[i].Substring(intTransCodePos + 1, 3);
                        string sText = strTxtRow[i].Substring(intTransCodePos + 4, intBankrefPos - intTransCodePos - 4);
                        // With no '//' GetBankrefPos returns the line length, the guard fails and
                        // the bank reference stays empty.
                        string sOurRef = intBankrefPos + 2 <= strTxtRow[i].Length ? strTxtRow[i].Substring(intBankrefPos + 2) : "";
                        string sAmountOut = "";
                        string sAmountIn = "";
                        strTranslateTag = ":61";
                        InitAccXMLTags(ref strXml);

                        // Postings attach to the Kontoudtog of the latest ':20' line. Before any
                        // ':20', nodeStatement is null and AppendChild throws.
                        nodeParent = resultXml.DocumentElement;
                        nodeChild = nodeStatement;
                        node = resultXml.CreateNode(XmlNodeType.Element, "Postering", strDepartment);
                        nodeChild.AppendChild(node);
                        nodeChild = node;
                        if (strTxtRow[i].Substring(14, 1) == "D") { sSign = "-"; } else { sSign = ""; };
                        // The text between the type code and '//' goes to Egenreference (index 7)
                        // for debits and to Afsenderreference (index 8) for credits, and the other
                        // one stays empty. The same text is also written to Posteringstekst.
                        if (sSign == "-") { sAmountOut = sText; } else { sAmountIn = sText; };
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[0], strDepartment);
                        node.InnerText = sTransType;
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[1], strDepartment);
                        node.InnerText = sTheDate;
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[2], strDepartment);
                        node.InnerText = sValueDate;
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[3], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[4], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[5], strDepartment);
                        node.InnerText = sSign + s5;
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[6], strDepartment);
                        node.InnerText = sText;
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[7], strDepartment);
                        node.InnerText = sAmountOut;
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[8], strDepartment);
                        node.InnerText = sAmountIn;
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[9], strDepartment);
                        node.InnerText = sOurRef;
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[10], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        // Index 11 (Tekst) is not written here, because Tekst elements go under
                        // Advisering from ':86' lines. The remaining names are written empty,
                        // which gives every Postering the same element list.
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[12], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[13], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[14], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[15], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[16], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[17], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[18], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[19], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[20], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[21], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[22], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[23], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[24], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[25], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[26], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[27], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[28], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[29], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[30], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[31], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[32], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[33], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[34], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        node = resultXml.CreateNode(XmlNodeType.Element, strXml[35], strDepartment);
                        node.InnerText = "";
                        nodeChild.AppendChild(node);
                        // nodePosting keeps this Advisering element, so the ':86' line and its
                        // continuation lines that follow can add Tekst children to it.
                        nodePosting = resultXml.CreateNode(XmlNodeType.Element, "Advisering", strDepartment);
                        nodePosting.InnerText = "";
                        nodeChild.AppendChild(nodePosting);

                        break;
                    case ":86":
                        strTranslateTag = ":86";
                        // Text starts after the four-character tag and passes through ConvertChar.
                        // Setting intCount to 1 lets the default case accept continuation lines. A
                        // ':86' before any ':61' finds nodePosting null and throws.
                        nodeChild = nodePosting;
                        intCount = 1;
                        node = resultXml.CreateNode(XmlNodeType.Element, "Tekst", strDepartment);
                        node.InnerText = ConvertChar(strTxtRow[i].Substring(4));
                        nodeChild.AppendChild(node);
                        break;
                    case ":62":
                        strTranslateTag = ":62";
                        // Uses the ':60' rule (sign from character 5, amount from 15) to overwrite
                        // the Slutsaldo made by the latest ':60'. Before any ':60', node2 is null
                        // and this throws.
                        if (strTxtRow[i].Substring(5, 1) == "D") { sign = "-"; } else { sign = ""; };
                        node2.InnerText = sign + strTxtRow[i].Substring(15);
                        break;
                    case ":64":
                        // Only resets strTranslateTag, so untagged lines after ':64' are no longer
                        // ':86' continuations and are dropped.
                        strTranslateTag = ":64";
                        break;
                    default:
                        // An untagged line counts only while the last tag was ':86'. It becomes
                        // another Tekst under the same Advisering and is converted whole, since
                        // there is no tag to strip. Untagged lines after any other tag are
                        // ignored.
                        if (strTranslateTag == ":86")
                        {
                            nodeChild = nodePosting;
                            if (intCount >= 1)
                            {
                                // this is the second line or more
                                intCount = intCount + 1;
                                node = resultXml.CreateNode(XmlNodeType.Element, "Tekst", strDepartment);
                                node.InnerText = ConvertChar(strTxtRow[i]);
                                nodeChild.AppendChild(node);
                            }
                        }
                        break;
                }
            }
            return true;
        }
        /// <summary>
        /// Always throws, so resultXml is left untouched.
        /// </summary>
        bool IConverter.ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            throw new Exception("Convertion of currency list is not supported");
        }

        /// <summary>
        /// Delegates to QUAMEREN.NETS.ConvertStandardFormat and returns its result. Any change it
        /// makes through ref affects only this method's parameter, not the caller's string.
        /// </summary>
        bool IConverter.ConvertPaymentForm(string paymentForm, ref System.Xml.XmlDocument resultXml)
        {
            QUAMEREN.NETS nets = new QUAMEREN.NETS();

            return nets.ConvertStandardFormat(ref paymentForm, ref resultXml);
        }

        /// <summary>
        /// Builds one tagged text request per Betaling element and returns them together in one
        /// CDATA section. Timestamps taken before and after each conversion go into a
        /// transaction-log row. The rows accumulate in strTransactionString and go to
        /// ExecuteTransactionFromString once, after every payment has converted.
        /// </summary>
        bool IConverter.ConvertPayment(XmlDocument paymentXml, ref System.Xml.XmlDocument resultXml,string usedChannel)
        {
            XmlNodeList xmlPayment;
            XmlNode thePayment;
            string strBetalingsmetode = "";
            string strBetaling;

            int arrIndex = 0;
            int arrIndexMax = -1;
            System.Text.StringBuilder sbBetalinger = new System.Text.StringBuilder();

            string strTransactionString = "";
            string strReqTime = "";
            string strResTime = "";
            int NoOfProcessedRecords = 0;
            string requestId = LoggingCommenTools.ReturnMessageId(paymentXml);

            // getting all transfers from Xml document.
            xmlPayment = paymentXml.GetElementsByTagName("Betaling");
            // With no Betaling elements the try block is skipped, and the result still holds an
            // empty payments CDATA.
            if (xmlPayment.Count > 0) // if array is empty, no transfers
            {
                try
                {
                    arrIndex = 0;
                    arrIndexMax = -1;
                    
                    foreach (XmlNode nodeBetaling in xmlPayment)
                    {
                       strReqTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                       strBetaling = "";
                       // The method is read from the original node, not the flattened copy. A
                       // Betaling without Betalingsmetode throws NullReferenceException here,
                       // which the catch below reports.
                       strBetalingsmetode = nodeBetaling.SelectSingleNode("Betalingsmetode").InnerText;
                       thePayment = WithSingleLineValues(nodeBetaling);

                       switch (strBetalingsmetode)
                       {
                          // Only these codes, including an empty one, produce a request. Any other
                          // code leaves strBetaling empty, yet an empty line is still appended and
                          // the payment is still logged and counted.
                          case "CHQB":
                          case "URGP":
                          case "":
                          case "OTHR/EKON":
                             // arrIndex is the payment's zero-based position and becomes the
                             // suffix of the ':20' reference, so payments converted within the
                             // same second still differ.
                             Utility.CreateRequestForTranfer(ref strBetaling, ref thePayment, arrIndex);
                             break;
                          default:
                             break;
                       }
                       arrIndexMax = arrIndexMax + 1;
                       arrIndex = arrIndex + 1;
                       sbBetalinger.AppendLine(strBetaling);

                       strResTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                       strTransactionString = DBConnection.GenerateColumnValuesForTransactionLog(strTransactionString, requestId, EnumTransactionType.Main(TransactionType.CommaSeparated), usedChannel, strReqTime, strResTime, nodeBetaling);
                       NoOfProcessedRecords++;
                    }

                    DBConnection.ExecuteTransactionFromString(strTransactionString);
                }

                catch (Exception ex)
                {
                    // NoOfProcessedRecords tells the handler how many payments finished before the
                    // failure, and the exception then goes back to the caller.
                    CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel,ex,xmlPayment,NoOfProcessedRecords);
                    throw ex;
                }

            }
            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // The result is loaded only after all payments have converted, so on failure the
            // caller's resultXml keeps its previous content.
            resultXml.LoadXml("<result></result>");
            XmlElement resultElement = resultXml.DocumentElement;

            XmlNode resultSpecific = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            // CDATA keeps the request text unescaped. AppendLine separates payments with
            // Environment.NewLine, while lines within one payment use CR LF.
            XmlNode cdata = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            resultSpecific.AppendChild(cdata);
            cdata.InnerText = sbBetalinger.ToString();

            resultElement.AppendChild(resultSpecific);
            return true;
        }
        bool IConverter.Version(ref System.Xml.XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex Handelsbanke Converter 1.00.10 (HB01)</version></result>");

            return true;
        }
		#endregion
        #region local subs
        /// <summary>
        /// Deep-clones the payment and rewrites every text and CDATA value. CR LF, lone CR and lone
        /// LF each become a space, and leading colons are removed, so ':70:a\r\nb' becomes '70:a
        /// b'. The original node is unchanged. Because Utility joins fields with CR LF, this stops
        /// a value from adding an extra line or starting a line with a colon.
        /// </summary>
        private static XmlNode WithSingleLineValues(XmlNode payment)
        {
            XmlNode copy = payment.CloneNode(true);
            foreach (XmlNode text in copy.SelectNodes(".//text()"))
            {
                if (text.NodeType == XmlNodeType.Text || text.NodeType == XmlNodeType.CDATA)
                {
                    text.Value = text.Value.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").TrimStart(':');
                }
            }
            return copy;
        }
        /// <summary>
        /// Returns the index of the first "/" of the first "//" after intPos, or the string length
        /// if there is none.
        /// </summary>
        private int GetBankrefPos(int intPos, string strDocument)
        {
            int intCounter;
            bool SlashSlash;

            intCounter = intPos;
            SlashSlash = false;
            while (!SlashSlash)
            {
                intCounter++;
                // The search starts one past intPos, and the length guard keeps the second
                // Substring inside the string. For 'ab//c' with intPos 0, index 1 holds 'b/' and
                // index 2 holds '//', so 2 is returned.
                if (intCounter + 1 < strDocument.Length && (strDocument.Substring(intCounter, 1) == "/") && (strDocument.Substring(intCounter + 1, 1) == "/"))
                {
                    SlashSlash = true;
                }
                if (intCounter >= strDocument.Length)
                {
                    intCounter = strDocument.Length;
                    SlashSlash = true;
                }
            }

            return intCounter;

        }
        /// <summary>
        /// Returns the index of the first 'S', 'N' or 'F' at or after 17. In
        /// ':61:2301050105D500,00NTRF' that is 21, the character right after the amount. Starting
        /// at 17 passes over the dates, the debit mark and the first two amount characters.
        /// </summary>
        private int GetTransCodePos(string strDocument)
        {
            int intCounter;
            bool NotDone;

            NotDone = false;
            intCounter = 16;
            while (!NotDone)
            {
                intCounter = intCounter + 1;
                string a1 = strDocument.Substring(intCounter, 1);
                if (a1 == "S" || a1 == "N" || a1 == "F") { NotDone = true; };
                if (intCounter == strDocument.Length) { NotDone = true; };
            }

            return intCounter;

        }
        /// <summary>
        /// Replaces six specific characters with æ, ø, å, Æ, Ø and Å and keeps everything else. It
        /// is applied only to ':86' text and its continuation lines.
        /// </summary>
        private string ConvertChar(string strText)
        {
            return strText.Replace("‘", "æ").Replace("›", "ø").Replace("†", "å").Replace("’", "Æ").Replace("\u009D", "Ø").Replace("\u008F", "Å");
        }
        /// <summary>
        /// Fills the 36 element names by fixed index. ConvertAccountStatement writes every index
        /// except 11 in this order, so the array passed in needs at least 36 slots.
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
