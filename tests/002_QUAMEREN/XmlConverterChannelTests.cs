/*
 * Exercises the QUAMEREN XmlConverter by channel name through ConvertPayment,
 * ConvertAccountStatement and ConverterVersion, using fixture documents loaded with
 * RouterTests.Load, then queries the returned XmlDocument with XPath. Most payment tests first
 * edit one field of the second Betaling in the fixture, then convert. They re-read the pain.001
 * output through Reparse, which swaps the caller's document and returns the namespace manager that
 * must be used with it. AssertControlValues then cross-checks counts and sums. Statement and
 * XTendLink tests check the in-house shapes written under /result, and failures are read from an
 * /error root; the last tests cover channel lookup, the bank listing, culture and per-channel
 * rules.
 */
namespace Tests.QUAMEREN
{
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using global::QUAMEREN;
    using Xunit;

    /// <summary>
    /// Each IXmlConverter channel through the XmlConverter router, as the ERP calls it: in-house
    /// payments to pain.001, camt.053 statements to the in-house Kontoudtog, XTendLink records.
    /// </summary>
    public class XmlConverterChannelTests
    {
        /// <summary>
        /// Bound to the prefix p in every query, because XPath 1.0 cannot match elements in a
        /// default namespace by an unprefixed name.
        /// </summary>
        private const string Pain = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";

        internal static XmlDocument Load(string name)
        {
            // Fixture names are relative to the xml folder, so Load("payments.xml") asks
            // RouterTests.Load for "xml/payments.xml".
            return RouterTests.Load("xml/" + name);
        }

        /// <summary>
        /// The pain.001 as the bank reads it (every element in the pain namespace), with "p" bound.
        /// </summary>
        private static XmlNamespaceManager Reparse(ref XmlDocument result)
        {
            // Round-tripping through OuterXml gives a document whose namespaces come only from the
            // written xmlns declarations, so later queries see what a parser of the file would see
            // rather than the converter's in-memory nodes.
            XmlDocument parsed = new XmlDocument();
            parsed.LoadXml(result.OuterXml);
            // The ref parameter replaces the caller's document, and the manager below is built on
            // the new NameTable, so the caller must query the reassigned result with this returned
            // manager.
            result = parsed;
            XmlNamespaceManager ns = new XmlNamespaceManager(result.NameTable);
            ns.AddNamespace("p", Pain);
            return ns;
        }

        /// <summary>
        /// Reads one transfer's amount: the union takes InstdAmt or, for a transfer in equivalent
        /// form, EqvtAmt/Amt. If neither exists, SelectSingleNode gives null and InnerText throws,
        /// failing the test. Invariant culture matches the point decimals of the output, so
        /// "1234.50" parses to 1234.50m in any current culture.
        /// </summary>
        private static decimal Amount(XmlNode transfer, XmlNamespaceManager ns)
        {
            return decimal.Parse(transfer.SelectSingleNode("p:Amt/p:InstdAmt|p:Amt/p:EqvtAmt/p:Amt", ns).InnerText, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The counts and sums a bank checks: each PmtInf holds one PmtInfId, each transfer one
        /// amount, and NbOfTxs/CtrlSum (where written) agree with the transfers they cover.
        /// </summary>
        private static void AssertControlValues(XmlDocument result, XmlNamespaceManager ns)
        {
            // The group header is found by absolute path, so a document with another root or
            // message element gives null and the next line throws.
            XmlNode header = result.SelectSingleNode("/p:Document/p:CstmrCdtTrfInitn/p:GrpHdr", ns);
            XmlNodeList transfers = result.SelectNodes("//p:CdtTrfTxInf", ns);
            // NbOfTxs is compared as text with the number of all transfers in the document; for
            // the two-payment fixtures that is "2".
            Assert.Equal(transfers.Count.ToString(), header.SelectSingleNode("p:NbOfTxs", ns).InnerText);
            // CtrlSum is optional. When written, it must equal 1234.50 + 250.00 = 1484.50, the two
            // fixture amounts. AllowDecimalPoint alone means a sign, thousands separator or
            // exponent in the text would throw instead of parsing.
            if (header.SelectSingleNode("p:CtrlSum", ns) != null)
                Assert.Equal(1484.50m, decimal.Parse(header.SelectSingleNode("p:CtrlSum", ns).InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture));
            // Every payment-information block is checked on its own, whether the channel wrote one
            // block per payment or one batch.
            foreach (XmlNode pmtInf in result.SelectNodes("//p:PmtInf", ns))
            {
                Assert.Single(pmtInf.SelectNodes("p:PmtInfId", ns).Cast<XmlNode>());
                // Only direct CdtTrfTxInf children count, so a batch of two holds both transfers
                // and each split block holds one.
                XmlNode[] own = pmtInf.SelectNodes("p:CdtTrfTxInf", ns).Cast<XmlNode>().ToArray();
                Assert.All(own, transfer => Assert.Single(transfer.SelectNodes("p:Amt", ns).Cast<XmlNode>()));
                // Block-level NbOfTxs is optional; when present it must equal the block's own
                // transfer count, not the document total.
                if (pmtInf.SelectSingleNode("p:NbOfTxs", ns) != null)
                    Assert.Equal(own.Length.ToString(), pmtInf.SelectSingleNode("p:NbOfTxs", ns).InnerText);
                // The sum goes through Amount, so equivalent amounts count too: a batch checks
                // 1234.50 + 250.00 = 1484.50, and a split layout checks 1234.50 and 250.00
                // separately.
                if (pmtInf.SelectSingleNode("p:CtrlSum", ns) != null)
                    Assert.Equal(own.Sum(transfer => Amount(transfer, ns)), decimal.Parse(pmtInf.SelectSingleNode("p:CtrlSum", ns).InnerText, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// paymentInformations is the expected number of PmtInf blocks for the two fixture
        /// payments: 2 for most channels, 1 for the one row that groups them.
        /// </summary>
        [Theory]
        [InlineData("BARCLAYS", "payments.xml", 2)]
        [InlineData("BCISO20022", "payments-trf.xml", 2)]
        [InlineData("BD20022", "payments-trf.xml", 2)]
        [InlineData("BEC20022", "payments-trf.xml", 2)]
        [InlineData("C-SUISSE", "payments.xml", 2)]
        [InlineData("CITI-BANK", "payments.xml", 1)]
        [InlineData("DALRAVIK-ISO", "payments.xml", 2)]
        [InlineData("DBISO20022", "payments-trf.xml", 2)]
        [InlineData("DNB-ISO", "payments.xml", 2)]
        [InlineData("HBISO20022", "payments-trf.xml", 2)]
        [InlineData("ISO-BNPDK", "payments.xml", 2)]
        [InlineData("ISO-BOFAML", "payments.xml", 2)]
        [InlineData("ISO-CESKOL", "payments.xml", 2)]
        [InlineData("ISO-COMERZ", "payments.xml", 2)]
        [InlineData("ISO-DALRAVIK", "payments.xml", 2)]
        [InlineData("ISO-DEUBDE", "payments.xml", 2)]
        [InlineData("ISO-HSBC", "payments.xml", 2)]
        [InlineData("ISO-OPFI", "payments.xml", 2)]
        [InlineData("ISO-SPARLU", "payments.xml", 2)]
        [InlineData("ISO-SWE", "payments.xml", 2)]
        [InlineData("ISO-SWED", "payments.xml", 2)]
        [InlineData("ISO20022", "payments.xml", 2)]
        [InlineData("KYRIBA", "payments.xml", 2)]
        [InlineData("M-BANK", "payments.xml", 2)]
        [InlineData("NDEA-CORP", "payments.xml", 2)]
        [InlineData("NDEA-EGATE", "payments.xml", 2)]
        [InlineData("NO-ISO", "payments.xml", 2)]
        [InlineData("SDC20022", "payments.xml", 2)]
        [InlineData("SE_ISO", "payments.xml", 2)]
        [InlineData("SDC-NORWAY", "payments.xml", 2)]
        [InlineData("TEMPLATE", "payments.xml", 2)]
        [InlineData("TEST-BASIC", "payments.xml", 2)]
        public void PaymentsBecomePain001(string channel, string file, int paymentInformations)
        {
            XmlDocument result = new XmlDocument();
            // The empty document goes in by ref and the converter fills it; a true return is
            // required before any query.
            Assert.True(new XmlConverter().ConvertPayment(channel, Load(file), ref result));
            // Read as returned: the elements are in the pain namespace without reparsing.
            XmlNamespaceManager ns = new XmlNamespaceManager(result.NameTable);
            // No Reparse here, so this checks that the elements as returned already carry the pain
            // namespace.
            ns.AddNamespace("p", Pain);
            Assert.Equal(paymentInformations, result.SelectNodes("//p:PmtInf", ns).Count);
            XmlNode[] transfers = result.SelectNodes("//p:CdtTrfTxInf", ns).Cast<XmlNode>().ToArray();
            // Transfers are compared in document order: the first payment's 1234.50 before the
            // second's 250.00.
            Assert.Equal(new[] { 1234.50m, 250.00m }, transfers.Select(transfer => Amount(transfer, ns)));
            // Only the suffix is fixed, so a channel may put text before "T-2" in the end-to-end
            // id.
            Assert.EndsWith("T-2", transfers[1].SelectSingleNode("p:PmtId/p:EndToEndId", ns).InnerText);
            Assert.Equal("Hansen ApS", transfers[1].SelectSingleNode("p:Cdtr/p:Nm", ns).InnerText);
            // Runs the count and sum checks on the unparsed output with the same manager.
            AssertControlValues(result, ns);
        }

        /// <summary>
        /// Each row removes a field from the second payment and expects the whole file to fail,
        /// although the first payment is unchanged.
        /// </summary>
        [Theory]
        [InlineData("BARCLAYS", "payments.xml")]
        [InlineData("BCISO20022", "payments-trf.xml")]
        [InlineData("BD20022", "payments-trf.xml")]
        [InlineData("BEC20022", "payments-trf.xml")]
        [InlineData("C-SUISSE", "payments.xml")]
        [InlineData("CITI-BANK", "payments.xml")]
        [InlineData("DALRAVIK-ISO", "payments.xml")]
        [InlineData("DBISO20022", "payments-trf.xml")]
        [InlineData("DNB-ISO", "payments.xml")]
        [InlineData("HBISO20022", "payments-trf.xml")]
        [InlineData("ISO-BNPDK", "payments.xml")]
        [InlineData("ISO-BOFAML", "payments.xml")]
        [InlineData("ISO-CESKOL", "payments.xml")]
        [InlineData("ISO-COMERZ", "payments.xml")]
        [InlineData("ISO-DALRAVIK", "payments.xml")]
        [InlineData("ISO-DEUBDE", "payments.xml")]
        [InlineData("ISO-HSBC", "payments.xml")]
        [InlineData("ISO-OPFI", "payments.xml")]
        [InlineData("ISO-SPARLU", "payments.xml")]
        [InlineData("ISO-SWE", "payments.xml")]
        [InlineData("ISO-SWED", "payments.xml")]
        [InlineData("ISO20022", "payments.xml")]
        [InlineData("M-BANK", "payments.xml")]
        [InlineData("NO-ISO", "payments.xml")]
        [InlineData("SDC20022", "payments.xml")]
        [InlineData("SE_ISO", "payments.xml")]
        [InlineData("SPAREB-ISO", "payments.xml")]
        [InlineData("TEMPLATE", "payments.xml")]
        [InlineData("TEST-BASIC", "payments.xml")]
        public void APaymentThatCannotBeConvertedFailsTheFile(string channel, string file)
        {
            XmlDocument payments = Load(file);
            // Betaling[2] is the second payment; removing its Modtagernavn element leaves that
            // payment without it.
            XmlNode name = payments.SelectSingleNode("//Betaling[2]/Modtagernavn");
            name.ParentNode.RemoveChild(name);
            XmlDocument result = new XmlDocument();
            // A false return comes with a document whose root is error, so callers look for /error
            // rather than a partial pain.001.
            Assert.False(new XmlConverter().ConvertPayment(channel, payments, ref result));
            Assert.NotNull(result.SelectSingleNode("/error"));
        }

        [Fact]
        public void DanskeBankWritesNoInstructionIdForAnEmptySenderReference()
        {
            XmlDocument payments = Load("payments-trf.xml");
            // The element stays, with empty text, so this covers an empty value rather than a
            // missing one.
            payments.SelectSingleNode("//Betaling[2]/Afsenderreference").InnerText = "";
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment("DBISO20022", payments, ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            // The first transfer keeps its InstrId "AFS-1"; for the second, the whole InstrId
            // element is left out instead of being written empty.
            Assert.Equal("AFS-1", result.SelectSingleNode("(//p:CdtTrfTxInf)[1]/p:PmtId/p:InstrId", ns).InnerText);
            Assert.Null(result.SelectSingleNode("(//p:CdtTrfTxInf)[2]/p:PmtId/p:InstrId", ns));
        }

        [Fact]
        public void NoIsoConvertsAFileWithoutMessageId()
        {
            XmlDocument payments = Load("payments.xml");
            // Removes MsgId from the input's GrpHdr before conversion.
            XmlNode messageId = payments.SelectSingleNode("//GrpHdr/MsgId");
            messageId.ParentNode.RemoveChild(messageId);
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment("NO-ISO", payments, ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            // Both transfers must still be produced when that input field is missing.
            Assert.Equal(2, result.SelectNodes("//p:CdtTrfTxInf", ns).Count);
        }

        [Theory]
        [InlineData("KYRIBA")]
        [InlineData("NDEA-CORP")]
        public void ANemKontoCodeOutsideSuppKeepsTheCreditorAccount(string channel)
        {
            XmlDocument payments = Load("payments.xml");
            // Sets the Kanal2 code of the second payment to "NKV".
            payments.SelectSingleNode("//Betaling[2]/Kanal2").InnerText = "NKV";
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment(channel, payments, ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            // The second transfer must still carry the creditor's IBAN in CdtrAcct/Id.
            Assert.Equal("DK2520000123456789", result.SelectSingleNode("(//p:CdtTrfTxInf)[2]/p:CdtrAcct/p:Id/p:IBAN", ns).InnerText);
        }

        [Theory]
        [InlineData("KYRIBA")]
        [InlineData("NDEA-CORP")]
        [InlineData("NDEA-EGATE")]
        [InlineData("NO-ISO")]
        public void TheUltimateDebtorOfANorwegianTransferStaysInSchemaOrder(string channel)
        {
            XmlDocument payments = Load("payments.xml");
            // Setting Kanal2 to "NO" marks the second payment for the Norwegian rules these
            // channels apply.
            payments.SelectSingleNode("//Betaling[2]/Kanal2").InnerText = "NO";
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment(channel, payments, ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            // The second block must carry the ultimate debtor's name, found at any depth below the
            // PmtInf.
            Assert.Equal("Dalrodex A/S", result.SelectSingleNode("(//p:PmtInf)[2]//p:UltmtDbtr/p:Nm", ns).InnerText);
            // In PmtInf it comes before ChrgBr and the transfers; in a transfer, before the creditor agent.
            Assert.Empty(result.SelectNodes("//p:PmtInf/p:UltmtDbtr[preceding-sibling::p:ChrgBr or preceding-sibling::p:CdtTrfTxInf]", ns).Cast<XmlNode>());
            // The queries match only misplaced UltmtDbtr nodes, so an empty node list passes, and
            // it also passes when no transfer has one.
            Assert.Empty(result.SelectNodes("//p:CdtTrfTxInf/p:UltmtDbtr[preceding-sibling::p:CdtrAgt]", ns).Cast<XmlNode>());
        }

        [Theory]
        [InlineData("DALRAVIK-ISO")]
        [InlineData("ISO-BNPDK")]
        [InlineData("NO-ISO")]
        [InlineData("SE_ISO")]
        public void ACreditorBankWithoutBicIsNamedByItsClearingMemberId(string channel)
        {
            XmlDocument payments = Load("payments.xml");
            // With no BIC, the bank code "DKNCC" and number "2000" are all the converter has to
            // name the creditor's bank.
            payments.SelectSingleNode("//Betaling[2]/Modtagerbankswift").InnerText = "";
            payments.SelectSingleNode("//Betaling[2]/Modtagerbankkode").InnerText = "DKNCC";
            payments.SelectSingleNode("//Betaling[2]/Modtagerbanknummer").InnerText = "2000";
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment(channel, payments, ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            // The clearing-member element must exist, or the next lines throw on null.
            XmlNode member = result.SelectSingleNode("(//p:CdtTrfTxInf)[2]/p:CdtrAgt/p:FinInstnId/p:ClrSysMmbId", ns);
            Assert.Equal("DKNCC", member.SelectSingleNode("p:ClrSysId/p:Cd", ns).InnerText);
            Assert.Equal("2000", member.SelectSingleNode("p:MmbId", ns).InnerText);
        }

        [Fact]
        public void ABankgiroPaymentOnSebHasOneDebtorAccountId()
        {
            XmlDocument payments = Load("payments.xml");
            // Sets Kanal to "BANK" on the second payment.
            payments.SelectSingleNode("//Betaling[2]/Kanal").InnerText = "BANK";
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment("ISO-DALRAVIK", payments, ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            XmlNode account = result.SelectSingleNode("(//p:PmtInf)[2]/p:DbtrAcct", ns);
            // Exactly one Id under DbtrAcct, and it holds the account "22222222" in Othr/Id.
            Assert.Single(account.SelectNodes("p:Id", ns).Cast<XmlNode>());
            Assert.Equal("22222222", account.SelectSingleNode("p:Id/p:Othr/p:Id", ns).InnerText);
        }

        [Fact]
        public void ASwedbankPaymentReferenceSitsInItsCreditorReference()
        {
            XmlDocument payments = Load("payments.xml");
            // The "EST" Kanal2 code plus a Debitoridentifikation value make the second payment
            // carry a structured reference.
            payments.SelectSingleNode("//Betaling[2]/Kanal2").InnerText = "EST";
            payments.SelectSingleNode("//Betaling[2]/Debitoridentifikation").InnerText = "1234567890";
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment("ISO-SWED", payments, ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            XmlNode reference = result.SelectSingleNode("(//p:CdtTrfTxInf)[2]/p:RmtInf/p:Strd/p:CdtrRefInf", ns);
            // The reference is typed by the code SCOR, and Ref holds the Debitoridentifikation
            // text unchanged.
            Assert.Equal("SCOR", reference.SelectSingleNode("p:Tp/p:CdOrPrtry/p:Cd", ns).InnerText);
            Assert.Equal("1234567890", reference.SelectSingleNode("p:Ref", ns).InnerText);
        }

        [Theory]
        [InlineData("DNB-ISO")]
        [InlineData("NDEA-CORP")]
        [InlineData("NDEA-EGATE")]
        [InlineData("ISO-SWED")]
        public void BatchGroupsThePaymentsOfOneDebitAccountAndDay(string channel)
        {
            XmlDocument result = new XmlDocument();
            // The fourth argument true turns batching on; with it, the two fixture payments must
            // come out in one PmtInf.
            Assert.True(new XmlConverter().ConvertPayment(channel, Load("payments.xml"), ref result, true));
            XmlNamespaceManager ns = Reparse(ref result);
            Assert.Equal(2, result.SelectSingleNode("//p:PmtInf", ns).SelectNodes("p:CdtTrfTxInf", ns).Count);
            Assert.Single(result.SelectNodes("//p:PmtInf", ns).Cast<XmlNode>());
            // The control checks now cover one block of two: NbOfTxs "2" and CtrlSum 1484.50.
            AssertControlValues(result, ns);
        }

        [Theory]
        [InlineData("BARCLAYS")]
        [InlineData("BCISO20022")]
        [InlineData("BD20022")]
        [InlineData("BEC20022")]
        [InlineData("CITI-BANK")]
        [InlineData("DALRAVIK-ISO")]
        [InlineData("DBISO20022")]
        [InlineData("DNB-ISO")]
        [InlineData("HBISO20022")]
        [InlineData("ISO-BNPDK")]
        [InlineData("ISO-DALRAVIK")]
        [InlineData("KYRIBA")]
        [InlineData("M-BANK")]
        [InlineData("NDEA-CORP")]
        [InlineData("NDEA-EGATE")]
        [InlineData("NO-ISO")]
        [InlineData("SDC20022")]
        [InlineData("SE_ISO")]
        [InlineData("SPAREB-ISO")]
        public void StatementsBecomeKontoudtog(string channel)
        {
            // One converter and one result document serve all three calls; each call overwrites
            // result.
            XmlConverter converter = new XmlConverter();
            XmlDocument camt = Load("camt053.xml");
            XmlDocument result = new XmlDocument();
            Assert.True(converter.ConvertAccountStatement(channel, camt, ref result));
            // Statements appear in input order, and the Norwegian account comes first.
            Assert.Equal(new[] { "NO9386011117947", "DK5000400440116243" }, result.SelectNodes("/result/Kontoudtog/Kontonummer").Cast<XmlNode>().Select(n => n.InnerText));
            // Amounts are written with a sign and a comma decimal, over both statements in order.
            // Since Kontoudtog[2] starts with "-23,45", the first statement holds "+150,00" and
            // "-50,00".
            Assert.Equal(new[] { "+150,00", "-50,00", "-23,45", "-1,00" }, result.SelectNodes("//Postering/Belob").Cast<XmlNode>().Select(n => n.InnerText));
            // The posting date is written as six digits with no separators.
            Assert.Equal("160324", result.SelectSingleNode("/result/Kontoudtog[2]/Postering[1]/Posteringsdato").InnerText);

            // An entry without the optional value date keeps its posting.
            XmlDocument withoutValueDate = new XmlDocument();
            // A new document is loaded from the camt text with the ValDt element cut out.
            withoutValueDate.LoadXml(camt.OuterXml.Replace("<ValDt><Dt>2024-03-17</Dt></ValDt>", ""));
            Assert.True(converter.ConvertAccountStatement(channel, withoutValueDate, ref result));
            // The posting that lost its value date is still there with its amount.
            Assert.Equal("-23,45", result.SelectSingleNode("/result/Kontoudtog[2]/Postering[1]/Belob").InnerText);

            // Another camt.053 version is refused by the channel's own check.
            camt.LoadXml(camt.OuterXml.Replace("camt.053.001.02", "camt.053.001.04"));
            // The same result document now holds only the /error root, with the channel's own
            // message.
            Assert.False(converter.ConvertAccountStatement(channel, camt, ref result));
            Assert.Contains("is incorrect according to the channel", result.SelectSingleNode("/error").InnerText);
        }

        [Fact]
        public void XTendLinkPaymentsBecomeTransferChequeAndAdviceRecords()
        {
            // The request document is passed as result, so the records are written into it and
            // read under its amcxtendlink root.
            XmlDocument result = Load("xtlink-request.xml");
            Assert.True(new XmlConverter().ConvertPayment("XTLINK01", Load("xtlink-payments.xml"), ref result));
            // Each record attribute is a quoted CSV line: trimming the outer quotes of
            // "\"BANKING\",\"x\"" leaves BANKING","x, and splitting on "," gives ["BANKING", "x"].
            string[][] records = result.SelectNodes("/amcxtendlink/function/body/package/data/@record").Cast<XmlNode>()
                .Select(record => record.Value.Trim('"').Split(new[] { "\",\"" }, System.StringSplitOptions.None)).ToArray();
            // Three payments give four records because the third payment has two invoice lines.
            Assert.Equal(4, records.Length);
            Assert.All(records, fields => Assert.Equal("BANKING", fields[0]));
            // Field 4 holds the payment id, so both advice records repeat "U1T-3".
            Assert.Equal(new[] { "U1T-1", "U1T-2", "U1T-3", "U1T-3" }, records.Select(fields => fields[4]));
            // The cheque record joins the sender's registration and account numbers in one field.
            Assert.Equal("STA2CQ", records[0][11]);
            // Field 11 of the first record holds the type "STA2CQ", and field 29 holds the joined
            // number.
            Assert.Equal("04000440116243", records[0][29]);
            // The next record keeps the same parts apart in fields 28 and 29: "0400" +
            // "0440116243" = "04000440116243", the joined field above.
            Assert.Equal(new[] { "0400", "0440116243" }, records[1].Skip(28).Take(2));
            // Payment 3 gives one advice record for each of its two invoice lines.
            Assert.Contains("F-31", records[2]);
            // Each invoice number appears in its own advice record.
            Assert.Contains("F-32", records[3]);
        }

        [Fact]
        public void XTendLinkPaymentsIntoAnEmptyDocumentGetTheirOwnRoot()
        {
            XmlDocument result = new XmlDocument();
            // The output is the failure message, so a false return shows the error document. With
            // an empty result, the records go under a new result root instead of the request root.
            Assert.True(new XmlConverter().ConvertPayment("XTLINK01", Load("xtlink-payments.xml"), ref result), result.OuterXml);
            Assert.Equal(4, result.SelectNodes("/result/function/body/package/data/@record").Count);
        }

        [Fact]
        public void XTendLinkFeedbackRecordsAreReadEachOnItsOwn()
        {
            XmlDocument result = new XmlDocument();
            // Feedback goes through ConvertAccountStatement, and each feedback record becomes one
            // result/record element.
            Assert.True(new XmlConverter().ConvertAccountStatement("XTLINK01", Load("xtlink-feedback.xml"), ref result));
            XmlNode[] records = result.SelectNodes("/result/record").Cast<XmlNode>().ToArray();
            Assert.Equal(2, records.Length);
            // The element indexer returns the first child element of that name, or null when there
            // is none.
            Assert.Equal("DK5000400440116243", records[0]["ownbankiban"].InnerText);
            Assert.Equal(new[] { "Linje et", "Linje to" }, records[0].SelectNodes("message/text").Cast<XmlNode>().Select(n => n.InnerText));
            // The short second record doesn't take the first one's trailing fields.
            Assert.Equal("REF-2", records[1]["ownreference"].InnerText);
            // Fields missing from the short record come out as empty elements, while message is
            // not written at all.
            Assert.Equal("", records[1]["ownbankiban"].InnerText);
            Assert.Equal("", records[1]["messagescount"].InnerText);
            Assert.Null(records[1]["message"]);
        }

        [Fact]
        public void AChannelOfAPlugInWithSeveralChannelsReachesItForEveryCall()
        {
            XmlConverter converter = new XmlConverter();
            XmlDocument result = new XmlDocument();
            // The second channel of a multi-channel plug-in reports that plug-in's version text
            // under /result/version.
            Assert.True(converter.ConverterVersion("SDC-NORWAY", ref result));
            Assert.Equal("Dalrodex ISO20022 Converter 1.00.20 (ISO20022)", result.SelectSingleNode("/result/version").InnerText);
            // The same channel name also reaches the plug-in for statements, giving two Kontoudtog
            // elements.
            Assert.True(converter.ConvertAccountStatement("SDC-NORWAY", Load("camt053.xml"), ref result));
            Assert.Equal(2, result.SelectNodes("/result/Kontoudtog").Count);
            Assert.False(converter.ConvertAccountStatement("NO-SUCH", Load("camt053.xml"), ref result));
            // An unknown channel fails with this exact text on the statement path.
            Assert.Equal("QUAMEREN error message: NO-SUCH not found.", result.SelectSingleNode("/error").InnerText);
            Assert.False(converter.ConvertPayment("NO-SUCH", Load("payments.xml"), ref result));
            // On the payment path the text differs, adding "or not supported".
            Assert.Equal("QUAMEREN error message: NO-SUCH not found or not supported.", result.SelectSingleNode("/error").InnerText);
        }

        [Fact]
        public void GeTAllBankListsEveryChannelOfEveryPlugIn()
        {
            XmlDocument result = new XmlDocument();
            // GeTAllBank fills result with one BankName per channel, each holding a Channel
            // element.
            new SupportedBanksController().GeTAllBank(ref result);
            // The channel count is 33 + 1 + 21 = 55: one per XML plug-in, one extra for the
            // two-channel plug-in, and one per converter.
            string[] channels = result.SelectNodes("/Document/BankName/Channel").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
            // 33 XML plug-ins, one of them with two channels, and the 21 converters.
            Assert.Equal(55, channels.Length);
            Assert.Contains("SPAREB-ISO", channels);
            Assert.Contains("SDC-NORWAY", channels);
            // The Bank attribute must exist and be empty for this channel; if it were missing,
            // Value would throw on null.
            Assert.Equal("", result.SelectSingleNode("/Document/BankName[Channel='HB-MT101-N']/@Bank").Value);
        }

        [Fact]
        public void ControlSumsStayIsoDecimalsInTheErpsCulture()
        {
            // The culture is saved so the finally block can restore it for later tests on this
            // thread.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The da-DK culture writes a comma decimal, so any culture-dependent formatting in the
            // converter would show up below.
            CultureInfo.CurrentCulture = new CultureInfo("da-DK");
            try
            {
                XmlDocument result = new XmlDocument();
                Assert.True(new XmlConverter().ConvertPayment("ISO-DEUBDE", Load("payments.xml"), ref result));
                XmlNamespaceManager ns = Reparse(ref result);
                // The header sum stays "1484.50", with a point, even though the current culture
                // uses a comma.
                Assert.Equal("1484.50", result.SelectSingleNode("//p:GrpHdr/p:CtrlSum", ns).InnerText);
                // Each payment block here holds one transfer, so its sum is that transfer's
                // amount.
                Assert.Equal(new[] { "1234.50", "250.00" }, result.SelectNodes("//p:PmtInf/p:CtrlSum", ns).Cast<XmlNode>().Select(n => n.InnerText));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("C-SUISSE")]
        [InlineData("TEMPLATE")]
        [InlineData("TEST-BASIC")]
        public void AStructuredCreditorAddressEndsWithItsCountry(string channel)
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment(channel, Load("payments.xml"), ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            // LocalName ignores the prefix, so this checks the exact element order of the
            // creditor's structured address, with Ctry last.
            Assert.Equal(new[] { "StrtNm", "BldgNb", "PstCd", "TwnNm", "Ctry" }, result.SelectNodes("//p:Cdtr[p:Nm='Hansen ApS']/p:PstlAdr/*", ns).Cast<XmlNode>().Select(n => n.LocalName));
        }

        [Fact]
        public void DeutscheBankNamesTheInitiatingPartyById()
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment("ISO-DEUBDE", Load("payments.xml"), ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            // The null-conditional gives null for a missing path, so the assertion reports a
            // mismatch instead of throwing.
            Assert.Equal("12345678", result.SelectSingleNode("//p:GrpHdr/p:InitgPty/p:Id/p:OrgId/p:Othr/p:Id", ns)?.InnerText);
        }

        [Fact]
        public void SparebDebtorIdComesFromEachPaymentsAgreement()
        {
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment("SPAREB-ISO", Load("payments.xml"), ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            // Each payment block takes its own debtor id, in payment order.
            Assert.Equal(new[] { "11111111", "22222222" }, result.SelectNodes("//p:PmtInf/p:Dbtr/p:Id/p:OrgId/p:Othr/p:Id", ns).Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void MBankGivesAnEquivalentAmountInTheTransferCurrency()
        {
            XmlDocument payments = Load("payments.xml");
            // Setting an equivalent currency on the second payment makes that transfer use the
            // equivalent amount form.
            payments.SelectSingleNode("//Betaling[2]/Modvaerdivalutakode").InnerText = "PLN";
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment("M-BANK", payments, ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            XmlNode equivalent = result.SelectSingleNode("(//p:CdtTrfTxInf)[2]/p:Amt/p:EqvtAmt", ns);
            // The equivalent amount keeps the payment's 250.00 in DKK, and CcyOfTrf names the
            // currency to transfer.
            Assert.Equal("250.00", equivalent.SelectSingleNode("p:Amt[@Ccy='DKK']", ns).InnerText);
            Assert.Equal("PLN", equivalent.SelectSingleNode("p:CcyOfTrf", ns).InnerText);
            // The first payment, left unchanged, still uses InstdAmt.
            Assert.NotNull(result.SelectSingleNode("(//p:CdtTrfTxInf)[1]/p:Amt/p:InstdAmt", ns));
        }

        [Fact]
        public void HandelsbankenGivesTheEquivalentAmountInsteadOfTheInstructedAmount()
        {
            XmlDocument payments = Load("payments-trf.xml");
            payments.SelectSingleNode("//Betaling[2]/Modvaerdivalutakode").InnerText = "SEK";
            XmlDocument result = new XmlDocument();
            Assert.True(new XmlConverter().ConvertPayment("HBISO20022", payments, ref result));
            XmlNamespaceManager ns = Reparse(ref result);
            XmlNode amount = result.SelectSingleNode("(//p:CdtTrfTxInf)[2]/p:Amt", ns);
            // After Reparse, insignificant whitespace is dropped, so ChildNodes lists only
            // elements, and Amt must hold EqvtAmt alone without InstdAmt.
            Assert.Equal(new[] { "EqvtAmt" }, amount.ChildNodes.Cast<XmlNode>().Select(n => n.LocalName));
            Assert.Equal("SEK", amount.SelectSingleNode("p:EqvtAmt/p:CcyOfTrf", ns).InnerText);
        }

        [Fact]
        public void HandelsbankenTakesTheNorwegianTextRuleForNorwegianAccountsOnly()
        {
            XmlDocument result = new XmlDocument();
            // Both statements of the fixture are read through this channel, each under its own
            // text rule.
            Assert.True(new XmlConverter().ConvertAccountStatement("HBISO20022", Load("camt053.xml"), ref result));
            // The Norwegian statement's text comes from the transaction's additional information.
            Assert.Equal("Giro Nordmann", result.SelectSingleNode("/result/Kontoudtog[1]/Postering[1]/Posteringstekst").InnerText);
            // The Danish statement after it takes the bank's transaction code.
            Assert.Equal("Overfoersel", result.SelectSingleNode("/result/Kontoudtog[2]/Postering[1]/Posteringstekst").InnerText);
            // The Danish statement's second posting also takes its text from the transaction code.
            Assert.Equal("Gebyr", result.SelectSingleNode("/result/Kontoudtog[2]/Postering[2]/Posteringstekst").InnerText);
        }
    }
}
