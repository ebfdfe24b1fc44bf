/*
 * Registers a MEF converter for the SE_BNKG channel that produces bank payment text from payment
 * XML and delegates status files to SE_BNKGUtility.Utility. ConvertPayment iterates over the
 * Payment entries returned by FillTmpPmt, uses each entry's method and account to select matching
 * Betaling elements from the input, and lets the utility's domestic, euro or foreign writer append
 * to one StringBuilder. A transaction-log row is accumulated per entry, and all rows are sent to
 * the database in one call once the loop completes. The text is returned inside a CDATA section
 * under result/payments; the other conversions throw NotSupportedException.
 */
using QUAMEREN;
using Microsoft.VisualBasic;
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Xml;

namespace BNKG02
{
    /// <summary>
    /// The Channel value here matches the branchcode written by GetPaymentMethods.
    /// </summary>
    [Export(typeof(IConverter))]
    [Export(typeof(IStatusConverter))]
    [ExportMetadata("Channel", "SE_BNKG")]
    [ExportMetadata("Description", "Bankgirot")]

    [ExportMetadata("Bank", "")]
    public class HBConverter : IConverter, IStatusConverter
    {
        /// <summary>
        /// Lists the payment methods ConvertPayment handles: 10 (domestic), 50 (domestic in euro)
        /// and 100 (foreign).
        /// </summary>
        public bool GetPaymentMethods(ref XmlDocument resultXml)
        {
            // LoadXml replaces any content the caller passed in with an empty result root.
            resultXml.LoadXml("<result></result>");
            // Pairs hold method code then description; each adds one methods element, giving three
            // entries in this order.
            foreach (string[] method in new[] { new[] { "10", "Inrikes betalning" }, new[] { "50", "Inrikes betalning i euro" }, new[] { "100", "Utlandsbetalning" } })
            {
                XmlNode methods = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
                // Only method and description vary; paymentmethod and branchcode are identical in
                // all entries.
                methods.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>SE_BNKG</branchcode><maxadvis></maxadvis><method>" + method[0] +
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
            // This call sits outside the try block, so its exceptions bypass the channel exception
            // handler.
            XmlNodeList txPaymentXml = SE_BNKGUtility.Utility.FillTmpPmt(paymentXml).GetElementsByTagName("Payment");
            try
            {
                // One iteration per Payment entry: one XPath lookup and one log row each,
                // regardless of whether anything matched.
                foreach (XmlNode node in txPaymentXml)
                {
                    timestampAPI = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    string key = "";
                    string acct = "";
                    // A Payment entry without Method makes SelectSingleNode return null, and
                    // reading InnerText then throws into the catch.
                    string pmtMethod = node.SelectSingleNode("Method").InnerText;
                    switch (pmtMethod)
                    {
                        case "10":
                            acct = node.SelectSingleNode("Accountno").InnerText;
                            // Method 50 with account 12345 yields Betaling[Betalingsmetode='50'
                            // and Afsenderbankkontonr='12345'], searched among the root's direct
                            // children.
                            key = "Betaling[Betalingsmetode='" + pmtMethod + "' and Afsenderbankkontonr='" + acct + "']";
                            domesticPayments = paymentXml.DocumentElement.SelectNodes(key);
                            // Nothing is appended when the selection is empty.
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
                    // Entries whose method is not 10, 50 or 100 skip the switch silently yet are
                    // still logged here.
                    timestampDB = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    // The returned string replaces sValues, so each entry extends the accumulated
                    // log values.
                    sValues = QUAMEREN.DBConnection.GenerateColumnValuesForTransactionLog(sValues, transId, QUAMEREN.EnumTransactionType.Main(QUAMEREN.TransactionType.CommaSeparated), usedChannel, timestampAPI, timestampDB, node);
                    // count tells the exception handler how many entries were processed before a
                    // failure.
                    count += 1;

                }
                // A single database call after the loop; any exception inside the loop means it
                // never runs.
                QUAMEREN.DBConnection.ExecuteTransactionFromString(sValues);
            }
            catch (Exception e)
            {
                // The full Payment list and the completed count go to the handler, then the
                // exception is rethrown.
                QUAMEREN.CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, e, txPaymentXml, count);
                throw e;
            }

            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // Because resultXml is rebuilt only after success, a failed call leaves the caller's
            // document as it was.
            resultXml.LoadXml("<result></result>");
            XmlElement root = resultXml.DocumentElement;
            XmlNode node1 = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            // Wrapping the text in CDATA stops XML escaping of the bank file characters.
            XmlNode node2 = resultXml.CreateNode(XmlNodeType.CDATA, "", "");

            node1.AppendChild(node2);
            node2.InnerText = sResult.ToString();
            root.AppendChild(node1);

            return true;
        }

        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex Bankgirot Converter 1.00.00 (SE_BNKG)</version></result>");

            return true;
        }

        public bool ConvertStatusFile(string statusFile, ref XmlDocument resultXml)
        {
            try
            {
                // All status work happens in the shared utility; the bare throw keeps the original
                // stack trace.
                return SE_BNKGUtility.Utility.ConvertStatus(statusFile, ref resultXml);
            }
            catch
            {
                throw;
            }
        }
    }
}
