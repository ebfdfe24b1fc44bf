/*
 * Converts between the host's XML documents and a quoted, comma-separated bank file for one
 * channel, and is exposed to the host through MEF as an IConverter. For payments, ConvertPayment
 * reads each Betaling element and picks a Utility builder by its payment method code to produce
 * one record. It puts start and end records around them, returns the text in a CDATA section, and
 * sends the transaction-log rows gathered for the batch to the database in one call. For
 * statements, ConvertAccountStatement checks the header line and splits each later line with
 * ParseAccRecord. It groups consecutive lines of one account under a Kontoudtog and has
 * CreateXMLAccStatement add one Postering per line.
 */
using System;
using System.ComponentModel.Composition;
using System.Xml;
using System.Text;
using QUAMEREN;

namespace BD01JB
{
    /// <summary>
    /// MEF exports this class under the IConverter contract, so a host can choose it by the Channel
    /// metadata value "BD01-JB".
    /// </summary>
    [Export(typeof(IConverter))]
    [ExportMetadata("Channel", "BD01-JB")]
    [ExportMetadata("Description", "Bankernes Data Central - Jyske Bank")]
    [ExportMetadata("Bank", "")]

    public class BDJBConverter : IConverter
    {
        /// <summary>
        /// Throws away whatever resultXml held and builds a result root with one methods element,
        /// then returns true. Only one method code is listed here, although ConvertPayment also
        /// accepts four other codes.
        /// </summary>
        bool IConverter.GetPaymentMethods(ref XmlDocument resultXml)
        {
                resultXml.LoadXml("<result></result>");
                // The InnerXml string is parsed as an XML fragment, so its sibling elements become
                // children of methods. It is built by plain concatenation, so any edit to the
                // literal must keep it well-formed.
                XmlNode tagMethod = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
                // Indenlandsk overførsel/indbetaling med advis 
                tagMethod.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>BD01</branchcode>"
                                   + "<maxadvis></maxadvis><method>IB030202000005</method><channel>2</channel><channel2>0</channel2>"
                                   + "<description>" + "Indenlandsk overførsel/check" + "</description>";
                resultXml.DocumentElement.AppendChild(tagMethod);

                 return (true);
        }

        /// <summary>
        /// Returns true after building a result document with a Bank element and one Kontoudtog per
        /// run of lines for the same account. A missing header, or a field shorter than the code
        /// expects, raises an exception instead.
        /// </summary>
        bool IConverter.ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
            int PostCount;
            string[] arrLines = null;
            string strRecord;
            int arrFieldCount;
            XmlNode newChild;
            XmlNode objCurrNode = null;
            string prvsRvrslSeqNo = "";

            // The returned count sets the loop bounds below, so it must match the number of
            // entries that can be indexed in arrLines.
            PostCount = CommonTools.ReadFileLine(accountStatement, ref arrLines);
            strRecord = "";
            // Initialize XML result-document and set-up header-part of received file
            String[] sArrFields = new String[69];
            resultXml.LoadXml("<result><Bank>BD</Bank></result>");
            XmlNode rootNode = resultXml.DocumentElement;
            // The separator is the three characters quote, comma, quote. A comma inside a value
            // that is not surrounded by quotes therefore does not split it.
            arrFieldCount = ParseAccRecord(arrLines[0], Convert.ToChar(34) + "," + Convert.ToChar(34), ref sArrFields, true);
            //  check for header-record
            if (sArrFields[0] != "ED000000000003")
            {
                // By this point resultXml already holds the new result root with its Bank element.
                throw new Exception("The file format is incorrect according to the channel");
            }
            bool ishead;
            String DateTime;
            // The header's second field is kept as the creation time and copied into every
            // Kontoudtog. Because this local is named DateTime, inside this method that name means
            // the string, not the System.DateTime type.
            DateTime = sArrFields[1];

            // Konto-record : constant until cotrol-record
            for (int N = 1; (N <= (PostCount - 2)); N++)
            {
                arrFieldCount = ParseAccRecord(arrLines[N], Convert.ToChar(34) + "," + Convert.ToChar(34), ref sArrFields, true);
                // Checks
                if (prvsRvrslSeqNo == "")
                {
                    // Characters 5 to 14 of field 5 form the account key, so that field needs at
                    // least 15 characters or Substring throws. Only consecutive lines are grouped:
                    // if an account comes back after another account, it starts a new Kontoudtog.
                    prvsRvrslSeqNo = sArrFields[5].Substring(5, 10);
                    ishead = true;
                }
                else if (prvsRvrslSeqNo == sArrFields[5].Substring(5, 10))
                {
                    ishead = false;
                }
                else
                {
                    // objCurrNode still points at the previous Kontoudtog here, so this steps up
                    // to the root. The head block below then replaces it with a new Kontoudtog
                    // appended to rootNode.
                    objCurrNode = objCurrNode.ParentNode;
                    prvsRvrslSeqNo = sArrFields[5].Substring(5, 10);
                    ishead = true;
                }

                if (ishead)
                {
                    // strRecord is empty, so these statement elements have no namespace. The new
                    // Kontoudtog becomes the parent for the Postering nodes of the following
                    // lines.
                    newChild = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", strRecord);
                    rootNode.AppendChild(newChild);
                    objCurrNode = newChild;

                    // Dannelsestidspunkt tag
                    newChild = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", strRecord);
                    newChild.InnerText = DateTime;
                    objCurrNode.AppendChild(newChild);

                    // Regnr tag
                    newChild = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", strRecord);
                    // Example: if field 5 reads "A1234" followed by "9876543210", Regnummer
                    // becomes "1234" and Kontonummer becomes "9876543210".
                    newChild.InnerText = sArrFields[5].Substring(1, 4);
                    objCurrNode.AppendChild(newChild);

                    // Kontonummer tag
                    newChild = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", strRecord);
                    newChild.InnerText = prvsRvrslSeqNo;
                    objCurrNode.AppendChild(newChild);

                    // Startsaldo tag
                    newChild = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", strRecord);
                    // The start and end balances are always written empty here.
                    newChild.InnerText = "";
                    objCurrNode.AppendChild(newChild);

                    // Slutsaldo tag
                    newChild = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", strRecord);
                    newChild.InnerText = "";
                    objCurrNode.AppendChild(newChild);
                }

                // A fresh array means slots this record does not fill stay null, instead of
                // keeping values from the previous line. The first parse of the line only serves
                // the grouping check above.
                sArrFields = new String[69];
                arrFieldCount = ParseAccRecord(arrLines[N], Convert.ToString(Convert.ToChar(34)) + "," + Convert.ToChar(34), ref sArrFields, true);

                // objCurrNode is passed by value, so the method's own reassignments do not move
                // the current Kontoudtog used by this loop.
                CreateXMLAccStatement(arrFieldCount, sArrFields, ref resultXml, objCurrNode);

            }
            return true;
        }

        bool IConverter.ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            // Always throws, so this channel cannot supply a currency list.
            throw new Exception("Convertion of currency list is not supported");
        }

        bool IConverter.ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml)
        {
            // Hands the whole job to NETS.ConvertStandardFormat. paymentForm is passed on by ref,
            // but it is this method's own copy, so changes to it never reach the caller.
            NETS NETS = new NETS();
            var success = NETS.ConvertStandardFormat(ref paymentForm, ref resultXml);
            return success;
        }

        /// <summary>
        /// Produces the complete payment file as text: a start record, one record per Betaling and
        /// an end record. Then it replaces resultXml with that text and returns true. Any
        /// conversion error is reported to the exception handler and thrown again.
        /// </summary>
        bool IConverter.ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            XmlNodeList PaymentList;
            XmlNode PeriodeNode;
            XmlNode PaymentNode1;

            // Variables
            string strDato;
            string strPayment = "",
                   strAntalBetalinger;
            int i;
            int j = 0;
            // Running total of all payment amounts in hundredths, kept as a whole number so the
            // end record needs no decimal formatting.
            long i64TotalBetBelob = 0;
            StringBuilder strbFileToReturn = new StringBuilder();

            string strPayment_Method;

            // Today's local date in yyyyMMdd form is stamped into both the start record and the
            // end record.
            strDato = DateTime.Today.ToString("yyyyMMdd");
            string pChannelID = usedChannel;
            string v_dbsql = "";
            string startDate = "";
            string endDate = "";
            int totalRecords = 0;

            string txnId;
            //Request ID assignment for updating status of the request in DB.
            txnId = LoggingCommenTools.ReturnMessageId(paymentXml);

            // hent antal betalinger fra in-filen
            PaymentList = paymentXml.GetElementsByTagName("Betaling");
            // With no Betaling elements this block is skipped: there is no start record and no log
            // rows, but an end record with count 0 and total 0 is still written.
            if (PaymentList.Count > 0)
            {
                try
                {
                    // strPayment serves as a shared buffer: each builder fills it by ref, and its
                    // contents are appended as one line.
                    CreateStartRecord(ref strPayment, strDato);
                    strbFileToReturn.AppendLine(strPayment);
                    // loop igennem alle betalinger
                    i = 0;
                    j = -1;
                    for (int paymentIndex = 0; paymentIndex < PaymentList.Count; paymentIndex++)
                    {
                        // startDate and endDate record the wall-clock time around each payment's
                        // conversion for its log row.
                        startDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        strPayment = "";
                        // hent aktuel betaling

                        PeriodeNode = PaymentList[paymentIndex];
                        PaymentNode1 = PeriodeNode;
                        // SelectSingleNode returns null when the child is missing, so reading
                        // InnerText then throws. The catch below picks that up like any other
                        // failure.
                        strPayment_Method = PaymentNode1.SelectSingleNode("Betalingsmetode").InnerText;

                        // Example: if the amount text parses as 125.5, then 12550 is added.
                        // Convert.ToInt64 rounds the product to the nearest whole number, so small
                        // binary errors such as 12549.9999 still give 12550.
                        i64TotalBetBelob += Convert.ToInt64(double.Parse(CommonTools.GetAmountFixedLength(PaymentNode1.SelectSingleNode("Belob").InnerText)) * 100);

                        // Chooses the record builder by method code. Two codes share
                        // CreateDomesticTransfer. Any other code throws, which stops the whole
                        // batch.
                        switch (strPayment_Method)
                        {
                            // Indenlandsk overførsel/indbetaling med advis
                            case "IB030202000005":
                                Utility.CreateDomesticTransfer(ref strPayment, PaymentNode1);
                                break;

                            // Indenlandsk overførsel/indbetaling uden advis
                            case "IB030202000006":
                                Utility.CreateDomesticTransfer(ref strPayment, PaymentNode1);
                                break;

                            // DK stribet giro
                            case "IB030207000002":
                                Utility.CreateDomesticPaymentformTransfer(ref strPayment, PaymentNode1);
                                break;

                            // Udenlandsk overførsel audontoblot i annen valuta enn DKK
                            case "IB030204000003":
                                Utility.CreateForeignTranfer(ref strPayment, PaymentNode1);
                                break;

                            // Udenlandsk overførsel (ikke audontoblot)
                            case "IB030204000004":
                                Utility.CreateForeignDomesticTranfer(ref strPayment, PaymentNode1);
                                break;

                            default:
                                throw new Exception("QUAMEREN error Message: " + strPayment_Method + " is not supported");

                        }
                        j++;
                        i++;

                        // AppendLine ends every record with Environment.NewLine, so the file has
                        // one record per line.
                        strbFileToReturn.AppendLine(strPayment);

                        endDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // Each call takes the text gathered so far and returns it extended with
                        // this payment's row. Nothing reaches the database until the single
                        // execute after the loop, so a failing payment leaves this batch with no
                        // log rows executed.
                        v_dbsql = DBConnection.GenerateColumnValuesForTransactionLog(v_dbsql, txnId, EnumTransactionType.Main(TransactionType.CommaSeparated), pChannelID, startDate, endDate, PeriodeNode);
                        totalRecords++;
                    }
                    DBConnection.ExecuteTransactionFromString(v_dbsql);
                }
                catch (Exception ex)
                {
                    // The handler receives the channel, the error, the full list and the number of
                    // payments finished before the failure. The exception is then thrown again, so
                    // resultXml is never rebuilt.
                    CustomExceptionHandler.ExceptionHandlerCommaSeparated(pChannelID, ex, PaymentList, totalRecords);
                    throw ex;
                }
            }

            // indsæt antal betalinger i slutrecord

            strAntalBetalinger = PaymentList.Count.ToString();
            // The count is the number of Betaling elements. Since any failure throws earlier, it
            // matches the number of records written.
            CreateEndRecord(ref strPayment, strDato, strAntalBetalinger, i64TotalBetBelob);
            strbFileToReturn.AppendLine(strPayment);

            // Create XML form
            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // LoadXml replaces the whole document, so the caller's previous content is discarded
            // only after every record has been built.
            resultXml.LoadXml("<result></result>");

            XmlElement root = resultXml.DocumentElement;
            XmlNode mainNode = resultXml.CreateNode(XmlNodeType.Element, "payments", "");

            //create <![CDATA[ ]]> to avoid the special characters, otherwise would be encoding
            XmlNode cdataNode = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            mainNode.AppendChild(cdataNode);
            // The CDATA node was appended first, but it is the same object, so setting its text
            // afterwards still puts the file inside payments verbatim, with quotes and padding
            // spaces unescaped.
            cdataNode.InnerText = strbFileToReturn.ToString();
            root.AppendChild(mainNode);

            return true;
        }

        bool IConverter.Version(ref XmlDocument resultXml)
        {
            // Always returns a fixed version string in a new result document, together with true.
            resultXml.LoadXml("<result><version>Dalrodex Bank Data Converter 1.00.20 (BD01)</version></result>");
            return (true);
        }

        /// <summary>
        /// Builds the first line of the payment file: six quoted fields joined by commas, namely
        /// the record code, the date and then blank fields of 90, 255, 255 and 255 spaces.
        /// </summary>
        void CreateStartRecord(ref string strBetaling, string strDato)
        {
            /* create the start record */
            string strComma = "," + Convert.ToChar(34);
            string ch = Convert.ToString(Convert.ToChar(34));
            string emptyField = "";
            // Each field opens with the quote carried by the previous strComma, or by ch for the
            // first field, and closes with ch. The result starts with
            // "IB000000000000","yyyyMMdd","".
            strBetaling = ch + "IB000000000000" + ch
                          + strComma + strDato + ch
                          + strComma + emptyField.PadRight(90) + ch
                          + strComma + emptyField.PadRight(255) + ch
                          + strComma + emptyField.PadRight(255) + ch
                          + strComma + emptyField.PadRight(255) + ch;
        }

        /// <summary>
        /// Builds the last line of the payment file. The long total arrives widened to double and
        /// is written as zero-padded hundredths followed by a plus sign.
        /// </summary>
        void CreateEndRecord(ref string strBetaling, string strDato,
                                      string strAntalBetalinger, double dblTotalbeloeb)
        {
            /* create the end record */
            string strComma = "," + Convert.ToChar(34);
            string ch = Convert.ToString(Convert.ToChar(34));
            string emptyField = "";
            // Example: a total of 12550 with 3 payments gives the fields "000003" and
            // "0000000012550+". A count longer than 6 digits, or a total longer than 13, makes a
            // padding length negative, and new String then throws.
            string amount = dblTotalbeloeb.ToString().PadLeft(13, '0');
            strBetaling = ch + "IB999999999999" + ch
                          + strComma + strDato + ch
                          + strComma + new String('0', 6 - strAntalBetalinger.Length) + strAntalBetalinger + ch
                          + strComma + new String('0', 13 - amount.Length) + amount + "+" + ch
                          + strComma + emptyField.PadRight(64) + ch
                          + strComma + emptyField.PadRight(255) + ch
                          + strComma + emptyField.PadRight(255) + ch
                          + strComma + emptyField.PadRight(255) + ch;
        }
       
        /// <summary>
        /// Appends one Postering under the given statement node. It maps field 2 to the posting
        /// date, 6 to the interest date, 21 to the currency, 3 to the amount, 8 to the text, 18 and
        /// 19 to the references and 7 to the balance. Fields 28 to 68 become advis lines under
        /// Advisering.
        /// </summary>
        void CreateXMLAccStatement(int intFields, string[] strFields, ref XmlDocument resultXml, XmlNode objCurrNode)
        {
            /* build account statement records */
            string strNamespace = "";

            XmlNode myNode, saveNode;
            // The names are filled by InitAccXMLTags. Index 11, Tekst, is skipped in the fixed
            // sequence and used only for the advis lines.
            string[] strXMLTag = new string[36];

            saveNode = objCurrNode;

            InitAccXMLTags(ref strXMLTag);

            // In ConvertAccountStatement the root comes from LoadXml without an xmlns, so this is
            // empty, which matches the statement elements.
            strNamespace = resultXml.DocumentElement.NamespaceURI;
            // postering
            myNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", strNamespace);
            objCurrNode.AppendChild(myNode);
            objCurrNode = myNode;
            // postering/posteringstype
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[0], strNamespace);
            // Many children are always written empty, so every Postering has the same set and
            // order of elements.
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/posteringsdato
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[1], strNamespace);
            myNode.InnerText = strFields[2];
            objCurrNode.AppendChild(myNode);
            // postering/rentedato
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[2],
                                            strNamespace);
            myNode.InnerText = strFields[6];
            objCurrNode.AppendChild(myNode);
            // postering/valutakode
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[3], strNamespace);
            myNode.InnerText = strFields[21];
            objCurrNode.AppendChild(myNode);
            // postering/valutakurs
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[4], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/belob
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[5], strNamespace);
            // Removes the plus sign (character 43) and turns the decimal point into a comma.
            // Example: "+1234.50" becomes "1234,50", and "-12.00" keeps its sign as "-12,00".
            myNode.InnerText = strFields[3].Replace(Convert.ToString(Convert.ToChar(43)), "").Replace(".", ",");
            objCurrNode.AppendChild(myNode);
            // postering/posteringstekst
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[6], strNamespace);
            myNode.InnerText = strFields[8].Replace(Convert.ToString(Convert.ToChar(34)), "");
            objCurrNode.AppendChild(myNode);
            // postering/egenreference
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[7],
                                            strNamespace);
            myNode.InnerText = strFields[18];
            objCurrNode.AppendChild(myNode);
            // postering/afsenderreference
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[8], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/bankreference
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[9], strNamespace);
            myNode.InnerText = strFields[19];
            objCurrNode.AppendChild(myNode);
            // postering/saldo
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[10],
                                            strNamespace);
            // The balance is converted the same way as the amount.
            myNode.InnerText = strFields[7].Replace(Convert.ToString(Convert.ToChar(43)), "").Replace(".", ",");
            objCurrNode.AppendChild(myNode);
            // postering/kontonavn
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[12],
                                            strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/iban
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[13], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/tilbageforsel
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[14], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/indbetaler1
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[15], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/indbetaler2
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[16], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/indbetaler3
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[17], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/indbetaler4
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[18], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/indbetaler5
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[19], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/debitorident
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[20], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/refprimdok
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[21], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/meddelelsesnr
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[22], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/arkivopl
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[23], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/refkode1
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[24], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/Reftekst1
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[25], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/Refkode2
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[26], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/Reftekst2
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[27], strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/Refkode3
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[28],
                                            strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/Reftekst3
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[29],
                                            strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/Refkode4
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[30],
                                            strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/Reftekst4
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[31],
                                            strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/Refkode5
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[32],
                                            strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/Reftekst5
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[33],
                                            strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/Refkode6
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[34],
                                            strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/Reftekst6
            myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[35],
                                            strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            // postering/advisering
            myNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", strNamespace);
            myNode.InnerText = "";
            objCurrNode.AppendChild(myNode);
            objCurrNode = myNode;
            // postering/advisering/advis
            for (int i = 28; i <= 68; i++)
            {
                // Writes 41 Tekst elements, for fields 28 through 68. Slots the record left
                // unfilled still produce an element, so the count never changes.
                myNode = resultXml.CreateNode(XmlNodeType.Element, strXMLTag[11]
                                                , strNamespace);
                myNode.InnerText = strFields[i];
                objCurrNode.AppendChild(myNode);
            }
            objCurrNode = saveNode;
        }

        /// <summary>
        /// Writes 36 names into positions 0 to 35, so the array passed in must hold at least 36
        /// entries.
        /// </summary>
        void InitAccXMLTags(ref string[] xmlTags)
        {
            /* initialize an array with names for the tags in result xml-document */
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
        /// Splits a line on strParseChar and returns the index of the last field written, which is
        /// one less than the field count. Example: "A","","B" fills A, an empty field and B, and
        /// returns 2.
        /// </summary>
        int ParseAccRecord(string strSource, string strParseChar,
                                     ref string[] strTarget, bool boolRemoveQuotes)
        {
            /* splits a structured record into the parts of the record */
            int intFieldCount = -1;
            string strFieldValue = "";
            int intCharIndex = 0;
            do
            {
                // Each pass searches the unconsumed rest of the line, so every iteration peels off
                // exactly one field from the front.
                intCharIndex = strSource.IndexOf(strParseChar);
                if (intCharIndex == 0)
                {
                    // The rest starts with the separator when the previous field was an empty
                    // quoted value. Only the quote is taken, and quote removal turns it into an
                    // empty field.
                    strFieldValue = strSource.Substring(0, intCharIndex + 1);
                    strSource = strSource.Substring(intCharIndex + 3);
                }

                if (intCharIndex >= 1)
                {
                    // The field keeps its closing quote, at position intCharIndex. Skipping three
                    // characters jumps past the comma and the next opening quote.
                    strFieldValue = strSource.Substring(0, intCharIndex + 1);
                    strSource = strSource.Substring(intCharIndex + 3);
                }

                if (intCharIndex == -1)
                {
                    // The last field takes the remainder, including its trailing quote, and ends
                    // the loop. An empty line gives one empty field and a return value of 0.
                    strFieldValue = strSource;
                    strSource = "";
                }
                intFieldCount = intFieldCount + 1;
                if (boolRemoveQuotes)
                {
                    // Removes every quote character, including any quote inside the value, not
                    // only the surrounding ones.
                    strTarget[intFieldCount] = strFieldValue.Replace(Convert.ToString(Convert.ToChar(34)), "");
                }
                else
                {
                    strTarget[intFieldCount] = strFieldValue;
                }
            } while (strSource != "");
            return intFieldCount;
        }
    }
}
