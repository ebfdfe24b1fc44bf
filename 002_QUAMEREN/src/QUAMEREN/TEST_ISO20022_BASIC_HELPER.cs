/*
 * Test plug-in for the TEST-BASIC channel. It turns a payment XML document that holds Betaling
 * elements into a SEPA credit-transfer document built by ISO_BASIC20022_Helper. For each payment,
 * the helper methods fill the debtor, transaction, creditor and remittance parts in a fixed order.
 * One row of log column values per payment is added to a string, which is executed against the
 * database once after the loop. Account statements are not supported, and Version returns a fixed
 * text.
 */
using System;
using System.Xml;
using System.ComponentModel.Composition;

namespace QUAMEREN
{
    /// <summary>
    /// Because Channel is a plain string, XmlConverter matches this plug-in only on exact equality;
    /// the empty Bank gives an empty Bank attribute in the supported-banks list.
    /// </summary>
    [Export(typeof(IXmlConverter))]
    [ExportMetadata("Channel", "TEST-BASIC")]
    [ExportMetadata("Bank", "")]
    [ExportMetadata("Description", "Test-basic")]
    public class TEST_ISO20022_BASIC_HELPER : IXmlConverter
    {
        public bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            // XmlConverter.ConvertAccountStatement catches this and returns false, with the
            // exception message in an error element.
            throw new NotSupportedException();
        }

        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument sepaXmlDoc, string usedChannel, bool batch = false)
        {
            XmlNodeList paymentElements;

            var Betaling = paymentXml.DocumentElement;
            paymentElements = paymentXml.GetElementsByTagName("Betaling");

            if (paymentElements.Count > 0)
            {
                var Document = ISO_BASIC20022_Helper.createSepaXmlHeader(ref sepaXmlDoc);
                // Holds the accumulated log values. createGroupHeader gets the string by value, so
                // only the reassignment from GenerateColumnValuesForTransactionLog below changes
                // it.
                var Controls = "";
                var executeTimeStart = "";
                var executeTimeEnd = "";
                // Only MsgId is null-checked, so the root must have a GrpHdr child or this line
                // throws. An empty or absent MsgId puts the fixed fallback text into every log
                // row.
                var paymentOurReference = Betaling["GrpHdr"]["MsgId"] != null && Betaling["GrpHdr"]["MsgId"].InnerText != "" ? Betaling["GrpHdr"]["MsgId"].InnerText : "No message id available";

                try
                {
                    // The element is named CstmrCdtTrfInitn but is held in PmtInf, and it is
                    // passed only to the group-header and remittance helpers.
                    XmlElement PmtInf = sepaXmlDoc.CreateElement("CstmrCdtTrfInitn");
                    ISO_BASIC20022_Helper.createGroupHeader(paymentXml, ref sepaXmlDoc, paymentElements, Betaling, Document, PmtInf, usedChannel, Controls);


                    // Each payment gets its own PmtInf with its one CdtTrfTxInf.
                    foreach (XmlNode paymentElement in paymentElements)
                    {
                        // CreditTransferTransactionInformation
                        XmlElement CdtTrfTxInf = sepaXmlDoc.CreateElement("CdtTrfTxInf");

                        // PaymentInstructionInformation
                        XmlElement PmtInfNodes = sepaXmlDoc.CreateElement("PmtInf");

                        // The start and end stamps bracket the helper calls for this payment alone
                        // and are cleared after logging, so no timestamp carries into the next
                        // payment's row.
                        executeTimeStart = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        //sub-building the SEPA standard
                        ISO_BASIC20022_Helper.createPaymentMethod(paymentElement, ref sepaXmlDoc, Document, PmtInfNodes, usedChannel);

                        // Debitor Information
                        ISO_BASIC20022_Helper.createDebitorInformation(ref sepaXmlDoc, PmtInfNodes, paymentElement, usedChannel);

                        // Debitor Account Information
                        ISO_BASIC20022_Helper.createDebitorAccountInformation(ref sepaXmlDoc, paymentElement, PmtInfNodes, usedChannel);

                        // Debitor Agent - BIC information
                        ISO_BASIC20022_Helper.createDebitorAgent(ref sepaXmlDoc, paymentElement, PmtInfNodes, usedChannel);

                        //Transaction Information
                        ISO_BASIC20022_Helper.createTransactionInformation(ref sepaXmlDoc, paymentElement, PmtInfNodes, CdtTrfTxInf, usedChannel);

                        // Creditor Agent - BIC information
                        ISO_BASIC20022_Helper.createCreditorAgent(ref sepaXmlDoc, paymentElement, CdtTrfTxInf, usedChannel);

                        // Creditor Information
                        ISO_BASIC20022_Helper.createCreditorInformation(ref sepaXmlDoc, paymentElement, CdtTrfTxInf, usedChannel);

                        // Creditor Account Information
                        ISO_BASIC20022_Helper.createCreditorAccount(ref sepaXmlDoc, paymentElement, CdtTrfTxInf, usedChannel);

                        // Remittance Information
                        ISO_BASIC20022_Helper.createRemittanceInformation(ref sepaXmlDoc, paymentElement, CdtTrfTxInf, PmtInfNodes, Document, PmtInf, usedChannel);

                        if (paymentElement.SelectSingleNode("Betalingsmetode") != null && paymentElement.SelectSingleNode("Betalingsmetode").InnerText != "")
                        {
                            var BetalingsMetode = paymentElement.SelectSingleNode("Betalingsmetode").InnerText;   // not used for now
                        }

                        // Log all data into the database
                        executeTimeEnd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // Each payment appends its row to the returned string, and nothing reaches
                        // the database until every payment has been built.
                        Controls = DBConnection.GenerateColumnValuesForTransactionLog(Controls, paymentOurReference, EnumTransactionType.Main(TransactionType.Payment), usedChannel, executeTimeStart, executeTimeEnd, paymentElement);
                        executeTimeEnd = "";
                        executeTimeStart = "";
                    }

                    // Read back, so every element is in the pain.001.001.03 namespace the root declares.
                    sepaXmlDoc.LoadXml(sepaXmlDoc.OuterXml);

                    // Create a database connection and save query from the C# program:
                    DBConnection.ExecuteTransactionFromString(Controls);
                }
                catch (Exception)
                {
                    // Rethrowing means a failure in any helper skips ExecuteTransactionFromString,
                    // so no log row is written; XmlConverter.ConvertPayment then reports the
                    // message as an error document.
                    throw;
                }
            }
            // Returns true even when no Betaling elements exist, so callers cannot tell from the
            // result whether output was produced.
            return true;
        }

        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex ISO20022 Converter 1.00.20 (ISO20022)</version></result>");
            return true;
        }
    }
}
