/*
 * Exports an IConverter through MEF under channel SE_NCFP that turns payment XML into payment file
 * text, while account statements, currency lists and payment forms throw NotSupportedException.
 * ConvertPayment gets a list of Payment entries from Utility.FillTmpPmt, each naming a Method and
 * an Accountno. For each entry it selects the input's matching Betaling elements and hands them to
 * the Utility writer for that method, which appends to one shared StringBuilder. Every entry also
 * adds a row to a transaction-log string, which is executed only after the loop completes. The
 * collected text is returned as one CDATA section under result/payments.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.ComponentModel.Composition;
using QUAMEREN;


namespace SE_NCFP
{
    [Export(typeof(QUAMEREN.IConverter))]
    [ExportMetadata("Channel", "SE_NCFP")]
    [ExportMetadata("Description", "Nordea Corporate File Payments")]
    [ExportMetadata("Bank", "")]

    public class CFP : IConverter
    {
        /// <summary>
        /// Lists the payment methods ConvertPayment handles: 10 (domestic), 50 (domestic in euro)
        /// and 100 (foreign).
        /// </summary>
        public bool GetPaymentMethods(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");
            // Each pair is a method code and its description. The codes are the same three that
            // ConvertPayment's switch acts on.
            foreach (string[] method in new[] { new[] { "10", "Inrikes betalning" }, new[] { "50", "Inrikes betalning i euro" }, new[] { "100", "Utlandsbetalning" } })
            {
                XmlNode methods = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
                // Every entry shares paymentmethod 1110100 and branchcode SE_NCFP and leaves
                // maxadvis, channel and channel2 empty; only method and description vary.
                methods.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>SE_NCFP</branchcode><maxadvis></maxadvis><method>" + method[0] +
                                   "</method><channel></channel><channel2></channel2><description>" + method[1] + "</description>";
                resultXml.DocumentElement.AppendChild(methods);
            }
            return true;
        }

        /// <summary>
        /// This channel converts payments only, so this method and the two below throw
        /// NotSupportedException instead of returning false.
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

        #region CONVERT FUNCTIONS

        public bool ConvertPayment(XmlDocument paymentXml, ref System.Xml.XmlDocument resultXml, String usedChannel)
        {
            // These codes are compared with the Method of the FillTmpPmt entries and with
            // Betalingsmetode in the XPath; STR_100Domestic routes to ForeignPayments.
            const string STR_10Domestic = "10";
            const string STR_50Domestic = "50";
            const string STR_100Domestic = "100";

            System.Xml.XmlNodeList nlDomesticPayments;
            System.Xml.XmlNodeList nlEURPayments;
            System.Xml.XmlNodeList nlForeignPayments;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            String sResult = "";
            String sRequestTime = "";
            String sResponseTime = "";
            int paymentsCount = 0;

            // One message id is taken per call and shared by every log row it produces.
            string messageID = LoggingCommenTools.ReturnMessageId(paymentXml);

            // The loop is driven by the Payment elements of the document FillTmpPmt returns, not
            // by the input's Betaling elements directly.
            System.Xml.XmlNodeList nlPayments = Utility.FillTmpPmt(paymentXml).GetElementsByTagName("Payment");

            try
            {
                foreach (XmlNode nPayment in nlPayments)
                {
                    // Request and response times are taken per entry, so each log row carries its
                    // own pair.
                    sRequestTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    string xPath = "";
                    string strAccountno = "";
                    // A Payment entry without a Method child throws NullReferenceException here,
                    // which the catch below reports.
                    string strMethod = nPayment.SelectSingleNode("Method").InnerText;

                    // A Method outside 10, 50 and 100 matches no case, so it adds no text but
                    // still gets a log row below.
                    switch (strMethod)
                    {
                        case STR_10Domestic:
                            strAccountno = nPayment.SelectSingleNode("Accountno").InnerText;
                            // Selects the Betaling elements with this method and sender account.
                            // For example, Method 10 with Accountno 123 gives
                            // Betaling[Betalingsmetode='10' and Afsenderbankkontonr='123'].
                            xPath = "Betaling[Betalingsmetode='" + strMethod + "' and Afsenderbankkontonr='" + strAccountno + "']";
                            nlDomesticPayments = paymentXml.DocumentElement.SelectNodes(xPath);

                            // The writer is called only when something matched, so an entry with
                            // no matching Betaling adds no text.
                            if (nlDomesticPayments.Count > 0)
                            {
                                Utility.DomesticPayments(ref sb, nlDomesticPayments);
                            }
                            break;

                        case STR_50Domestic:
                            strAccountno = nPayment.SelectSingleNode("Accountno").InnerText;
                            xPath = "Betaling[Betalingsmetode='" + strMethod + "' and Afsenderbankkontonr='" + strAccountno + "']";
                            nlEURPayments = paymentXml.DocumentElement.SelectNodes(xPath);

                            if (nlEURPayments.Count > 0)
                            {
                                Utility.DomesticEURPayments(ref sb, nlEURPayments);
                            }
                            break;

                        case STR_100Domestic:
                            strAccountno = nPayment.SelectSingleNode("Accountno").InnerText;
                            xPath = "Betaling[Betalingsmetode='" + strMethod + "' and Afsenderbankkontonr='" + strAccountno + "']";
                            nlForeignPayments = paymentXml.DocumentElement.SelectNodes(xPath);

                            if (nlForeignPayments.Count > 0)
                            {
                                Utility.ForeignPayments(ref sb, nlForeignPayments);
                            }
                            break;
                    }

                    if (nPayment.SelectSingleNode("Method").InnerText != "" && nPayment.SelectSingleNode("Method") != null)
                    {
                        String tempUserPaymentIdentifier = nPayment.SelectSingleNode("Method").InnerText;
                    }

                    sResponseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    // The previous sResult goes in and the return value replaces it, so log rows
                    // build up across the loop and are written together after it.
                    sResult = DBConnection.GenerateColumnValuesForTransactionLog(sResult, messageID, EnumTransactionType.Main(TransactionType.CommaSeparated), usedChannel, sRequestTime, sResponseTime, nPayment);

                    paymentsCount++;
                }

                //Save payment information to log table
                DBConnection.ExecuteTransactionFromString(sResult);
            }
            catch (Exception ex)
            {
                // The handler gets the number of entries finished before the failure, and the
                // exception then propagates, so resultXml is not modified on this path.
                CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, ex, nlPayments, paymentsCount);
                throw ex;
            }

            //Build result xml using CDATA, this is the way it has been done in the past to send xmls inside xmls.
            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // LoadXml discards anything the caller left in resultXml.
            resultXml.LoadXml("<result></result>");
            System.Xml.XmlElement root = resultXml.DocumentElement;

            System.Xml.XmlNode objXmlNodePay;
            System.Xml.XmlNode objTextNodePay;

            objXmlNodePay = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            objTextNodePay = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            objXmlNodePay.AppendChild(objTextNodePay);
            // All payment text goes into one CDATA section, so it reaches the caller unescaped.
            // With no matches it is an empty string.
            objTextNodePay.InnerText = sb.ToString();

            root.AppendChild(objXmlNodePay);

            return true;
        }

        public bool Version(ref System.Xml.XmlDocument resultXml)
        {           
            resultXml.LoadXml("<result><version>Dalrodex Nordea Corporate File Payments Converter 1.00.00 (SE_NCFP)</version></result>");
            return true;
        }

        #endregion CONVERT FUNCTIONS
    }
}
