/*
 * Runs each exchange-rate job (NO, DK, ECB, DNBNO, SE) through CurrencyService, and the Riksbank
 * lookups through SECurrencyService, against the shared "BankServers" fixture. The constructor
 * writes that fixture's rates.csv before every test, so every job reads the same invented rates.
 * Each rate test runs the synchronous and the asynchronous call on fresh service instances and
 * puts both results through the same assertions. Rate and Header turn the returned XML into short
 * strings, so one Assert.Equal checks a whole currency line.
 */
namespace Tests.CurrencyWebservice
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml;
    using global::CurrencyWebservice;
    using Xunit;

    /// <summary>
    /// Each rate job as the ERP starts it, through the sources' stand-in, on made-up rates.
    /// </summary>
    [Collection("BankServers")]
    public class CurrencyServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so the file is rewritten before
        /// every test with the same content; the Collection attribute gives every class in that
        /// collection the one fixture instance.
        /// </summary>
        public CurrencyServiceTests(BankServersFixture servers)
        {
            StringBuilder rates = new StringBuilder()
                .AppendLine("# source,currency,unit,date,rate")
                .AppendLine("NO,USD,1,2020-03-03,9.2000")
                .AppendLine("NO,USD,1,2020-03-04,9.3214")
                .AppendLine("NO,SEK,100,2020-03-04,97.12")
                .AppendLine("DK,EUR,100,2020-03-04,746.61")
                .AppendLine("DK,USD,1,2020-03-04,6.6512")
                .AppendLine("DNBNO,USD,1,2020-03-04 15:00,9.35")
                .AppendLine("DNBNO,SEK,100,2020-03-04 15:00,97.5")
                .AppendLine("SE,USD,1,2020-03-04,9.5123")
                .AppendLine("SE,EUR,1,2020-03-04,10.6531");
            // The ECB job asks for a window of the last days, so its rates are dated back from today:
            // each day's USD rate is 1.1 plus a thousandth a day back.
            foreach (int day in Enumerable.Range(0, 8))
                rates.AppendLine("ECB,USD,1," + DateTime.Today.AddDays(-day).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "," + (1.1m + day / 1000m).ToString(CultureInfo.InvariantCulture));
            // The file goes into the fixture's DataFolder; the test data has to be there before
            // any service call in the test.
            File.WriteAllText(Path.Combine(servers.Server.DataFolder, "rates.csv"), rates.ToString());
        }

        /// <summary>
        /// Gives "Unit code = Value at ExchangeRateDate", for example "1 USD = 9.3214 at 03/04/2020
        /// 00:00:00", or null when the code has no CurrencyModel, which the test at 967 relies on.
        /// The dates in the expected strings are 2020-03-04 written month/day/year.
        /// </summary>
        private static string Rate(XmlDocument rates, string code)
        {
            XmlNode model = rates.SelectSingleNode("/CurrencyModelList/CurrencyModels/CurrencyModel[CountryCode='" + code + "']");
            return model == null ? null : model["Unit"].InnerText + " " + code + " = " + model["Value"].InnerText + " at " + model["ExchangeRateDate"].InnerText;
        }

        private static string Header(XmlDocument rates)
        {
            // Joins the root's BaseCurrency and Direction attributes, for example "NOK From" or,
            // for the ECB, "EUR To".
            return rates.DocumentElement.GetAttribute("BaseCurrency") + " " + rates.DocumentElement.GetAttribute("Direction");
        }

        [Fact]
        public async Task NorgesBankGivesTheLastRateOfEachCurrency()
        {
            foreach (XmlDocument rates in new[] { new CurrencyService("NO").GetExchangeRates(), await new CurrencyService("NO").GetExchangeRatesAsync() })
            {
                Assert.Equal("NOK From", Header(rates));
                // The CSV has two NO USD rows, 9.2000 on 2020-03-03 and 9.3214 on 2020-03-04; the
                // test expects only the later one.
                Assert.Equal("1 USD = 9.3214 at 03/04/2020 00:00:00", Rate(rates, "USD"));
                Assert.Equal("100 SEK = 97.12 at 03/04/2020 00:00:00", Rate(rates, "SEK"));
            }
        }

        [Fact]
        public async Task NationalbankenGivesTheRatesPerHundred()
        {
            foreach (XmlDocument rates in new[] { new CurrencyService("DK").GetExchangeRates(), await new CurrencyService("DK").GetExchangeRatesAsync() })
            {
                Assert.Equal("DKK From", Header(rates));
                Assert.Equal("100 EUR = 746.61 at 03/04/2020 00:00:00", Rate(rates, "EUR"));
                // The CSV gives DK USD per 1 unit as 6.6512; the test expects it per 100 units,
                // 6.6512 × 100 = 665.12, while EUR, already per 100, stays 746.61.
                Assert.Equal("100 USD = 665.12 at 03/04/2020 00:00:00", Rate(rates, "USD"));
            }
        }

        [Fact]
        public async Task EcbGivesTheFirstRateOfTheLastDaysWindow()
        {
            foreach (XmlDocument rates in new[] { new CurrencyService("ECB").GetExchangeRates(), await new CurrencyService("ECB").GetExchangeRatesAsync() })
            {
                Assert.Equal("EUR To", Header(rates));
                XmlNode usd = rates.SelectSingleNode("//CurrencyModel[CountryCode='USD']");
                // Counts the whole days between today and the returned date, which is parsed with
                // the invariant culture.
                int daysBack = (DateTime.Today - DateTime.Parse(usd["ExchangeRateDate"].InnerText, CultureInfo.InvariantCulture)).Days;
                Assert.InRange(daysBack, 0, 3);
                // The value must match that day's row from the constructor, for example 2 days
                // back gives 1.1 + 2/1000 = 1.102.
                Assert.Equal(1.1m + daysBack / 1000m, decimal.Parse(usd["Value"].InnerText, CultureInfo.InvariantCulture));
            }
        }

        [Fact]
        public async Task DnbGivesTheCsvListsRates()
        {
            // In the ERP's culture (an async test's culture ends with it), the date stays invariant like the other sources'.
            CultureInfo.CurrentCulture = new CultureInfo("nb-NO");
            foreach (XmlDocument rates in new[] { new CurrencyService("DNBNO").GetExchangeRates(), await new CurrencyService("DNBNO").GetExchangeRatesAsync() })
            {
                Assert.Equal("NOK From", Header(rates));
                // Unlike the other sources, the DNBNO rows carry a 15:00 time, and the expected
                // date keeps it.
                Assert.Equal("1 USD = 9.35 at 03/04/2020 15:00:00", Rate(rates, "USD"));
                Assert.Equal("100 SEK = 97.5 at 03/04/2020 15:00:00", Rate(rates, "SEK"));
            }
        }

        [Fact]
        public async Task RiksbankGivesTheLatestRatesOfTheExchangeRateGroup()
        {
            foreach (XmlDocument rates in new[] { new CurrencyService("SE").GetExchangeRates(), await new CurrencyService("SE").GetExchangeRatesAsync() })
            {
                Assert.Equal("SEK From", Header(rates));
                Assert.Equal("1 USD = 9.5123 at 03/04/2020 00:00:00", Rate(rates, "USD"));
                Assert.Equal("1 EUR = 10.6531 at 03/04/2020 00:00:00", Rate(rates, "EUR"));
            }
        }

        [Fact]
        public async Task AnUnknownCodeIsRefused()
        {
            // xUnit's Assert.Throws matches the exact type, so the job must throw a plain
            // Exception. Lower-case "no" is refused like an unknown code, and a null code is
            // refused through the async path as well.
            Assert.Equal("Unknown country code supplied", Assert.Throws<Exception>(() => new CurrencyService("no").GetExchangeRates()).Message);
            Assert.Equal("Unknown country code supplied", (await Assert.ThrowsAsync<Exception>(() => new CurrencyService(null).GetExchangeRatesAsync())).Message);
        }

        [Fact]
        public async Task RiksbankNamesTheSeriesOfAGroup()
        {
            using (SECurrencyService service = new SECurrencyService())
            {
                // Group 130 names the two SE series in CSV order. The synchronous result has
                // GroupSeries elements, while the asynchronous one is shaped as the service
                // response, with seriesid directly under return.
                Assert.Equal(new[] { "SEKUSDPMI USD", "SEKEURPMI EUR" }, service.GetInterestAndExchangeNames(130).SelectNodes("//GroupSeries").Cast<XmlNode>().Select(s => s["seriesid"].InnerText + " " + s["shortdescription"].InnerText));
                Assert.Equal(new[] { "SEKUSDPMI", "SEKEURPMI" }, (await service.GetInterestAndExchangeNamesAsync(130)).SelectNodes("/getInterestAndExchangeNamesResponse/return/seriesid").Cast<XmlNode>().Select(s => s.InnerText));
                // Group 1 has no series, which gives an empty node list rather than an error.
                Assert.Empty(service.GetInterestAndExchangeNames(1).SelectNodes("//GroupSeries"));
            }
        }

        [Fact]
        public async Task RiksbankNamesItsGroups()
        {
            using (SECurrencyService service = new SECurrencyService())
            {
                // The two variants give different roots, ArrayOfGroup and
                // getInterestAndExchangeGroupNamesResponse, so each query names its own path.
                Assert.Equal("130", service.GetInterestAndExchangeGroupNames().SelectSingleNode("/ArrayOfGroup/Group/groupid").InnerText);
                Assert.Equal("130", (await service.GetInterestAndExchangeGroupNamesAsync()).SelectSingleNode("/getInterestAndExchangeGroupNamesResponse/return/groupid").InnerText);
            }
        }

        [Fact]
        public async Task RiksbankNamesTheCrossRateSeries()
        {
            using (SECurrencyService service = new SECurrencyService())
            {
                // The series SEKUSDPMI is expected to be named "1 USD", the same unit and code
                // text as in the rate lines.
                Assert.Equal("1 USD", service.GetAllCrossNames().SelectSingleNode("/ArrayOfSeries/Series[seriesid='SEKUSDPMI']/seriesname").InnerText);
                Assert.Equal("1 EUR", (await service.GetAllCrossNamesAsync()).SelectSingleNode("/getAllCrossNamesResponse/return[seriesid='SEKEURPMI']/seriesname").InnerText);
            }
        }

        [Fact]
        public async Task RiksbankGivesTheLatestRatesOfTheSeriesAskedFor()
        {
            using (SECurrencyService service = new SECurrencyService())
            {
                service.GetExchangeRates();
                XmlDocument rates = service.GetLatestInterestAndExhangeRates(new[] { "SEKEURPMI" });
                // Only the series asked for comes back, so EUR is found and USD, not requested
                // here, gives null from Rate.
                Assert.Equal("1 EUR = 10.6531 at 03/04/2020 00:00:00", Rate(rates, "EUR"));
                Assert.Null(Rate(rates, "USD"));
                Assert.Equal("1 USD = 9.5123 at 03/04/2020 00:00:00", Rate(await service.GetLatestInterestAndExhangeRatesAsync(new[] { "SEKUSDPMI" }), "USD"));
            }
        }
    }
}
