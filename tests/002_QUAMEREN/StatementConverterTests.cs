/*
 * Runs each statement and file converter on fixtures from data/002_QUAMEREN, or on copies edited
 * with string Replace before parsing, then checks the produced XML with XPath. The CAMT converters
 * fill a result passed by ref and return a bool, while the MT940 and fixed-length converters
 * return the document. NETS reads a file path by ref. The last two tests start a local
 * HttpListener on a port found by FreePort to watch what SendXTendWebRequest posts and how it
 * answers a refused connection.
 */
namespace Tests.QUAMEREN
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using System.Xml;
    using Xunit;

    /// <summary>
    /// The statement and file converters of 002, each called as the ERP calls it, on the files under
    /// data/002_QUAMEREN.
    /// </summary>
    public class StatementConverterTests
    {
        /// <summary>
        /// Only builds the path, so tests that edit the raw text read it with File.ReadAllText and
        /// parse it themselves.
        /// </summary>
        private static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "002_QUAMEREN", name);
        }

        private static XmlDocument Load(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Data(name));
            return doc;
        }

        /// <summary>
        /// Returns the InnerText of every match in document order, or an empty array when nothing
        /// matches; the version-1 case of the CAMT052 theory relies on that empty array.
        /// </summary>
        private static string[] Texts(XmlNode node, string xpath)
        {
            return node.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        /// <summary>
        /// Each version number picks the fixture camt052_v0N.xml, so the name pattern only fits
        /// versions 1 to 9, and all eight fixtures must yield the same two reports for one set of
        /// expectations to cover them.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(5)]
        [InlineData(6)]
        [InlineData(7)]
        [InlineData(8)]
        public void ConvertCAMTFiftyTwoGivesAHeaderPerReportAndALinePerEntryOrBatchTransaction(int version)
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new global::QUAMEREN.CAMTFiftyTwoConverter().ConvertCAMTFiftyTwo(Load("camt052_v0" + version + ".xml"), ref result));

            XmlNodeList headers = result.SelectNodes("/CAMT52/Entry");
            Assert.Equal(2, headers.Count);
            XmlNode first = headers[0];
            Assert.Equal("MSG5201-1-R1", first.SelectSingleNode("Message_ID").InnerText);
            Assert.Equal("17", first.SelectSingleNode("Account_Statement_No._Bank").InnerText);
            Assert.Equal("DK5000400440116243", first.SelectSingleNode("IBANBBAN").InnerText);
            Assert.Equal("DABADKKK", first.SelectSingleNode("BIC_SWIFT").InnerText);
            Assert.Equal("1000.00", first.SelectSingleNode("Starting_Balance").InnerText);
            Assert.Equal("-450.50", first.SelectSingleNode("Ending_Balance").InnerText);
            // Credit positive, debit negative; the batch entry of 300.00 splits into its two transactions.
            Assert.Equal(new[] { "500.00", "-1250.50", "100.00", "200.00" }, Texts(first, "Entries/ChildEntry/Amount"));
            Assert.Equal(new[] { "Invoice 4711", "RENT", "Batch part A", "Batch part B" }, Texts(first, "Entries/ChildEntry/Posting_Description"));
            // Inside the batch the two parts report different references, TXREF-A and BANKREF3, so
            // references are taken per transaction line.
            Assert.Equal(new[] { "BANKREF1", "BANKREF2", "TXREF-A", "BANKREF3" }, Texts(first, "Entries/ChildEntry/Bank_Reference"));
            Assert.Equal("PMNT-RCDT-ESCT", first.SelectSingleNode("Entries/ChildEntry/Posting_Type").InnerText);
            // Version 1 produces no Line_No. elements at all; later versions number the entries 1,
            // 2 and 3, and both parts of the batch share the 3 of their entry.
            Assert.Equal(version == 1 ? new string[0] : new[] { "1", "2", "3", "3" }, Texts(first, "Entries/ChildEntry/Line_No."));

            Assert.Equal("12345678", headers[1].SelectSingleNode("IBANBBAN").InnerText);
            Assert.Equal(new[] { "-75.25" }, Texts(headers[1], "Entries/ChildEntry/Amount"));
            // The line-level Message_ID of the second report is checked here, ending in -1.
            Assert.Equal("MSG5201-2-R2-1", headers[1].SelectSingleNode("Entries/ChildEntry/Message_ID").InnerText);
        }

        [Fact]
        public void ConvertCAMTFiftyTwoWrapsABareReportAndRefusesAnUnknownVersion()
        {
            XmlDocument camt = Load("camt052_v03.xml");
            XmlDocument bare = new XmlDocument();
            // Takes the first child of the root, which holds both reports, and makes it a document
            // of its own; the converter must wrap it again, and the 5 lines equal the 4 plus 1 of
            // the full file.
            bare.LoadXml(camt.DocumentElement.FirstChild.OuterXml);
            XmlDocument result = new XmlDocument();
            Assert.True(new global::QUAMEREN.CAMTFiftyTwoConverter().ConvertCAMTFiftyTwo(bare, ref result));
            Assert.Equal(5, result.SelectNodes("/CAMT52/Entry/Entries/ChildEntry").Count);

            XmlDocument unknown = new XmlDocument();
            // Turning the namespace into camt.052.001.09 gives a version the converter does not
            // accept, and it throws a plain Exception rather than returning false.
            unknown.LoadXml(camt.OuterXml.Replace("camt.052.001.03", "camt.052.001.09"));
            Exception error = Assert.Throws<Exception>(() => new global::QUAMEREN.CAMTFiftyTwoConverter().ConvertCAMTFiftyTwo(unknown, ref result));
            Assert.Equal("Invalid CAMT052 file", error.Message);
        }

        [Fact]
        public void ConvertCAMTFiftyTwoWrapsABareReportThatFollowsAComment()
        {
            XmlDocument bare = new XmlDocument();
            // The leading comment becomes the document's first node, so the converter has to find
            // the report element instead of taking FirstChild.
            bare.LoadXml("<!-- report -->" + Load("camt052_v03.xml").DocumentElement.FirstChild.OuterXml);
            XmlDocument result = new XmlDocument();
            Assert.True(new global::QUAMEREN.CAMTFiftyTwoConverter().ConvertCAMTFiftyTwo(bare, ref result));
            Assert.Equal(5, result.SelectNodes("/CAMT52/Entry/Entries/ChildEntry").Count);
        }

        [Fact]
        public void ConvertCamtFiftyThreeNumbersEveryEntryByItsNtryRef()
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new global::QUAMEREN.CAMTFiftyThreeConverter().ConvertCamtFiftyThree("", Load("camt053_statements.xml"), ref result));

            XmlNode first = result.SelectSingleNode("/CAMT53/Entry");
            Assert.Equal("MSG5301-1-R1", first.SelectSingleNode("Message_ID").InnerText);
            Assert.Equal(new[] { "500.00", "-1250.50", "100.00", "200.00" }, Texts(first, "Entries/ChildEntry/Amount"));
            // Four lines but only two Line_No. values, so numbering does not simply count the
            // lines; the second statement restarts at 1.
            Assert.Equal(new[] { "1", "2" }, Texts(first, "Entries/ChildEntry/Line_No."));
            Assert.Equal(new[] { "1" }, Texts(result, "/CAMT53/Entry[2]/Entries/ChildEntry/Line_No."));
        }

        [Fact]
        public void ConvertCamtFiftyThreeGivesEachBatchLineItsOwnInfoAndParties()
        {
            // Adds a debtor name and an AddtlTxInf to each of the two batch transactions, with A
            // and B values that can be told apart in the output.
            string camt = File.ReadAllText(Data("camt053_statements.xml"))
                .Replace("<RmtInf><Ustrd>Batch part A</Ustrd></RmtInf>", "<RltdPties><Dbtr><Nm>Payer A</Nm></Dbtr></RltdPties><RmtInf><Ustrd>Batch part A</Ustrd></RmtInf><AddtlTxInf>Info A</AddtlTxInf>")
                .Replace("<RmtInf><Ustrd>Batch part B</Ustrd></RmtInf>", "<RltdPties><Dbtr><Nm>Payer B</Nm></Dbtr></RltdPties><RmtInf><Ustrd>Batch part B</Ustrd></RmtInf><AddtlTxInf>Info B</AddtlTxInf>");
            XmlDocument statement = new XmlDocument();
            statement.LoadXml(camt);
            XmlDocument result = new XmlDocument();
            Assert.True(new global::QUAMEREN.CAMTFiftyThreeConverter().ConvertCamtFiftyThree("", statement, ref result));

            // ChildEntry[4] is Batch part B, whose texts must hold only B's party and info, so
            // data from the first transaction of a batch must not carry over into the next.
            string[] second = Texts(result, "/CAMT53/Entry[1]/Entries/ChildEntry[4]/Bank_Export_Texts/Bank_Export_Text/Text");
            Assert.Contains("Info B", second);
            Assert.Contains("Payer B", second);
            Assert.DoesNotContain("Info A", second);
            Assert.DoesNotContain("Payer A", second);
        }

        [Fact]
        public void ConvertCamtFiftyFourKeepsTheCreditsForTwentyFiveAndTheDebitsForThirty()
        {
            XmlDocument credits = new XmlDocument();
            // The third argument selects the record type: 25 yields CREMUL credits and 30 DEBMUL
            // debits from the same file.
            Assert.True(new global::QUAMEREN.CAMTFiftyFourConverter().ConvertCamtFiftyFour(Load("camt054.xml"), ref credits, 25));
            Assert.Equal("CREMUL", credits.SelectSingleNode("/CAMT54/Entry/Record_Type").InnerText);
            // Credits are negative in camt.054; the two transactions of one entry get a summary record.
            Assert.Equal(new[] { "-100.00", "-200.00" }, Texts(credits, "//ChildEntry[Record_Sub_Type='Line']/Amount"));
            // The summary sums its lines: -100.00 + -200.00 = -300.00.
            Assert.Equal(new[] { "-300.00" }, Texts(credits, "//ChildEntry[Record_Sub_Type='Summary']/Amount"));
            // Both lines carry the same Sum_Message_ID, one value for the two transactions of the
            // entry.
            Assert.Equal(new[] { "NTF5401-1", "NTF5401-1" }, Texts(credits, "//ChildEntry[Record_Sub_Type='Line']/Sum_Message_ID"));

            XmlDocument debits = new XmlDocument();
            Assert.True(new global::QUAMEREN.CAMTFiftyFourConverter().ConvertCamtFiftyFour(Load("camt054.xml"), ref debits, 30));
            Assert.Equal("DEBMUL", debits.SelectSingleNode("/CAMT54/Entry/Record_Type").InnerText);
            Assert.Equal(new[] { "80.00" }, Texts(debits, "//ChildEntry/Amount"));
            Assert.Equal(new[] { "PAY-77" }, Texts(debits, "//ChildEntry/Own_Reference"));

            // A booked entry without entry details is a record of its own.
            XmlDocument withoutDetails = Load("camt054.xml");
            // Removes only the first NtryDtls of the file; the debit result is still a single
            // 80.00 line.
            XmlNode details = withoutDetails.GetElementsByTagName("NtryDtls")[0];
            details.ParentNode.RemoveChild(details);
            debits = new XmlDocument();
            Assert.True(new global::QUAMEREN.CAMTFiftyFourConverter().ConvertCamtFiftyFour(withoutDetails, ref debits, 30));
            Assert.Equal(new[] { "80.00" }, Texts(debits, "//ChildEntry/Amount"));

            // Record type 26 throws an Exception instead of returning false.
            Exception error = Assert.Throws<Exception>(() => new global::QUAMEREN.CAMTFiftyFourConverter().ConvertCamtFiftyFour(Load("camt054.xml"), ref debits, 26));
            Assert.Equal("Wrong RecordType", error.Message);
        }

        [Fact]
        public void ConvertCamtFiftyFourKeepsEveryRemittanceTextAndTheEntryAmountOfATransactionWithout()
        {
            // Drops the AmtDtls of the 80.00 transaction and replaces the unstructured text of
            // invoice 1001 with a structured remittance block holding a document number, a related
            // date and AddtlRmtInf.
            string camt = File.ReadAllText(Data("camt054.xml"))
                .Replace("<AmtDtls><TxAmt><Amt Ccy=\"DKK\">80.00</Amt></TxAmt></AmtDtls>", "")
                .Replace("<RmtInf><Ustrd>Invoice 1001</Ustrd></RmtInf>", "<RmtInf><Strd><RfrdDocInf><Tp><CdOrPrtry><Cd>CINV</Cd></CdOrPrtry></Tp><Nb>1001</Nb><RltdDt>2024-03-01</RltdDt></RfrdDocInf><AddtlRmtInf>Thanks</AddtlRmtInf></Strd></RmtInf>");
            XmlDocument notification = new XmlDocument();
            notification.LoadXml(camt);

            XmlDocument credits = new XmlDocument();
            Assert.True(new global::QUAMEREN.CAMTFiftyFourConverter().ConvertCamtFiftyFour(notification, ref credits, 25));
            // The structured reference is written as one pipe-separated text and AddtlRmtInf as a
            // second Notification text, in that order.
            Assert.Equal(new[] { "Date : 2024-03-01 | Invoice: 1001 | Amnt: 2024-03-01", "Thanks" }, Texts(credits, "//ChildEntry[Own_Reference='E2E-1']/Bank_Export_Texts/Bank_Export_Text[Type='Notification']/Text"));

            XmlDocument debits = new XmlDocument();
            Assert.True(new global::QUAMEREN.CAMTFiftyFourConverter().ConvertCamtFiftyFour(notification, ref debits, 30));
            // Without its AmtDtls the transaction still yields 80.00, the amount of its entry.
            Assert.Equal(new[] { "80.00" }, Texts(debits, "//ChildEntry/Amount"));
        }

        [Fact]
        public void MTNineFortySplitsTheReferenceAtTheDoubleSlashAndSignsByDebitOrCredit()
        {
            // ConvertFile takes the raw text and returns the document itself, with no bool or ref
            // result.
            XmlDocument result = new global::QUAMEREN.MTNineFortyConverter().ConvertFile(File.ReadAllText(Data("mt940.txt")));

            XmlNodeList headers = result.SelectNodes("/MT940/Entry");
            Assert.Equal(new[] { "DK5000400440116243", "12345678" }, Texts(result, "/MT940/Entry/IBANBBAN"));
            Assert.Equal("1000.00", headers[0].SelectSingleNode("Starting_Balance").InnerText);
            Assert.Equal("-250.50", headers[0].SelectSingleNode("Ending_Balance").InnerText);
            XmlNode credit = headers[0].SelectSingleNode("Entries/ChildEntry[1]");
            Assert.Equal("500.00", credit.SelectSingleNode("Amount").InnerText);
            Assert.Equal("NTRF", credit.SelectSingleNode("Posting_Type").InnerText);
            // The reference part before the double slash goes into Posting_Description, and the
            // part after it goes into both Bank_Reference and Sender_Reference.
            Assert.Equal("REF123", credit.SelectSingleNode("Posting_Description").InnerText);
            Assert.Equal("BANKREF9", credit.SelectSingleNode("Bank_Reference").InnerText);
            Assert.Equal("BANKREF9", credit.SelectSingleNode("Sender_Reference").InnerText);
            XmlNode debit = headers[0].SelectSingleNode("Entries/ChildEntry[2]");
            Assert.Equal("-1250.50", debit.SelectSingleNode("Amount").InnerText);
            Assert.Equal(new[] { "Rent March", "second text line" }, Texts(debit, "Bank_Export_Texts/Bank_Export_Text/Text"));
            Assert.Equal("BANKREF10", headers[1].SelectSingleNode("Entries/ChildEntry/Own_Reference").InnerText);
            // In the SWIFT envelope the text block ends at "-}", and a '-' inside it is text.
            Assert.Equal(new[] { "DK5000400440116243", "12345678" }, Texts(new global::QUAMEREN.MTNineFortyConverter().ConvertFile("{1:F01DABADKKKAXXX0000000000}{2:O940DABADKKKXXXXN}{4:\r\n"
                + File.ReadAllText(Data("mt940.txt")).Replace("Rent March", "Rent March-April") + "-}{5:{CHK:123456789ABC}}"), "/MT940/Entry/IBANBBAN"));

            // A :61: line whose transaction type code is not recognised makes ConvertFile throw;
            // only the start of the message is fixed.
            Exception error = Assert.Throws<Exception>(() => new global::QUAMEREN.MTNineFortyConverter().ConvertFile(":20:X\n:25:1\n:61:2403050305C500,00XXXX\n"));
            Assert.StartsWith("Unknown posting type", error.Message);
        }

        /// <summary>
        /// Each case feeds one fixture and expects a root element naming the detected format, plus
        /// the amounts of its lines in order.
        /// </summary>
        [Theory]
        [InlineData("bankgirot.txt", "BANKGIROT", new[] { "-125.50", "-300", "-10" })]
        [InlineData("totalin.txt", "TotalIn", new[] { "-125.50", "20" })]
        [InlineData("kid.txt", "KID", new[] { "-125", "20" })]
        [InlineData("bgmax.txt", "BGMax", new[] { "-125", "20" })]
        [InlineData("fi_payments.txt", "SEKTOR", new[] { "-125.50", "-300" })]
        public void FixedLengthFormatConverterFindsTheFormatByItsFirstLine(string file, string root, string[] amounts)
        {
            XmlDocument result = new global::QUAMEREN.FixedLengthFormatConverter().Convert(File.ReadAllText(Data(file)));

            Assert.Equal(root, result.DocumentElement.Name);
            // Compared as decimals so that -300 and -300.00 count as equal, whatever scale each
            // format writes.
            Assert.Equal(amounts.Select(a => decimal.Parse(a, CultureInfo.InvariantCulture)), Texts(result, "//ChildEntry/Amount").Select(a => decimal.Parse(a, CultureInfo.InvariantCulture)));
            Assert.Equal("FIKGIK", result.SelectSingleNode("//Entry/Record_Type").InnerText);
        }

        [Fact]
        public void FixedLengthFormatConverterDatesBGMaxPaymentsByTheirDepositAndReadsTotalInForeignAmounts()
        {
            // Both BGMax payments get the deposit date 2024-03-05, so the converter must date
            // payments after reading the deposit record that follows them.
            global::QUAMEREN.FixedLengthFormatConverter converter = new global::QUAMEREN.FixedLengthFormatConverter();
            // In BGMax the deposit record with the date follows the payments of its section.
            Assert.Equal(new[] { "2024-03-05", "2024-03-05" }, Texts(converter.Convert(File.ReadAllText(Data("bgmax.txt"))), "//ChildEntry/Posting_Date"));

            // TotalIn record 70: the transferred amount at 37 and its currency at 52.
            string totalIn = File.ReadAllText(Data("totalin.txt")).Replace("40Payment", "70" + new string(' ', 35) + "000000000005000EUR\n40Payment");
            // The inserted line is "70" plus 35 spaces, 37 characters, so the amount
            // 000000000005000 fills positions 37 to 51 and EUR starts at 52. The 5000 is read with
            // two decimals as 50 and signed like the other credits, giving -50.
            XmlNode foreign = converter.Convert(totalIn).SelectSingleNode("//ChildEntry");
            Assert.Equal(-50m, decimal.Parse(foreign.SelectSingleNode("Transferred_Amount").InnerText, CultureInfo.InvariantCulture));
            Assert.Equal("EUR", foreign.SelectSingleNode("Trans._Amt._Curr._Code").InnerText);
        }

        [Fact]
        public void FixedLengthFormatConverterAnswersAnUnknownFormatOrAForeignRecordWithAnError()
        {
            global::QUAMEREN.FixedLengthFormatConverter converter = new global::QUAMEREN.FixedLengthFormatConverter();
            // A first line that no format recognises yields a document holding the message instead
            // of an exception.
            Assert.Equal("No supported format was found", converter.Convert("XX unknown\r\n").DocumentElement.InnerText);
            // A first line of CMM000 is recognised as another format and refused with a message
            // naming it.
            Assert.Equal("The file chosen, is 'DanskeBank TeleService format'.", converter.Convert("CMM000\n").DocumentElement.InnerText);

            // Changes the service code in the KID record from 09 to 10, which the converter
            // reports as not OCR.
            string kid = File.ReadAllText(Data("kid.txt")).Replace("NY091330", "NY101330");
            XmlDocument error = converter.Convert(kid);
            Assert.Equal("error", error.DocumentElement.Name);
            Assert.StartsWith("Record is not OCR. Service code should be '09' but is: 10.", error.DocumentElement.InnerText);
        }

        [Fact]
        public void NetsConvertStandardFormatGivesAnElementPerRecordWithTextsUnderTheirPayment()
        {
            string file = Data("fi_payments.txt");
            XmlDocument result = new XmlDocument();
            // Both arguments are ref; the first is the file path, not its content.
            Assert.True(new global::QUAMEREN.NETS().ConvertStandardFormat(ref file, ref result));

            // One element per record, in file order, with the texts nested under their Betaling
            // rather than as records of their own.
            Assert.Equal(new[] { "Leverancestart", "Sektionstart", "Betaling", "Betaling", "Sektionslut", "Leveranceslut" },
                result.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
            Assert.Equal(new[] { "00001234567890", "00009876543210" }, Texts(result, "/result/Sektionstart/Kontonummer | /result/Sektionstart/Gebyrkontonummer"));
            XmlNode payment = result.SelectSingleNode("/result/Betaling");
            // Fields keep their raw file form: the date as ddMMyyyy and the amount zero-padded to
            // 15 digits with no decimal point.
            Assert.Equal("06032024", payment.SelectSingleNode("Bogføringsdato").InnerText);
            Assert.Equal("000000000012550", payment.SelectSingleNode("Kreditbeløb").InnerText);
            Assert.Equal("Alpha ApS", payment.SelectSingleNode("NavnAdresse/Tekst").InnerText.Trim());
            Assert.Equal("Invoice 1001", payment.SelectSingleNode("Meddelelse/Tekst").InnerText.Trim());
        }

        /// <summary>
        /// Binding port 0 lets the OS pick an unused port, and the probe stops at once so the test
        /// can reuse the number.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public async Task SendXTendWebRequestPostsTheDocumentAsXmlAndLoadsTheAnswer()
        {
            // The trailing slash is required, since HttpListener rejects prefixes that do not end
            // in one.
            string url = "http://127.0.0.1:" + FreePort() + "/xtend/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // GetContext blocks until the client connects, so the server runs on a task and
                // hands back the method, content type and body for checking after the call.
                Task<string[]> server = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] answer = System.Text.Encoding.UTF8.GetBytes("<answer><status>OK</status></answer>");
                    context.Response.ContentType = "text/xml";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    // Closing the response finishes it, letting SendXTendWebRequest read the
                    // answer and return.
                    context.Response.Close();
                    return new[] { context.Request.HttpMethod, context.Request.ContentType, body };
                });
                XmlDocument request = new XmlDocument();
                request.LoadXml("<request><order>42</order></request>");
                XmlDocument response = new XmlDocument();

                Assert.Equal(0, new global::QUAMEREN.XmlConverter().SendXTendWebRequest(url, 30, request, ref response));
                Assert.Equal("OK", response.SelectSingleNode("/answer/status").InnerText);
                // Awaiting the server task after the call also surfaces any exception it threw.
                Assert.Equal(new[] { "POST", "text/xml", request.OuterXml }, await server);
            }
        }

        [Fact]
        public void SendXTendWebRequestToARefusingAddressGivesTheErrorDocument()
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml("<request/>");
            XmlDocument response = new XmlDocument();

            // Nothing listens on the freshly probed port, so the connection is refused; the method
            // returns 9999 and fills response with a /result/error document.
            Assert.Equal(9999, new global::QUAMEREN.XmlConverter().SendXTendWebRequest("http://127.0.0.1:" + FreePort() + "/", 30, request, ref response));
            Assert.NotNull(response.SelectSingleNode("/result/error"));
        }
    }
}
