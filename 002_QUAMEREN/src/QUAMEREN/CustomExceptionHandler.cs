/*
 * Records failures from building payment output by extracting a few identifying fields from the
 * XML being processed and passing them, with the exception and a place-of-occurrence text, to
 * DBConnection.ExecuteErrorQueries. The public-facing ExceptionHandler* methods each fix a
 * descriptive message and delegate to one of the ExceptionInsert* methods. Those methods differ
 * only in how they locate the fields: XPath relative to a payment node, or element indexers from
 * the document root. A missing element and an element with empty text both become an empty string.
 * ExceptionInsertUndefinedError sends every field blank.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Serialization;

namespace QUAMEREN
{
    public class CustomExceptionHandler
    {
        internal static void ExceptionInsertSatementNonHeader(string channel, string placeOfOccurrence, Exception excep, XmlNode _objCurrNode)
        {
            // Relative XPath selects direct children of the current payment node; each lookup
            // evaluates the same path up to three times, once for the null check, once for the
            // empty check and once for the value.
            string paymentMethod = _objCurrNode.SelectSingleNode("Betalingsmetode") != null && _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText != "" ? _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText.ToString() : "";
            string channel1 = _objCurrNode.SelectSingleNode("Kanal") != null && _objCurrNode.SelectSingleNode("Kanal").InnerText != "" ? _objCurrNode.SelectSingleNode("Kanal").InnerText.ToString() : "";
            string channel2 = _objCurrNode.SelectSingleNode("Kanal2") != null && _objCurrNode.SelectSingleNode("Kanal2").InnerText != "" ? _objCurrNode.SelectSingleNode("Kanal2").InnerText.ToString() : "";
            // The leading "//" searches from the root of the owner document rather than from
            // _objCurrNode, so the group id comes from the document's first GrpHdr/MsgId even when
            // the current node is a single payment deep in the tree.
            string groupId = _objCurrNode.SelectSingleNode("//GrpHdr/MsgId") != null && _objCurrNode.SelectSingleNode("//GrpHdr/MsgId").InnerText != "" ? _objCurrNode.SelectSingleNode("//GrpHdr/MsgId").InnerText.ToString() : "";
            string paymentMethodCode = _objCurrNode.SelectSingleNode("Betmetodekode") != null && _objCurrNode.SelectSingleNode("Betmetodekode").InnerText != "" ? _objCurrNode.SelectSingleNode("Betmetodekode").InnerText.ToString() : "";
            DBConnection.ExecuteErrorQueries(channel, excep, paymentMethod, paymentMethodCode, placeOfOccurrence, channel1, channel2, groupId);
        }

        /// <summary>
        /// Used for header failures, where the caller passes the root: the indexers take the first
        /// child element with that name, so Betaling and GrpHdr must be direct children of
        /// paymentXmlRoot or the fields stay empty.
        /// </summary>
        internal static void ExceptionInsertSatementGroupHeader(string channel, string placeOfOccurrence, Exception e, XmlNode paymentXmlRoot)
        {
            // The indexers return null when "Betaling" or "GrpHdr" is missing; the null-conditional
            // lookup then yields null, so the field falls back to an empty string.
            string paymentMethod = paymentXmlRoot["Betaling"]?["Betalingsmetode"] != null && paymentXmlRoot["Betaling"]["Betalingsmetode"].InnerText != "" ? paymentXmlRoot["Betaling"]["Betalingsmetode"].InnerText.ToString() : "";
            string channel1 = paymentXmlRoot["Betaling"]?["Kanal"] != null && paymentXmlRoot["Betaling"]["Kanal"].InnerText != "" ? paymentXmlRoot["Betaling"]["Kanal"].InnerText.ToString() : "";
            string channel2 = paymentXmlRoot["Betaling"]?["Kanal2"] != null && paymentXmlRoot["Betaling"]["Kanal2"].InnerText != "" ? paymentXmlRoot["Betaling"]["Kanal2"].InnerText.ToString() : "";
            // Unlike the "//GrpHdr/MsgId" search in the node-based variants, this finds MsgId only
            // under a GrpHdr that is a direct child of the root.
            string groupId = paymentXmlRoot["GrpHdr"]?["MsgId"] != null && paymentXmlRoot["GrpHdr"]["MsgId"].InnerText != "" ? paymentXmlRoot["GrpHdr"]["MsgId"].InnerText.ToString() : "";
            string paymentMethodCode = paymentXmlRoot["Betaling"]?["Betmetodekode"] != null && paymentXmlRoot["Betaling"]["Betmetodekode"].InnerText != "" ? paymentXmlRoot["Betaling"]["Betmetodekode"].InnerText.ToString() : "";
            DBConnection.ExecuteErrorQueries(channel, e, paymentMethod, paymentMethodCode, placeOfOccurrence, channel1, channel2, groupId);
        }

        /// <summary>
        /// Same field extraction as ExceptionInsertSatementNonHeader, including the document-wide
        /// GrpHdr/MsgId search; it is reached from ExceptionHandlerCommaSeparated.
        /// </summary>
        internal static void ExceptionInsertStatmentCommaSeparated(string channel, string placeOfOccurrence, Exception e, XmlNode _objCurrNode)
        {
            string paymentMethod = _objCurrNode.SelectSingleNode("Betalingsmetode") != null && _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText != "" ? _objCurrNode.SelectSingleNode("Betalingsmetode").InnerText.ToString() : "";
            string channel1 = _objCurrNode.SelectSingleNode("Kanal") != null && _objCurrNode.SelectSingleNode("Kanal").InnerText != "" ? _objCurrNode.SelectSingleNode("Kanal").InnerText.ToString() : "";
            string channel2 = _objCurrNode.SelectSingleNode("Kanal2") != null && _objCurrNode.SelectSingleNode("Kanal2").InnerText != "" ? _objCurrNode.SelectSingleNode("Kanal2").InnerText.ToString() : "";
            string groupId = _objCurrNode.SelectSingleNode("//GrpHdr/MsgId") != null && _objCurrNode.SelectSingleNode("//GrpHdr/MsgId").InnerText != "" ? _objCurrNode.SelectSingleNode("//GrpHdr/MsgId").InnerText.ToString() : "";
            string paymentMethodCode = _objCurrNode.SelectSingleNode("Betmetodekode") != null && _objCurrNode.SelectSingleNode("Betmetodekode").InnerText != "" ? _objCurrNode.SelectSingleNode("Betmetodekode").InnerText.ToString() : "";
            DBConnection.ExecuteErrorQueries(channel, e, paymentMethod, paymentMethodCode, placeOfOccurrence, channel1, channel2, groupId);
        }

        //Error wrote  for inserting values
        internal static void ExceptionInsertUndefinedError(string placeOfOccurrence, Exception e, string channel)
        {
            //No node is going to send
            string paymentMethod = "";
            string channel1 = "";
            string channel2 = "";
            string groupId = "";
            string paymentMethodCode = "";

            // The argument order puts paymentMethodCode before placeOfOccurrence and groupId last,
            // which differs from the order the locals are declared in; the other insert methods
            // pass them the same way.
            DBConnection.ExecuteErrorQueries(channel, e, paymentMethod, paymentMethodCode, placeOfOccurrence, channel1, channel2, groupId);

        }
        /// <summary>
        /// The group header is the one section whose failure is logged through the root-indexer
        /// extraction instead of the node-relative XPath.
        /// </summary>
        internal static void ExceptionHandlerGroupHeader(string channel, Exception excep, XmlNode paymentXmlRoot)
        {
            // This text is stored as the place of occurrence, so it identifies which build step
            // failed.
            string ex = "Error occurred when trying to build the group header";
            ExceptionInsertSatementGroupHeader(channel, ex, excep, paymentXmlRoot);
        }

        /// <summary>
        /// The section handlers from here through ExceptionHandlerPurposeCode differ only in their
        /// message text and all log through the node-relative extraction.
        /// </summary>
        internal static void ExceptionHandlerPaymentMethod(string channel, Exception excep, XmlNode _objCurrNode)
        {
            string ex = "Error occurred when trying to build the payment method part of the xml file";
            ExceptionInsertSatementNonHeader(channel, ex, excep, _objCurrNode);
        }
        internal static void ExceptionHandlerDebitorInformation(string channel, Exception excep, XmlNode _objCurrNode)
        {
            string ex = "Error occurred when trying to build the Debitor Information part of the xml file";
            ExceptionInsertSatementNonHeader(channel, ex, excep, _objCurrNode);

        }
        internal static void ExceptionHandlerDebitorAccountInformation(string channel, Exception excep, XmlNode _objCurrNode)
        {
            string ex = "Error occurred when trying to build the Debitor Account Information part of the xml file";
            ExceptionInsertSatementNonHeader(channel, ex, excep, _objCurrNode);
        }

        internal static void ExceptionHandlerDebitorAgent(string channel, Exception excep, XmlNode _objCurrNode)
        {
            string ex = "Error occurred when trying to build the Dbitor Agent part of the xml file";
            ExceptionInsertSatementNonHeader(channel, ex, excep, _objCurrNode);
        }

        internal static void ExceptionHandlerTransactionInformation(string channel, Exception excep, XmlNode _objCurrNode)
        {
            string ex = "Error occurred when trying to build the Transaction Information part of the xml file";
            ExceptionInsertSatementNonHeader(channel, ex, excep, _objCurrNode);
        }

        internal static void ExceptionHandlerCreditorAgnet(string channel, Exception excep, XmlNode _objCurrNode)
        {
            string ex = "Error occurred when trying to build the Creditor Agent part of the xml file";
            ExceptionInsertSatementNonHeader(channel, ex, excep, _objCurrNode);
        }

        internal static void ExceptionHandlerCreditorInformation(string channel, Exception excep, XmlNode _objCurrNode)
        {
            string ex = "Error occurred when trying to build the Creditor Information part of the xml file";
            ExceptionInsertSatementNonHeader(channel, ex, excep, _objCurrNode);
        }

        internal static void ExceptionHandlerCreditorAccount(string channel, Exception excep, XmlNode _objCurrNode)
        {
            string ex = "Error occurred when trying to build the Creditor Account part of the xml file";
            ExceptionInsertSatementNonHeader(channel, ex, excep, _objCurrNode);
        }

        internal static void ExceptionHandlerRemittanceInformation(string channel, Exception excep, XmlNode _objCurrNode)
        {
            string ex = "Error occurred when trying to build the Remittance Information part of the xml file";
            ExceptionInsertSatementNonHeader(channel, ex, excep, _objCurrNode);
        }
        internal static void ExceptionHandlerPurposeCode(string channel, Exception excep, XmlNode _objCurrNode)
        {
            string ex = "Error occurred when trying to build the 'purpose code' part of the xml file";
            ExceptionInsertSatementNonHeader(channel, ex, excep, _objCurrNode);
        }

        /// <summary>
        /// objectNumber must be a valid index into objNodeList, because the node it selects is
        /// dereferenced by every field lookup in ExceptionInsertStatmentCommaSeparated.
        /// </summary>
        internal static void ExceptionHandlerCommaSeparated(string channel, Exception excep, XmlNodeList objNodeList, int objectNumber)
        {
            XmlNode _objCurrNode = objNodeList[objectNumber];
            string ex = "Error occurred when trying to build Comma speparated file";
            ExceptionInsertStatmentCommaSeparated(channel, ex, excep, _objCurrNode);
        }

        /// <summary>
        /// For failures with no XML node at hand; note the parameters are ordered place, exception,
        /// channel, unlike the section handlers that take channel first.
        /// </summary>
        internal static void ExceptionHandlerError(string placeOfOccurrence, Exception excep, string channel)
        {
            ExceptionInsertUndefinedError(placeOfOccurrence, excep, channel);
        }
    }
}
