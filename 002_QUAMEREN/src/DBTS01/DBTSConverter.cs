/*
 * Converts between this channel's comma-separated bank files and the program's XML result
 * documents, and is exported through MEF as both a payment converter and a status converter. For
 * account statements and currency lists, the bank's text is split into lines by
 * CommonTools.ReadFileLine. Each line is tokenised by one of two private parsers (quote-aware
 * ParseAccRecord, or plain Parse), and the resulting field array is mapped by position into a
 * fresh "<result>" document. Payments go the other way: each Betaling element is routed by its
 * Betalingsmetode code to a Utility builder. The built lines are joined with CR LF and wrapped in
 * a CDATA section, with one transaction-log batch written only after every payment has been built.
 * Payment forms and status files are handed wholesale to other converters.
 */
using System;
using System.Xml;
using QUAMEREN;
using System.Xml.Schema;
using System.ComponentModel.Composition;

namespace DBTS01
{
    /// <summary>
    /// This class handles the conversion between XML and the Danske Bank Business Online format
    /// </summary>
    [Export(typeof(QUAMEREN.IConverter))]
    [Export(typeof(QUAMEREN.IStatusConverter))]
    [ExportMetadata("Channel", "DBTS01")]
    [ExportMetadata("Description", "Danske Bank Business Online")]
    [ExportMetadata("Bank", "")]
    public class DBTSConverter : QUAMEREN.IConverter, QUAMEREN.IStatusConverter
    {

        #region GetPaymentMethods

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an IConverter
        /// reference. It replaces whatever resultXml held with a result that lists exactly one
        /// payment method, built from fixed literal values.
        /// </summary>
        bool QUAMEREN.IConverter.GetPaymentMethods(ref XmlDocument resultXml)
        {
            // LoadXml discards any earlier content of the caller's document, so the method always
            // returns a document with a single methods element.
            resultXml.LoadXml("<result></result>");

            XmlNode XmlMethodsNode = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            // The child elements are supplied as one literal InnerXml fragment, so they are parsed
            // in the document's context and appear in this order.
            XmlMethodsNode.InnerXml = "<paymentmethod>1110100</paymentmethod>" +
                                        "<branchcode>DBTS01</branchcode>" +
                                        "<maxadvis></maxadvis>" +
                                        "<method>IBB</method>" +
                                        "<channel>UKA</channel>" +
                                        "<channel2></channel2>" +
                                        "<description>Kontooverførsel med kort advis</description>";
            resultXml.DocumentElement.AppendChild(XmlMethodsNode);

            return true;
        }
        #endregion

        #region Account statement conversion

        /// <summary>
        /// Each non-empty line is one posting record. Consecutive lines with the same value in
        /// field 3 share one Kontoudtog element, which carries the header values taken from the
        /// first line of that run, followed by one Postering per line. The first line must be a
        /// non-empty record whose field 0, with quotes removed, equals the fixed marker; otherwise
        /// the method throws before any output is built.
        /// </summary>
        public bool ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
            int intReadLineCount = 0;
            string[] fileLines = null;

            // ReadFileLine fills fileLines and returns how many lines to visit. Only that count
            // bounds the loop below, not fileLines.Length.
            intReadLineCount = CommonTools.ReadFileLine(accountStatement, ref fileLines);

            // 63 slots cover field 0 through field 62, the highest index read by
            // CreateXMLAccStatement's Advisering loop, so a record must not split into more than
            // 63 fields.
            int intFields = 63;
            string[] strFields = new string[intFields];

            // Parses only the first line, to validate the marker before resultXml is touched. If
            // the check fails, the caller's document is left unchanged.
            intFields = ParseAccRecord(fileLines[0], ",", strFields, false);

            // ParseAccRecord already drops the enclosing quotes of a quoted field. The Replace
            // also removes quotes that an unquoted field might keep, so "X" and X compare alike.
            if (strFields[0].Replace(char.ConvertFromUtf32(34), "") != "CMKXKSX")
            {
                throw new Exception("The file format is incorrect according to the channel");
            }
            
            string strNameSpace = "";
            
            resultXml.LoadXml("<result></result>");
            
            XmlElement rootxmlOut = resultXml.DocumentElement;

            XmlNode objKontouodgNode = null;
            XmlNode objKontonummerNode = null;

            string lastLineKontoNumber = "";

            // Empty lines are skipped entirely. They neither create a posting nor break the
            // current account group, because lastLineKontoNumber is only compared on records that
            // are parsed.
            for (int intReadLine = 0; intReadLine < intReadLineCount; intReadLine++)
            {
                if (fileLines[intReadLine] != "")
                {
                    // ParseAccRecord writes only the fields it finds, so without this reset a
                    // short line would inherit trailing values from the previous line. Clearing to
                    // "" also makes absent fields render as empty Tekst elements rather than null
                    // text.
                    for (int intField = 0; intField < strFields.Length; intField++)
                    {
                        strFields[intField] = "";
                    }

                    // The returned count is passed along, but the field array itself always has 63
                    // slots, of which the unfound ones were just set to "".
                    intFields = ParseAccRecord(fileLines[intReadLine], ",", strFields, false);

                    // Grouping compares only with the previous parsed line. Accounts A, B, A in
                    // that order produce three Kontoudtog elements, not two.
                    if (lastLineKontoNumber != strFields[3])
                    {
                        lastLineKontoNumber = strFields[3];

                        // strNameSpace is "", so these elements carry no namespace, matching the
                        // plain "<result>" root.
                        objKontouodgNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", strNameSpace);

                        rootxmlOut.AppendChild(objKontouodgNode);

                        objKontonummerNode = objKontouodgNode;

                        var objXMLNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", strNameSpace);
                        // Takes the first six characters of field 1, so that field must be at
                        // least six characters long. For example, "2403151200" yields "240315".
                        objXMLNode.InnerText = strFields[1].Substring(0, 6);
                        objKontonummerNode.AppendChild(objXMLNode);

                        objXMLNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", strNameSpace);
                        objXMLNode.InnerText = "";
                        objKontonummerNode.AppendChild(objXMLNode);

                        objXMLNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", strNameSpace);
                        objXMLNode.InnerText = strFields[3];
                        objKontonummerNode.AppendChild(objXMLNode);

                        objXMLNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", strNameSpace);
                        // Swaps the decimal point for a comma, so "1234.56" becomes "1234,56".
                        // Only the first line of each account run supplies Startsaldo.
                        objXMLNode.InnerText = strFields[12].Replace(".", ",");
                        objKontonummerNode.AppendChild(objXMLNode);

                        objXMLNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", strNameSpace);
                        objXMLNode.InnerText = "";
                        objKontonummerNode.AppendChild(objXMLNode);
                    }

                    // Every parsed line, including the one that opened a new group, adds one
                    // Postering under the current account node.
                    CreateXMLAccStatement(intFields, strFields, ref resultXml, objKontonummerNode);
                }
            }
            return true;
        }

        /// <summary>
        /// Each non-empty line of the file becomes one Valuta element. Parse keeps quotes, splits on the
        /// comma and must not produce more than nine fields per line.
        /// </summary>
        public bool ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            int intReadLineCount;
            string[] fileLines;
            int intFields;
            string[] strFields = new string[9];
            int intLine;

            fileLines = null;

            // ReadFileLine fills fileLines and returns the number of lines to walk.
            intReadLineCount = CommonTools.ReadFileLine(exchangeRates, ref fileLines);

            resultXml.LoadXml("<result></result>");

            // Blank lines are skipped, so they add no Valuta element.
            for (intLine = 0; intLine < intReadLineCount; intLine++)
            {
                if (fileLines[intLine] == "")
                {
                    continue;
                }
                // Passing fileLines[intLine] by ref lets Parse consume it, so after this call the
                // array element is "". strFields is not cleared between lines, so if a line has
                // fewer than nine fields, the later slots keep the previous line's values, or stay
                // null on the first line.
                intFields = Parse(ref fileLines[intLine], ",", ref strFields, false);

                // Appends one Valuta element per line, built from fields 3 and 5 to 8 of the
                // current field array.
                CreateXMLCurrList(intFields, strFields, ref resultXml);
            }
            return true;
        }

        #endregion

        #region PaymentForms

        /// <summary>
        /// Delegates all work to the standard-format converter. The result and any exception come
        /// straight from that call, and paymentForm is passed by ref only to this method's own
        /// copy.
        /// </summary>
        public bool ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml)
        {
            NETS objNets = new NETS();
            //it maps to the NETS convert
            bool rtn = objNets.ConvertStandardFormat(ref paymentForm, ref resultXml);
            return rtn;
        }

        #endregion
        #region Payments
        /// <summary>
        /// Builds one output line per Betaling element, chosen by its Betalingsmetode code, and
        /// collects the log values as it goes. The log batch is executed only once every payment
        /// has been built, so a failure on any payment writes no log batch. On failure, the handler
        /// is told how many payments succeeded, and the exception is rethrown. With no Betaling
        /// elements, the result still contains an empty payments CDATA.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            string strPaymentCode = "";
            string strOutputText = "";
            string strLogCommand = "";
            int successfulIterations = 0;
            XmlNodeList PaymentNodes;
            // The message id is read once from the whole input document and reused for every
            // payment's log entry.
            var MessageId = LoggingCommenTools.ReturnMessageId(paymentXml);
            // GetElementsByTagName searches the whole document, so Betaling elements at any depth
            // are converted, in document order.
            PaymentNodes = paymentXml.GetElementsByTagName("Betaling");

            if (PaymentNodes.Count > 0)
            {
                try
                {
                    foreach (XmlNode nodePayment in PaymentNodes)
                    {
                        // Timestamp taken before the payment line is built. Together with the one
                        // taken after, it brackets the build time in the log entry.
                        var transactionBuilderTimeIBlr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        string strOutput = "";

                        // Get the payment method
                        strPaymentCode = nodePayment.SelectSingleNode("Betalingsmetode").InnerText;

                        // A foreach iteration variable cannot be passed by ref, so the node is
                        // copied into a local to satisfy the builders' ref parameters.
                        XmlNode nodeTemp = nodePayment;
                        // Codes that share a builder are stacked case labels. For example, "23"
                        // and "MTC" both go to CreateForeignCheckTranfer. Matching is exact and
                        // case-sensitive, and SelectSingleNode returns null when a Betaling has no
                        // Betalingsmetode child, so that child is required.
                        switch (strPaymentCode)
                        {
                            case "IBB":
                                Utility.CreateDomesticAccountTransfer(ref strOutput, ref nodeTemp);
                                break;
                            case "IBK":
                                Utility.CreateDomesticPaymentformTransfer(ref strOutput, ref nodeTemp);
                                break;
                            case "PBS":
                                Utility.CreateDomesticErhvervsserviceTransfer(ref strOutput, ref nodeTemp);
                                break;
                            case "GIR":
                                Utility.CreateDomesticGiroTransfer(ref strOutput, ref nodeTemp);
                                break;
                            case "26":
                                Utility.CreateDomesticCheckTransfer(ref strOutput, ref nodeTemp);
                                break;
                            case "UBB":
                                Utility.CreateForeignAccountTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "23":
                            case "MTC":
                                Utility.CreateForeignCheckTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "NLK":
                            case "NLU":
                                Utility.CreateNoLocalForeignTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "NUK":
                                Utility.CreateNoForeignAccountTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "N23":
                            case "NTC":
                                Utility.CreateNoForeignCheckTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "SLK":
                            case "SLU":
                            case "SLG":
                            case "SLP":
                                Utility.CreateSeLocalForeignTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "SUK":
                                Utility.CreateSeForeignAccountTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "STC":
                            case "S23":
                                Utility.CreateSeForeignCheckTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "DEO":
                            case "DEE":
                            case "DEI":
                            case "DEC":
                                Utility.CreateDeLocalForeignTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "ULB":
                            case "ULC":
                            case "ULF":
                                Utility.CreateGbLocalForeignTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "FLK":
                                Utility.CreateSuLocalForeignTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "FUK":
                                Utility.CreateSuForeignAccountTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "F23":
                            case "FTC":
                                Utility.CreateSuForeignCheckTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "UDE":
                                Utility.CreateDeForeignAccountTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "UUK":
                            case "UTC":
                            case "U23":
                                Utility.CreateGbForeignAccountTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "USK":
                                Utility.CreateUSLocalAccountTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "FOA":
                                Utility.CreateAbroadAccountTranfer(ref strOutput, ref nodeTemp);
                                break;
                            case "FOC":
                                Utility.CreateAbroadCheckTranfer(ref strOutput, ref nodeTemp);
                                break;
                            default:
                                // An unknown code aborts the whole batch. It is caught below,
                                // reported with the count of payments already built, and rethrown,
                                // so no partial output is returned.
                                throw new Exception(String.Format("QUAMEREN error Message: {0} is not supported", strPaymentCode));
                        }

                        // Each payment line is terminated by CR (13) followed by LF (10),
                        // including the last one.
                        char lineChar = (char)13;
                        string str = strOutput + lineChar + char.ConvertFromUtf32(10);

                        strOutputText = strOutputText + str;

                        var transactionBuilderTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // Appends this payment's log values to strLogCommand, which accumulates
                        // across the loop and is executed as a single batch after the loop.
                        strLogCommand = DBConnection.GenerateColumnValuesForTransactionLog(strLogCommand, MessageId, EnumTransactionType.Main(TransactionType.CommaSeparated),
                            usedChannel, transactionBuilderTimeIBlr, transactionBuilderTime, nodePayment);

                        // Counts payments that were fully built and logged, so the exception
                        // handler can tell which of the nodes in PaymentNodes were processed.
                        successfulIterations++;
                    }
                    // Runs only after the loop finishes without an exception, so the log is
                    // written for all payments or for none.
                    DBConnection.ExecuteTransactionFromString(strLogCommand);
                }

                #region  CatchBlock

                catch (Exception ex)
                {
                    // Receives the full node list and the success count; for example, a failure on
                    // the third payment passes 2.
                    CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, ex, PaymentNodes, successfulIterations);
                    throw ex;
                }

                #endregion Catchblock
            }

            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // Loading here replaces any earlier content of the caller's document, so only the new
            // result remains.
            resultXml.LoadXml("<result></result>");

            XmlElement rootxmlOut = resultXml.DocumentElement;

            XmlNode XmlNodePayments = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            // The payment text goes into a CDATA section, so its CR LF line breaks and any
            // markup-like characters are kept as raw text rather than escaped.
            XmlNode XmlNodeCDATA = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            XmlNodePayments.AppendChild(XmlNodeCDATA);
            // The CDATA content is set after the section is attached. The content it holds is the
            // same either way.
            XmlNodeCDATA.InnerText = strOutputText.ToString();
            rootxmlOut.AppendChild(XmlNodePayments);

            return true;
        }
        #endregion

        #region Version

        /// <summary>
        /// Replaces the caller's document with a fixed result holding the converter's version text.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex Danske Bank Converter 1.00.01 (DBTS01)</version></result>");
            return true;
        }

        #endregion
        #region Helper functions

        #region Currency conversion

        /// <summary>
        /// Appends one Valuta element to the root, holding five children taken from fields 3, 5, 6,
        /// 7 and 8. Tag slots 1 and 6 are filled by InitCurrXmlTags but never emitted.
        /// </summary>
        private void CreateXMLCurrList(int intFieldCount, string[] strFields, ref XmlDocument objXMLDoc)
        {
            string strNameSpace;
            XmlNode objXMLNode;
            string[] strxmlTags = new string[7];

            // The tag table is rebuilt on every call, once per currency line.
            InitCurrXmlTags(ref strxmlTags);

            XmlElement objRootElement = objXMLDoc.DocumentElement;
            // The root comes from "<result>" with no namespace, so NamespaceURI is "" and the
            // children are namespace-free.
            strNameSpace = objRootElement.NamespaceURI;

            objXMLNode = objXMLDoc.CreateNode(XmlNodeType.Element, "Valuta", strNameSpace);
            objRootElement.AppendChild(objXMLNode);

            XmlNode objVValutaNode = objXMLNode;

            // Dato is copied from field 3 as it is, including any quotes, because Parse was called
            // without quote removal.
            objXMLNode = objXMLDoc.CreateNode(XmlNodeType.Element, strxmlTags[0], strNameSpace);
            objXMLNode.InnerText = strFields[3];
            objVValutaNode.AppendChild(objXMLNode);

            // Valutakode is the only currency field stripped of quote characters.
            objXMLNode = objXMLDoc.CreateNode(XmlNodeType.Element, strxmlTags[2], strNameSpace);

            objXMLNode.InnerText = strFields[5].Replace(char.ConvertFromUtf32(34), "");
            objVValutaNode.AppendChild(objXMLNode);

            objXMLNode = objXMLDoc.CreateNode(XmlNodeType.Element, strxmlTags[3], strNameSpace);

            // The three rates switch the decimal point to a comma; for example, "745.32" becomes
            // "745,32".
            objXMLNode.InnerText = strFields[6].Replace(".", ",");
            objVValutaNode.AppendChild(objXMLNode);

            objXMLNode = objXMLDoc.CreateNode(XmlNodeType.Element, strxmlTags[4], strNameSpace);

            objXMLNode.InnerText = strFields[7].Replace(".", ",");
            objVValutaNode.AppendChild(objXMLNode);

            objXMLNode = objXMLDoc.CreateNode(XmlNodeType.Element, strxmlTags[5], strNameSpace);

            objXMLNode.InnerText = strFields[8].Replace(".", ",");
            objVValutaNode.AppendChild(objXMLNode);
        }
        /// <summary>
        /// Fills a seven-slot array that CreateXMLCurrList indexes by position, so reordering it
        /// changes which element name each field gets.
        /// </summary>
        private void InitCurrXmlTags(ref string[] xmlTags)
        {
            xmlTags[0] = "Dato";
            xmlTags[1] = "Tidspunkt";
            xmlTags[2] = "Valutakode";
            xmlTags[3] = "Nationalbankkurs";
            xmlTags[4] = "Kobskurs";
            xmlTags[5] = "Salgskurs";
            xmlTags[6] = "Kurstype";
        }
        #endregion

        #region AccountStatement conversion

        /// <summary>
        /// Appends one Postering under the given account node, with a fixed sequence of child
        /// elements whose order follows the tag table (slot 11 skipped), then an Advisering element
        /// holding fields 14 to 62 as Tekst children. Only fields 2, 4, 5, 6, 7, 10 and 11 fill the
        /// flat elements; the rest are emitted empty.
        /// </summary>
        private void CreateXMLAccStatement(int intFields, string[] strFields, ref XmlDocument xmlOut, XmlNode objKontonummerNode)
        {
            string strNameSpace = "";

            XmlNode objXMLNode;
            XmlNode objPosteringNode;

            // 36 slots match the indexes 0 to 35 written by InitAccXMLTags.
            string[] strXMLTags = new string[36];

            InitAccXMLTags(ref strXMLTags);

            // Empty here, because the root is a plain "<result>", so every Postering child is
            // namespace-free.
            strNameSpace = xmlOut.DocumentElement.NamespaceURI;

            objPosteringNode = objKontonummerNode;

            // Postering is attached before its children are built, so it lands after any earlier
            // Postering of the same account, keeping file order.
            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, "Postering", strNameSpace);
            objKontonummerNode.AppendChild(objXMLNode);

            objPosteringNode = objXMLNode;

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[0], strNameSpace);
            objXMLNode.InnerText = "";
            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[1], strNameSpace);

            // Posteringsdato and Rentedato pass through FormatAccDate, so fields 4 and 5 need at
            // least six characters each.
            objXMLNode.InnerText = FormatAccDate(strFields[4]);

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[2], strNameSpace);

            objXMLNode.InnerText = FormatAccDate(strFields[5]);

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[3], strNameSpace);

            objXMLNode.InnerText = strFields[6];

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[4], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[5], strNameSpace);

            // Strips '+' (code 43) and turns the decimal point into a comma. For example,
            // "+150.00" becomes "150,00", and "-20.5" becomes "-20,5".
            objXMLNode.InnerText = strFields[7].Replace(char.ConvertFromUtf32(43), "").Replace(".", ",");

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[6], strNameSpace);

            // Posteringstekst loses any quote characters; other text fields are copied unchanged.
            objXMLNode.InnerText = strFields[10].Replace(char.ConvertFromUtf32(34), "");

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[7], strNameSpace);

            objXMLNode.InnerText = strFields[11];

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[8], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[9], strNameSpace);

            // Bankreference takes field 2, which comes before the date fields in the record.
            objXMLNode.InnerText = strFields[2];

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[10], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            // Jumps from slot 10 to slot 12, so the "Tekst" name in slot 11 is not emitted as a
            // flat element. Tekst appears only inside Advisering.
            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[12], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[13], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[14], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[15], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[16], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[17], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[18], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[19], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[20], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[21], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[22], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[23], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[24], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[25], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[26], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[27], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[28], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[29], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[30], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[31], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[32], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[33], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[34], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLTags[35], strNameSpace);

            objXMLNode.InnerText = "";

            objPosteringNode.AppendChild(objXMLNode);

            // Advisering is appended last, after all the flat elements.
            objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, "Advisering", strNameSpace);
            objXMLNode.InnerText = "";
            objPosteringNode.AppendChild(objXMLNode);

            // Further children go under Advisering instead of Postering.
            objPosteringNode = objXMLNode;

            // Always emits 49 Tekst elements, one for each of fields 14 to 62. Fields the line
            // lacked were reset to "" by the caller, so they show as empty elements.
            for (int indexNr = 14; indexNr < 63; indexNr++)
            {
                objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, "Tekst", strNameSpace);

                objXMLNode.InnerText = strFields[indexNr];

                objPosteringNode.AppendChild(objXMLNode);
            }
        }

        /// <summary>
        /// Fills the 36-slot name table used by CreateXMLAccStatement. Slots are addressed by
        /// index, so the order here sets each element's name.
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

        /// <summary>
        /// Reverses the order of the three two-character groups in the first six characters:
        /// "123456" becomes "563412". A string shorter than six characters throws
        /// ArgumentOutOfRangeException from Substring.
        /// </summary>
        private string FormatAccDate(string strDate)
        {
            return strDate.Substring(4, 2) + strDate.Substring(2, 2) + strDate.Substring(0, 2);
        }
        #endregion

        /// <summary>
        /// Loads strDocNameSpace as XML text, not as a namespace. It then reuses that parameter to
        /// hold the root's namespace URI, so the added Bank element shares the root's namespace.
        /// </summary>
        private void InitiateXML(ref XmlDocument xmlOut, string strDocNameSpace, string strBankCode)
        {
            xmlOut.LoadXml(strDocNameSpace);
            XmlElement objRootElement = xmlOut.DocumentElement;

            strDocNameSpace = objRootElement.NamespaceURI;

            XmlNode objXMLNode = xmlOut.CreateNode(XmlNodeType.Element, "Bank", strDocNameSpace);

            objXMLNode.InnerText = strBankCode;

            objRootElement.AppendChild(objXMLNode);
        }

        /// <summary>
        /// Quote-aware splitter that writes fields into strTarget from index 0 and returns how many
        /// it wrote. Input must not hold more fields than strTarget has slots. A field that opens
        /// with a quote may contain commas, and a doubled quote inside it yields one literal quote.
        /// The field ends at a comma that follows the closing quote. A trailing comma adds no empty
        /// field. For example, "a,b",c gives 2 fields: a,b and c.
        /// </summary>
        private int ParseAccRecord(string strSource, string strParseChar, string[] strTarget, bool boolRemoveQuoetes)
        {
            int intCount = 0;
            int intComma = 0;

            do
            {
                string strTemp = "";
                int intBrk = 0;
                int intComfound = 0;

                // Ends the loop once the input is used up, whatever the slot count. This is what
                // makes the method return the number of fields found rather than strTarget.Length.
                if (strSource == "")
                {
                    break;
                }

                // A leading quote switches this field into quoted mode (intComma = 1) and is
                // dropped from the field value.
                var lastValue = strSource.Substring(0, 1);

                if (lastValue == char.ConvertFromUtf32(34))
                {
                    intComma = 1;

                    strSource = strSource.Substring(1, strSource.Length - 1);
                }
                else
                {
                    intComma = 0;
                }

                // Consumes one character per pass until a field-ending comma or the end of input.
                do
                {
                    if (strSource == "")
                    {
                        intBrk = 1;
                    }
                    else
                    {
                        lastValue = strSource.Substring(0, 1);

                        // intComfound records that the previous character was a quote. A second
                        // quote in a row appends one literal quote, and a comma right after a
                        // quote ends a quoted field.
                        if (lastValue == char.ConvertFromUtf32(34))
                        {
                            if (intComfound == 1)
                            {
                                strTemp += lastValue;
                                intComfound = 0;
                            }
                            else
                            {
                                intComfound = 1;
                            }
                        }
                        else if (lastValue == ",")
                        {
                            // Outside quoted mode, any comma ends the field; inside, only one
                            // right after a quote does, and otherwise the comma is kept as data.
                            if (intComma == 0 || intComfound == 1)
                            {
                                intBrk = 1;
                            }
                            else
                            {
                                strTemp += lastValue;
                            }
                        }
                        else
                        {
                            // Any ordinary character clears the quote flag, so a lone quote in the
                            // middle of an unquoted field is dropped rather than kept.
                            intComfound = 0;

                            strTemp += lastValue;
                        }
                        // The ending comma is consumed here too, so the next field starts just
                        // after it.
                        strSource = strSource.Substring(1, strSource.Length - 1);
                    }
                } while (intBrk != 1);

                // Stores the finished field and advances. Leaving the inner loop at the end of
                // input also stores the last field.
                strTarget[intCount] = strTemp;
                intCount = intCount + 1;
            } while (strSource != "" || intCount < strTarget.Length);

            return intCount;
        }

        /// <summary>
        /// Splits on each occurrence of strParseChar without regard to quotes, writing fields from
        /// index 0 and returning their count. strSource is consumed through ref and ends as "". For
        /// example, "x,y,z" gives 3 fields, and "a,b," gives 2, because the trailing empty field is
        /// not produced.
        /// </summary>
        private int Parse(ref string strSource, string strParseChar, ref string[] strTarget, bool boolRemoveQuotes)
        {
            int intPtr = 0;
            string strTemp = null;

            do
            {
                // When no separator is left, the remaining text becomes the last field and
                // strSource is emptied, which ends the loop.
                int intPos = strSource.IndexOf(strParseChar);

                if (intPos >= 0)
                {
                    strTemp = strSource.Substring(0, intPos);

                    // Drops the field and its one-character separator from the front of the input.
                    // Any separator longer than one character would leave its extra characters
                    // behind.
                    strSource = strSource.Substring(intPos + 1, strSource.Length - intPos - 1);
                }
                else
                {
                    strTemp = strSource;

                    strSource = "";
                }

                // With quote removal on, every '"' in the field is deleted, not just the enclosing
                // ones.
                if (boolRemoveQuotes == true)
                {
                    strTarget[intPtr] = strTemp.Replace(char.ConvertFromUtf32(34), "");
                }
                else
                {
                    strTarget[intPtr] = strTemp;
                }
                // An empty input still runs the loop once and yields one empty field, since the
                // do-while checks only after the first pass.
                intPtr = intPtr + 1;

            } while (strSource != "");
            return intPtr;
        }
        #endregion

        #region QUAMEREN.IStatusConverter Members

        /// <summary>
        /// Delegates to Utility.ConvertStatusFile, which fills resultXml, and returns its result.
        /// </summary>
        public bool ConvertStatusFile(string statusFile, ref XmlDocument resultXml)
        {
            bool rtn;
            try
            {
                rtn = Utility.ConvertStatusFile(statusFile, ref resultXml);
                return rtn;

            }
            catch
            {
                // A bare throw rethrows the caught exception with its stack trace intact, so
                // callers see the original failure.
                throw;
            }

        }

        #endregion
    }
}
