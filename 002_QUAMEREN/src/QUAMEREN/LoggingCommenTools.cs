/*
 * Reads the group-header message id from a payment XML document for logging, and returns
 * explanatory text instead when the header, the id element or its text is missing.
 */
using System.Xml;

namespace QUAMEREN
{
    public static class LoggingCommenTools
    {

        public static string ReturnMessageId(XmlDocument paymentXml)
        {
            string messageId = "";
            // The unprefixed XPath paths search the whole document but only match elements that
            // have no namespace.
            if (paymentXml.SelectSingleNode("//GrpHdr") != null)
            {
                if (paymentXml.SelectSingleNode("//GrpHdr/MsgId") != null)
                {
                    
                       // When several MsgId elements exist, the first in document order is used.
                       // An empty id yields the placeholder text.
                       messageId = paymentXml.SelectSingleNode("//GrpHdr/MsgId").InnerText != null && 
                        paymentXml.SelectSingleNode("//GrpHdr/MsgId").InnerText.ToString() != ""
                        ? paymentXml.SelectSingleNode("//GrpHdr/MsgId").InnerText.ToString() 
                        : "Message id empty or not available";
                }
                else
                {
                    messageId = "MsgId Does not exist in the file therefore message id is not available";
                }
            }
            else
            {
                messageId = "GrpHdr does not exist in the file therefore message id is not available";

            }
           return messageId;

        }

    }
}
