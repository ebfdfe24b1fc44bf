/*
 * Converts between bank file formats and XML for the BD01 channel, and a host that imports
 * IConverter can find it by its exported metadata. Account statements come in as lines of
 * comma-separated, double-quoted fields. ParseAccRecord splits each line into a 69-slot array, and
 * CreateXMLAccStatement turns one line into a Postering element under a Kontoudtog element.
 * Payments go the other way: ConvertPayment reads the Betaling elements of an XML document and
 * builds a start record, one record per payment and an end record. It returns these lines as CDATA
 * and logs each payment to the database in one batch.
 */
using System;
using System.Text;
using QUAMEREN;
using System.Xml;
using System.ComponentModel.Composition;

namespace BD01
{
    /// <summary>
    /// The export and its metadata let a composition host pick this converter by its Channel value
    /// among other IConverter exports.
    /// </summary>
    [Export(typeof(IConverter))]
    [ExportMetadata("Channel", "BD01")]
    [ExportMetadata("Description", "Bankernes Data Central")]
    [ExportMetadata("Bank", "")]

    public class BDConverter : IConverter
    {
        /// <summary>
        /// Replaces any existing content of resultXml with a result root that holds a single
        /// methods element. The method code written here is the one that ConvertPayment routes to
        /// CreateDomesticTransfer05.
        /// </summary>
        bool IConverter.GetPaymentMethods(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");

            XmlNode methods = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            methods.InnerXml = "<paymentmethod>1110100</paymentmethod>" +
                               "<branchcode>BD01</branchcode>" +
                               "<maxadvis></maxadvis>" +
                               "<method>IB030202000005</method>" +
                               "<channel>2</channel>" +
                               "<channel2>0</channel2>" +
                               "<description>Indenlandsk overførsel/check</description>";
            resultXml.DocumentElement.AppendChild(methods);

            return true;
        }
        
        /// <summary>
        /// Expects the first line to be a header whose first field equals a fixed code, and throws
        /// otherwise. Each later line, except the last, becomes a Postering. Consecutive lines for
        /// the same account share one Kontoudtog element. When the account changes, a new
        /// Kontoudtog is started at the root. An account that reappears after another one gets a
        /// second Kontoudtog.
        /// </summary>
        bool IConverter.ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
            int recordCounter = 0;
            string[] stringArray = null;
            string emptyString;
            int parseResult;
            string lastAccNo;
            // Sized for the largest record that ParseAccRecord may fill. A line with more than 69
            // fields overruns it and throws.
            string[] accFields = new string[69];
            XmlNode currNode;
            XmlNode tempNode = null;
            string oldAccNo = "";

            // Fills stringArray with the file's lines and returns their count, which sets the loop
            // bound below.
            recordCounter = CommonTools.ReadFileLine(accountStatement, ref stringArray);

            emptyString = "";

            resultXml.LoadXml("<result><Bank>BD</Bank></result>");
            currNode = resultXml.DocumentElement;

            // The delimiter is quote-comma-quote, so commas inside a quoted field do not split it.
            parseResult = ParseAccRecord(stringArray[0], Convert.ToChar(34) + "," + Convert.ToChar(34), ref accFields, true);

            if (accFields[0] != "ED000000000003")
            {
                throw new System.Exception("The file format is incorrect according to the channel");
            }

            // The header's second field is kept and copied into Dannelsestidspunkt of every
            // Kontoudtog.
            lastAccNo = accFields[1];

            bool createNode;
            // Starts at 1 to skip the header and stops at recordCounter - 2, so the final line is
            // never turned into a posting.
            for (int intRecordCounter = 1; intRecordCounter < recordCounter - 1; intRecordCounter++)
            {
                // This first parse only supplies field 5 for the account check. It reuses the
                // previous array, so slots past this record's last field can still hold old
                // values.
                parseResult = ParseAccRecord(stringArray[intRecordCounter], Convert.ToChar(34) + "," + Convert.ToChar(34), ref accFields, true);

                // Field 5 packs the registration number at characters 1-4 and the account number
                // at characters 5-14. It must be at least 15 characters long, or Substring throws.
                if (oldAccNo == "")
                {
                    oldAccNo = accFields[5].Substring(5, 10);
                    createNode = true;
                }
                else if (oldAccNo == accFields[5].Substring(5, 10))
                {
                    createNode = false;
                }
                else
                {                    
                    // Moving back to the root makes the new Kontoudtog a sibling of the previous
                    // one, not a child of it.
                    currNode = resultXml.DocumentElement;
                    oldAccNo = accFields[5].Substring(5, 10);
                    createNode = true;

                }
                if (createNode)
                {
                    tempNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", emptyString);
                    currNode.AppendChild(tempNode);

                    // Later postings for this account are appended under this Kontoudtog until the
                    // account number changes.
                    currNode = tempNode;

                    tempNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", emptyString);
                    tempNode.InnerText = lastAccNo;
                    currNode.AppendChild(tempNode);

                    tempNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", emptyString);
                    tempNode.InnerText = accFields[5].Substring(1, 4);
                    currNode.AppendChild(tempNode);

                    tempNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", emptyString);
                    tempNode.InnerText = oldAccNo;
                    currNode.AppendChild(tempNode);

                    // The opening and closing balances are always written empty.
                    tempNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", emptyString);
                    tempNode.InnerText = "";
                    currNode.AppendChild(tempNode);

                    tempNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", emptyString);
                    tempNode.InnerText = "";
                    currNode.AppendChild(tempNode);
                }

                // A fresh array makes sure fields left over from a longer earlier record cannot
                // leak into this posting's Advisering texts.
                accFields = new string[69];

                parseResult = ParseAccRecord(stringArray[intRecordCounter], Convert.ToChar(34) + "," + Convert.ToChar(34), ref accFields, true);

                CreateXMLAccStatement(parseResult, accFields, ref resultXml, currNode);              
            }
            return true;
        }

        /// <summary>
        /// Exchange rate lists are rejected for this channel on every call.
        /// </summary>
        bool IConverter.ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            throw new System.Exception("Convertion of currency list is not supported");
        }

        /// <summary>
        /// Hands the payment form to ConvertStandardFormat unchanged and returns its result.
        /// </summary>
        bool IConverter.ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml)
        {
            NETS Nets = new NETS();
            return Nets.ConvertStandardFormat(ref paymentForm, ref resultXml);
        }


        /// <summary>
        /// Builds a flat file: a start record, then one record per Betaling, chosen by its
        /// Betalingsmetode, then an end record with the payment count and the sum of amounts in
        /// hundredths. Any failure during the payment loop is reported to the exception handler
        /// with the number of payments already logged, then rethrown. In that case no result XML is
        /// built and no log batch is executed.
        /// </summary>
        bool IConverter.ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            System.Xml.XmlNodeList betalinger = null;
            System.Xml.XmlNode objBetaling = null;
            string strBetalingsMetode;
            string strBetalingsRecord = "";
            int intBetalCounter;
            int intLineCounter;
            string strToday;
            long lngTotalBeloeb = 0;
            string strAntalBetalinger = "";
            System.Text.StringBuilder sbLogBetaling = new System.Text.StringBuilder();

            // The same yyyyMMdd date is used in both the start record and the end record.
            strToday = System.DateTime.Today.ToString("yyyyMMdd");

            string channel = usedChannel;

            string TransactionColumnValues = "";
            string processDateYYYY_MM_DD = "";
            string createUsedOnDate = "";
            int transactionCount = 0;
            // The message id read from the payment document is passed into every transaction log
            // row.
            string optionalMessageId = LoggingCommenTools.ReturnMessageId(paymentXml);

            betalinger = paymentXml.GetElementsByTagName("Betaling");

            // With no Betaling elements, the start record is skipped. The end record is still
            // built, with a count of 0 and a total of 0.
            if (betalinger.Count > 0)
            {
                try
                {
                    CreateStartRecord(ref strBetalingsRecord, strToday);

                    sbLogBetaling.AppendLine(strBetalingsRecord);

                    intBetalCounter = 0;
                    // The counters are incremented per payment but do not affect the output.
                    intLineCounter = -1;

                    foreach (System.Xml.XmlNode currBetaling in betalinger)
                    {
                        strBetalingsRecord = "";
                        objBetaling = currBetaling;

                        strBetalingsMetode = objBetaling.SelectSingleNode("Betalingsmetode").InnerText;
                        // Amounts are summed as whole hundredths. A parsed amount of 12.5 adds
                        // 1250 to the total written in the end record.
                        lngTotalBeloeb = lngTotalBeloeb + System.Convert.ToInt64((double.Parse(CommonTools.GetAmountFixedLength(objBetaling.SelectSingleNode("Belob").InnerText)) * 100));

                        // Each supported method code has its own record builder, which fills
                        // strBetalingsRecord. An unknown code throws, which ends the whole batch
                        // through the catch below.
                        switch (strBetalingsMetode)
                        {
                            case "IB030202000005":
                                Utility.CreateDomesticTransfer05(ref strBetalingsRecord, objBetaling);
                                break;
                            case "IB030202000006":
                                Utility.CreateDomesticTransfer(ref strBetalingsRecord, objBetaling);
                                break;
                            case "IB030207000002":
                                Utility.CreateDomesticPaymentformTransfer(ref strBetalingsRecord, objBetaling);
                                break;
                            case "IB030204000003":
                                Utility.CreateForeignTranfer(ref strBetalingsRecord, objBetaling);
                                break;
                            case "IB030204000004":
                                Utility.CreateForeignDomesticTranfer(ref strBetalingsRecord, objBetaling);
                                break;
                            default:
                                throw new System.Exception(string.Format("QUAMEREN error Message: {0} is not supported", strBetalingsMetode));
                                
                        }                        

                        intLineCounter = intLineCounter + 1;
                        intBetalCounter = intBetalCounter + 1;

                        sbLogBetaling.AppendLine(strBetalingsRecord);

                        if (currBetaling.SelectSingleNode("Betalingsmetode").InnerText != "" && currBetaling.SelectSingleNode("Betalingsmetode") != null)
                        {
                            string PaymentMethodNo = currBetaling.SelectSingleNode("Betalingsmetode").InnerText;
                        } 
                        
                        // A millisecond timestamp is taken per payment, so each log row records
                        // when that payment was processed.
                        createUsedOnDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // Each call appends this payment's values to the accumulated string, so
                        // all rows can be written in one database call after the loop.
                        TransactionColumnValues = DBConnection.GenerateColumnValuesForTransactionLog(TransactionColumnValues, optionalMessageId, EnumTransactionType.Main(TransactionType.CommaSeparated), channel, processDateYYYY_MM_DD, createUsedOnDate, currBetaling);
                        // Counts the payments logged so far. The exception handler receives this
                        // number if a later payment fails.
                        transactionCount++;
                    }

                    // Runs only if every payment converted; a failure earlier skips it and goes to
                    // the catch.
                    DBConnection.ExecuteTransactionFromString(TransactionColumnValues);                  
                }
                catch (Exception ex)
                {
                    CustomExceptionHandler.ExceptionHandlerCommaSeparated(channel, ex, betalinger, transactionCount);
                    throw ex;
                }
            }

            // Counts every Betaling in the document, not just those that were processed.
            strAntalBetalinger = betalinger.Count.ToString();

            CreateEndRecord(ref strBetalingsRecord, strToday, strAntalBetalinger, lngTotalBeloeb);

            sbLogBetaling.AppendLine(strBetalingsRecord);

            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // Loading a new root discards whatever resultXml held before.
            resultXml.LoadXml("<result></result>");

            XmlElement results = resultXml.DocumentElement;

            XmlNode temp = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            // The records are wrapped in CDATA so their quotes and spaces pass through without XML
            // escaping. Records are separated by the line breaks that AppendLine added.
            XmlNode tempdata = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            temp.AppendChild(tempdata);
            tempdata.InnerText = sbLogBetaling.ToString();

            results.AppendChild(temp);

            return true;
        }

        bool IConverter.Version(ref XmlDocument resultXml)
        {
            // Overwrites resultXml with a fixed version string.
            resultXml.LoadXml("<result><version>Dalrodex Bank Data Converter 1.00.20 (BD01)</version></result>");
            return true;
        }

        /// <summary>
        /// Writes six quoted, comma-separated fields: the start code, the date, 90 blanks and three
        /// 255-blank fields. strComma is a comma followed by the next field's opening quote.
        /// </summary>
        private void CreateStartRecord(ref string strBetaling, string strDato)

        {
            string strComma = "," + Convert.ToChar(34);
            string strQuote = Convert.ToChar(34).ToString();
            string strEmpty = "";

            strBetaling = strQuote + "IB000000000000" + strQuote + strComma +
                          strDato + strQuote + strComma +
                          strEmpty.PadRight(90) + strQuote + strComma +
                          strEmpty.PadRight(255) + strQuote + strComma +
                          strEmpty.PadRight(255) + strQuote + strComma +
                          strEmpty.PadRight(255) + strQuote;
        }

        /// <summary>
        /// The count is zero-padded to 6 digits and the total to 13 digits followed by a plus sign.
        /// With 3 payments totalling 1250 hundredths, the fields read 000003 and 0000000001250+. A
        /// count longer than 6 digits, or a total longer than 13, makes the new string length
        /// negative and throws.
        /// </summary>
        private void CreateEndRecord(ref string strBetaling, string strDato, string strAntalBetalinger, double dblTotalbeloeb)

        {
            string strComma = "," + Convert.ToChar(34);
            string strQuote = Convert.ToChar(34).ToString();
            string strEmpty = "";

            // PadLeft already gives at least 13 characters, so the zero-fill on the amount field
            // adds nothing when the total fits.
            string strtmpAmount = dblTotalbeloeb.ToString().PadLeft(13, '0');

            strBetaling = strQuote + "IB999999999999" + strQuote + strComma + strDato + strQuote + strComma +
                         new string('0', 6 - strAntalBetalinger.Length) + strAntalBetalinger + strQuote + strComma +
                          new string('0', 13 - strtmpAmount.Length) + strtmpAmount + "+" + strQuote + strComma +
                          strEmpty.PadRight(64) + strQuote + strComma +
                          strEmpty.PadRight(255) + strQuote + strComma +
                          strEmpty.PadRight(255) + strQuote + strComma +
                          strEmpty.PadRight(255) + strQuote;
        }


        /// <summary>
        /// Appends one Postering under objCurrNode. Its children follow the order of xmlTags,
        /// except that index 11 (Tekst) is left out here. Only eight children carry record data;
        /// the rest are written empty. Fields 28 through 68 become 41 Tekst elements under
        /// Advisering.
        /// </summary>
        private void CreateXMLAccStatement(int intFields, string[] strFields, ref XmlDocument resultXml, XmlNode objCurrNode)
        {
            string strNamespace = "";
            XmlNode objNewNode;
            string[] xmlTags = new string[36];
            XmlNode objtempCurrNode;

            objtempCurrNode = objCurrNode;
            InitAccXMLTags(ref xmlTags);

            // The result root is loaded without a namespace, so every new node is created in the
            // empty namespace.
            strNamespace = resultXml.DocumentElement.NamespaceURI;

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", strNamespace);
            objCurrNode.AppendChild(objNewNode);

            objCurrNode = objNewNode;

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[0], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[1], strNamespace);
            // Source field positions: 2 is the posting date, 6 the interest date and 21 the
            // currency code.
            objNewNode.InnerText = strFields[2];
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[2], strNamespace);
            objNewNode.InnerText = strFields[6];
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[3], strNamespace);
            objNewNode.InnerText = strFields[21];
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[4], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[5], strNamespace);
            // Strips the plus sign and turns the decimal point into a comma, so +1234.50 becomes
            // 1234,50.
            objNewNode.InnerText = strFields[3].Replace(Convert.ToChar(43).ToString(), "").Replace(".", ",");
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[6], strNamespace);
            // Removes any double quotes still left in the posting text.
            objNewNode.InnerText = strFields[8].Replace(Convert.ToChar(34).ToString(), "");
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[7], strNamespace);
            objNewNode.InnerText = strFields[18];
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[8], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[9], strNamespace);
            objNewNode.InnerText = strFields[19];
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[10], strNamespace);
            // The balance from field 7 gets the same sign and decimal conversion as the amount.
            objNewNode.InnerText = strFields[7].Replace(Convert.ToChar(43).ToString(), "").Replace(".", ",");
            objCurrNode.AppendChild(objNewNode);

            // Index 11 is skipped in this sequence because Tekst is used only for the Advisering
            // lines below.
            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[12], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[13], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[14], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[15], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[16], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[17], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[18], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[19], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[20], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[21], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[22], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[23], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[24], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[25], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[26], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[27], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[28], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[29], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[30], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[31], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[32], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[33], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[34], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[35], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            // Advisering becomes the parent for the Tekst loop that follows.
            objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objCurrNode = objNewNode;

            // The upper bound 69 matches the size of the field array, so every slot from 28 on is
            // written, even when the record had fewer fields.
            for (int intLoop = 28; intLoop < 69; intLoop++)
            {
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[11], strNamespace);
                objNewNode.InnerText = strFields[intLoop];
                objCurrNode.AppendChild(objNewNode);
            }
            objCurrNode = objtempCurrNode;
        }

        /// <summary>
        /// The element names for CreateXMLAccStatement, in the order in which it writes them. It
        /// reads them by index, so moving an entry changes which element a field lands in.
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
        /// Splits strSource on strParseChar and stores each piece in strTarget from index 0.
        /// Returns the index of the last piece stored, which is one less than the number of fields.
        /// With the quote-comma-quote delimiter, "A","BC","D" yields A, BC and D and returns 2. An
        /// empty field yields an empty string. An empty source still stores one empty value at
        /// index 0 and returns 0.
        /// </summary>
        private int ParseAccRecord(string strSource, string strParseChar, ref string[] strTarget, bool boolRemoveQuotes)
        {
            int intListCounter = -1;
            string strTmpValue = "";
            int intParseLoc = 0;

            do
            {
                // The match position points at the closing quote of the current field.
                intParseLoc = strSource.IndexOf(strParseChar);

                if (intParseLoc == 0)
                {
                    strTmpValue = strSource.Substring(0, intParseLoc + 1);
                    // Skips the three delimiter characters, so the next piece starts just after
                    // the next field's opening quote.
                    strSource = strSource.Substring(intParseLoc + 3);
                }

                if (intParseLoc >= 1)
                {
                    // Taking intParseLoc + 1 characters keeps the closing quote, which is removed
                    // later when boolRemoveQuotes is set. For the first field, the opening quote
                    // is kept here as well.
                    strTmpValue = strSource.Substring(0, intParseLoc + 1);
                    strSource = strSource.Substring(intParseLoc + 3);
                }

                // With no further delimiter, the rest of the line is the last field, and clearing
                // strSource ends the loop.
                if (intParseLoc == -1)
                {
                    strTmpValue = strSource;
                    strSource = "";
                }

                intListCounter = intListCounter + 1;

                if (boolRemoveQuotes)
                {
                    // Only double quotes are removed. Surrounding spaces stay in the value.
                    strTarget[intListCounter] = strTmpValue.Replace(Convert.ToChar(34).ToString(), "");
                }
                else
                {
                    strTarget[intListCounter] = strTmpValue;
                }
            } while (strSource != "");
            return intListCounter;
        }
    }
}
