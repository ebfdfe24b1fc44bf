/*
 * Builds an XML listing of the composed converter plug-ins as Document/BankName elements, each
 * with a Bank attribute and Description and Channel children. Plug-ins from ComposeXmlConverter
 * are listed first, then those from ComposeConverter. Both plug-in lists are composed afresh on
 * each call and kept in the fields. Any exception is swallowed, and the partly built document is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace QUAMEREN
{
    public class SupportedBanksController
    {
        private ComposeXmlConverter objQuamerenXmlConverter;
        private ComposeConverter objQuamerenConverter;

        public XmlDocument GeTAllBank(ref XmlDocument resultXml)
        {
            try
            {
                // Writes straight into the caller's document, so it expects an empty XmlDocument;
                // the declaration has to come before the root that is appended below.
                resultXml.AppendChild(resultXml.CreateXmlDeclaration("1.0", "UTF-8", ""));
                resultXml.PreserveWhitespace = true;
                XmlElement root = resultXml.CreateElement("Document");
                resultXml.AppendChild(root);
                objQuamerenXmlConverter = new ComposeXmlConverter();
                objQuamerenXmlConverter.Compose();
                foreach (var quamerenXmlConveter in objQuamerenXmlConverter.QUAMERENPlugins)
                {
                    // A plug-in that lists several channels gets one entry for each.
                    foreach (string channelName in quamerenXmlConveter.Metadata["Channel"] as string[] ?? new[] { quamerenXmlConveter.Metadata["Channel"].ToString() })
                    {
                        XmlElement bankName = resultXml.CreateElement("BankName");
                        XmlElement description = resultXml.CreateElement("Description");
                        XmlElement channel = resultXml.CreateElement("Channel");
                        // A plug-in that exports no "Bank" metadata is listed with an empty bank name.
                        bankName.SetAttribute("Bank", Bank(quamerenXmlConveter.Metadata));
                        description.InnerText = quamerenXmlConveter.Metadata["Description"].ToString();
                        channel.InnerText = channelName;
                        bankName.AppendChild(description);
                        bankName.AppendChild(channel);
                        root.AppendChild(bankName);
                    }
                }

                // Channel metadata here is read once with ToString, so each of these plug-ins
                // yields exactly one BankName entry.
                objQuamerenConverter = new ComposeConverter();
                objQuamerenConverter.Compose();
                foreach (var quamerenConveter in objQuamerenConverter.QUAMERENPlugins)
                {
                    XmlElement bankName = resultXml.CreateElement("BankName");
                    XmlElement description = resultXml.CreateElement("Description");
                    XmlElement channel = resultXml.CreateElement("Channel");
                    bankName.SetAttribute("Bank", Bank(quamerenConveter.Metadata));
                    description.InnerText = quamerenConveter.Metadata["Description"].ToString();
                    channel.InnerText = quamerenConveter.Metadata["Channel"].ToString();
                    bankName.AppendChild(description);
                    bankName.AppendChild(channel);
                    root.AppendChild(bankName);
                }

                // The root is already the last child, so this append puts it back in the same
                // place and the document still has a single root.
                resultXml.AppendChild(root);
            }
            catch (Exception)
            {
            }

            // Returns the same instance that was passed by reference; if a metadata read threw
            // partway, it holds only the entries built before that plug-in.
            return resultXml;
        }

        private static string Bank(IDictionary<string, object> metadata)
        {
            object bank;
            return metadata.TryGetValue("Bank", out bank) ? bank.ToString() : "";
        }
    }
}
