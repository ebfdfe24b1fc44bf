/*
 * Checks the router classes the ERP calls by channel name. They list channels, answer an unknown
 * channel with an error document, write a payment as JSON and strip namespaces. Each test builds a
 * fresh router, passes an XmlDocument by ref for the result and reads it back with XPath.
 */
namespace Tests.QUAMEREN
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using global::QUAMEREN;
    using Xunit;

    /// <summary>
    /// The routers the ERP calls by name, each over the plug-ins that MEF finds in the assembly.
    /// </summary>
    public class RouterTests
    {
        /// <summary>
        /// Resolves the file under data/002_QUAMEREN next to the test binaries, so fixtures must be
        /// copied to the output folder; XmlDocument.Load throws if the file is absent.
        /// </summary>
        internal static XmlDocument Load(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "002_QUAMEREN", name));
            return doc;
        }

        [Fact]
        public void GetChannelsListsEveryConverterChannel()
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new Converter().GetChannels(ref result));
            string[] channels = result.SelectNodes("/result/channel/text()").Cast<XmlNode>().Select(n => n.Value).ToArray();
            // Pins the exact channel count, so adding or removing a converter plug-in means
            // changing 21 here.
            Assert.Equal(21, channels.Length);
            Assert.Contains("SE_BNKG", channels);
            Assert.Contains("NACHA", channels);
        }

        [Fact]
        public void AnUnknownChannelGivesTheErrorDocument()
        {
            XmlDocument result = new XmlDocument();
            Assert.False(new Converter().ConverterVersion("NO-SUCH", ref result));
            Assert.Equal("error", result.DocumentElement.Name);
            Assert.Contains("NO-SUCH", result.DocumentElement.InnerText);
            // The same result document is passed again, and the next assertion reads whatever the
            // second call left in it.
            Assert.False(new Converter().GetPaymentMethods("NO-SUCH", ref result));
            Assert.Contains("NO-SUCH not found", result.SelectSingleNode("/error").InnerText);
        }

        [Fact]
        public void StatusConverterRefusesAnUnknownChannel()
        {
            XmlDocument result = new XmlDocument();
            Assert.False(new StatusConverter().ConvertStatusFile("NO-SUCH", "x", ref result));
            Assert.Contains("NO-SUCH not found", result.SelectSingleNode("/error").InnerText);
        }

        [Fact]
        public void JsonConverterWritesBizquitPaymentsAsJson()
        {
            string json = new JsonConverter().ConvertPayment("BIZQUIT", Load("bizquit.xml"));
            // StartsWith pins the key order and writes the amount as an unquoted number with two
            // decimals.
            Assert.StartsWith("{\"date\":\"2024-03-15\",\"type\":\"credit_transfer\",\"lines\":[{\"amount\":1234.50,", json);
            Assert.Contains("\"description\":\"Ordre 5\"", json);
        }

        [Fact]
        public void RemoveNameSpacesAndVersion()
        {
            XmlConverter converter = new XmlConverter();
            XmlDocument stripped = converter.RemoveNameSpaces(Load("namespaced.xml"));
            Assert.Equal("<Document><GrpHdr kind=\"a\" id=\"7\"><MsgId>M1</MsgId></GrpHdr></Document>", stripped.OuterXml);
            // Exact match, so any change to the converter's version string breaks this line.
            Assert.Equal("Dalrodex XmlConverter 2.0.3.121", converter.QUAMERENVersion());
        }
    }
}
