/*
 * Runs QUAMEREN's Converter, StatusConverter and JsonConverter on fixture files found beside the
 * test assembly, and checks the text or XML that comes back. Payment tests load an XML document,
 * often change one node in memory, pass it to ConvertPayment and search the text of
 * /result/payments. Statement, currency-list and payment-form tests pass a file path instead, and
 * status tests pass the file's whole text. A failed conversion is checked as a false return,
 * usually together with the text of an /error element in the same ref document. Tests that need an
 * altered text file write a temporary copy.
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
    /// Each Converter, StatusConverter and JsonConverter channel job through its router, on the
    /// small files under data/002_QUAMEREN/channels, and the rules the mended slips broke.
    /// </summary>
    public class ConverterChannelTests
    {
        /// <summary>
        /// Builds the path under the output folder's data/002_QUAMEREN/channels, so the fixtures
        /// must be copied next to the built tests. The same path feeds both XmlDocument.Load and
        /// the converters' file-path arguments.
        /// </summary>
        private static string File(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "002_QUAMEREN", "channels", name);
        }

        /// <summary>
        /// Gives a fresh document on each call, so a test can edit nodes without touching any other
        /// test's input.
        /// </summary>
        private static XmlDocument Payments(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(File(name));
            return doc;
        }

        /// <summary>
        /// Passing result.OuterXml as the assertion message makes a failed conversion show the
        /// error document the converter wrote. If /result/payments is missing, the call throws
        /// instead of failing an assertion.
        /// </summary>
        private static string Converted(string channel, XmlDocument payments)
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new Converter().ConvertPayment(channel, payments, ref result), result.OuterXml);
            return result.SelectSingleNode("/result/payments").InnerText;
        }

        /// <summary>
        /// Each row gives the channel, its input file, the number of non-empty output lines and
        /// fragments that must appear. Several channels share an input file but expect different
        /// line counts: HB01.xml gives 60 lines on HB01, 62 on HB-MT101-N and 52 on TORLARA.
        /// </summary>
        [Theory]
        [InlineData("BD01", "BD01.xml", 10, new[] { "\"IB030202000005\",\"0002\"", "\"IB030207000002\",\"0001\",\"20240315\",\"0000000009995+\"", "\"IB030204000004\",\"0002\"", "\"IB999999999999\",", "\"000005\",\"0000000210970+\"" })]
        [InlineData("BD01-DALRAVIK", "BD01.xml", 10, new[] { "\"IB030202000006\",\"0001\",\"20240315\",\"0000000020000+\"", "\"NKV\"", "\"000005\",\"0000000210970+\"" })]
        [InlineData("BD01-JB", "BD01.xml", 10, new[] { "\"IB030202000005\",\"0002\",\"Dalrodex A/S", "\"IB030204000003\",\"0002\"", "\"000005\",\"0000000210970+\"" })]
        [InlineData("BDNK01", "BDNK01.xml", 5, new[] { "\"NKC\",\"0101701234", "\"NKR\",\"M1/12345678", "\"000002\",\"0000000143450+\"" })]
        [InlineData("BEC01", "BEC01.xml", 15, new[] { "\"ERH100\",\"12340001234567\",\"REF1\",\"12340009999999\"", "\"ERH351\",\"12340001234567\",\"REF1\",\"FI  12345678\"", "\"DK2\"", "\"ERH400\",\"12340001234567\",\"REF1\",\"DE89370400440532013000\"", "\"ERH355\"", "\"ERH756\"", "\"ERH500\"", "\"ERH401\"" })]
        [InlineData("DBTS01", "DBTS01.xml", 38, new[] { "\"CMBO\",\"12340001234567\",\"56780007654321\",\"1234.50\",\"15032024\"", "\"CMBO\",\"GIRO0001234567\"", "\"CMUONO\"", "\"CMUOSE\"", "\"CMDE\",\"DK5000400440116243\"", "\"CMUOGB\"", "\"CMUS\"", "\"CMOO\"" })]
        [InlineData("DBTSNK01", "DBTS01.xml", 38, new[] { "\"CMBO\",\"12340001234567\",\"CHECK\"", "\"CMNI\"", "\"CMSI\"", "\"CMGB\"", "\"CMFI\"", "\"CMOO0400\"" })]
        [InlineData("HB01", "HB01.xml", 60, new[] { ":20:", ":32B:DKK1234.50\r\n:59:/56780007654321", ":23E:URGP", ":23E:OTHR/EKON", ":57A:COBADEFFXXX", ":71A:SHA" })]
        [InlineData("HB-MT101-N", "HB01.xml", 62, new[] { ":21R:NOLI", ":23E:CHQB", ":77B://DE" })]
        [InlineData("TORLARA", "HB01.xml", 52, new[] { "{-\r\nHYVEDEMMGAT\r\nHANDDKKK\r\n101\r\n", ":28D:1/1\r\n:50H:/DK5000400440116243", ":59:/DE89370400440532013000", "-}" })]
        [InlineData("JB01", "JB01.xml", 7, new[] { "\"001\",\"1234.50\",\"Müller GmbH\"", "\"005\",", "\"006\",", "\"008\",", "\"009\",", "\"010\",", "\"019\"," })]
        [InlineData("SDC01", "SDC01.xml", 18, new[] { "312340001234567150324        1234.50Faktura 1001", "K106", "K0061234000123456715032024", "K075", "K037150320241234000123456", "K086" })]
        [InlineData("SE_BNKG", "SE_BNKG.xml", 37, new[] { "110055551234", "LEVERANTÖRSBETALNINGAR                   SEK", "540056781234Faktura 1001             000000123450240315", "16000000000 1234567890               000000020000240315", "29005555123400000004000000173450", "60000000Faktura 1001             00001300000          EUR240315" })]
        [InlineData("SE_BNKGHB", "SE_BNKGHB.xml", 37, new[] { "3000000 HAUPTSTRASSE 5                10115BERLIN                         DE 2B ", "COBADEFFXXXBP", "LEVERANTÖRSBETALNINGAR                   EUR", "29005555123400000002000000128450", "9000AFT1000001311000" })]
        [InlineData("SE_BNKGSEB", "SE_BNKGSEB.xml", 37, new[] { "30000000HAUPTSTRASSE 5                10115BERLIN                        1DE 20 ", "26000000000 HANSEN APS", "40000000COBADEFFXXX" })]
        [InlineData("SE_NCFP", "SE_NCFP.xml", 51, new[] { "MH10        12345678     SEK", "PI0000     56781234     2024031500000000100001234567890\r\n", "PI00098327 9912345", "MT00                         0000006000000000210000", "PI0003                  202403150000000123450                          EUR  2   ", "BE00                  CHK" })]
        [InlineData("SVB-GB", "SVB-GB.xml", 2, new[] { "3,0001234567,Hansen ApS,5678,0007654321,1234.50,15032024,Faktura 1001\r\n3,0001234567,Hansen ApS,5678,0007654321,200.00," })]
        [InlineData("UNITEL02", "UNITEL02.xml", 13, new[] { "\"\",\"45\",", "\"\",\"46\",", "\"\",\"47\",", "\"\",\"48\",", "\"\",\"54\",", "\"\",\"43\"," })]
        [InlineData("NOTP01", "NOTP01.xml", 16, new[] { "04BETFOR0000987654321DNBANOKKXXX0001      ", "000000000000000000F 000000000123450", "11112233334Kari Nordmann                 000000000050000 LONN MARS", "000000000030000D2001", "000000000005000KK2002", "000300000000019845000009", "AH200TBIU", "EURBENOUR", "0000000000100000", "Rechnung 1001                      REF2                               000000000100000D", "04BETFOR9900987654321000000000000007", "                   00007" })]
        [InlineData("DEUB-DTAZV", "DEUB-DTAZV.xml", 4, new[] { "0256Q50070010  50070010Dalrodex GmbH", "0768T50070010EUR0123456789240315", "/DE89370400440532013000", "/987654321", "0256Z000000000001484000000000000002" })]
        public void PaymentsConvertToTheChannelsFormat(string channel, string file, int lines, string[] expected)
        {
            // Turns every CRLF into LF and then every LF into CRLF, so output with bare LF and
            // output with CRLF both end up as CRLF. For example, "a\nb\r\n" becomes "a\r\nb\r\n".
            // This lets fragments with "\r\n" inside, such as the HB01 and TORLARA ones, match
            // either kind of output.
            string text = Converted(channel, Payments(file)).Replace("\r\n", "\n").Replace("\n", "\r\n");
            // RemoveEmptyEntries keeps blank lines and the trailing break out of the count.
            Assert.Equal(lines, text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Length);
            foreach (string part in expected)
                Assert.Contains(part, text);
        }

        [Fact]
        public void ABankgirotEuroCreditMemoIsSubtractedFromTheTotal()
        {
            // The XPath picks the payment whose Betalingsmetode is 50 and whose Kanal is 2.
            // Setting its Belob to -50.00 changes the expected record: the theory above expects
            // 29005555123400000004000000173450 for the unchanged file, and here the last six
            // digits drop by 55000, to 118450, while 0004 becomes 0002.
            XmlDocument payments = Payments("SE_BNKG.xml");
            payments.SelectSingleNode("//Betaling[Betalingsmetode='50' and Kanal='2']/Belob").InnerText = "-50.00";
            Assert.Contains("29005555123400000002000000118450", Converted("SE_BNKG", payments));
        }

        [Theory]
        [InlineData("BD01")]
        [InlineData("BD01-DALRAVIK")]
        [InlineData("BD01-JB")]
        public void ADomesticTransferWithTwentyThreeAdviceTextsKeepsTheLast(string channel)
        {
            // Only the BD01 family is run, all on the same fixture.
            XmlDocument payments = Payments("BD01.xml");
            // The payment with method IB030202000006 must exist and must have Kanal and Advisering
            // children, or the indexers return null and the test throws.
            XmlNode payment = payments.SelectSingleNode("//Betaling[Betalingsmetode='IB030202000006']");
            payment["Kanal"].InnerText = "2";
            // The loop runs for i = 2 to 23 and appends 22 Tekst elements, "Advis 2" to "Advis
            // 23". The test then requires the last one added to reach the output.
            for (int i = 2; i <= 23; i++)
                payment["Advisering"].AppendChild(payments.CreateElement("Tekst")).InnerText = "Advis " + i;
            Assert.Contains("Advis 23", Converted(channel, payments));
        }

        [Theory]
        [InlineData("IBK")]
        [InlineData("PBS")]
        public void Dbtsnk01AdviceTextsKeepTheRecordsFieldCount(string method)
        {
            // The XPath keeps only payments of the tested method and removes every Betaling whose
            // Betalingsmetode differs. A Betaling without a Betalingsmetode element does not match
            // and stays.
            XmlDocument payments = Payments("DBTS01.xml");
            foreach (XmlNode other in payments.SelectNodes("//Betaling[Betalingsmetode!='" + method + "']"))
                other.ParentNode.RemoveChild(other);
            // SelectSingleNode changes only the first Kanal in the document. The field count from
            // the Kanal 71 run is the baseline the Kanal 01 run must equal.
            payments.SelectSingleNode("//Kanal").InnerText = "71";
            // Splitting on commas counts every comma, including any inside quoted values, so both
            // runs are compared the same rough way.
            int withoutAdvice = Converted("DBTSNK01", payments).Split(',').Length;
            payments.SelectSingleNode("//Kanal").InnerText = "01";
            Assert.Equal(withoutAdvice, Converted("DBTSNK01", payments).Split(',').Length);
        }

        [Theory]
        [InlineData("BDNK01", "BDNK01.xml")]
        [InlineData("BD01", "BD01.xml")]
        [InlineData("BD01-DALRAVIK", "BD01.xml")]
        [InlineData("BD01-JB", "BD01.xml")]
        [InlineData("BEC01", "BEC01.xml")]
        [InlineData("JB01", "JB01.xml")]
        [InlineData("DBTS01", "DBTS01.xml")]
        [InlineData("DBTSNK01", "DBTS01.xml")]
        public void AThreeDigitPostCodeGetsItsLeadingZero(string channel, string file)
        {
            // Every sender and receiver postcode in the fixture becomes the three-digit value 800.
            XmlDocument payments = Payments(file);
            foreach (XmlNode postnr in payments.SelectNodes("//Afsenderpostnr | //Modtagerpostnr"))
                postnr.InnerText = "800";
            // The expected fragment is a quote, 0800 and a space, so the padded postcode must open
            // a quoted field and be followed by a space in the same field.
            Assert.Contains("\"0800 ", Converted(channel, payments));
        }

        [Theory]
        [InlineData("BD01", "BD01.xml")]
        [InlineData("BD01-DALRAVIK", "BD01.xml")]
        [InlineData("BD01-JB", "BD01.xml")]
        [InlineData("BDNK01", "BDNK01.xml")]
        [InlineData("BEC01", "BEC01.xml")]
        [InlineData("DBTS01", "DBTS01.xml")]
        [InlineData("DBTSNK01", "DBTS01.xml")]
        [InlineData("JB01", "JB01.xml")]
        [InlineData("SDC01", "SDC01.xml")]
        [InlineData("SVB-GB", "SVB-GB.xml")]
        [InlineData("NOTP01", "NOTP01.xml")]
        [InlineData("UNITEL02", "UNITEL02.xml")]
        public void AnUnsupportedPaymentMethodFailsTheFile(string channel, string file)
        {
            XmlDocument payments = Payments(file);
            // Index 1 changes the second Betalingsmetode, so each fixture needs at least two
            // payments. The first payment stays valid, which shows one bad method fails the whole
            // file.
            payments.SelectNodes("//Betalingsmetode")[1].InnerText = "XX9";
            XmlDocument result = new XmlDocument();
            Assert.False(new Converter().ConvertPayment(channel, payments, ref result));
            // The error names the method code that was refused.
            Assert.Equal("QUAMEREN error Message: XX9 is not supported", result.SelectSingleNode("/error").InnerText);
        }

        [Fact]
        public void DtazvWithoutGroupHeaderGivesNoFile()
        {
            XmlDocument payments = Payments("DEUB-DTAZV.xml");
            // Removing GrpHdr makes the conversion fail without any error element: the result
            // keeps no document element at all, unlike the other refusals.
            payments.DocumentElement.RemoveChild(payments.SelectSingleNode("//GrpHdr"));
            XmlDocument result = new XmlDocument();
            Assert.False(new Converter().ConvertPayment("DEUB-DTAZV", payments, ref result));
            Assert.Null(result.DocumentElement);
        }

        /// <summary>
        /// Each row gives the channel, the statement file, the expected /result/Bank text and
        /// fragments of the result XML. The null-conditional makes a missing Bank node compare as
        /// null, which the DBTS rows expect. Amounts come out with a decimal comma, and every file
        /// yields two Kontoudtog with three Postering in all.
        /// </summary>
        [Theory]
        [InlineData("BD01", "BD01-statement.txt", "BD", new[] { "<Regnummer>1234</Regnummer><Kontonummer>0001234567</Kontonummer>", "<Belob>-200,00</Belob>", "<Saldo>10234,50</Saldo>", "<Tekst>Faktura 1001</Tekst>", "<Kontonummer>0009999999</Kontonummer>" })]
        [InlineData("BD01-DALRAVIK", "BD01-statement.txt", "BD", new[] { "<Kontonummer>1234567</Kontonummer>", "<Bankreference>B002</Bankreference>" })]
        [InlineData("BD01-JB", "BD01-statement.txt", "BD", new[] { "<Posteringstekst>Husleje</Posteringstekst>", "<Kontonummer>0009999999</Kontonummer>" })]
        [InlineData("BEC01", "BEC01-statement.txt", "BEC", new[] { "<Dannelsestidspunkt>20240315</Dannelsestidspunkt><Regnummer>1234</Regnummer><Kontonummer>1234567</Kontonummer>", "<Posteringstype>102</Posteringstype>", "<Posteringstekst>Husleje</Posteringstekst>", "<Tekst>Faktura 1001</Tekst>", "<Valutakode>GBP</Valutakode><Valutakurs>870,350000</Valutakurs>", "<Kontonummer>40300507</Kontonummer>" })]
        [InlineData("JB01", "BEC01-statement.txt", "JB", new[] { "<Kontonummer>1234567</Kontonummer>", "<Posteringstype>101</Posteringstype>", "<Tekst>Faktura 1001</Tekst>", "<Valutakode>GBP</Valutakode><Valutakurs>870,350000</Valutakurs>", "<Kontonummer>40300507</Kontonummer>" })]
        [InlineData("SDC01", "SDC01-statement.txt", "SDC", new[] { "<Regnummer>1234</Regnummer><Kontonummer>1234567</Kontonummer>", "<Belob>1234,50</Belob>", "<Belob>-200,00</Belob>", "<Saldo>10034,50</Saldo>", "<Tekst>Rente marts                        </Tekst>" })]
        [InlineData("DBTS01", "DBTS01-statement.txt", null, new[] { "<Dannelsestidspunkt>240315</Dannelsestidspunkt><Regnummer></Regnummer><Kontonummer>1234001234567</Kontonummer><Startsaldo>9000,00</Startsaldo>", "<Posteringsdato>140324</Posteringsdato>", "<Belob>-200,00</Belob>", "<Egenreference>REF2</Egenreference><Afsenderreference></Afsenderreference><Bankreference>B002</Bankreference>" })]
        [InlineData("DBTSNK01", "DBTS01-statement.txt", null, new[] { "<Kontonummer>1234009999999</Kontonummer><Startsaldo>500,00</Startsaldo>", "<Posteringstekst>Rente</Posteringstekst>" })]
        [InlineData("HB01", "HB01-statement.txt", "HB", new[] { "<Regnummer>1234</Regnummer><Kontonummer>0001234567</Kontonummer><Startsaldo>9000,00</Startsaldo><Slutsaldo>10034,50</Slutsaldo>", "<Belob>-200,00</Belob>", "<Bankreference>B001</Bankreference>", "<Tekst>Indbetaling Hansen</Tekst><Tekst>Faktura 1001</Tekst>", "<Startsaldo>-500,00</Startsaldo><Slutsaldo>-450,00</Slutsaldo>" })]
        [InlineData("HB-MT101-N", "HB01-statement.txt", "HB", new[] { "<Posteringstype>INT</Posteringstype>", "<Belob>50,00</Belob>" })]
        [InlineData("TORLARA", "HB01-statement.txt", "HB", new[] { "<Egenreference>REF2</Egenreference>", "<Tekst>Husleje</Tekst>" })]
        [InlineData("SVB-GB", "SVB-GB-statement.txt", "SVB-GB", new[] { "<Regnummer>2191</Regnummer><Kontonummer>0001234567</Kontonummer>", "<Belob>-200,00</Belob>", "<Saldo>10234,50</Saldo>", "<Tekst>Faktura 1001</Tekst><Tekst>Tak for handlen</Tekst>", "<Kontonummer>0009999999</Kontonummer>" })]
        [InlineData("UNITEL02", "UNITEL02-statement.txt", "UNITEL", new[] { "<Posteringstype>OVF</Posteringstype><Posteringsdato>15.03.2024</Posteringsdato>", "<Belob>1234,50</Belob>", "<Saldo>550,00</Saldo>", "<Tekst>Rente marts</Tekst>" })]
        public void AccountStatementsBecomeKontoudtog(string channel, string file, string bank, string[] expected)
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new Converter().ConvertAccountStatement(channel, File(file), ref result), result.OuterXml);
            Assert.Equal(bank, result.SelectSingleNode("/result/Bank")?.InnerText);
            Assert.Equal(2, result.SelectNodes("/result/Kontoudtog").Count);
            Assert.Equal(3, result.SelectNodes("/result/Kontoudtog/Postering").Count);
            foreach (string part in expected)
                Assert.Contains(part, result.OuterXml);
        }

        /// <summary>
        /// Writes a copy of a fixture to a new temporary file with every occurrence of oldText
        /// replaced, and returns the copy's path. If oldText is not found, the copy matches the
        /// fixture.
        /// </summary>
        private static string ChangedStatement(string file, string oldText, string newText)
        {
            string statement = Path.GetTempFileName();
            System.IO.File.WriteAllText(statement, System.IO.File.ReadAllText(File(file)).Replace(oldText, newText));
            return statement;
        }

        [Theory]
        [InlineData("HB01")]
        [InlineData("HB-MT101-N")]
        [InlineData("TORLARA")]
        public void AnMt940EntryWithoutBankReferenceIsConverted(string channel)
        {
            XmlDocument result = new XmlDocument();
            // Cutting "//B003" from the MT940 entry leaves it with no bank reference. The
            // converted posting, the first one in the second Kontoudtog, must still exist, with
            // the text REF3 and an empty Bankreference element.
            Assert.True(new Converter().ConvertAccountStatement(channel, ChangedStatement("HB01-statement.txt", "REF3//B003", "REF3"), ref result), result.OuterXml);
            XmlNode entry = result.SelectSingleNode("/result/Kontoudtog[2]/Postering");
            Assert.Equal("REF3", entry["Posteringstekst"].InnerText);
            Assert.Equal("", entry["Bankreference"].InnerText);
        }

        [Fact]
        public void AnSdcPostingWithANegativeBalanceKeepsItsCurrency()
        {
            XmlDocument result = new XmlDocument();
            // Only the sign after the balance digits flips. The digits 000000001003450 read as
            // hundredths give 10034.50, so the posting must show -10034,50 and keep DKK as its
            // currency.
            Assert.True(new Converter().ConvertAccountStatement("SDC01", ChangedStatement("SDC01-statement.txt", "000000001003450+DKK", "000000001003450-DKK"), ref result), result.OuterXml);
            XmlNode entry = result.SelectSingleNode("/result/Kontoudtog[1]/Postering[2]");
            Assert.Equal("DKK", entry["Valutakode"].InnerText);
            Assert.Equal("-10034,50", entry["Saldo"].InnerText);
        }

        [Theory]
        [InlineData("DBTS01")]
        [InlineData("DBTSNK01")]
        public void AShortStatementLineTakesNoTextFromTheLineBefore(string channel)
        {
            // A GUID in the name keeps parallel runs from sharing the file.
            string file = Path.Combine(Path.GetTempPath(), "statement-" + Guid.NewGuid().ToString("N") + ".txt");
            // The first line has 15 comma-separated fields and ends with "Faktura 1001". The
            // second has 14, the last of them empty, so it has no value where the first line had
            // that text.
            System.IO.File.WriteAllText(file, "\"CMKXKSX\",240315093000,B001,1234001234567,240314,240314,DKK,1234.50,,,\"Indbetaling Hansen\",REF1,9000.00,,\"Faktura 1001\"\r\n\"CMKXKSX\",240315093000,B002,1234001234567,240315,240315,DKK,-200.00,,,\"Husleje\",REF2,9000.00,\r\n");
            try
            {
                XmlDocument result = new XmlDocument();
                Assert.True(new Converter().ConvertAccountStatement(channel, file, ref result), result.OuterXml);
                // Exactly one Tekst of "Faktura 1001" means the shorter second line took nothing
                // over from the line read before it.
                Assert.Equal(1, result.SelectNodes("//Tekst[.='Faktura 1001']").Count);
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary file does not outlive the
                // test.
                System.IO.File.Delete(file);
            }
        }

        [Theory]
        [InlineData("BD01")]
        [InlineData("BD01-JB")]
        [InlineData("BEC01")]
        [InlineData("JB01")]
        [InlineData("SDC01")]
        [InlineData("DBTS01")]
        [InlineData("SVB-GB")]
        [InlineData("UNITEL02")]
        public void AStatementOfAnotherFormatIsRefused(string channel)
        {
            XmlDocument result = new XmlDocument();
            // An HB01 MT940 statement is fed to each channel that reads some other format. The HB
            // channels are left out because this file is their own format.
            Assert.False(new Converter().ConvertAccountStatement(channel, File("HB01-statement.txt"), ref result));
            Assert.Equal("The file format is incorrect according to the channel", result.SelectSingleNode("/error").InnerText);
        }

        /// <summary>
        /// Channels can share a rates file: SVB-GB and UNITEL02 both read UNITEL02-rates.txt. An
        /// empty expected string means the element exists but is empty, as Dato is for those two
        /// channels and Salgskurs is for JB01.
        /// </summary>
        [Theory]
        [InlineData("DBTSNK01", "DBTS01-rates.txt", "20240315", "745,60", "750,20")]
        [InlineData("SVB-GB", "UNITEL02-rates.txt", "", "7,456", "7,502")]
        [InlineData("UNITEL02", "UNITEL02-rates.txt", "", "7,456", "7,502")]
        [InlineData("JB01", "JB01-rates.txt", "20240315", "000000000745,600000", "")]
        public void CurrencyListsBecomeValuta(string channel, string file, string date, string rate, string sellingRate)
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new Converter().ConvertCurrencyList(channel, File(file), ref result), result.OuterXml);
            // Checks the order of the currencies as well as the codes, USD first and then EUR.
            Assert.Equal(new[] { "USD", "EUR" }, result.SelectNodes("/result/Valuta/Valutakode").Cast<XmlNode>().Select(n => n.InnerText));
            XmlNode eur = result.SelectSingleNode("/result/Valuta[Valutakode='EUR']");
            Assert.Equal(date, eur["Dato"].InnerText);
            Assert.Equal(rate, eur["Nationalbankkurs"].InnerText);
            Assert.Equal(sellingRate, eur["Salgskurs"].InnerText);
        }

        [Theory]
        [InlineData("SVB-GB")]
        [InlineData("UNITEL02")]
        public void ABlankLineInACurrencyListOrStatementGivesNoEntry(string channel)
        {
            XmlDocument result = new XmlDocument();
            // Putting a line break before "EUR" leaves a blank line in the rates file. The list
            // must still hold exactly USD and EUR.
            Assert.True(new Converter().ConvertCurrencyList(channel, ChangedStatement("UNITEL02-rates.txt", "\"EUR\"", "\r\n\"EUR\""), ref result), result.OuterXml);
            Assert.Equal(new[] { "USD", "EUR" }, result.SelectNodes("/result/Valuta/Valutakode").Cast<XmlNode>().Select(n => n.InnerText));
            if (channel == "SVB-GB")
            {
                // For SVB-GB, a statement with a blank line is also run, reusing the same result
                // document. It must give the same two Kontoudtog and three Postering as the
                // unchanged file.
                Assert.True(new Converter().ConvertAccountStatement(channel, ChangedStatement("SVB-GB-statement.txt", "\"NDEADKKK\",\"2191\",\"0009999999\"", "\r\n\"NDEADKKK\",\"2191\",\"0009999999\""), ref result), result.OuterXml);
                Assert.Equal(2, result.SelectNodes("/result/Kontoudtog").Count);
                Assert.Equal(3, result.SelectNodes("/result/Kontoudtog/Postering").Count);
            }
        }

        [Fact]
        public void ACurrencyListOnAChannelWithoutOneIsRefused()
        {
            XmlDocument result = new XmlDocument();
            // BD01 has no currency-list conversion. The error text is matched character for
            // character.
            Assert.False(new Converter().ConvertCurrencyList("BD01", File("UNITEL02-rates.txt"), ref result));
            Assert.Equal("Convertion of currency list is not supported", result.SelectSingleNode("/error").InnerText);
        }

        [Theory]
        [InlineData("BD01")]
        [InlineData("BD01-DALRAVIK")]
        [InlineData("BD01-JB")]
        [InlineData("BEC01")]
        [InlineData("DBTS01")]
        [InlineData("DBTSNK01")]
        [InlineData("HB01")]
        [InlineData("HB-MT101-N")]
        [InlineData("JB01")]
        [InlineData("SDC01")]
        [InlineData("SVB-GB")]
        [InlineData("TORLARA")]
        [InlineData("UNITEL02")]
        public void PaymentFormsConvertFromTheNetsStandardFormat(string channel)
        {
            // ConvertPaymentForm takes two ref documents. On success, the error one is left
            // without a document element.
            XmlDocument result = new XmlDocument(), error = new XmlDocument();
            Assert.True(new Converter().ConvertPaymentForm(channel, File("NETS-paymentform.txt"), ref result, ref error));
            Assert.Equal("87654321", result.SelectSingleNode("/result/Sektionstart/Kreditornummer").InnerText);
            XmlNodeList payments = result.SelectNodes("/result/Betaling");
            Assert.Equal(2, payments.Count);
            Assert.Equal("000000000123450", payments[0]["Kreditbeløb"].InnerText);
            Assert.Equal("16032024", payments[1]["Bogføringsdato"].InnerText);
            // Only the last child of NavnAdresse is checked, with the padding trimmed.
            Assert.Equal("Hansen ApS", payments[0].SelectSingleNode("NavnAdresse").LastChild.InnerText.Trim());
            Assert.Null(error.DocumentElement);
        }

        [Fact]
        public void APaymentFormOnBdnk01IsNotSupported()
        {
            XmlDocument result = new XmlDocument(), error = new XmlDocument();
            Assert.False(new Converter().ConvertPaymentForm("BDNK01", File("NETS-paymentform.txt"), ref result, ref error));
            // The message matches the default text of a NotSupportedException.
            Assert.Equal("Specified method is not supported.", error.SelectSingleNode("/error").InnerText);
        }

        /// <summary>
        /// Each row gives the channel, the first payment method it lists and the suffix of its
        /// version string. Several channels report another channel's tag: DBTSNK01 gives (DBTS01),
        /// HB-MT101-N and TORLARA give (HB01), and SVB-GB gives (UNITEL02). The three HB channels
        /// list an empty first method.
        /// </summary>
        [Theory]
        [InlineData("BD01", "IB030202000005", "(BD01)")]
        [InlineData("BD01-DALRAVIK", "IB030202000005", "(BD01)")]
        [InlineData("BD01-JB", "IB030202000005", "(BD01)")]
        [InlineData("BDNK01", "IB030202000006", "(BDNK01)")]
        [InlineData("BEC01", "ERH350", "(BEC01)")]
        [InlineData("DBTS01", "IBB", "(DBTS01)")]
        [InlineData("DBTSNK01", "IBB", "(DBTS01)")]
        [InlineData("HB01", "", "(HB01)")]
        [InlineData("HB-MT101-N", "", "(HB01)")]
        [InlineData("TORLARA", "", "(HB01)")]
        [InlineData("JB01", "008", "(JB01)")]
        [InlineData("SDC01", "3", "(SDC01)")]
        [InlineData("SE_BNKG", "10", "(SE_BNKG)")]
        [InlineData("SE_BNKGSEB", "10", "(SE_BNKGSEB)")]
        [InlineData("SE_NCFP", "10", "(SE_NCFP)")]
        [InlineData("SVB-GB", "43", "(UNITEL02)")]
        [InlineData("NOTP01", "TRFD", "(NOTP01)")]
        [InlineData("UNITEL02", "45", "(UNITEL02)")]
        public void PaymentMethodsAndVersionOfEachChannel(string channel, string method, string version)
        {
            // One Converter and one result document serve both calls, so the second call's output
            // replaces the first's.
            Converter converter = new Converter();
            XmlDocument result = new XmlDocument();
            Assert.True(converter.GetPaymentMethods(channel, ref result));
            Assert.Equal(method, result.SelectSingleNode("/result/methods/method").InnerText);
            Assert.True(converter.ConverterVersion(channel, ref result));
            Assert.EndsWith(version, result.SelectSingleNode("/result/version").InnerText);
        }

        [Fact]
        public void DtazvGivesNeitherMethodsNorVersion()
        {
            Converter converter = new Converter();
            XmlDocument result = new XmlDocument();
            Assert.False(converter.GetPaymentMethods("DEUB-DTAZV", ref result));
            Assert.Equal("Specified method is not supported.", result.SelectSingleNode("/error").InnerText);
            // Only the return value is checked for the version call, not the error text.
            Assert.False(converter.ConverterVersion("DEUB-DTAZV", ref result));
        }

        [Theory]
        [InlineData("DBTS01")]
        [InlineData("DBTSNK01")]
        public void DanskeBankStatusFileWithAfternoonDates(string channel)
        {
            XmlDocument result = new XmlDocument();
            // The status converter takes the file's text rather than its path.
            Assert.True(new StatusConverter().ConvertStatusFile(channel, System.IO.File.ReadAllText(File("DBTS01-status.txt")), ref result), result.OuterXml);
            // There is one Entry, and its lines are its ChildEntry nodes.
            Assert.Equal("AFDN01", result.SelectSingleNode("/DBTS/Entry/Message_ID").InnerText);
            XmlNodeList lines = result.SelectNodes("/DBTS/Entry/Entries/ChildEntry");
            Assert.Equal(3, lines.Count);
            // 15:30 on a 24-hour clock, as the bank writes it.
            Assert.Equal("2024-03-15T15:30:00", lines[0]["Created_-_Date"].InnerText);
            Assert.Equal("RJCT", lines[2]["Status_Code"].InnerText);
            Assert.Equal("REF2", lines[2]["Own_Reference"].InnerText);
            // The text is the field as the bank wrote it, without the line's CR.
            Assert.Equal("Konto findes ikke", lines[2].SelectSingleNode("Bank_Export_Texts/Bank_Export_Text/Text").InnerText);
        }

        [Fact]
        public void ADanskeBankStatusFileOfAnotherFormatIsRefused()
        {
            XmlDocument result = new XmlDocument();
            // A Bankgirot status file sent to a Danske Bank channel is refused by its format, not
            // by the channel name.
            Assert.False(new StatusConverter().ConvertStatusFile("DBTSNK01", System.IO.File.ReadAllText(File("SE_BNKG-status.txt")), ref result));
            Assert.Equal("Wrong format detected", result.SelectSingleNode("/error").InnerText);
        }

        [Theory]
        [InlineData("SE_BNKG")]
        [InlineData("SE_BNKGHB")]
        [InlineData("SE_BNKGSEB")]
        public void BankgirotStatusFile(string channel)
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new StatusConverter().ConvertStatusFile(channel, System.IO.File.ReadAllText(File("SE_BNKG-status.txt")), ref result), result.OuterXml);
            // The file holds two Entry headers, accepted and rejected, and their order is checked.
            XmlNodeList headers = result.SelectNodes("/BNKG/Entry");
            Assert.Equal(new[] { "ACCP", "RJCT" }, headers.Cast<XmlNode>().Select(h => h["Status_Code"].InnerText));
            XmlNodeList lines = result.SelectNodes("/BNKG/Entry/Entries/ChildEntry");
            // Amounts come out with a decimal point and no trailing zeros, so 1234.50 is "1234.5"
            // and -200.00 is "-200", unlike the comma amounts in statements.
            Assert.Equal(new[] { "1234.5", "-200", "300" }, lines.Cast<XmlNode>().Select(l => l["Amount"].InnerText));
            Assert.Equal("2024-03-20", lines[1]["Last_Monitoring_Day"].InnerText);
            Assert.Equal("MTRV0082", lines[2]["Error_Code"].InnerText);
            Assert.Equal("REF3", lines[2]["Sender_Reference"].InnerText);
        }

        [Fact]
        public void JsonConverterRefusesAnUnknownChannel()
        {
            // Assert.Throws needs the exact type, so the converter must throw a plain Exception
            // whose message names the unknown channel.
            Exception ex = Assert.Throws<Exception>(() => new JsonConverter().ConvertPayment("NO-SUCH", Payments("NACHA.xml")));
            Assert.Contains("NO-SUCH not found", ex.Message);
        }

        [Fact]
        public void NachaWritesAWholeFileOnEachCall()
        {
            // The same Converter converts the NACHA fixture twice, and the second output is the
            // one checked.
            Converter converter = new Converter();
            string first = Converted(converter, "NACHA");
            string second = Converted(converter, "NACHA");
            string[] lines = second.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Every record of the file must be exactly 94 characters long.
            Assert.All(lines, line => Assert.Equal(94, line.Length));
            Assert.StartsWith("101", lines[0]);
            // The batch header lines start with "5220". Substring(87) takes the last seven
            // characters of a 94-character line, which must number the two batches 0000001 and
            // 0000002 in order.
            Assert.Equal(new[] { "0000001", "0000002" }, lines.Where(l => l.StartsWith("5220")).Select(l => l.Substring(87)));
            Assert.Equal("1001", lines[2].Substring(39, 4));
            Assert.Equal("0004200004", lines[4].Substring(10, 10));
            // lines[8] is the record that follows the second batch's lines. Only its first 55
            // characters are fixed here.
            Assert.Equal("9000002000001000000030006300006000000000000000000173450", lines[8].Substring(0, 55));
            // The first 29 characters of the two outputs must match. The clock field that follows,
            // at offset 29, may differ between calls.
            Assert.Equal(first.Substring(0, 29), second.Substring(0, 29));
        }

        [Fact]
        public void NachaEntryHashKeepsItsLowTenDigits()
        {
            XmlDocument payments = Payments("NACHA.xml");
            XmlNode first = payments.SelectSingleNode("//Betaling");
            // Appends deep clones of the first payment until there are 101 payments.
            while (payments.SelectNodes("//Betaling").Count < 101)
                first.ParentNode.AppendChild(first.CloneNode(true));
            // Every receiving bank number becomes 99999999, so the sum of the 101 numbers has 11
            // digits.
            foreach (XmlNode bank in payments.SelectNodes("//Modtagerbanknummer"))
                bank.InnerText = "99999999";
            XmlDocument result = new XmlDocument();
            Assert.True(new Converter().ConvertPayment("NACHA", payments, ref result), result.OuterXml);
            string[] lines = result.SelectSingleNode("/result/payments").InnerText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // 101 x 99999999 = 10099999899
            Assert.Equal("0099999899", lines.Single(l => l.StartsWith("9") && !l.StartsWith("99")).Substring(21, 10));
        }

        [Fact]
        public void NachaFileCreationTimeIsOnA24HourClock()
        {
            // Taking UTC times before and after the call makes either minute acceptable when the
            // clock rolls over during the conversion. The expected values are UTC, not local time.
            DateTime before = DateTime.UtcNow;
            string header = Converted(new Converter(), "NACHA").Substring(0, 94);
            DateTime after = DateTime.UtcNow;
            // Offset 29 of the file header holds four digits of hours and minutes. HHmm gives, for
            // example, 1530 at 3:30 PM, so a 12-hour clock would fail in the afternoon.
            Assert.Contains(header.Substring(29, 4), new[] { before.ToString("HHmm"), after.ToString("HHmm") });
        }

        [Fact]
        public void NachaRefusesAChannelCodeThatBreaksTheRecordLength()
        {
            XmlDocument payments = Payments("NACHA.xml");
            // A two-character Kanal pushes the batch header past 94 characters, so the conversion
            // must fail and say which record broke.
            payments.SelectSingleNode("//Kanal").InnerText = "PP";
            XmlDocument result = new XmlDocument();
            Assert.False(new Converter().ConvertPayment("NACHA", payments, ref result));
            Assert.Equal("BatchHeader is not 94 characters long.", result.SelectSingleNode("/error").InnerText);
        }

        /// <summary>
        /// Lets a test pass its own Converter, so repeated calls share one instance. The input file
        /// is always "&lt;channel&gt;.xml".
        /// </summary>
        private static string Converted(Converter converter, string channel)
        {
            XmlDocument result = new XmlDocument();
            Assert.True(converter.ConvertPayment(channel, Payments(channel + ".xml"), ref result), result.OuterXml);
            return result.SelectSingleNode("/result/payments").InnerText;
        }
    }
}
