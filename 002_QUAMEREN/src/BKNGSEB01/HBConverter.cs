/*
 * Exposes, through MEF exports, a converter for the SE_BNKGSEB channel that turns a payment XML
 * document into bank file text and hands status files to a shared utility. ConvertPayment walks
 * the Payment entries built by SE_BNKGUtility.Utility.FillTmpPmt, selects the matching Betaling
 * elements from the original document by method and sender account, and lets the utility's
 * method-specific writers append to one shared StringBuilder. Each entry also adds a
 * transaction-log row, and the rows are written in a single database call after the loop. The
 * collected text is returned as CDATA under result/payments; statements, currency lists and
 * payment forms throw NotSupportedException.
 */
using QUAMEREN;
using Microsoft.VisualBasic;
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Xml;

namespace BKNGSEB01
{
    /// <summary>
    /// The Channel metadata value is the same string that GetPaymentMethods reports as branchcode.
    /// </summary>
    [Export(typeof(IConverter))]
    [Export(typeof(IStatusConverter))]
    [ExportMetadata("Channel", "SE_BNKGSEB")]
    [ExportMetadata("Description", "Bankgirot DALRAVIK")]
    [ExportMetadata("Bank", "")]
    public class HBConverter : IConverter, IStatusConverter
    {
        /// <summary>
        /// Lists the payment methods ConvertPayment handles: 10 (domestic), 50 (domestic in euro)
        /// and 100 (foreign).
        /// </summary>
        public bool GetPaymentMethods(ref XmlDocument resultXml)
        {
            // LoadXml discards whatever the caller's document held, so the result always starts
            // from an empty result root.
            resultXml.LoadXml("<result></result>");
            // Each pair is a method code followed by its description; one methods element is
            // appended per pair, three in this order.
            foreach (string[] method in new[] { new[] { "10", "Inrikes betalning" }, new[] { "50", "Inrikes betalning i euro" }, new[] { "100", "Utlandsbetalning" } })
            {
                XmlNode methods = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
                // paymentmethod and branchcode are fixed for every entry; only method and
                // description change per pair.
                methods.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>SE_BNKGSEB</branchcode><maxadvis></maxadvis><method>" + method[0] +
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
            // FillTmpPmt runs before the try block, so a failure there reaches the caller without
            // the channel exception handler being called.
            XmlNodeList txPaymentXml = SE_BNKGUtility.Utility.FillTmpPmt(paymentXml).GetElementsByTagName("Payment");
            try
            {
                // The loop is driven by the Payment entries, not by the Betaling elements; each
                // entry causes one lookup and one log row.
                foreach (XmlNode node in txPaymentXml)
                {
                    timestampAPI = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    string key = "";
                    string acct = "";
                    // If Method is missing, SelectSingleNode returns null and InnerText throws,
                    // which sends control to the catch block.
                    string pmtMethod = node.SelectSingleNode("Method").InnerText;
                    switch (pmtMethod)
                    {
                        case "10":
                            acct = node.SelectSingleNode("Accountno").InnerText;
                            // For method 10 and account 12345 the XPath is
                            // Betaling[Betalingsmetode='10' and Afsenderbankkontonr='12345'],
                            // matching direct children of the root.
                            key = "Betaling[Betalingsmetode='" + pmtMethod + "' and Afsenderbankkontonr='" + acct + "']";
                            domesticPayments = paymentXml.DocumentElement.SelectNodes(key);
                            // An empty selection leaves sResult unchanged.
                            if (domesticPayments.Count > 0)
                                SE_BNKGUtility.Utility.DomesticPayments(ref sResult, domesticPayments);
                            break;
                        case "50":
                            acct = node.SelectSingleNode("Accountno").InnerText;
                            key = "Betaling[Betalingsmetode='" + pmtMethod + "' and Afsenderbankkontonr='" + acct + "']";
                            domesticPaymentsEUR = paymentXml.DocumentElement.SelectNodes(key);
                            if (domesticPaymentsEUR.Count > 0)
                                SE_BNKGUtility.Utility.DomesticEUROPayments(ref sResult, domesticPaymentsEUR);
                            break;
                        case "100":
                            acct = node.SelectSingleNode("Accountno").InnerText;
                            key = "Betaling[Betalingsmetode='" + pmtMethod + "' and Afsenderbankkontonr='" + acct + "']";
                            foreignPayments = paymentXml.DocumentElement.SelectNodes(key);
                            if (foreignPayments.Count > 0)
                                SE_BNKGUtility.Utility.ForeignPayments(ref sResult, foreignPayments);
                            break;
                    }
                    // A method other than 10, 50 or 100 produces no output but still gets a log
                    // row below.
                    timestampDB = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    // The accumulated sValues is passed in and the returned string replaces it, so
                    // it grows entry by entry.
                    sValues = QUAMEREN.DBConnection.GenerateColumnValuesForTransactionLog(sValues, transId, QUAMEREN.EnumTransactionType.Main(QUAMEREN.TransactionType.CommaSeparated), usedChannel, timestampAPI, timestampDB, node);
                    // count records how many entries were fully handled, so the exception handler
                    // knows where the loop stopped.
                    count += 1;

                }
                // The database write runs once after all entries; an exception in the loop skips
                // it entirely.
                QUAMEREN.DBConnection.ExecuteTransactionFromString(sValues);
            }
            catch (Exception e)
            {
                // The handler gets the full Payment list and the completed count before the
                // exception is rethrown to the caller.
                QUAMEREN.CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, e, txPaymentXml, count);
                throw e;
            }
            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // resultXml is untouched until here, so on failure the caller's document keeps its
            // previous content.
            resultXml.LoadXml("<result></result>");
            XmlElement root = resultXml.DocumentElement;
            XmlNode node1 = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            // A CDATA section keeps the bank file text from being escaped as XML.
            XmlNode node2 = resultXml.CreateNode(XmlNodeType.CDATA, "", "");

            node1.AppendChild(node2);
            node2.InnerText = sResult.ToString();
            root.AppendChild(node1);

            return true;
        }

        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex Bankgirot DALRAVIK Converter 1.00.001 (SE_BNKGSEB)</version></result>");

            return true;
        }

        public bool ConvertStatusFile(string statusFile, ref XmlDocument resultXml)
        {
            try
            {
                // Status conversion is delegated to the shared utility; the bare throw rethrows
                // with the original stack.
                return SE_BNKGUtility.Utility.ConvertStatus(statusFile, ref resultXml);
            }
            catch
            {
                throw;
            }
        }
    }
}
