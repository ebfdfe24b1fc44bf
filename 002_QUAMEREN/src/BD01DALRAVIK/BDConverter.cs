/*
 * Converts between a bank's quoted, comma-separated record format and the host's XML documents,
 * and MEF exports it as an IConverter. Statement text goes in through ConvertAccountStatement,
 * which splits each line with ParseAccRecord and opens a Kontoudtog whenever the account number
 * changes. It then hands each line to CreateXMLAccStatement, which adds a Postering. Payments go
 * the other way: ConvertPayment places lines built by Utility between records from
 * CreateStartRecord and CreateEndRecord, and returns them as CDATA inside a result document. Most
 * entry points discard what resultXml held by calling LoadXml before building their answer.
 */
using QUAMEREN;
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.ComponentModel.Composition;

namespace BD01DALRAVIK
{
    /// <summary>
    /// MEF exports this class as an IConverter, and the host can pick it by the "Channel" metadata
    /// value "BD01-DALRAVIK".
    /// </summary>
    [Export(typeof(IConverter))]
    [ExportMetadata("Channel", "BD01-DALRAVIK")]
    [ExportMetadata("Description", "Bankernes Data Central")]
    [ExportMetadata("Bank", "")]
    public class BDConverter : IConverter
    {
        /// <summary>
        /// Returns one fixed payment-method description. The result root gets a single methods
        /// element whose children come from a literal string, so no input is read and the call
        /// always returns true.
        /// </summary>
        bool IConverter.GetPaymentMethods(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");
            XmlNode objCurrNode = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            // InnerXml parses this literal as markup, so any edit must stay well-formed XML or the
            // assignment throws an XmlException.
            objCurrNode.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>BD01</branchcode><maxadvis></maxadvis><method>IB030202000005</method><channel>2</channel><channel2>0</channel2><description>Indenlandsk overførsel/check</description>";
            resultXml.DocumentElement.AppendChild(objCurrNode);
            return true;
        }

        /// <summary>
        /// Reads the statement text into lines and checks the first field of the header line
        /// against the expected code. It then turns each later line, except the last one counted,
        /// into a Postering, grouped under one Kontoudtog per run of lines with the same account. A
        /// wrong header code throws; otherwise the method returns true.
        /// </summary>
        bool IConverter.ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
            int intLine;
            int intNoOfFields;
            string[] paFileLines = null;
            string strNamespace;
            int i;
            string[] airrFields = new string[69];
            XmlNode objCurrNode = null;
            XmlNode objNewNode = null;
            string strRegNo = "";

            intLine = QUAMEREN.CommonTools.ReadFileLine(accountStatement, ref paFileLines);

            strNamespace = "";
            // Bank is the first child of the root, and every Kontoudtog is appended after it.
            resultXml.LoadXml("<result><Bank>BD</Bank></result>");
            objCurrNode = resultXml.DocumentElement;
            // The separator is quote-comma-quote and quotes are stripped, so the header's first
            // field is compared without its surrounding quotes.
            intNoOfFields = ParseAccRecord(paFileLines[0], Convert.ToChar(34) + "," + Convert.ToChar(34), ref airrFields, true);
            if (airrFields[0] != "ED000000000003")
            {
                // By the time this throws, resultXml already holds the result root with Bank but
                // no statements.
                throw new System.Exception("The file format is incorrect according to the channel");
            }
            else
            {
                bool setNewStatement;
                // The header's second field is kept and copied into Dannelsestidspunkt of every
                // statement built below.
                string startRecord = airrFields[1];
                for (i = 1; i < intLine - 1; i++)
                {
                    // This parse only feeds the account comparison. It reuses the array from the
                    // previous line, so the line is parsed again into a fresh array further down.
                    intNoOfFields = ParseAccRecord(paFileLines[i], Convert.ToChar(34) + "," + Convert.ToChar(34), ref airrFields, true); // we need 69 fields in new format

                    // The account is characters 5 to 14 of field 5 with leading zeros trimmed, so
                    // field 0123400000567890 gives 56789. The first line always opens a statement,
                    // and a line with the same account adds to it. A different account climbs back
                    // to the root and opens a new statement, so lines for one account that are
                    // separated by another account yield two Kontoudtog elements. If field 5 is
                    // shorter than 15 characters, Substring throws ArgumentOutOfRangeException.
                    if (strRegNo == "")
                    {
                        strRegNo = airrFields[5].Substring(5, 10).TrimStart(new char[] { '0' });
                        setNewStatement = true;
                    }
                    else if (strRegNo == airrFields[5].Substring(5, 10).TrimStart(new char[] { '0' }))
                    {
                        setNewStatement = false;
                    }
                    else
                    {
                        // Stepping back to the root first puts the new Kontoudtog beside the
                        // previous one instead of inside it.
                        objCurrNode = resultXml.DocumentElement;
                        strRegNo = airrFields[5].Substring(5, 10).TrimStart(new char[] { '0' });
                        setNewStatement = true;
                    }
                    if (setNewStatement)
                    {
                        objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", strNamespace);
                        objCurrNode.AppendChild(objNewNode);
                        // From here objCurrNode is the open statement, so the Postering elements
                        // added for lines of this account land inside it.
                        objCurrNode = objNewNode;
                        objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", strNamespace);
                        objNewNode.InnerText = startRecord;
                        objCurrNode.AppendChild(objNewNode);
                        objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", strNamespace);
                        // Regnummer is characters 1 to 4 of field 5 without leading zeros; the
                        // example above gives 1234. It is taken only from the line that opens the
                        // statement, since grouping compares the account part alone.
                        objNewNode.InnerText = airrFields[5].Substring(1, 4).TrimStart(new char[] { '0' });
                        objCurrNode.AppendChild(objNewNode);
                        objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", strNamespace);
                        objNewNode.InnerText = strRegNo;
                        objCurrNode.AppendChild(objNewNode);
                        // Start and end balances are written as empty elements; no value from the
                        // file fills them.
                        objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", strNamespace);
                        objNewNode.InnerText = "";
                        objCurrNode.AppendChild(objNewNode);
                        objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", strNamespace);
                        objNewNode.InnerText = "";
                        objCurrNode.AppendChild(objNewNode);
                    }
                    // With a fresh array, slots beyond this line's fields stay null instead of
                    // holding values left from a longer previous line. This matters because
                    // CreateXMLAccStatement reads fixed indexes up to 68.
                    airrFields = new string[69];
                    intNoOfFields = ParseAccRecord(paFileLines[i], Convert.ToChar(34) + "," + Convert.ToChar(34), ref airrFields, true);
                    CreateXMLAccStatement(intNoOfFields, airrFields, ref resultXml, objCurrNode);
                }
                return true;
            }
        }
        /// <summary>
        /// This channel does not handle currency lists; every call throws.
        /// </summary>
        bool IConverter.ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            throw new System.Exception("Convertion of currency list is not supported");
        }
        /// <summary>
        /// Payment forms are handed to a NETS converter, and its ConvertStandardFormat result is
        /// returned as is.
        /// </summary>
        bool IConverter.ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml)
        {
            NETS objNETSConverter = new NETS();
            return objNETSConverter.ConvertStandardFormat(ref paymentForm, ref resultXml);
        }
        /// <summary>
        /// Builds the payment file for the Betaling elements in paymentXml: a start record, one
        /// line per payment built by Utility according to its Betalingsmetode, and an end record
        /// with the payment count and summed amount. The lines are joined with line breaks and
        /// returned as one CDATA section under result/payments. Transaction-log input is collected
        /// per payment and executed in a single call once all payments have been converted.
        /// </summary>
        bool IConverter.ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            XmlNodeList paymentList;

            XmlNode xmlBetaling;
            string paymentMethod;

            string requestLine = "";

            int betalingCounter;
            int betalingsAntal;
            string betalingsDato;
            string MessageId;
            long betalingsBeloeb = 0;

            string strNumberOfPayments = "";
            StringBuilder sb = new StringBuilder();

            // The date is taken once, so the start and end records always carry the same date.
            betalingsDato = DateTime.Today.ToString("yyyyMMdd");

            string usedConnection = usedChannel;
            string queryInputText = "";
            string resultText = "";
            string messageTransactionDateTime = "";
            int j = 0;

            MessageId = LoggingCommenTools.ReturnMessageId(paymentXml);
            // GetElementsByTagName searches the whole document at any depth, so every Betaling
            // element counts, including toward the count in the end record.
            paymentList = paymentXml.GetElementsByTagName("Betaling");

            // With no Betaling elements, the start record is skipped and nothing is logged. The
            // end record is still written, with count 000000 and amount 0000000000000+.
            if (paymentList.Count > 0)
            {
                try
                {
                    CreateStartRecord(ref requestLine, betalingsDato);
                    sb.AppendLine(requestLine);

                    betalingsAntal = 0;
                    betalingCounter = -1;

                    foreach (System.Xml.XmlNode betaling in paymentList)
                    {

                        requestLine = "";
                        xmlBetaling = betaling;

                        paymentMethod = xmlBetaling.SelectSingleNode("Betalingsmetode").InnerText;

                        // Amounts are summed in hundredths as a long. The text from
                        // GetAmountFixedLength is parsed by Double.Parse under the current
                        // culture, multiplied by 100 and rounded by Convert.ToInt64, so 12.5 adds
                        // 1250. A missing Belob or Betalingsmetode element makes SelectSingleNode
                        // return null, and the InnerText access throws into the catch below.
                        betalingsBeloeb = betalingsBeloeb + Convert.ToInt64(Double.Parse(CommonTools.GetAmountFixedLength(xmlBetaling.SelectSingleNode("Belob").InnerText)) * 100);

                        // Each supported method code selects the Utility builder that writes this
                        // payment's line into requestLine. Two codes share the domestic transfer
                        // builder, and any other code throws, which aborts the whole batch.
                        switch (paymentMethod)
                        {
                            case "IB030207000002":
                                Utility.CreateDomesticPaymentformTransfer(ref requestLine, xmlBetaling);
                                break;
                            case "IB030204000003":
                                Utility.CreateForeignTranfer(ref requestLine, xmlBetaling);
                                break;
                            case "IB030204000004":
                                Utility.CreateForeignDomesticTranfer(ref requestLine, xmlBetaling);
                                break;
                            case "IB030202000005":
                            case "IB030202000006":
                                Utility.CreateDomesticTransfer(ref requestLine, xmlBetaling);
                                break;
                            default:
                                throw new Exception(string.Format("QUAMEREN error Message: {0} is not supported",paymentMethod));
                        }
                        betalingCounter++;
                        betalingsAntal++;
                        sb.AppendLine(requestLine);
                        var PaymentOrganisationId = "";
                        messageTransactionDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // The previous queryInputText is passed in and the returned value replaces
                        // it, so what the call builds carries over from one payment to the next.
                        queryInputText = DBConnection.GenerateColumnValuesForTransactionLog(queryInputText, MessageId, EnumTransactionType.Main(TransactionType.CommaSeparated), usedConnection, PaymentOrganisationId, messageTransactionDateTime, xmlBetaling);
                        // j counts the payments fully handled so far and tells the exception
                        // handler how far the batch got.
                        j++;

                    }
                    // This runs once, after the loop, so it is never reached when any payment
                    // throws.
                    DBConnection.ExecuteTransactionFromString(queryInputText);
                }
                catch (Exception ex)
                {
                    // The handler receives the connection name, the error, the whole payment list
                    // and the number of payments handled before the failure. The exception then
                    // propagates to the caller.
                    CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedConnection, ex, paymentList, j);
                    throw ex;
                }
            }
            // The count comes from the element list rather than from the loop counters. The two
            // agree here because a failing payment throws before this point.
            strNumberOfPayments = (paymentList.Count).ToString();

            // The long total widens to the double parameter of CreateEndRecord.
            CreateEndRecord(ref requestLine, betalingsDato, strNumberOfPayments, betalingsBeloeb);
            sb.AppendLine(requestLine);

            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            resultXml.LoadXml("<result></result>");
            System.Xml.XmlElement xmlResult = resultXml.DocumentElement;
            XmlNode xmlPayments = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            // A CDATA section keeps the quotes and line breaks of the records as raw text instead
            // of escaping them.
            XmlNode xmlCData = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            xmlPayments.AppendChild(xmlCData);
            xmlCData.InnerText = sb.ToString();
            xmlResult.AppendChild(xmlPayments);

            return true;
        }
        /// <summary>
        /// Builds the start record as six quoted, comma-separated fields: the start code, the date,
        /// and then blocks of 90, 255, 255 and 255 spaces. The result is assigned to strBetaling.
        /// </summary>
        private void CreateStartRecord(ref string strBetaling, string strDato)
        {
            // strSep is a comma plus the opening quote of the next field, and strQuote closes each
            // field after its text.
            string strSep = "," + Convert.ToChar(34);
            string strQuote = Convert.ToChar(34).ToString();
            string strDummy = "";


            strBetaling = strQuote
                                + "IB000000000000"
                                + strQuote
                                + strSep
                                + strDato
                                + strQuote
                                + strSep
                                + strDummy.PadRight(90)
                                + strQuote
                                + strSep
                                + strDummy.PadRight(255)
                                + strQuote
                                + strSep
                                + strDummy.PadRight(255)
                                + strQuote
                                + strSep
                                + strDummy.PadRight(255)
                                + strQuote;
        }
        /// <summary>
        /// Builds the end record: end code, date, payment count zero-padded to 6 digits, and total
        /// zero-padded to 13 digits with a plus sign. Then come 64, 255, 255 and 255 spaces, each
        /// field quoted. With 3 payments totalling 1250, the middle fields read 000003 and
        /// 0000000001250+.
        /// </summary>
        private void CreateEndRecord(ref string strBetaling, string strDato, string strAntalBetalinger, double dblTotalbeloeb)
        {
            string strSep = "," + Convert.ToChar(34);
            string strQuote = Convert.ToChar(34).ToString();
            string strDummy = "";
            string strBetaloebDum;

            // After PadLeft the total is at least 13 characters, so the zero prefix added below is
            // always empty for it. A total over 13 characters, or a count over 6, gives new string
            // a negative length and throws ArgumentOutOfRangeException.
            strBetaloebDum = dblTotalbeloeb.ToString().PadLeft(13, '0');

            strBetaling = strQuote
                                + "IB999999999999"
                                + strQuote
                                + strSep
                                + strDato
                                + strQuote
                                + strSep
                                + (new string('0', 6 - strAntalBetalinger.Length)) + strAntalBetalinger
                                + strQuote
                                + strSep
                                + (new string('0', 13 - strBetaloebDum.Length)) + strBetaloebDum + "+"
                                + strQuote
                                + strSep
                                + strDummy.PadRight(64)
                                + strQuote
                                + strSep
                                + strDummy.PadRight(255)
                                + strQuote
                                + strSep
                                + strDummy.PadRight(255)
                                + strQuote
                                + strSep
                                + strDummy.PadRight(255)
                                + strQuote;
        }
        /// <summary>
        /// Appends one Postering under objCurrNode for a parsed statement line. Its children come
        /// in a fixed order: tags 0 to 10, then tags 12 to 35, then Advisering with one Tekst child
        /// for each of fields 28 to 68. Only Posteringsdato (field 2), Rentedato (6), Valutakode
        /// (21), Belob (3), Posteringstekst (8), Egenreference (18), Bankreference (19) and Saldo
        /// (7) carry data. All other children are empty.
        /// </summary>
        private void CreateXMLAccStatement(int intFields, string[] strFields, ref XmlDocument resultXml, System.Xml.XmlNode objCurrNode)
        {
            string strNamespace = "";
            XmlNode objNewNode, objOldNode;
            // The 36 tag names sit at indexes 0 to 35. Index 11 is not a Postering child; it names
            // each text line under Advisering.
            string[] strXMLTags = new string[36];

            objOldNode = objCurrNode; // to retain original insert point


            InitAccXMLTags(ref strXMLTags);

            // Children take the root's namespace URI, which is empty for the root
            // ConvertAccountStatement loads.
            strNamespace = resultXml.DocumentElement.NamespaceURI;
            objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", strNamespace);// inserting the parent node
            objCurrNode.AppendChild(objNewNode);
            objCurrNode = objNewNode;

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[0], strNamespace); // Poteringstype
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[1], strNamespace); // Posteringsdato
            objNewNode.InnerText = strFields[2];
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[2], strNamespace); // Rentedato
            objNewNode.InnerText = strFields[6];
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[3], strNamespace); // Valutakode
            objNewNode.InnerText = strFields[21];
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[4], strNamespace);
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[5], strNamespace); // Beløb
            // The plus sign is removed and the decimal point becomes a comma, so +1234.50 becomes
            // 1234,50 and -12.00 becomes -12,00.
            objNewNode.InnerText = strFields[3].Replace(Convert.ToChar(43).ToString(), "").Replace(".", ",");
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[6], strNamespace); //Posteringstekst
            objNewNode.InnerText = strFields[8].Replace(Convert.ToChar(34).ToString(), "");
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[7], strNamespace); //Egen reference
            objNewNode.InnerText = strFields[18];
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[8], strNamespace); //Afsenderreference
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[9], strNamespace); //Bankreference
            objNewNode.InnerText = strFields[19];
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[10], strNamespace); // Saldo
            // The balance gets the same sign and decimal treatment as the amount.
            objNewNode.InnerText = strFields[7].Replace(Convert.ToChar(43).ToString(), "").Replace(".", ",");
            objCurrNode.AppendChild(objNewNode);

            // Index 11 is skipped here, so Kontonavn follows Saldo directly.
            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[12], strNamespace); //KontoNavn
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[13], strNamespace); //IBAN
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[14], strNamespace); //Tilbageførsel
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[15], strNamespace); //Indbetaler1
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[16], strNamespace); //indbetaler2
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[17], strNamespace); //Indbetaler3
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[18], strNamespace); //Indbetaler4
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[19], strNamespace); //Indbetaler5
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[20], strNamespace); //Debitorident
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[21], strNamespace); //Refprimdok
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[22], strNamespace); //Meddelelsesnr
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[23], strNamespace); //Arkivopl
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[24], strNamespace); //Refkode1
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[25], strNamespace); //Reftekst1
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[26], strNamespace); //Refkode2
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[27], strNamespace); //Reftekst2
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[28], strNamespace); //Refkode3
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[29], strNamespace); //Reftekst3
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[30], strNamespace); //Refkode4
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[31], strNamespace); //Reftekst4
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[32], strNamespace); //Refkode5
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[33], strNamespace); //Reftekst5
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);


            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[34], strNamespace); //Refkode6
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);

            objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[35], strNamespace); //Reftekst6
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);



            // Advisering becomes the insert point, so the Tekst elements below nest inside it
            // rather than in Postering.
            objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", strNamespace); //Advisering
            objNewNode.InnerText = "";
            objCurrNode.AppendChild(objNewNode);
            objCurrNode = objNewNode;


            // Fields 28 to 68 give 41 Tekst children. In the fresh array ConvertAccountStatement
            // passes, any slot the line did not fill is null.
            for (int i = 28; i < 69; i++)
            {
                objNewNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTags[11], strNamespace); //Tekst
                objNewNode.InnerText = strFields[i];

                objCurrNode.AppendChild(objNewNode);
            }

            objCurrNode = objOldNode;

        }
        /// <summary>
        /// Fills the array by index with element names. It must hold at least 36 entries, or the
        /// assignments throw IndexOutOfRangeException.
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
        /// Splits strSource on strParseChar into strTarget and returns the index of the last field
        /// written, which is one less than the field count. For each match it keeps the text up to
        /// and including the character at the match position, here the closing quote. It then skips
        /// three characters, the length of the quote-comma-quote separator. For "A","","C" it
        /// writes A, an empty field and C, and returns 2.
        /// </summary>
        private int ParseAccRecord(string strSource, string strParseChar, ref string[] strTarget, bool boolRemoveQuotes)
        {
            int i = -1;
            string strPart = "";
            int j = 0;

            // The loop runs at least once, so an empty source writes one empty field at index 0
            // and returns 0. More fields than strTarget holds throw IndexOutOfRangeException.
            do
            {
                j = strSource.IndexOf(strParseChar);
                // A match at position 0 means the field is empty: only its closing quote is kept,
                // and quote removal turns that into an empty string.
                if (j == 0)
                {
                    strPart = strSource.Substring(0, j + 1);
                    strSource = strSource.Substring(j + 3);
                }
                if (j >= 1)
                {
                    strPart = strSource.Substring(0, j + 1);
                    strSource = strSource.Substring(j + 3);
                }
                // With no separator left, the rest is the last field, and emptying strSource ends
                // the loop.
                if (j == -1)
                {
                    strPart = strSource;
                    strSource = "";
                }
                i++;
                // Every quote character in the part is removed, including any inside the field
                // text.
                if (boolRemoveQuotes)
                {
                    strTarget[i] = strPart.Replace(Convert.ToChar(34).ToString(), "");
                }
                else
                {
                    strTarget[i] = strPart;
                }

            } while (strSource != "");
            return i;
        }
        /// <summary>
        /// Reports a fixed version string under result/version and always returns true.
        /// </summary>
        bool IConverter.Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex Bank Data Converter 1.00.20 (BD01)</version></result>");
            return true;
        }
    }
}
