using System;
using System.Xml;

namespace QUAMEREN
{
    public class SupportedBanksController
    {
        private ComposeXmlConverter objQuamerenXmlConverter;
        private ComposeConverter objQuamerenConverter;

        /// <summary>
        /// Builds one Document element listing every plug-in from both the XML converter and the
        /// plain converter sets, XML converters first.
        /// </summary>
        public XmlDocument GeTAllBank(ref XmlDocument resultXml)
        {
            try
            {
                // Expects an empty document; a document that already has a root element makes this
                // append throw, and the empty catch then returns it unchanged.
                resultXml.AppendChild(resultXml.CreateXmlDeclaration("1.0", "UTF-8", ""));
                resultXml.PreserveWhitespace = true;
                XmlElement root = resultXml.CreateElement("Document");
                resultXml.AppendChild(root);
                objQuamerenXmlConverter = new ComposeXmlConverter();
                objQuamerenXmlConverter.Compose();
                foreach (var quamerenXmlConveter in objQuamerenXmlConverter.QUAMERENPlugins)
                {
                    XmlElement bankName = resultXml.CreateElement("BankName");
                    XmlElement description = resultXml.CreateElement("Description");
                    XmlElement channel = resultXml.CreateElement("Channel");
                    // Every plug-in must export "Bank", "Description" and "Channel" metadata; a
                    // missing key throws, ends the listing early and leaves only the banks added
                    // so far.
                    bankName.SetAttribute("Bank", quamerenXmlConveter.Metadata["Bank"].ToString());
                    description.InnerText = quamerenXmlConveter.Metadata["Description"].ToString();
                    channel.InnerText = quamerenXmlConveter.Metadata["Channel"].ToString();
                    bankName.AppendChild(description);
                    bankName.AppendChild(channel);
                    root.AppendChild(bankName);
                }

                // The plain converters get the same BankName shape, so callers cannot tell from
                // the output which set a bank came from.
                objQuamerenConverter = new ComposeConverter();
                objQuamerenConverter.Compose();
                foreach (var quamerenConveter in objQuamerenConverter.QUAMERENPlugins)
                {
                    XmlElement bankName = resultXml.CreateElement("BankName");
                    XmlElement description = resultXml.CreateElement("Description");
                    XmlElement channel = resultXml.CreateElement("Channel");
                    bankName.SetAttribute("Bank", quamerenConveter.Metadata["Bank"].ToString());
                    description.InnerText = quamerenConveter.Metadata["Description"].ToString();
                    channel.InnerText = quamerenConveter.Metadata["Channel"].ToString();
                    bankName.AppendChild(description);
                    bankName.AppendChild(channel);
                    root.AppendChild(bankName);
                }

                // Root is already the document element here, so appending it again moves it to the
                // same place and changes nothing.
                resultXml.AppendChild(root);
            }
            catch (Exception)
            {
            }

            return resultXml;
        }
    }
}
