/*
 * Converts between a bank channel's comma-separated files and XML result documents, and turns
 * payment XML into text lines. Account-statement lines are split by the quote-aware ParseAccRecord
 * into a 63-slot array, grouped into one Kontoudtog element per run of equal account numbers, and
 * each line becomes a Postering through CreateXMLAccStatement. Exchange-rate lines use the plain
 * splitter Parse and CreateXMLCurrList. Payments are dispatched on their Betalingsmetode to
 * Utility builders and logged in one batch. Each public converter reloads resultXml with a bare
 * result root, so anything the caller put there is replaced.
 */
using System;
using System.Xml;
using System.ComponentModel.Composition;
using System.Text;
using QUAMEREN;


namespace DBTSNK01
{
    /// <summary>
    /// Exported through MEF under both IConverter and IStatusConverter, so one instance serves both
    /// contracts; the Channel metadata value DBTSNK01 is what an importer can filter on to pick
    /// this converter.
    /// </summary>
    [Export(typeof(IConverter))]
    [Export(typeof(IStatusConverter))]
    [ExportMetadata("Channel", "DBTSNK01")]
    [ExportMetadata("Description", "Danske Bank Business Online")]
    [ExportMetadata("Bank", "")]
    public class DBTSConverter : IConverter, IStatusConverter
    {

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an IConverter
        /// reference, not through a DBTSConverter variable. It returns a single methods element
        /// with fixed content and always returns true.
        /// </summary>
        bool QUAMEREN.IConverter.GetPaymentMethods(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");

            XmlNode objNode = null;
            objNode = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            // InnerXml parses this markup into child elements, so the text must stay well-formed
            // XML or the assignment throws.
            objNode.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>DBTSNK01</branchcode><maxadvis></maxadvis><method>IBB</method><channel>UKA</channel><channel2></channel2><description>Kontooverførsel med kort advis</description>";
            resultXml.DocumentElement.AppendChild(objNode);



            return true;
        }
        /// <summary>
        /// Groups statement lines by the account number in field 3 and emits one Kontoudtog per
        /// group, with a Postering for every non-empty line. Grouping only compares with the
        /// previous line, so an account that reappears after another account gets a second
        /// Kontoudtog.
        /// </summary>
        public bool ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
            int intLines = 0;
            string[] strFileSource = null;
            string strDocNS = "";
            int intFields = 0;
            // Sized to 63 because CreateXMLAccStatement reads indexes up to 62; a line with more
            // than 63 fields makes ParseAccRecord index past the end and throw.
            string[] strFields = new string[63];
            XmlNode objNode;
            XmlNode objKontonummerNode = null;
            //Inital check on filecontent

            string strKontonr = "";

            // strFields is shared by every line, so it is cleared before each line is parsed.
            intLines = CommonTools.ReadFileLine(accountStatement, ref strFileSource);
            intFields = strFields.Length;
            // Only the first line is checked for the record marker in field 0; later lines are not
            // checked.
            intFields = ParseAccRecord(strFileSource[0], ",", strFields, false);
            // ParseAccRecord already strips the quotes around a quoted field, so this Replace only
            // removes quote characters left inside the value.
            if (strFields[0].Replace(char.ConvertFromUtf32(34), "") != "CMKXKSX")
            {
                throw new Exception("The file format is incorrect according to the channel");
            }

            strDocNS = "";

            resultXml.LoadXml("<result></result>");
            // Empty lines are skipped entirely, so they neither start a new account group nor
            // produce a Postering.
            for (int j = 0; j < intLines; j++)
            {
                if (strFileSource[j] != "")
                {
                    for (int k = 0; k < strFields.Length; k++)
                    {
                        strFields[k] = "";
                    }
                    intFields = ParseAccRecord(strFileSource[j], ",", strFields, false);
                    // strKontonr starts empty, so the first non-empty line always opens a group;
                    // after that a group opens only when field 3 changes from the previous line.
                    if (strKontonr != strFields[3])
                    {
                        XmlElement objRoot = resultXml.DocumentElement;
                        strKontonr = strFields[3];
                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", strDocNS);
                        objRoot.AppendChild(objNode);
                        XmlNode objKontoutog = objNode;
                        // Kept outside the if so that following lines of the same account append
                        // their Postering elements to this Kontoudtog.
                        objKontonummerNode = objKontoutog;
                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", strDocNS);
                        // Substring throws ArgumentOutOfRangeException if field 1 has fewer than 6
                        // characters.
                        objNode.InnerText = strFields[1].Substring(0, 6);
                        objKontoutog.AppendChild(objNode);
                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", strDocNS);
                        objNode.InnerText = "";
                        objKontoutog.AppendChild(objNode);
                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", strDocNS);
                        objNode.InnerText = strFields[3];
                        objKontoutog.AppendChild(objNode);
                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", strDocNS);
                        // The opening balance comes from the first line of each group only, with
                        // the decimal point swapped for a comma, e.g. 1234.50 becomes 1234,50.
                        objNode.InnerText = strFields[12].Replace(".", ",");
                        objKontoutog.AppendChild(objNode);
                        objNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", strDocNS);
                        objNode.InnerText = "";
                        objKontoutog.AppendChild(objNode);

                    }

                    CreateXMLAccStatement(intFields, strFields, ref resultXml, objKontonummerNode);

                }

            }

            return true;
        }

        /// <summary>
        /// Converts each non-empty line of the exchange-rate file into one Valuta element under the
        /// result root.
        /// </summary>
        public bool ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            int intLines;
            string[] strFileLines;
            int intFieldCount;
            string[] strFields = new string[9];
            strFileLines = null;
            intLines = CommonTools.ReadFileLine(exchangeRates, ref strFileLines);
            resultXml.LoadXml("<result></result>");

            for (int i = 0; i < intLines; i++)
            {
                if (strFileLines[i] == "")
                {
                    continue;
                }
                // Parse takes the line by ref and consumes it, so strFileLines[i] is empty after
                // this call. A line with more than 9 comma-separated fields overflows strFields
                // and throws.
                intFieldCount = Parse(ref strFileLines[i], ",", ref strFields, false);
                CreateXMLCurrList(intFieldCount, strFields, ref resultXml);
            }

            return true;
        }

        /// <summary>
        /// Payment-form text is handed to a NETS object; its result and return value are passed
        /// straight through.
        /// </summary>
        public bool ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml)
        {
            //NETS standard format
            NETS objNets = new NETS();
            return objNets.ConvertStandardFormat(ref paymentForm, ref resultXml);
        }

        /// <summary>
        /// Converts each Betaling element into a line of text chosen by its payment method, then
        /// writes one transaction-log batch for all of them. Output is a single CDATA section
        /// holding every produced line, in document order.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            XmlNodeList listBetaling;
            XmlNode objBetaling;
            string type = "";
            string betalingstype;
            int bCnt = 0;
            int i, j;
            StringBuilder strSetCounter = new StringBuilder();
            string strMessageId = "";
            string strColumnValues = "";
            string dtmStartTimeStamp = "";
            string dtmEndTimeStamp = "";

            // The message id is read once and shared by every log row built below.
            strMessageId = QUAMEREN.LoggingCommenTools.ReturnMessageId(paymentXml);

            // GetElementsByTagName searches the whole document, so Betaling elements at any depth
            // are included.
            listBetaling = paymentXml.GetElementsByTagName("Betaling");


            // With no Betaling elements nothing is logged, and the result still gets a payments
            // element with an empty CDATA section.
            if (listBetaling.Count > 0)
            {
                try
                {
                    i = 0;
                    j = -1;

                    foreach (XmlNode objBetalingTk in listBetaling)
                    {
                        dtmStartTimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        type = "";
                        // SelectSingleNode returns null when the child is missing, so a Betaling
                        // without Betalingsmetode fails here with a NullReferenceException and
                        // goes to the catch.
                        betalingstype = objBetalingTk.SelectSingleNode("Betalingsmetode").InnerText;
                        objBetaling = objBetalingTk;
                        // Each Utility builder receives type and the payment node by ref and
                        // leaves the converted text in type. Several codes share a builder, e.g.
                        // 23 and MTC both go to CreateForeignCheckTranfer.
                        switch (betalingstype)
                        {
                            case "IBB":
                                Utility.CreateDomesticAccountTransfer(ref type, ref objBetaling);
                                break;
                            case "IBK":
                                Utility.CreateDomesticPaymentformTransfer(ref type, ref objBetaling);
                                break;
                            case "PBS":
                                Utility.CreateDomesticErhvervsserviceTransfer(ref type, ref objBetaling);
                                break;
                            case "GIR":
                                Utility.CreateDomesticGiroTransfer(ref type, ref objBetaling);
                                break;
                            case "26":
                                Utility.CreateDomesticCheckTransfer(ref type, ref objBetaling);
                                break;
                            case "UBB":
                                Utility.CreateForeignAccountTranfer(ref type, ref objBetaling);
                                break;
                            case "23":
                            case "MTC":
                                Utility.CreateForeignCheckTranfer(ref type, ref objBetaling);
                                break;
                            case "NLK":
                            case "NLU":
                                Utility.CreateNoLocalForeignTranfer(ref type, ref objBetaling);
                                break;
                            case "NUK":
                                Utility.CreateNoForeignAccountTranfer(ref type, ref objBetaling);
                                break;
                            case "N23":
                            case "NTC":
                                Utility.CreateNoForeignCheckTranfer(ref type, ref objBetaling);
                                break;
                            case "SLK":
                            case "SLU":
                            case "SLG":
                            case "SLP":
                                Utility.CreateSeLocalForeignTranfer(ref type, ref objBetaling);
                                break;
                            case "SUK":
                                Utility.CreateSeForeignAccountTranfer(ref type, ref objBetaling);
                                break;
                            case "STC":
                            case "S23":
                                Utility.CreateSeForeignCheckTranfer(ref type, ref objBetaling);
                                break;
                            case "DEO":
                            case "DEE":
                            case "DEI":
                            case "DEC":
                                Utility.CreateDeLocalForeignTranfer(ref type, ref objBetaling);
                                break;
                            case "ULB":
                            case "ULC":
                            case "ULF":
                                Utility.CreateGbLocalForeignTranfer(ref type, ref objBetaling);
                                break;
                            case "FLK":
                                Utility.CreateSuLocalForeignTranfer(ref type, ref objBetaling);
                                break;
                            case "FUK":
                                Utility.CreateSuForeignAccountTranfer(ref type, ref objBetaling);
                                break;
                            case "F23":
                            case "FTC":
                                Utility.CreateSuForeignCheckTranfer(ref type, ref objBetaling);
                                break;
                            case "UDE":
                                Utility.CreateDeForeignAccountTranfer(ref type, ref objBetaling);
                                break;
                            case "UUK":
                            case "UTC":
                            case "U23":
                                Utility.CreateGbForeignAccountTranfer(ref type, ref objBetaling);
                                break;
                            case "USK":
                                Utility.CreateUSLocalAccountTranfer(ref type, ref objBetaling);
                                break;
                            case "FOA":
                                Utility.CreateAbroadAccountTranfer(ref type, ref objBetaling);
                                break;
                            case "FOC":
                                Utility.CreateAbroadCheckTranfer(ref type, ref objBetaling);
                                break;
                            default:
                                // An unknown method code stops the whole run; no log batch is
                                // written, because ExecuteTransactionFromString is reached only
                                // after the loop completes.
                                throw new Exception(string.Format("QUAMEREN error Message: {0} is not supported", betalingstype));
                        }
                        j++;
                        i++;
                        // AppendLine adds a line break after each payment's text, so the CDATA
                        // ends with a line break.
                        strSetCounter.AppendLine(type);

                        dtmEndTimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // The returned string is fed back in on the next iteration, so log values
                        // accumulate across payments and are executed together after the loop.
                        strColumnValues = QUAMEREN.DBConnection.GenerateColumnValuesForTransactionLog(strColumnValues, strMessageId, QUAMEREN.EnumTransactionType.Main(QUAMEREN.TransactionType.CommaSeparated), usedChannel, dtmStartTimeStamp, dtmEndTimeStamp, objBetalingTk);
                        // bCnt counts payments fully processed, including their log values; the
                        // exception handler receives it to know how many succeeded before the
                        // failure.
                        bCnt = bCnt + 1;
                    }

                    QUAMEREN.DBConnection.ExecuteTransactionFromString(strColumnValues);

                }
                catch (Exception ex)
                {
                    // The handler runs with the full list and the success count before the
                    // exception is rethrown to the caller.
                    QUAMEREN.CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, ex, listBetaling, bCnt);
                    throw ex;
                }

            }


            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // LoadXml replaces the whole document with a bare result root.
            resultXml.LoadXml("<result></result>");
            XmlElement root = resultXml.DocumentElement;
            XmlNode objXmlnode;
            XmlNode objXmlCDATAnode;
            objXmlnode = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            // A CDATA node keeps line breaks and markup characters in the converted text from
            // being parsed as XML.
            objXmlCDATAnode = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            objXmlnode.AppendChild(objXmlCDATAnode);
            objXmlCDATAnode.InnerText = strSetCounter.ToString();
            root.AppendChild(objXmlnode);
            return true;
        }

        public bool Version(ref XmlDocument resultXml)
        {
            // Returns a fixed version string inside result/version and always returns true.
            resultXml.LoadXml("<result><version>" + "Dalrodex Danske Bank Converter 1.00.01 (DBTS01)" + "</version></result>");

            return true;
        }

        public bool ConvertStatusFile(string statusFile, ref XmlDocument resultXml)
        {
            try
            {
                // Status-file conversion is done entirely by Utility.ConvertStatusFile, whose
                // result is returned as is.
                return Utility.ConvertStatusFile(statusFile, ref resultXml);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds one Valuta element from an exchange-rate line. Fields 3, 5, 6, 7 and 8 map to
        /// tags Dato, Valutakode, Nationalbankkurs, Kobskurs and Salgskurs; tags at indexes 1 and 6
        /// are never emitted.
        /// </summary>
        private void CreateXMLCurrList(int intFieldCount, string[] strFields, ref XmlDocument objXMLDoc)
        {
            string strDocNameSpace;
            XmlNode objNode;
            string[] strXmlTags = new string[7];

            InitCurrXmlTags(ref strXmlTags);

            XmlElement objRoot = objXMLDoc.DocumentElement;
            // Child elements take the root's namespace; after LoadXml with a bare result root this
            // is the empty namespace.
            strDocNameSpace = objRoot.NamespaceURI;

            objNode = objXMLDoc.CreateNode(XmlNodeType.Element, "Valuta", strDocNameSpace);
            objRoot.AppendChild(objNode);

            XmlNode objValutaNode = objNode;
            objNode = objXMLDoc.CreateNode(XmlNodeType.Element, strXmlTags[0], strDocNameSpace);
            objNode.InnerText = strFields[3];
            objValutaNode.AppendChild(objNode);
            objNode = objXMLDoc.CreateNode(XmlNodeType.Element, strXmlTags[2], strDocNameSpace);
            // Quote characters are removed because Parse does no quote handling and leaves them in
            // the field.
            objNode.InnerText = strFields[5].Replace(char.ConvertFromUtf32(34), "");
            objValutaNode.AppendChild(objNode);
            objNode = objXMLDoc.CreateNode(XmlNodeType.Element, strXmlTags[3], strDocNameSpace);
            // Rates get a decimal comma instead of a point, e.g. 745.23 becomes 745,23.
            objNode.InnerText = strFields[6].Replace(".", ",");
            objValutaNode.AppendChild(objNode);
            objNode = objXMLDoc.CreateNode(XmlNodeType.Element, strXmlTags[4], strDocNameSpace);
            objNode.InnerText = strFields[7].Replace(".", ",");
            objValutaNode.AppendChild(objNode);
            objNode = objXMLDoc.CreateNode(XmlNodeType.Element, strXmlTags[5], strDocNameSpace);
            objNode.InnerText = strFields[8].Replace(".", ",");
            objValutaNode.AppendChild(objNode);
        }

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



        /// <summary>
        /// Appends one Postering under the given Kontoudtog node. The parameter is reassigned
        /// locally to walk down into Postering and then Advisering; the caller's reference is
        /// unaffected because it is passed by value.
        /// </summary>
        private void CreateXMLAccStatement(int intFields, string[] strFields, ref XmlDocument xmlOut, XmlNode objKontonummerNode)
        {
            string strDocNameSpace = "";
            XmlNode objNode;
            string[] strXMLFlds = new string[36];
            // Tag names come from InitAccXMLTags by index, so the element order below follows the
            // index order used here, not the order in that table.
            InitAccXMLTags(ref strXMLFlds);
            strDocNameSpace = xmlOut.DocumentElement.NamespaceURI;

            objNode = xmlOut.CreateNode(XmlNodeType.Element, "Postering", strDocNameSpace);
            objKontonummerNode.AppendChild(objNode);
            objKontonummerNode = objNode;

            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[0], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[1], strDocNameSpace);
            // Dates in fields 4 and 5 are reordered by FormatAccDate and need at least 6
            // characters each.
            objNode.InnerText = FormatAccDate(strFields[4]);
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[2], strDocNameSpace);
            objNode.InnerText = FormatAccDate(strFields[5]);
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[3], strDocNameSpace);
            objNode.InnerText = strFields[6];
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[4], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[5], strDocNameSpace);
            // The plus sign is dropped and the point becomes a comma, e.g. +1500.75 becomes
            // 1500,75; a minus sign is kept.
            objNode.InnerText = strFields[7].Replace("+", "").Replace(".", ",");
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[6], strDocNameSpace);
            // ParseAccRecord turns a doubled quote inside a quoted field into a single quote, and
            // this Replace removes those too.
            objNode.InnerText = strFields[10].Replace(char.ConvertFromUtf32(34), "");
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[7], strDocNameSpace);
            objNode.InnerText = strFields[11];
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[8], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[9], strDocNameSpace);
            // Field 2 is written as the bank reference.
            objNode.InnerText = strFields[2];
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[10], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[12], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[13], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[14], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[15], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[16], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[17], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[18], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[19], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[20], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[21], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[22], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[23], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[24], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[25], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[26], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[27], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[28], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[29], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[30], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[31], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[32], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[33], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[34], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objNode = xmlOut.CreateNode(XmlNodeType.Element, strXMLFlds[35], strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);

            objNode = xmlOut.CreateNode(XmlNodeType.Element, "Advisering", strDocNameSpace);
            objNode.InnerText = "";
            objKontonummerNode.AppendChild(objNode);
            objKontonummerNode = objNode;

            // Writes one Tekst element for each of fields 14 through 62, 49 elements in all.
            // Fields the line did not supply hold empty strings because the caller clears the
            // array, so empty Tekst elements are still written.
            for (int i = 14; i < 63; i++)
            {
                objNode = xmlOut.CreateNode(XmlNodeType.Element, "Tekst", strDocNameSpace);
                objNode.InnerText = strFields[i];
                objKontonummerNode.AppendChild(objNode);
            }
        }

        /// <summary>
        /// Fills the 36 statement tag names by position; CreateXMLAccStatement relies on these
        /// indexes, so moving an entry changes which element a value lands in.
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
        /// Reverses the order of three two-character groups, e.g. 240315 becomes 15 + 03 + 24 =
        /// 150324. An input shorter than 6 characters throws ArgumentOutOfRangeException.
        /// </summary>
        private string FormatAccDate(string strDate)
        {
            return strDate.Substring(4, 2) + strDate.Substring(2, 2) + strDate.Substring(0, 2);
        }

        private void InitiateXML(ref XmlDocument xmlOut, string strDocNameSpace, string strBankCode)
        {
            xmlOut.LoadXml(strDocNameSpace);
            XmlElement objRoot = xmlOut.DocumentElement;
            strDocNameSpace = objRoot.NamespaceURI;

            XmlNode objNode = xmlOut.CreateNode(XmlNodeType.Element, "Bank", strDocNameSpace);
            objNode.InnerText = strBankCode;
            objRoot.AppendChild(objNode);
        }

        /// <summary>
        /// Splits one line on commas with quote handling, writes the fields into strTarget from
        /// index 0 and returns how many were written. A trailing comma adds no extra empty field,
        /// since the loop stops once the source is empty.
        /// </summary>
        private int ParseAccRecord(string strSource, string strParseChar, string[] strTarget, bool boolRemoveQoetes)
        {
            int intField = 0;
            int quoteMark = 0;
            int EOL;
            int accentMark;
            string strThisChar = "";
            string strTmp;

            do
            {

                strTmp = "";
                EOL = 0;
                accentMark = 0;

                // Exits once all input is used; without this the loop condition would keep it
                // going while free slots remain.
                if (strSource == "")
                {
                    break;
                }
                strThisChar = strSource.Substring(0, 1);
                // A field that starts with a quote is treated as quoted, and the opening quote is
                // dropped.
                if (strThisChar == char.ConvertFromUtf32(34))
                {
                    quoteMark = 1;
                    strSource = strSource.Substring(1, strSource.Length - 1);
                }
                else
                {
                    quoteMark = 0;
                }

                do
                {
                    if (strSource == "")
                    {
                        EOL = 1;
                    }
                    else
                    {
                        strThisChar = strSource.Substring(0, 1);

                        // A quote sets accentMark; a second quote right after it emits one literal
                        // quote, so "" inside a field becomes ". A single quote followed by
                        // another character is dropped.
                        if (strThisChar == char.ConvertFromUtf32(34))
                        {
                            if (accentMark == 1)
                            {
                                strTmp = strTmp + strThisChar;
                                accentMark = 0;
                            }
                            else
                            {
                                accentMark = 1;
                            }
                        }
                        else if (strThisChar == ",")
                        {
                            // A comma ends the field when the field is unquoted or directly
                            // follows a quote (the closing quote); otherwise a comma inside a
                            // quoted field is kept. Example: "a,b",12 gives a,b and 12.
                            if (quoteMark == 0 || accentMark == 1)
                            {
                                EOL = 1;
                            }
                            else
                            {
                                strTmp = strTmp + strThisChar;
                            }
                        }
                        else
                        {
                            accentMark = 0;
                            strTmp = strTmp + strThisChar;
                        }

                        // The character is removed even when it ended the field, so the delimiting
                        // comma is consumed before the next field starts.
                        strSource = strSource.Substring(1, strSource.Length - 1);
                    }

                } while (EOL != 1);

                // Throws IndexOutOfRangeException once intField reaches strTarget.Length, i.e.
                // when a line has more fields than the array.
                strTarget[intField] = strTmp;
                intField++;

            } while (strSource != "" || intField < strTarget.Length);

            return intField;

        }

        /// <summary>
        /// Plain split on strParseChar with no quote handling, so a delimiter inside quotes still
        /// splits. The source is consumed by ref and left empty. A trailing delimiter produces no
        /// final empty field, and an empty source still yields one empty field.
        /// </summary>
        private int Parse(ref string strSource, string strParseChar, ref string[] strTarget, bool boolRemoveQuotes)
        {
            int intTargetCount = 0;
            string strText = null;
            do
            {
                int intTmp = strSource.IndexOf(strParseChar);
                if (intTmp >= 0)
                {
                    strText = strSource.Substring(0, intTmp);
                    strSource = strSource.Substring(intTmp + 1, strSource.Length - intTmp - 1);
                }
                else
                {
                    strText = strSource;
                    strSource = "";
                }
                // With the flag set, every quote character in the field is removed, not only the
                // outer ones.
                if (boolRemoveQuotes == true)
                {
                    strTarget[intTargetCount] = strText.Replace(char.ConvertFromUtf32(34), "");
                }
                else
                {
                    strTarget[intTargetCount] = strText;
                }
                intTargetCount++;
            } while (strSource != "");
            return intTargetCount;
        }
    }
}
