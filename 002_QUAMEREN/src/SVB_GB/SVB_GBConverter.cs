/*
 * Exports an IConverter through MEF under channel SVB-GB that converts between XML and
 * comma-separated bank text in both directions. An account statement is split into fields by
 * ParseAccRecord and grouped into one Kontoudtog per run of lines with the same account number,
 * and CreateXMLAccStatement turns each line into a Postering. A currency list goes through Parse
 * and CreateXMLCurrList, giving one Valuta per line. ConvertPayment goes the other way: each
 * Betaling with method 43 becomes one comma-separated line built by
 * Utility.CreateDomesticPaymentformTransfer, and the lines are returned as CDATA. Payment forms
 * are handed to QUAMEREN.NETS.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QUAMEREN;
using System.ComponentModel.Composition;
using System.Xml;



namespace SVB_GB
{
    /// <summary>
    /// The Channel value SVB-GB is the same string written into branchcode by GetPaymentMethods and
    /// into the Bank element of a statement.
    /// </summary>
    [Export(typeof(QUAMEREN.IConverter))]
    [ExportMetadata("Channel", "SVB-GB")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]

    public class SVB_GBConverter : IConverter
    {
    #region CONVERT FUNCTIONS;

        /// <summary>
        /// Replaces any content of resultXml with a single methods entry. The method code listed
        /// here, "43", is the only one ConvertPayment accepts, so the two need to be changed
        /// together.
        /// </summary>
        public bool GetPaymentMethods(ref System.Xml.XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");
            System.Xml.XmlNode objNode;
            objNode = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            objNode.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>SVB-GB</branchcode><maxadvis></maxadvis><method>43</method><channel>3</channel><channel2>100</channel2><description>Dansk kontooverførsel med kort konto advis</description>";
            resultXml.DocumentElement.AppendChild(objNode);

            return true;
        }
        /// <summary>
        /// Reads the whole statement, checks the first line's bank marker, then converts every
        /// line. When field 2 differs from the previous line's field 2, a new Kontoudtog is opened,
        /// and the line is then added to the current Kontoudtog as a Postering. Grouping compares
        /// only with the previous line, so an account that reappears after another account gets a
        /// second Kontoudtog.
        /// </summary>
        public bool ConvertAccountStatement(string accountStatement, ref System.Xml.XmlDocument resultXml)
        {
            System.Xml.XmlNode objStatementNode;
            System.Xml.XmlNode objKontoudtogNode = null;

            int intLines = 0;

            string[] strLines = null;
            // ParseAccRecord replaces this array with one sized to each line's field count, so the
            // length 63 here limits nothing.
            string[] strFields = new string[63];

            string strPrevKontonr = "";

            int intFields = strFields.Length;

            intLines = CommonTools.ReadFileLine(accountStatement, ref strLines);
            // The separator is the three characters quote, comma, quote. The first field therefore
            // keeps its opening quote and the last field loses its closing quote: the line
            // "NDEADK","12","34" gives a quote followed by NDEADK, then 12, then 34.
            intFields = ParseAccRecord(strLines[0], "" + '\x22' + "," + '\x22' + "", ref strFields, false);

            // Substring(1, 6) skips that leading quote to read the six-character bank marker; only
            // NDEADK and NDEASE pass. A first field shorter than 7 characters makes Substring
            // throw ArgumentOutOfRangeException.
            if (strFields[0].Substring(1, 6) != "NDEADK" && strFields[0].Substring(1, 6) != "NDEASE")
            {
                throw new Exception("The file format is incorrect according to the channel");
            }

            // Bank is written first, so every Kontoudtog follows it under result.
            resultXml.LoadXml("<result><Bank>SVB-GB</Bank></result>");

            // The loop starts at 0, so the first line, already parsed for the check above, is
            // parsed again and converted like any other line.
            for (int intCounter = 0; intCounter < intLines; intCounter++)
            {
                intFields = ParseAccRecord(strLines[intCounter], "" + '\x22' + "," + '\x22' + "", ref strFields, false);

                // Requiring more than 2 fields keeps strFields[2] in range. Shorter lines never
                // open a group, and CreateXMLAccStatement skips those with fewer than 2 fields.
                if (intFields > 2 && strPrevKontonr != strFields[2])
                {
                    strPrevKontonr = strFields[2];

                    System.Xml.XmlElement root = resultXml.DocumentElement;

                    objStatementNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", "");

                    objStatementNode.InnerText = "";
                    root.AppendChild(objStatementNode);

                    System.Xml.XmlNode objStatementTempNode;
                    objStatementTempNode = objStatementNode;

                    //Dannelsestidtspunkt
                    objStatementNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", "");
                    // Dannelsestidspunkt, Startsaldo and Slutsaldo are always written empty. Only
                    // Regnummer (field 1) and Kontonummer (field 2) come from the line.
                    objStatementNode.InnerText = "";
                    objStatementTempNode.AppendChild(objStatementNode);

                    //REGNR
                    objStatementNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", "");
                    objStatementNode.InnerText = strFields[1];
                    objStatementTempNode.AppendChild(objStatementNode);

                    //KONTONR
                    objStatementNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", "");
                    objStatementNode.InnerText = strFields[2];
                    objStatementTempNode.AppendChild(objStatementNode);

                    //Startsaldo
                    objStatementNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", "");
                    objStatementNode.InnerText = "";
                    objStatementTempNode.AppendChild(objStatementNode);

                    //Slutsaldo
                    objStatementNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", "");
                    objStatementNode.InnerText = "";
                    objStatementTempNode.AppendChild(objStatementNode);

                    // This node is kept across iterations, so later lines of the same account
                    // append their Postering to it.
                    objKontoudtogNode = objStatementTempNode;

                }

                // Every line goes through here, including the first line of each group. Lines with
                // fewer than 2 fields are skipped inside.
                CreateXMLAccStatement(intFields, strFields, ref resultXml, objKontoudtogNode);

            }

            return true;
        }
        /// <summary>
        /// Each non-empty input line becomes one Valuta element. Fields are split on plain commas with
        /// quotes removed.
        /// </summary>
        public bool ConvertCurrencyList(string exchangeRates, ref System.Xml.XmlDocument resultXml)
        {
            string[] strLines = null;

            // Parse writes into a fixed array without resizing it, so a line with more than 15
            // comma-separated fields throws IndexOutOfRangeException.
            string[] strFields;
            string strParseChar = ",";

            int intLines = CommonTools.ReadFileLine(exchangeRates, ref strLines);
            resultXml.LoadXml("<result></result>");

            for (int intCounter = 0; intCounter < intLines; intCounter++)
            {
                // Empty lines are skipped here, so Parse never returns its single empty field for
                // them.
                if (strLines[intCounter] == "")
                {
                    continue;
                }
                // A fresh array per line stops fields of the previous line from showing through
                // when this line is shorter. Slots not written by Parse stay null.
                strFields = new string[15];
                // Splits on single commas with quotes removed. For example, "USD",1.5,1.4,1.6
                // yields USD, 1.5, 1.4 and 1.6 and returns 4.
                int intFields = Parse(ref strLines[intCounter], strParseChar, ref strFields, true);
                // CreateXMLCurrList reads fixed indexes 0 to 3 rather than intFields. A line with
                // fewer than 4 fields leaves a null slot, and Replace on it throws
                // NullReferenceException.
                CreateXMLCurrList(intFields, strFields, ref resultXml);
            }

            return true;
        }
        /// <summary>
        /// Delegates entirely to QUAMEREN.NETS; this channel adds no handling of its own.
        /// </summary>
        public bool ConvertPaymentForm(string paymentForm, ref System.Xml.XmlDocument resultXml)
        {
            QUAMEREN.NETS objNets = new QUAMEREN.NETS();

            return objNets.ConvertStandardFormat(ref paymentForm, ref resultXml);
        }

        /// <summary>
        /// Turns each Betaling child of the input root into one comma-separated line. Any method
        /// other than 43 aborts the whole call: the exception goes to CustomExceptionHandler with
        /// the number of payments already done and is rethrown, and the batched transaction log is
        /// not executed. With no Betaling elements the try block is skipped, and the result holds
        /// an empty payments element.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref System.Xml.XmlDocument resultXml, String usedChannel)
        {
            System.Xml.XmlNodeList objPayments;
            System.Xml.XmlNode objPayment;

            String payMethod;
            String newPayment;
            int paymentFieldCount;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            String sResult = "";
            String sRequestTime = "";
            String sResponseTime = "";
            int paymentsCount = 0;

            // One message id is taken per call and shared by every log row.
            string messageID = LoggingCommenTools.ReturnMessageId(paymentXml);
            
            //Handle Payment elements
            objPayments = paymentXml.DocumentElement.SelectNodes("Betaling");
            if(objPayments.Count > 0)
            {
                try
                {
                    paymentFieldCount = 0;
                    int paymentIndex = -1;
                    foreach (XmlNode curPayment in objPayments)
                    {
                        sRequestTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        newPayment = "";
                        objPayment = curPayment;

                        //check if paytment method
                        payMethod = objPayment.SelectSingleNode("Betalingsmetode").InnerText;
                        switch (payMethod)
                        {
                            case "43": //domestic kortkonto
                                // newPayment is reset to "" on each pass because the Utility
                                // method appends to the string it is given.
                                Utility.CreateDomesticPaymentformTransfer(ref newPayment, ref objPayment);
                                break;

                            default:
                                throw new Exception(String.Format("QUAMEREN error Message: {0} is not supported", payMethod));
                        }

                        paymentIndex++;
                        paymentFieldCount = paymentFieldCount + 1;
                        // AppendLine puts each payment on its own line, so the text also ends with
                        // a line break after the last payment.
                        sb.AppendLine(newPayment);

                        //Check if additional payment exists
                        if (curPayment.SelectSingleNode("Betalingsmetode").InnerText != "" && curPayment.SelectSingleNode("Betalingsmetode") != null)
                        {
                            String tempUserPaymentIdentifier = curPayment.SelectSingleNode("Betalingsmetode").InnerText;
                        }

                        sResponseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // The previous sResult goes in and the return value replaces it, so rows
                        // build up until the single write after the loop.
                        sResult = DBConnection.GenerateColumnValuesForTransactionLog(sResult, messageID, EnumTransactionType.Main(TransactionType.CommaSeparated), usedChannel, sRequestTime, sResponseTime, curPayment);

                        paymentsCount++;
                    }

                    //if a exception is found the error will be heandled
                    //Save payment information to log table
                    DBConnection.ExecuteTransactionFromString(sResult);
                }
                catch (Exception ex)
                {
                    // paymentsCount holds only payments completed before the failure, because it
                    // is incremented at the end of each pass.
                    CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, ex, objPayments, paymentsCount);
                    throw ex;
                }
                
            }

            //Build result xml using CDATA, this is the way it has been done in the past to send xmls inside xmls.
            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // LoadXml discards anything the caller left in resultXml.
            resultXml.LoadXml("<result></result>");
            System.Xml.XmlElement root = resultXml.DocumentElement;


            System.Xml.XmlNode objXmlNode;
            System.Xml.XmlNode objTextNode;

            objXmlNode = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            objTextNode = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            objXmlNode.AppendChild(objTextNode);
            // The payment lines travel unescaped inside one CDATA section of the payments element.
            objTextNode.InnerText = sb.ToString();

            root.AppendChild(objXmlNode);
            
            return true;
        }

        public bool Version(ref System.Xml.XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex Nordea Converter 1.00.00 (UNITEL02)</version></result>");
            return true;
        }


    #endregion CONVERT FUNCTIONS

    #region LOCAL FUNCTIONS

        /// <summary>
        /// Fills the seven Valuta child names. CreateXMLCurrList uses indexes 0, 2, 3, 4 and 5
        /// only, so Tidspunkt and Kurstype never appear in the output.
        /// </summary>
        private void InitCurrXmlTags(ref string[] xmlTags)
        {
           // Dato;Tidspunkt;Valutakode;Nationalbankkurs;Kobskurs;Salgskurs;Kurstype;;
            xmlTags[0] = "Dato";
            xmlTags[1] = "Tidspunkt";
            xmlTags[2] = "Valutakode";
            xmlTags[3] = "Nationalbankkurs";
            xmlTags[4] = "Kobskurs";
            xmlTags[5] = "Salgskurs";
            xmlTags[6] = "Kurstype";
        }
        /// <summary>
        /// Appends one Valuta under root with Dato empty, Valutakode from field 0 and the three
        /// rates from fields 1 to 3. Each rate has its decimal point turned into a comma, so 1.5
        /// becomes 1,5. Elements take the root's namespace URI, which is empty for the result
        /// element that ConvertCurrencyList loads.
        /// </summary>
        private void CreateXMLCurrList(int intFields, string[] strFields, ref System.Xml.XmlDocument resultXml)
        {
            string strURI = "";
            XmlNode objCurrNode;
            string[] xmlTags = new string[7];

            InitCurrXmlTags(ref xmlTags);

            XmlElement root = resultXml.DocumentElement;
            strURI = root.NamespaceURI;

            objCurrNode = resultXml.CreateNode(XmlNodeType.Element, "Valuta", strURI);
            root.AppendChild(objCurrNode);

            System.Xml.XmlNode objCurrTempNode;
            objCurrTempNode = objCurrNode;

            //Date
            objCurrNode = resultXml.CreateNode(XmlNodeType.Element,xmlTags[0], strURI);
            objCurrNode.InnerText = "";
            objCurrTempNode.AppendChild(objCurrNode);
            //Valutakode
            objCurrNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[2], strURI);
            objCurrNode.InnerText = strFields[0].Replace(((char)34).ToString(), "");
            objCurrTempNode.AppendChild(objCurrNode);
            //Nationalbankkurs
            objCurrNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[3], strURI);
            objCurrNode.InnerText = strFields[1].Replace(".", ",");
            objCurrTempNode.AppendChild(objCurrNode);
            //Kobskurs
            objCurrNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[4], strURI);
            objCurrNode.InnerText = strFields[2].Replace(".", ",");
            objCurrTempNode.AppendChild(objCurrNode);
            //Salgskurs
            objCurrNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[5], strURI);
            objCurrNode.InnerText = strFields[3].Replace(".", ",");
            objCurrTempNode.AppendChild(objCurrNode);
        }

        /// <summary>
        /// Splits strSource on the whole separator string, replaces strTarget with a new array
        /// holding exactly the fields found, and returns their count. Quote characters are always
        /// removed from the last field, and from the other fields only when boolRemoveQuotes is
        /// true. A trailing separator adds no empty field, and an empty source yields one empty
        /// field.
        /// </summary>
        private int ParseAccRecord(string strSource, string strParseChar, ref string[] strTarget, bool boolRemoveQuotes)
        {
           int intCounter = 0;
           string strField;
           int intCharChar;

           List<string> fieldList = new List<string>();

           do
            {
               intCharChar = strSource.IndexOf(strParseChar);
                if (intCharChar > -1)
                {
                    strField = strSource.Substring(0, intCharChar);
                    // Advancing by strParseChar.Length skips a multi-character separator such as
                    // quote-comma-quote as a whole.
                    strSource = strSource.Substring(intCharChar + strParseChar.Length);
                }
                else
                {
                    strField = strSource.Replace(((char)34).ToString(), "");
                    strSource = "";
                }

                intCounter += 1;
                if (boolRemoveQuotes)
                {
                    fieldList.Add(strField.Replace(((char)34).ToString(), ""));
                }
                else
                {
                    fieldList.Add(strField);
                }

            }
            while (strSource != "");
            strTarget = new string[fieldList.Count];
            fieldList.CopyTo(strTarget);
            return fieldList.Count;
        }
        /// <summary>
        /// Splits on strParseChar into the caller's existing array and returns the number of fields
        /// written. It skips only one character after each match, so the separator is treated as a
        /// single character. A trailing separator adds no empty field, and an empty source gives
        /// one empty field.
        /// </summary>
        private int Parse(ref string strSource, string strParseChar, ref string[] strTarget, bool boolRemoveQuotes)
        {
            int intCounter = 0;
            int intCharChar = 0;
            string strField = null;

            do
            {
                intCharChar = strSource.IndexOf(strParseChar);
                if (intCharChar >= 0)
                {
                    strField = strSource.Substring(0, intCharChar);
                    strSource = strSource.Substring(intCharChar + 1, strSource.Length - intCharChar - 1);
                }
                else
                {
                    strField = strSource;
                    strSource = "";
                }

                if (boolRemoveQuotes)
                {
                    strTarget[intCounter] = strField.Replace(((char)34).ToString(), "");
                }
                else
                {
                    strTarget[intCounter] = strField;
                }
                intCounter += 1;
            }
            while (strSource != "");
            return intCounter;
        }
        /// <summary>
        /// Returns "" for an index past the end, so optional trailing fields read as empty instead
        /// of throwing. With 45 fields, index 46 gives "".
        /// </summary>
        private static string AccField(string[] strFields, int intIndex)
        {
            return intIndex < strFields.Length ? strFields[intIndex] : "";
        }
        /// <summary>
        /// Appends one Postering to objKontoudtogNode. Fields are read by fixed position, so every
        /// line needs at least 36 fields or an index throws. Lines with more than 38 fields get
        /// empty text for any of fields 40 to 51 they lack, and need up to 53 plus the text count
        /// when that count is used.
        /// </summary>
        private void CreateXMLAccStatement(int intFields, string[] strFields, ref System.Xml.XmlDocument resultXml, System.Xml.XmlNode objKontoudtogNode)
        {
            string strURI;
            System.Xml.XmlNode objStatementNode, objStatementTempNode;
            string[] xmlTags = new string[36];

            // Lines with 0 or 1 field, such as empty lines that ParseAccRecord returns as one
            // empty field, add no Postering.
            if (intFields < 2) /* SKIP EMPTY LINES */
            {
                return;
            }

            InitAccXMLTags(ref xmlTags);

            strURI = resultXml.DocumentElement.NamespaceURI;

            objStatementTempNode = objKontoudtogNode;

            // The Postering is attached to the current Kontoudtog. objStatementTempNode then moves
            // to it, so the fields that follow become its children.
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", strURI);
            objStatementTempNode.AppendChild(objStatementNode);

            objStatementTempNode = objStatementNode;

            //Posteringstype
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[0], strURI);
            // Fields are not read in tag order: the type comes from field 13, the dates from
            // fields 6 and 7 and the currency from field 3.
            objStatementNode.InnerText = strFields[13];
            objStatementTempNode.AppendChild(objStatementNode);

            //Posteringsdato
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[1], strURI);
            objStatementNode.InnerText = strFields[6];
            objStatementTempNode.AppendChild(objStatementNode);

            //Rentedato
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[2], strURI);
            objStatementNode.InnerText = strFields[7];
            objStatementTempNode.AppendChild(objStatementNode);

            //Valutakode
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[3], strURI);
            objStatementNode.InnerText = strFields[3];
            objStatementTempNode.AppendChild(objStatementNode);

            //Valutakurs
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[4], strURI);
            // Valutakurs and Egenreference are always written empty.
            objStatementNode.InnerText = "";
            objStatementTempNode.AppendChild(objStatementNode);

            //Beløb
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[5], strURI);
            // The decimal point becomes a comma and plus signs are dropped, so +1234.50 becomes
            // 1234,50 and -99.00 becomes -99,00.
            objStatementNode.InnerText = strFields[8].Replace(".", ",").Replace("+","");
            objStatementTempNode.AppendChild(objStatementNode);

            //Posteringstekst
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[6], strURI);
            // Field 17 is used twice: here as Posteringstekst and later as Reftekst1. Fields 19
            // and 21 likewise feed both the references here and Reftekst2 and Reftekst3.
            objStatementNode.InnerText = strFields[17];
            objStatementTempNode.AppendChild(objStatementNode);

            //Egenreference
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[7], strURI);
            objStatementNode.InnerText = "";
            objStatementTempNode.AppendChild(objStatementNode);

            //Afsenderreference
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[8], strURI);
            objStatementNode.InnerText = strFields[19];
            objStatementTempNode.AppendChild(objStatementNode);

            //Bankreference
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[9], strURI);
            objStatementNode.InnerText = strFields[21];
            objStatementTempNode.AppendChild(objStatementNode);

            //Saldo
            objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[10], strURI);
            // Saldo gets the same point-to-comma and plus-removal conversion as the amount.
            objStatementNode.InnerText = strFields[35].Replace(".", ",").Replace("+", "");
            objStatementTempNode.AppendChild(objStatementNode);

            // Both branches write the same elements in the same order, Kontonavn through Reftekst6
            // and then Advisering, so every Postering has the same shape. A change to one branch
            // needs the matching change in the other.
            if (intFields > 38)
            {

                //Kontonavn
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[12], strURI);
                // Fields 40 to 51 get the amount conversion too, so any point in these values
                // becomes a comma and any plus sign is removed.
                objStatementNode.InnerText = AccField(strFields, 40).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //IBAN
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[13], strURI);
                objStatementNode.InnerText = AccField(strFields, 41).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Tilbageforsel
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[14], strURI);
                objStatementNode.InnerText = AccField(strFields, 42).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Indbetaler1
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[15], strURI);
                objStatementNode.InnerText = AccField(strFields, 43).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Indbetaler2
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[16], strURI);
                objStatementNode.InnerText = AccField(strFields, 44).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Indbetaler3
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[17], strURI);
                objStatementNode.InnerText = AccField(strFields, 45).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Indbetaler4
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[18], strURI);
                objStatementNode.InnerText = AccField(strFields, 46).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Indbetaler5
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[19], strURI);
                objStatementNode.InnerText = AccField(strFields, 47).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Debitorident
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[20], strURI);
                objStatementNode.InnerText = AccField(strFields, 48).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Refprimdok
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[21], strURI);
                objStatementNode.InnerText = AccField(strFields, 49).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Meddelelsesnr
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[22], strURI);
                objStatementNode.InnerText = AccField(strFields, 50).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Arkivopl
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[23], strURI);
                objStatementNode.InnerText = AccField(strFields, 51).Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode1
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[24], strURI);
                // The Refkode and Reftekst pairs come from consecutive fields 16 to 27, read
                // directly because all of them lie below index 35.
                objStatementNode.InnerText = strFields[16].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst1
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[25], strURI);
                objStatementNode.InnerText = strFields[17].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode2
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[26], strURI);
                objStatementNode.InnerText = strFields[18].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst2
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[27], strURI);
                objStatementNode.InnerText = strFields[19].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode3
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[28], strURI);
                objStatementNode.InnerText = strFields[20].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst3
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[29], strURI);
                objStatementNode.InnerText = strFields[21].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode4
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[30], strURI);
                objStatementNode.InnerText = strFields[22].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst4
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[31], strURI);
                objStatementNode.InnerText = strFields[23].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode5
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[32], strURI);
                objStatementNode.InnerText = strFields[24].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst5
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[33], strURI);
                objStatementNode.InnerText = strFields[25].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode6
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[34], strURI);
                objStatementNode.InnerText = strFields[26].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst6
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[35], strURI);
                objStatementNode.InnerText = strFields[27].Replace(".", ",").Replace("+", "");
                objStatementTempNode.AppendChild(objStatementNode);

                //Ekstra element Advisering, der er tom
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Antal tekstlinjer
                int intAntalTxt = 0;
                // & binds tighter than &&, so field 52 is read only when there are more than 53
                // fields. A count n then adds Tekst from fields 53 to 52+n, so a count of 2 gives
                // fields 53 and 54.
                if (intFields > 53 && strFields[52] != "0" & int.TryParse(strFields[52], out intAntalTxt) == true)
                {
                    // From here objStatementTempNode is the Advisering element, so each Tekst
                    // becomes its child.
                    objStatementTempNode = objStatementNode;

                    int.TryParse(strFields[52], out intAntalTxt);
                    for (int intCounter = 53; intCounter < 53 + intAntalTxt; intCounter++)
                    {
                        objStatementNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", strURI);
                        objStatementNode.InnerText = strFields[intCounter];
                        objStatementTempNode.AppendChild(objStatementNode);
                    }
                    // Puts Advisering back into objStatementNode, which the field 28 block takes
                    // as its parent, so both sets of Tekst end up under the same Advisering.
                    objStatementNode = objStatementTempNode;
                }

                // Field 28 gives a count of text lines starting at field 29, also under Advisering.
                if (strFields[28] != "0" & int.TryParse(strFields[28], out intAntalTxt) == true)
                {
                    objStatementTempNode = objStatementNode;

                    int.TryParse(strFields[28], out intAntalTxt);
                    // A count of 3 adds fields 29, 30 and 31. A negative count parses but the loop
                    // adds nothing.
                    for (int intCounter = 29; intCounter < 29 + intAntalTxt; intCounter++)
                    {
                        objStatementNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", strURI);
                        objStatementNode.InnerText = strFields[intCounter];
                        objStatementTempNode.AppendChild(objStatementNode);
                    }
                    return;
                }
            }
            else
            {

                //Kontonavn
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[12], strURI);
                // Lines of 36 to 38 fields carry no extended data, so every extended element on
                // this branch is written empty.
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //IBAN
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[13], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Tilbageforsel
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[14], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Indbetaler1
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[15], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Indbetaler2
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[16], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Indbetaler3
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[17], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Indbetaler4
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[18], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Indbetaler5
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[19], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Debitorident
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[20], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Refprimdok
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[21], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Meddelelsesnr
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[22], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Arkivopl
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[23], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode1
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[24], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst1
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[25], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode2
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[26], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst2
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[27], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode3
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[28], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst3
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[29], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode4
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[30], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst4
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[31], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode5
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[32], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst5
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[33], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Refkode6
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[34], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Reftekst6
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, xmlTags[35], strURI);
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

                //Ekstra element Advisering, der er tom
                objStatementNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", strURI);
                // No text counts are read on this branch, so Advisering never gets Tekst children
                // here.
                objStatementNode.InnerText = "";
                objStatementTempNode.AppendChild(objStatementNode);

            }

        }
        /// <summary>
        /// Index 11, Tekst, is not looked up by CreateXMLAccStatement, which writes its Tekst
        /// elements by literal name.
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


    #endregion LOCAL FUNCTIONS
    }
}
