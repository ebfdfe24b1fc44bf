/*
 * Provides the SE_BNKGHB channel converter as a MEF export, turning payment XML into bank file
 * text and passing status files to SE_BNKGUtility.Utility. ConvertPayment loops over the Payment
 * entries produced by FillTmpPmt, selects the original Betaling elements that share each entry's
 * method and sender account, and has the matching utility writer append them to a shared
 * StringBuilder. Every entry contributes one transaction-log row, and the rows are stored in one
 * database call at the end. Output is a CDATA section under result/payments; account statements,
 * currency lists and payment forms throw NotSupportedException.
 */
using QUAMEREN;
using Microsoft.VisualBasic;
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Xml;

namespace BNKGHB01
{
    /// <summary>
    /// The Channel metadata is the same value GetPaymentMethods writes into branchcode.
    /// </summary>
    [Export(typeof(IConverter))]
    [Export(typeof(IStatusConverter))]
    [ExportMetadata("Channel", "SE_BNKGHB")]
    [ExportMetadata("Description", "Bankgirot HB")]
    [ExportMetadata("Bank", "")]
    public class HBConverter : IConverter, IStatusConverter
    {
        /// <summary>
        /// Lists the payment methods ConvertPayment handles: 10 (domestic), 50 (domestic in euro)
        /// and 100 (foreign).
        /// </summary>
        public bool GetPaymentMethods(ref XmlDocument resultXml)
        {
            // The caller's document is cleared by LoadXml and given an empty result root.
            resultXml.LoadXml("<result></result>");
            // Each pair is code then description and becomes one methods element; three are
            // appended, in this order.
            foreach (string[] method in new[] { new[] { "10", "Inrikes betalning" }, new[] { "50", "Inrikes betalning i euro" }, new[] { "100", "Utlandsbetalning" } })
            {
                XmlNode methods = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
                // Every entry shares paymentmethod and branchcode; method and description come
                // from the pair.
                methods.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>SE_BNKGHB</branchcode><maxadvis></maxadvis><method>" + method[0] +
                                   "</method><channel></channel><channel2></channel2><description>" + method[1] + "</description>";
                resultXml.DocumentElement.AppendChild(methods);
            }
            return true;
        }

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

        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            XmlNodeList domesticPayments;
            XmlNodeList domesticPaymentsEUR;
            XmlNodeList foreignPayments;
            StringBuilder sResult = new StringBuilder();
            string sValues = "";
            string timestampAPI = "";
            string timestampDB = "";
            int count = 0;
            string transId = QUAMEREN.LoggingCommenTools.ReturnMessageId(paymentXml);
            // Being outside the try block, a failure in FillTmpPmt is not passed to the channel
            // exception handler.
            XmlNodeList txPaymentXml = SE_BNKGUtility.Utility.FillTmpPmt(paymentXml).GetElementsByTagName("Payment");
            try
            {
                // Iteration is over Payment entries rather than Betaling elements; each one
                // triggers one lookup and adds one log row.
                foreach ( XmlNode node in txPaymentXml )
                {
                    timestampAPI = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    string key = "";
                    string acct = "";
                    // Missing Method means SelectSingleNode yields null, so InnerText throws and
                    // the catch block runs.
                    string pmtMethod = node.SelectSingleNode("Method").InnerText;
                    switch ( pmtMethod )
                    {
                        case "10":
                            acct = node.SelectSingleNode("Accountno").InnerText;
                            // Method 100 with account 12345 produces
                            // Betaling[Betalingsmetode='100' and Afsenderbankkontonr='12345']
                            // against the root's direct children.
                            key = "Betaling[Betalingsmetode='" + pmtMethod + "' and Afsenderbankkontonr='" + acct + "']";
                            domesticPayments = paymentXml.DocumentElement.SelectNodes(key);
                            // sResult stays as it is when no Betaling matches.
                            if ( domesticPayments.Count > 0 )
                                SE_BNKGUtility.Utility.DomesticPayments(ref sResult, domesticPayments);
                            break;
                        case "50":
                            acct = node.SelectSingleNode("Accountno").InnerText;
                            key = "Betaling[Betalingsmetode='" + pmtMethod + "' and Afsenderbankkontonr='" + acct + "']";
                            domesticPaymentsEUR = paymentXml.DocumentElement.SelectNodes(key);
                            if ( domesticPaymentsEUR.Count > 0 )
                                SE_BNKGUtility.Utility.DomesticEUROPayments(ref sResult, domesticPaymentsEUR);
                            break;
                        case "100":
                            acct = node.SelectSingleNode("Accountno").InnerText;
                            key = "Betaling[Betalingsmetode='" + pmtMethod + "' and Afsenderbankkontonr='" + acct + "']";
                            foreignPayments = paymentXml.DocumentElement.SelectNodes(key);
                            if ( foreignPayments.Count > 0 )
                                SE_BNKGUtility.Utility.ForeignPayments(ref sResult, foreignPayments);
                            break;
                    }
                    // Any method besides 10, 50 or 100 passes the switch without output but is
                    // still logged.
                    timestampDB = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    // sValues is handed in and replaced by the returned string, growing by one
                    // entry each time round.
                    sValues = QUAMEREN.DBConnection.GenerateColumnValuesForTransactionLog(sValues, transId, QUAMEREN.EnumTransactionType.Main(QUAMEREN.TransactionType.CommaSeparated), usedChannel, timestampAPI, timestampDB, node);
                    // The exception handler uses count to know how many entries completed.
                    count += 1;

                }
                // Rows are written in one database call after the loop, so an exception inside it
                // prevents any write.
                QUAMEREN.DBConnection.ExecuteTransactionFromString(sValues);
            }
            catch ( Exception e )
            {
                // The handler receives all Payment entries and the completed count; the exception
                // is then rethrown.
                QUAMEREN.CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, e, txPaymentXml, count);
                throw e;
            }

            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // resultXml is first modified here, so when an exception occurred earlier the caller's
            // document is unchanged.
            resultXml.LoadXml("<result></result>");
            XmlElement root = resultXml.DocumentElement;
            XmlNode node1 = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            // CDATA keeps the converted text from being escaped inside the XML.
            XmlNode node2 = resultXml.CreateNode(XmlNodeType.CDATA, "", "");

            node1.AppendChild(node2);
            node2.InnerText = sResult.ToString();
            root.AppendChild(node1);

            return true;
        }

        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex Bankgirot HB Converter 1.00.00 (SE_BNKGHB)</version></result>");

            return true;
        }

        public bool ConvertStatusFile(string statusFile, ref XmlDocument resultXml)
        {
            try
            {
                // The shared utility does the whole status conversion; the bare throw preserves
                // the original stack.
                return SE_BNKGUtility.Utility.ConvertStatus(statusFile, ref resultXml);
            }
            catch
            {
                throw;
            }
        }
    }
}
