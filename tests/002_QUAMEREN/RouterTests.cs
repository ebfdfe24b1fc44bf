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
            Assert.Equal(21, channels.Length);
            Assert.Contains("SE_BNKG", channels);
            Assert.Contains("NACHA", channels);
        }

        [Fact]
        public void GetPaymentMethodsAndVersionOfAChannel()
        {
            Converter converter = new Converter();
            XmlDocument result = new XmlDocument();
            Assert.True(converter.GetPaymentMethods("SE_BNKGHB", ref result));
            Assert.Equal(new[] { "10", "50", "100" }, result.SelectNodes("/result/methods/method").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal("SE_BNKGHB", result.SelectSingleNode("/result/methods/branchcode").InnerText);
            Assert.True(converter.ConverterVersion("NACHA", ref result));
            Assert.Contains("(NACHA)", result.SelectSingleNode("/result/version").InnerText);
        }

        [Fact]
        public void AnUnknownChannelGivesTheErrorDocument()
        {
            XmlDocument result = new XmlDocument();
            Assert.False(new Converter().ConverterVersion("NO-SUCH", ref result));
            Assert.Equal("error", result.DocumentElement.Name);
            Assert.Contains("NO-SUCH", result.DocumentElement.InnerText);
        }

        [Fact]
        public void XmlConverterGivesTheVersionOfAnXmlChannel()
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConverterVersion("DNB-ISO", ref result));
            Assert.NotEmpty(result.SelectSingleNode("/result/version").InnerText);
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
            Assert.StartsWith("{\"date\":\"2024-03-15\",\"type\":\"credit_transfer\",\"lines\":[{\"amount\":1234.50,", json);
            Assert.Contains("\"description\":\"Ordre 5\"", json);
        }

        [Fact]
        public void GeTAllBankListsTheBanksOfBothConverterSets()
        {
            XmlDocument result = new XmlDocument();
            new SupportedBanksController().GeTAllBank(ref result);
            string[] channels = result.SelectNodes("/Document/BankName/Channel").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
            Assert.Contains("BARCLAYS", channels);
            Assert.Contains("UNITEL02", channels);
            Assert.Equal("Barclays Bank", result.SelectSingleNode("/Document/BankName[Channel='BARCLAYS']/@Bank").Value);
        }

        [Fact]
        public void RemoveNameSpacesAndVersion()
        {
            XmlConverter converter = new XmlConverter();
            XmlDocument stripped = converter.RemoveNameSpaces(Load("namespaced.xml"));
            Assert.Equal("<Document><GrpHdr kind=\"a\" id=\"7\"><MsgId>M1</MsgId></GrpHdr></Document>", stripped.OuterXml);
            Assert.Equal("Dalrodex XmlConverter 2.0.3.121", converter.QUAMERENVersion());
        }
    }
}
