/*
 * Turns payment XML into a quoted, comma-separated bank payment file and reports the one payment
 * method this converter offers, as an IConverter exported for channel BDNK01. ConvertPayment
 * writes a start record, then the record lines Utility.CreateDomesticTransfer builds for each
 * Betaling element, then an end record with the payment count and summed amount, and returns the
 * whole text as CDATA inside a result document. Per-payment timings are collected into one
 * transaction-log string that is written only after every payment has converted. A failure goes to
 * the exception handler and is rethrown. Account statements, currency lists and payment forms
 * throw NotSupportedException. The private account-statement helpers split a delimited line and
 * map its fields to Postering XML.
 */
using System;
using System.Text;
using QUAMEREN;
using System.Xml;
using System.ComponentModel.Composition;
using System.Data.SqlClient;
using System.Runtime.Versioning;

namespace BDNK01
{
    /// <summary>
    /// The MEF export and its Channel metadata let the host pick this converter by the key BDNK01.
    /// </summary>
    [Export(typeof(QUAMEREN.IConverter))]
    [ExportMetadata("Channel", "BDNK01")]
    [ExportMetadata("Description", "Bankernes Data Central Nem Konto")]
    [ExportMetadata("Bank", "")]
    public class BDNK01 : IConverter
    {
        #region IConverter Members

 

        /// <summary>
        /// The method code in this list is the only one ConvertPayment accepts, so the two must be
        /// changed together.
        /// </summary>
        public bool GetPaymentMethods(ref XmlDocument resultXml)
        {
            // LoadXml replaces whatever the caller's document held, so the result always has a
            // single methods element under result.
            resultXml.LoadXml("<result></result>");
            var objCurrNode = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            objCurrNode.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>BDNK01</branchcode>" +
                                  "<maxadvis></maxadvis><method>IB030202000006</method><channel>2</channel><channel2>0</channel2>" +
                                  "<description>Indenlandsk nem konto overførsel</description>";

            resultXml.DocumentElement.AppendChild(objCurrNode);
            return true;
        }

        /// <summary>
        /// The account-statement helpers below are not reached from here, because this method
        /// throws straight away.
        /// </summary>
        public bool ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }

        public bool ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }


        public bool ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the file in a StringBuilder, one line per record. A failure on any payment aborts
        /// the whole file and the transaction log is not written.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            var payments = paymentXml.GetElementsByTagName("Betaling");
            string strPayment = "";
            XmlNode objNode;
            string strMeth;
            // The same yyyyMMdd date goes into both the start and the end record.
            string strFileDate = System.DateTime.Today.ToString("yyyyMMdd");
            // This is an amount with its separators stripped, not a currency value. See the
            // summing step below.
            double dblTotalbeloeb = 0;
            string strCount = "";
            StringBuilder objStringBuilder = new StringBuilder();
            var channel = usedChannel;
            string Columnvalues = "";
            int Cnt = 0;
            string MessageID="";
            DateTime startTime = DateTime.Now;
            DateTime endTime = DateTime.Now;
            // MessageID ties every transaction-log row of this call to the source message.
            MessageID = LoggingCommenTools.ReturnMessageId(paymentXml);

            #region Constructing payment file
            // With no Betaling elements the start record is skipped. The output then holds only an
            // end record with count 000000 and total 0000000000000+.
            if (payments.Count > 0)
            {
                try
                {
                    CreateStartRecord(ref strPayment, strFileDate);

                    objStringBuilder.AppendLine(strPayment);
                    int intCount = 0;
                    int recordNo = -1;
                    foreach (XmlNode xmlNode in payments)
                    {
                        startTime = DateTime.Now;
                        strPayment = "";
                        objNode = xmlNode;

                        strMeth = objNode.SelectSingleNode("Betalingsmetode").InnerText;
                        // Comma (44) and period (46) are removed before parsing, so "1.234,50"
                        // adds 123450. A Belob with other non-digit characters makes double.Parse
                        // throw, which reaches the catch below.
                        dblTotalbeloeb = dblTotalbeloeb +
                                         double.Parse(objNode.SelectSingleNode("Belob")
                                             .InnerText.Replace(char.ConvertFromUtf32(44), "")
                                             .Replace(char.ConvertFromUtf32(46), ""));

                        // Only this method code is converted. Any other code throws, and the catch
                        // turns that into a failure for the whole batch.
                        if (strMeth == "IB030202000006")
                        {
                            Utility.CreateDomesticTransfer(ref strPayment, objNode);
                        }
                        else
                        {
                            throw new Exception($"QUAMEREN error Message: {strMeth} is not supported");
                        }

                        recordNo++;
                        intCount++;
                        // strPayment may hold several CRLF-separated lines, and AppendLine adds
                        // one more line ending after the last of them.
                        objStringBuilder.AppendLine(strPayment);
                        if (xmlNode.SelectSingleNode("Betalingsmetode").InnerText != "" && xmlNode.SelectSingleNode("Betalingsmetode") != null)
                        {
                            string strResult = xmlNode.SelectSingleNode("Betalingsmetode").InnerText;
                        }
                        endTime = DateTime.Now;
                        // Each call adds this payment's row to the accumulated Columnvalues
                        // string. Nothing reaches the database until the loop finishes.
                        Columnvalues = DBConnection.GenerateColumnValuesForTransactionLog(Columnvalues, MessageID, EnumTransactionType.Main(TransactionType.CommaSeparated), channel, startTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), endTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), objNode);
                        Cnt++;
                    }
                    // The log rows are executed in one call, only after every payment has been
                    // converted.
                    DBConnection.ExecuteTransactionFromString(Columnvalues);
                }
                catch (Exception ex)
                {
                    // Cnt is the number of payments already converted and logged before the
                    // failure, so the handler can tell which payment broke.
                    CustomExceptionHandler.ExceptionHandlerCommaSeparated(channel, ex, payments,Cnt);
                    throw ex;
                }
            }

            // The count comes from all Betaling elements. That equals the number of converted
            // payments, because any failure has already thrown.
            strCount = payments.Count.ToString();

            // strPayment is overwritten here, so the last payment's text is not carried into the
            // end record.
            CreateEndRecord(ref strPayment, strFileDate, strCount, dblTotalbeloeb);
            objStringBuilder.AppendLine(strPayment);
            #endregion
            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // LoadXml resets the document to a bare result root before the payments element is
            // added.
            resultXml.LoadXml("<result></result>");
            XmlElement objRootNode = resultXml.DocumentElement;

            XmlNode objCurrNode = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            // Putting the file in CDATA keeps its quotes and line breaks from being escaped as XML
            // markup.
            XmlNode objCDataNode = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            objCurrNode.AppendChild(objCDataNode);
            objCDataNode.InnerText = objStringBuilder.ToString();
            objRootNode.AppendChild(objCurrNode);

            return true;
        }

        /// <summary>
        /// Always succeeds and reports a fixed identifier string.
        /// </summary>
        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex Bank Data Nem Konto Converter 1.00.00 (BDNK01)</version></result>");
            return true;
        }

        #endregion
        /// <summary>
        /// Every field is wrapped in double quotes (char 34) and fields are joined by the
        /// two-character separator comma plus quote. The result is "IB000000000000","yyyyMMdd"
        /// followed by one 90-space and three 255-space quoted fields.
        /// </summary>
        private void CreateStartRecord(ref string strBetaling, string strDato)
        {
            string strComma;
            string strString;
            string strWork;
            strComma = "," + char.ConvertFromUtf32(34);
            strString = char.ConvertFromUtf32(34);
            strWork = "";
            strBetaling = strString + "IB000000000000" + strString + strComma +
                         strDato + strString + strComma +
                         strWork.PadRight(90) + strString + strComma +
                         strWork.PadRight(255) + strString + strComma +
                         strWork.PadRight(255) + strString + strComma +
                         strWork.PadRight(255) + strString;

        }

        /// <summary>
        /// Zero-pads the count to 6 and the total to 13 digits, followed by a plus sign. For 3
        /// payments totalling 123450 this gives "000003" and "0000000123450+". A count longer than
        /// 6 or a total longer than 13 characters makes the new string call throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void CreateEndRecord(ref string strBetaling, string strDato, string strAntalBetalinger, double dblTotalbeloeb)
        {
            string strComma;
            string strString;
            string strWork;
            string strWork2;
            strComma = "," + char.ConvertFromUtf32(34);
            strString = char.ConvertFromUtf32(34);
            strWork = "";
            // The total is formatted with the default ToString, so a sum large enough to print in
            // exponent form would not be plain digits.
            strWork2 = dblTotalbeloeb.ToString();
            strBetaling = strString + "IB999999999999" + strString + strComma +
                              strDato + strString + strComma +
                              new string('0', 6 - strAntalBetalinger.Length) + strAntalBetalinger + strString + strComma +
                              new string('0', 13 - strWork2.Length) + strWork2 + "+" + strString + strComma +
                              strWork.PadRight(64) + strString + strComma +
                              strWork.PadRight(255) + strString + strComma +
                              strWork.PadRight(255) + strString + strComma +
                              strWork.PadRight(255) + strString;

        }

        /// <summary>
        /// Appends one Postering element, in the document element's namespace, under objCurrNode.
        /// Its children are named from the InitAccXMLTags table and filled from positional fields,
        /// and strFields must hold at least 69 entries.
        /// </summary>
        private void CreateXMLAccStatement(int intFields, string[] strFields, ref XmlDocument resultXml, XmlNode objCurrNode)
        {
            string strNS;
            XmlNode objTempNode, objLoopNode;
            // The array size of 36 matches the tag slots InitAccXMLTags fills, indices 0 to 35.
            string[] strNodes = new string[36];
            objLoopNode = objCurrNode;
            InitAccXMLTags(ref strNodes);
            strNS = resultXml.DocumentElement.NamespaceURI;
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", strNS);
            objCurrNode.AppendChild(objTempNode);
            objCurrNode = objTempNode;
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[0], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[1], strNS);
            objTempNode.InnerText = strFields[2];
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[2], strNS);
            objTempNode.InnerText = strFields[6];
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[3], strNS);
            objTempNode.InnerText = strFields[21];
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[4], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[5], strNS);
            // Amounts lose the '+' sign (char 43) and get a comma as the decimal mark, so "+12.50"
            // becomes "12,50".
            objTempNode.InnerText = strFields[3].Replace(char.ConvertFromUtf32(43), "").Replace(".", ",");
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[6], strNS);
            // The quotes are stripped from this text field even when the caller did not remove
            // them during parsing.
            objTempNode.InnerText = strFields[8].Replace(char.ConvertFromUtf32(34), "");
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[7], strNS);
            objTempNode.InnerText = strFields[18];
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[8], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[9], strNS);
            objTempNode.InnerText = strFields[19];
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[10], strNS);
            objTempNode.InnerText = strFields[7].Replace(char.ConvertFromUtf32(43), "").Replace(".", ",");
            objCurrNode.AppendChild(objTempNode);
            // Tag slot 11 (Tekst) is skipped in this run, because it is reserved for the advice
            // lines below.
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[12], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[13], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[14], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[15], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[16], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[17], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[18], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[19], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[20], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[21], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[22], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[23], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[24], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[25], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[26], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[27], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[28], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[29], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[30], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[31], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[32], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[33], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[34], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[35], strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            // Advisering becomes the parent for the Tekst lines, so they nest inside this
            // Postering rather than beside it.
            objTempNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", strNS);
            objTempNode.InnerText = "";
            objCurrNode.AppendChild(objTempNode);
            objCurrNode = objTempNode;

            // Fields 28 to 68 become 41 Tekst elements, one per field, empty ones included.
            int intLineCount = 28;

            while (intLineCount < 69)
            {
                objTempNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[11], strNS);
                objTempNode.InnerText = strFields[intLineCount];
                objCurrNode.AppendChild(objTempNode);
                intLineCount++;
            }

            objCurrNode = objLoopNode;
        }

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
        /// Splits strSource at each strParseChar into strTarget and returns the index of the last
        /// slot filled, which is the field count minus one. An empty source still fills slot 0 with
        /// "" and returns 0.
        /// </summary>
        private int ParseAccRecord(string strSource, string strParseChar, ref string[] strTarget, bool boolRemoveQuotes)
        {

            int intPos = -1;
            string strResult;
            int intSource;
            strResult = "";
            intSource = 0;
            do
            {
                // Each pass searches again in the shortened remainder, so positions are always
                // relative to what is still unparsed.
                intSource = strSource.IndexOf(strParseChar);
                if (intSource == 0)
                {
                    // A field keeps the text up to and including the first character of the
                    // separator. The remainder then starts three characters past the match. With
                    // the separator quote-comma, "a","b" yields "a" with its quotes and leaves b"
                    // for the next pass.
                    strResult = strSource.Substring(0, intSource + 1);
                    strSource = strSource.Substring(intSource + 2 + 1);
                }
                if (intSource >= 1)
                {
                    strResult = strSource.Substring(0, intSource + 1);
                    strSource = strSource.Substring(intSource + 2 + 1);
                }
                // With no separator left, the rest becomes the last field and the loop ends.
                if (intSource == -1)
                {
                    strResult = strSource;
                    strSource = "";
                }
                intPos++;
                // Quote removal makes fields cut as in the example above come out clean, "a" and
                // "b".
                if (boolRemoveQuotes)
                {
                    strTarget[intPos] = strResult.Replace(char.ConvertFromUtf32(34), "");
                }
                else
                {
                    strTarget[intPos] = strResult;
                }
            } while (strSource != "");

            // strTarget must be large enough for every field, or the assignment above throws
            // IndexOutOfRangeException.
            return intPos;
        }

    }
}
