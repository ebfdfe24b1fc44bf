/*
 * Plugs a bank channel into a converter host through MEF. It lists one payment method, turns
 * payment XML into generated text lines plus a transaction log, and turns a fixed-width account
 * statement file into Kontoudtog XML. ConvertPayment walks each Betaling element and hands it to a
 * Utility builder chosen by its Betalingsmetode code. It gathers the builder output into one CDATA
 * block and executes the accumulated log only once the loop over all payments has finished.
 * ConvertAccountStatement reads the file into lines, checks that the first line is a type 00
 * record, then lets CreateXMLAccStatementTag dispatch each line on its two-character record type
 * at offset 9, with CreateXMLAccPostering handing back nodes that later type 21 lines fill.
 */
using QUAMEREN;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace BEC01
{
    /// <summary>
    /// MEF export: a composition container can find this class as an IConverter and select it by
    /// its Channel metadata value BEC01; the Bank metadata is left empty.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IConverter))]
    [System.ComponentModel.Composition.ExportMetadata("Channel", "BEC01")]
    [System.ComponentModel.Composition.ExportMetadata("Description", "Bankernes Erhvervsservice")]
    [System.ComponentModel.Composition.ExportMetadata("Bank", "")]
    public class BECConverter : IConverter
    {
        /// <summary>
        /// Replaces whatever the caller's document held with a result root containing a single
        /// methods element; only ERH350 is advertised here, although ConvertPayment accepts more
        /// codes.
        /// </summary>
        bool IConverter.GetPaymentMethods(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");

            XmlNode xmlNode = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            // The assigned string is parsed into child elements of methods, so empty fields such
            // as maxadvis, channel and channel2 are still emitted as empty elements.
            xmlNode.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>BEC01</branchcode><maxadvis></maxadvis><method>ERH350</method><channel></channel><channel2></channel2><description>Bank til bank overførsel med tekstkode som advisering til modtager</description>";
            resultXml.DocumentElement.AppendChild(xmlNode);// Insert the new element into the document
            return true;
        }

        /// <summary>
        /// Reads the statement file into one string per line; the count returned by ReadFileLine,
        /// not the array length, bounds the later loop. A wrong format raises an exception rather
        /// than returning false.
        /// </summary>
        bool IConverter.ConvertAccountStatement(string accountStatement, ref System.Xml.XmlDocument resultXml)
        {
            int intLines;
            string[] strArrAccStatement = null;
            intLines = CommonTools.ReadFileLine(accountStatement, ref strArrAccStatement);
            // Only the first line is checked here; it must carry record type 00 at offset 9, and
            // all later lines are handled by the record dispatch in CreateXMLAccStatementTag.
            if (ValidateAccStatement(strArrAccStatement[0]))
            {
                CreateXMLAccStatementTag(strArrAccStatement, ref resultXml, intLines);
            }
            else
            {
                throw new Exception("The file format is incorrect according to the channel");
            }
            return true;
        }

        /// <summary>
        /// Currency lists are rejected unconditionally for this channel, so callers get an
        /// exception rather than a false result.
        /// </summary>
        bool IConverter.ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            throw new Exception("Convertion of currency list is not supported");
        }

        /// <summary>
        /// Payment forms are not parsed here; the string is passed by reference to
        /// NETS.ConvertStandardFormat, whose return value becomes this method's result.
        /// </summary>
        bool IConverter.ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml)
        {
            NETS objnets = new NETS();
            return objnets.ConvertStandardFormat(ref paymentForm, ref resultXml);
        }

        /// <summary>
        /// Returns true whenever it finishes; a failure surfaces as a rethrown exception after
        /// CustomExceptionHandler has been told how far processing got. With no Betaling elements
        /// nothing is logged or executed and the result holds an empty CDATA payload.
        /// </summary>
        bool IConverter.ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {

            XmlNodeList payments;
            XmlNode objPayment;
            string PmtMeans;
            string StrSQL = "";
            int i, j;
            StringBuilder sbCXML = new StringBuilder();
            string sbd_combinedSQLCommands = "";
            string SQLStartTime = "";
            string SQLEndTime = "";
            int NrOfProceedTransactions = 0;

            // The message id is read once from the incoming document and passed into every
            // payment's log entry.
            string messageId = LoggingCommenTools.ReturnMessageId(paymentXml);
            // Only direct Betaling children of the root element are selected; Betaling elements
            // nested deeper are not processed.
            payments = paymentXml.DocumentElement.SelectNodes("Betaling");

            if (payments.Count > 0)
            {
                try
                {
                    i = 0; j = -1;
                    foreach (XmlNode Payment1 in payments)
                    {
                        // Start and end timestamps with milliseconds bracket the work done for
                        // this single payment and go into its log entry.
                        SQLStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        StrSQL = "";
                        objPayment = Payment1;

                        // If a payment lacks Betalingsmetode, SelectSingleNode returns null and
                        // reading InnerText throws, which lands in the catch below like any other
                        // payment failure.
                        PmtMeans = objPayment.SelectSingleNode("Betalingsmetode").InnerText;

                        // Each builder writes its generated text into StrSQL by reference; an
                        // unknown code throws, so one unsupported payment stops the whole batch
                        // before the log is executed.
                        switch (PmtMeans)
                        {
                            case "ERH100"://Egenkontooverførsel Intern konto-til-konto Egne konti i bank - (Kun i dag)
                                Utility.CreateOwnDomesticAccountTransfer(ref StrSQL, objPayment);
                                break;
                            case "ERH350":// Domestic Account-to-account payment to third party via central bank - (D+1)
                            case "ERH351":// Domestic Account-to-giro payment to third party via central bank - (D+1)
                            case "ERH352":// Domestic Account-to-account payment to third party via central bank - (D+2)
                            case "ERH354":// Domestic Account-to-account payment to third party via central bank - Fixrate* (D+1)
                            case "ERH355":// Domestic Account-to-giro payment to third party via central bank - Fixrate*(D+1)
                            case "ERH356":// Domestic Account-to-account payment to third party via central bank - Fixrate*(D+2)
                            case "ERH357":// Domestic Account-to-account payment to third party via central bank - central bank - Gage<1mill - (D+2)
                            case "ERH358":// Domestic Account-to-giro payment to third party via central bank - Gage<1mill - (D+2)
                            case "ERH750":// Domestic Account-to-account payment to third party via central bank - Gage < 1 mill - Fixrate* (D+1)
                            case "ERH755":// Domestic Account-to-account payment to third party via central bank - Ingen profilering* - (D+2)
                            case "ERH756":// Domestic Account-to-account payment to third party via central bank - Ingen profilering*  - Fixrate* (D+1)
                                // All the domestic third-party codes above share one builder; the
                                // differences noted in their case comments are not distinguished
                                // at this point.
                                Utility.CreateDomesticTransfer(ref StrSQL, objPayment);
                                break;
                            case "ERH400"://Cross-border Account-to-account payment to third party via central bank - (EBA 2 day service level)
                            case "ERH500"://Cross-border Account-to-account payment immediately to third party - (EBA 1 day service level)
                                Utility.CreateForeignTransfer(ref StrSQL, objPayment);
                                break;
                            case "ERH401":// Cross-border Request payment/credit advice
                                Utility.CreateForeignRequest(ref StrSQL, objPayment);
                                break;
                            default:
                                throw new Exception(String.Format("QUAMEREN error Message: {0} is not supported", PmtMeans));
                        }
                        j = j + 1;
                        i = i + 1;
                        // Each payment's output becomes one line of the returned CDATA text, in
                        // document order.
                        sbCXML.AppendLine(StrSQL);

                        if (objPayment.SelectSingleNode("Betalingsmetode").InnerText != "" && objPayment.SelectSingleNode("Betalingsmetode") != null)
                        {
                            string strTransactionType = objPayment.SelectSingleNode("Betalingsmetode").InnerText;
                        }

                        SQLEndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // The accumulated string is passed in and the returned value replaces it,
                        // so entries for all payments build up in one string that is executed once
                        // after the loop.
                        sbd_combinedSQLCommands = DBConnection.GenerateColumnValuesForTransactionLog(sbd_combinedSQLCommands, messageId, EnumTransactionType.Main(TransactionType.CommaSeparated), usedChannel, SQLStartTime, SQLEndTime, objPayment);
                        // Counts payments fully processed; on failure it tells the handler how
                        // many came before the failing one, e.g. 2 when the third payment throws.
                        NrOfProceedTransactions++;
                    }
                    // Runs only after the loop, so if any payment throws, none of the accumulated
                    // log entries is executed.
                    DBConnection.ExecuteTransactionFromString(sbd_combinedSQLCommands);
                }
                catch (Exception ex)
                {
                    // The handler receives the channel, the whole payment list and the processed
                    // count; the exception is then rethrown, so the result document below is not
                    // built on failure.
                    CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, ex, payments, NrOfProceedTransactions);
                    throw ex;
                }
            }

            //Create result
            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // LoadXml discards anything the caller's document held, leaving just the result root.
            resultXml.LoadXml("<result></result>");
            XmlElement root = resultXml.DocumentElement;

            XmlNode nextNode = resultXml.CreateNode(XmlNodeType.Element, "payments", "");

            // A CDATA section carries the generated lines without escaping, so angle brackets or
            // ampersands in them appear as written.
            XmlNode cdataNode = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            nextNode.AppendChild(cdataNode);
            cdataNode.InnerText = sbCXML.ToString();
            root.AppendChild(nextNode);

            return true;
        }

        bool IConverter.Version(ref XmlDocument resultXml)
        {
            // Overwrites the document with a fixed version string; nothing is computed.
            resultXml.LoadXml("<result><version>Dalrodex Bankernes EDB Central Converter 1.00.20 (BEC01)</version></result>");
            return true;
        }

        /// <summary>
        /// Builds the statement XML from fixed-width lines keyed on the record type at offsets
        /// 9-10: 00 gives the creation date, 10 opens a Kontoudtog with its start balance, 20 adds
        /// a Postering, 21 adds advice text or currency data to the latest posting, and 90 fills
        /// the closing balance. Nodes carried between lines make the record order significant,
        /// since each 20, 21 and 90 line relies on what earlier 10 and 20 lines left behind.
        /// </summary>
        private void CreateXMLAccStatementTag(string[] strDocument, ref XmlDocument docXMLIn, int intLines)
        {
            string strNameSpace = "";
            // Kontoudtog tags
            XmlNode node, currKontoudtogNode = null;
            XmlNode currPosteringNode = null;
            XmlNode tmpNode = null;
            XmlNode advisNode = null;
            XmlNode valutakodeNode = null;
            XmlNode valutakursNode = null;
            XmlNode saldoNode = null;
            string priceSign = "";
            string strDate = "";

            // The root starts with a Bank element; each type 10 record appends another Kontoudtog
            // beside it, so a file with several accounts yields several Kontoudtog elements.
            docXMLIn.LoadXml("<result><Bank>BEC</Bank></result>");
            node = docXMLIn.DocumentElement;
            // Bounded by intLines from ReadFileLine, which must not exceed the array length.
            for (int j = 0; j < intLines; j++)
            {
                // Every line must be at least 11 characters long or Substring throws
                // ArgumentOutOfRangeException; record types not listed fall through the switch and
                // add nothing.
                string record = strDocument[j].Substring(9, 2);
                switch (record)
                {
                    case "99": //End of message 
                        // continue moves on to the next line; no closing step is needed because
                        // elements are appended as soon as they are created.
                        continue;
                    case "00": //Begin of message
                        // The eight characters from offset 30 are kept as text and reused as
                        // Dannelsestidspunkt for every later Kontoudtog, so a 10 record before any
                        // 00 gets an empty date.
                        strDate = strDocument[j].Substring(30, 8);
                        break;
                    case "10": //Account description
                        node = docXMLIn.CreateNode(XmlNodeType.Element, "Kontoudtog", strNameSpace);// <Kontoudtog>                  
                        docXMLIn.DocumentElement.AppendChild(node);
                        currKontoudtogNode = node;
                        // Create individual tags under Kontoudtog
                        node = docXMLIn.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", strNameSpace); //<Dannelsestidspunkt>
                        node.InnerText = strDate;
                        currKontoudtogNode.AppendChild(node);
                        node = docXMLIn.CreateNode(XmlNodeType.Element, "Regnummer", strNameSpace);//<Regnummer>
                        node.InnerText = strDocument[j].Substring(11, 4);
                        currKontoudtogNode.AppendChild(node);
                        node = docXMLIn.CreateNode(XmlNodeType.Element, "Kontonummer", strNameSpace);
                        // Leading zeros are stripped, e.g. 0001234567 becomes 1234567; an all-zero
                        // field becomes an empty string.
                        node.InnerText = strDocument[j].Substring(15, 10).TrimStart(new char[] { '0' });
                        currKontoudtogNode.AppendChild(node);
                        node = docXMLIn.CreateNode(XmlNodeType.Element, "Startsaldo", strNameSpace);
                        //Get muliplyer sign for balance
                        if (strDocument[j].Substring(46, 1) == "D")
                        {
                            priceSign = "-";
                        }
                        else
                        {
                            priceSign = "";
                        }
                        // The 17 digits at offset 29 are hundredths: 00000000000012345 parses to
                        // 12345 and becomes 123.45, or -123.45 when offset 46 holds D.
                        // double.Parse and ToString both use the current culture, so the decimal
                        // separator follows it.
                        node.InnerText = priceSign + (double.Parse(strDocument[j].Substring(29, 17)) / 100).ToString();
                        currKontoudtogNode.AppendChild(node);
                        // Slutsaldo is appended empty now so it sits after Startsaldo; a type 90
                        // record fills it later through saldoNode.
                        saldoNode = docXMLIn.CreateNode(XmlNodeType.Element, "Slutsaldo", strNameSpace); //Prepare name for future tag Slutsaldo
                        currKontoudtogNode.AppendChild(saldoNode);
                        break;
                    case "20":
                        // A fresh Advisering is made for each posting and attached inside it by
                        // CreateXMLAccPostering; the type 21 lines that follow add Tekst children
                        // to it.
                        advisNode = docXMLIn.CreateNode(XmlNodeType.Element, "Advisering", strNameSpace); //Create set of tags for Posteringsoplysninger
                        CreateXMLAccPostering(strDocument[j], ref docXMLIn, ref currKontoudtogNode, ref advisNode, ref valutakodeNode, ref valutakursNode);
                        break;
                    case "21":
                        // The five-digit subtype at offset 11 selects the kind of continuation
                        // line; subtypes not listed add nothing.
                        string tag = strDocument[j].Substring(11, 5);
                        switch (tag)
                        {
                            case "00010":
                                // The current Kontoudtog is parked in tmpNode while text goes to
                                // the Advisering of the latest posting, then restored; this needs
                                // a preceding 20 line, as advisNode is otherwise null.
                                tmpNode = currKontoudtogNode;
                                currKontoudtogNode = advisNode;
                                // Text runs from offset 16 to the end of the line; the length test
                                // skips lines with fewer than two text characters, e.g. a
                                // 17-character line adds no Tekst.
                                if (strDocument[j].Length > 17)
                                {
                                    var lenText = strDocument[j].Length - 16;
                                    node = docXMLIn.CreateNode(XmlNodeType.Element, "Tekst", strNameSpace);
                                    node.InnerText = ConvertChar(strDocument[j].Substring(16, lenText));
                                    currKontoudtogNode.AppendChild(node);
                                }
                                currKontoudtogNode = tmpNode;
                                break;
                            case "00020":
                                tmpNode = currKontoudtogNode;
                                currKontoudtogNode = advisNode;

                                if (strDocument[j].Length > 17)
                                {
                                    var lenText = strDocument[j].Length - 16;
                                    node = docXMLIn.CreateNode(XmlNodeType.Element, "Tekst", strNameSpace);
                                    node.InnerText = ConvertChar(strDocument[j].Substring(16, lenText));
                                    currKontoudtogNode.AppendChild(node);
                                }
                                currKontoudtogNode = tmpNode;
                                break;
                            case "00030":
                                tmpNode = currKontoudtogNode;
                                currKontoudtogNode = advisNode;
                                // Subtype 00030 text starts one position later, at offset 17, with
                                // the length test shifted to match.
                                if (strDocument[j].Length > 18)
                                {
                                    var lenText = strDocument[j].Length - 17;
                                    node = docXMLIn.CreateNode(XmlNodeType.Element, "Tekst", strNameSpace);
                                    node.InnerText = ConvertChar(strDocument[j].Substring(17, lenText));
                                    currKontoudtogNode.AppendChild(node);
                                }
                                currKontoudtogNode = tmpNode;
                                break;
                            case "00031":
                                tmpNode = currKontoudtogNode;
                                currKontoudtogNode = advisNode;
                                if (strDocument[j].Length > 17)
                                {
                                    var lenText = strDocument[j].Length - 16;
                                    node = docXMLIn.CreateNode(XmlNodeType.Element, "Tekst", strNameSpace);
                                    node.InnerText = ConvertChar(strDocument[j].Substring(16, lenText));
                                    currKontoudtogNode.AppendChild(node);
                                }
                                currKontoudtogNode = tmpNode;
                                break;
                            case "00040":
                                // Fills the Valutakode and Valutakurs elements that
                                // CreateXMLAccPostering left empty for the latest posting; needs a
                                // preceding 20 line.
                                valutakodeNode.InnerText = strDocument[j].Substring(34, 3);
                                // The rate is rebuilt from a 12-digit integer part without leading
                                // zeros and a 6-digit fraction joined by a comma, e.g.
                                // 000000000007 and 450000 give 7,450000.
                                valutakursNode.InnerText = strDocument[j].Substring(16, 12).TrimStart(new char[] { '0' }) + "," + strDocument[j].Substring(28, 6);
                                break;
                            case "00050":
                                // continue leaves both switches and moves to the next line, so
                                // 00050 lines are skipped.
                                continue;
                        }
                        break;
                    // Closing balance: 18 digits at offset 20 in hundredths, negated when offset
                    // 38 holds D, written into the Slutsaldo left empty by the last type 10
                    // record; a 90 line before any 10 line finds saldoNode null.
                    case "90":
                        if (strDocument[j].Substring(38, 1) == "D")
                        {
                            priceSign = "-";
                        }
                        else
                        {
                            priceSign = "";
                        }
                        saldoNode.InnerText = priceSign + (double.Parse(strDocument[j].Substring(20, 18)) / 100).ToString();
                        break;

                }

            }

        }

        /// <summary>
        /// Appends one Postering under the node passed as objCurrNode and fills it from fixed
        /// positions of a type 20 line, which must be at least 102 characters long because the
        /// reference field ends there. Through the ref parameters it hands back the empty
        /// Valutakode and Valutakurs nodes and leaves objCurrNode pointing at the Kontoudtog it
        /// received.
        /// </summary>
        private void CreateXMLAccPostering(String strPostering,
                                        ref XmlDocument objXMLdoc,
                                        ref XmlNode objCurrNode,
                                        ref XmlNode objAdvisNode,
                                        ref XmlNode objValutakodeNode,
                                        ref XmlNode objValutakursNode)
        {

            // 36 slots, matching indices 0 to 35 filled by InitAccXMLTags.
            string[] tags = new string[36];
            InitAccXMLTags(ref tags);


            string strNameSpace = "";
            XmlNode node;
            string priceSign;
            XmlNode tmpNode;

            // objCurrNode is the caller's currKontoudtogNode by reference; it is saved because it
            // is redirected to the new Postering while children are added and must be restored at
            // the end.
            tmpNode = objCurrNode;
            node = objXMLdoc.CreateNode(XmlNodeType.Element, "Postering", strNameSpace); //<Postering>                  
            objCurrNode.AppendChild(node);
            objCurrNode = node;
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[0], strNameSpace);
            // Posting type from offset 81 is written first, then booking and value dates of eight
            // characters each from offsets 11 and 19.
            node.InnerText = strPostering.Substring(81, 3);
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[1], strNameSpace);
            node.InnerText = strPostering.Substring(11, 8);
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[2], strNameSpace);
            node.InnerText = strPostering.Substring(19, 8);
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[3], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            // Valutakode and Valutakurs start empty and are handed back by reference so a later
            // 21/00040 line can fill them; without such a line they stay empty.
            objValutakodeNode = node;
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[4], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            objValutakursNode = node;
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[5], strNameSpace);

            if (strPostering.Substring(45, 1) == "D")
            {
                priceSign = "-";
            }
            else
            {
                priceSign = "";
            }

            // Amount of 18 digits at offset 27 in hundredths, negative when offset 45 holds D,
            // e.g. 000000000000050000 with D gives -500.
            node.InnerText = priceSign + (double.Parse(strPostering.Substring(27, 18)) / 100).ToString();
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[6], strNameSpace);
            // Text of 35 characters at offset 46, with the letter mapping of ConvertChar applied
            // and padding trimmed.
            node.InnerText = ConvertChar(strPostering.Substring(46, 35)).Trim();
            objCurrNode.AppendChild(node);
            // The sign chooses where the 18-character reference at offset 84 goes: debits put it
            // in Egenreference, credits in Afsenderreference, and the other element stays empty so
            // both are present.
            if (priceSign == "-")//Udbetaling
            {
                node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[7], strNameSpace);
                node.InnerText = ConvertChar(strPostering.Substring(84, 18));
                objCurrNode.AppendChild(node);
                node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[8], strNameSpace);
                node.InnerText = "";
                objCurrNode.AppendChild(node);
            }
            else//Indbetaling
            {
                node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[7], strNameSpace);
                node.InnerText = "";
                objCurrNode.AppendChild(node);
                node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[8], strNameSpace);
                node.InnerText = ConvertChar(strPostering.Substring(84, 18));
                objCurrNode.AppendChild(node);
            }
            // The remaining elements are emitted empty so every Postering has the same shape;
            // index 11 (Tekst) is not written here, since Tekst elements come from 21 lines under
            // Advisering.
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[9], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[10], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[12], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[13], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[14], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[15], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[16], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[17], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[18], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[19], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[20], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[21], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[22], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[23], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[24], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[25], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[26], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[27], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[28], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[29], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[30], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[31], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[32], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[33], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[34], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            node = objXMLdoc.CreateNode(XmlNodeType.Element, tags[35], strNameSpace);
            node.InnerText = "";
            objCurrNode.AppendChild(node);
            // Advisering goes in last; because the caller still holds the same node object, Tekst
            // children added by later 21 lines appear inside this posting.
            objCurrNode.AppendChild(objAdvisNode);
            // Restores the caller's node so later lines attach to the Kontoudtog rather than to
            // this Postering.
            objCurrNode = tmpNode;
        }


        /// <summary>
        /// Maps six specific characters in statement text to æ, ø, å, Æ, Ø and Å; every occurrence
        /// is replaced and all other characters are left unchanged.
        /// </summary>
        private string ConvertChar(string p)
        {
            return p.Replace("‘", "æ").Replace("›", "ø").Replace("†", "å").Replace("’", "Æ").Replace("\u009D", "Ø").Replace("\u008F", "Å");
        }

        /// <summary>
        /// Fills the element names used by CreateXMLAccPostering; the array passed in must hold at
        /// least 36 entries.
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
        /// Accepts the file only when the first line's record type at offsets 9-10 is 00; a line
        /// shorter than 11 characters makes Substring throw instead of returning false.
        /// </summary>
        private bool ValidateAccStatement(string strRecord0)
        {
            if (strRecord0.Substring(9, 2) == "00")
            {
                return true;
            }
            else
            {
                return false;
            }
        }


    }
}
