namespace Tests.QUAMEREN
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using global::QUAMEREN;
    using Xunit;

    /// <summary>
    /// The CommonTools rules (dates, amounts, address split, advice packing, file reading), each
    /// through a converter that rests on it.
    /// </summary>
    public class CommonToolsTests
    {
        [Fact]
        public void PaymentDateAmountAddressAndAdviceLines()
        {
            XmlDocument payment = RouterTests.Load("payment-trfd.xml");
            XmlNode advice = payment.SelectSingleNode("//Advisering");
            advice.InnerXml = string.Concat(Enumerable.Range(1, 5).Select(i => "<Tekst>" + new string((char)('a' + i), 35) + "</Tekst>"));
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment("TEST-BASIC", payment, ref result));
            // As the bank reads the file: every element in the pain.001 namespace.
            result.LoadXml(result.OuterXml);
            XmlNamespaceManager ns = new XmlNamespaceManager(result.NameTable);
            ns.AddNamespace("p", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
            Assert.Equal("2024-03-15", result.SelectSingleNode("//p:ReqdExctnDt", ns).InnerText);
            Assert.Equal("1234.50", result.SelectSingleNode("//p:InstdAmt", ns).InnerText);
            Assert.Equal("Store Torv", result.SelectSingleNode("//p:Cdtr//p:StrtNm", ns).InnerText);
            Assert.Equal("12B", result.SelectSingleNode("//p:Cdtr//p:BldgNb", ns).InnerText);
            // Three 35-character lines and two spaces fit in 140; the fourth starts the next line.
            string[] lines = result.SelectNodes("//p:RmtInf/p:Ustrd", ns).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
            Assert.Equal(new[] { 107, 71 }, lines.Select(l => l.Length));
            Assert.StartsWith(new string('e', 35) + " ", lines[1]);
        }

        [Fact]
        public void StatementDatesComeOutAsTheInHouseDate()
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertAccountStatement("NDEA-CORP", RouterTests.Load("camt053.xml"), ref result));
            Assert.Equal("150324", result.SelectSingleNode("//Kontoudtog/Dannelsestidspunkt").InnerText);
            Assert.Equal("150324", result.SelectSingleNode("//Postering/Posteringsdato").InnerText);
            Assert.Equal("160324", result.SelectSingleNode("//Postering/Rentedato").InnerText);
            Assert.Equal("-23,45", result.SelectSingleNode("//Postering/Belob").InnerText);
        }

        [Fact]
        public void FixedLengthAmountsReadInTheRunningCulture()
        {
            XmlDocument result = new MTNineFortyConverter().ConvertFile(":20:S1\n:25:DK5000400440116243\n:60F:C240315DKK1234,56\n:62F:D240315DKK12,5\n");
            Assert.Equal("1234.56", result.SelectSingleNode("//Starting_Balance").InnerText);
            Assert.Equal("-12.5", result.SelectSingleNode("//Ending_Balance").InnerText);
        }

        [Fact]
        public void ReadFileLineGivesTheLinesOfTheFileTheErpNames()
        {
            string file = Path.Combine(Path.GetTempPath(), "rates-" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(file, "CMKXKSV,1,x,20240315,1,USD,689.50,680.10,698.90\r\nCMKXKSV,1,x,20240315,1,EUR,745.60,741.00,750.20\r\n");
            try
            {
                XmlDocument result = new XmlDocument();
                Assert.True(new Converter().ConvertCurrencyList("DBTS01", file, ref result));
                Assert.Equal(new[] { "USD", "EUR" }, result.SelectNodes("/result/Valuta/Valutakode").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.Equal("689,50", result.SelectSingleNode("/result/Valuta/Nationalbankkurs").InnerText);
            }
            finally
            {
                File.Delete(file);
            }
            XmlDocument missing = new XmlDocument();
            Assert.False(new Converter().ConvertCurrencyList("DBTS01", file, ref missing));
            Assert.Equal("error", missing.DocumentElement.Name);
        }
    }
}
