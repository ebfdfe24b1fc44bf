// Stand-in for the Riksbank's SWEA web service swea.riksbank.se (part of stubs/BankServers).
namespace BankServers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// swea.riksbank.se: the SWEA web service over SOAP 1.2 (document/literal), the operations the SE jobs
    /// call, from the data file's SE rates against SEK. Each currency is a series "SEK&lt;code&gt;PMI" of
    /// group 130 (currencies against SEK): getInterestAndExchangeGroupNames, getInterestAndExchangeNames
    /// (a group's series), getAllCrossNames (the series usable for cross rates) and
    /// getLatestInterestAndExchangeRates (the last rate of each series asked for). Anything else, or an
    /// unknown series, is answered with a SOAP fault.
    /// </summary>
    public class RiksbankHandler : RateSourceHandler
    {
        private const string ExchangeRateGroup = "130";
        private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Swea = "http://swea.riksbank.se/xsd";

        public override void Handle(Request request, Response response)
        {
            if (request.Method != "POST" || !PathOf(request).Equals("/sweaWS/services/SweaWebServiceHttpSoap12Endpoint", StringComparison.OrdinalIgnoreCase))
            {
                NotFound(response, "No such resource");
                return;
            }
            XElement operation = XDocument.Parse(request.BodyText).Root.Element(Soap + "Body").Elements().First();
            bool swedish = (string)operation.Element("languageid") == "sv";
            Dictionary<string, List<Rate>> series = Rates("SE").GroupBy(rate => "SEK" + rate.Currency + "PMI").ToDictionary(rates => rates.Key, rates => rates.ToList());
            IEnumerable<XElement> result;
            switch (operation.Name.LocalName)
            {
                case "getInterestAndExchangeGroupNames":
                    result = new[]
                    {
                        new XElement("return",
                            new XElement("groupdescription", swedish ? "Valutakurser mot svenska kronor" : "Exchange rates against Swedish kronor"),
                            new XElement("groupid", ExchangeRateGroup),
                            new XElement("groupname", swedish ? "Valutor mot svenska kronor" : "Currencies against Swedish kronor")),
                    };
                    break;
                case "getInterestAndExchangeNames":
                    result = series.Where(s => (string)operation.Element("groupid") == ExchangeRateGroup)
                        .Select(s => new XElement("return",
                            new XElement("seriesid", s.Key),
                            new XElement("shortdescription", s.Value[0].Currency)));
                    break;
                case "getAllCrossNames":
                    result = series.Select(s => new XElement("return",
                        new XElement("datefrom", Date(s.Value.First())),
                        new XElement("dateto", Date(s.Value.Last())),
                        new XElement("seriesdescription", s.Value[0].Currency),
                        new XElement("seriesid", s.Key),
                        new XElement("seriesname", s.Value.Last().Unit + " " + s.Value[0].Currency)));
                    break;
                case "getLatestInterestAndExchangeRates":
                    string unknown = operation.Elements("seriesid").Select(id => id.Value.Trim()).FirstOrDefault(id => !series.ContainsKey(id));
                    if (unknown != null)
                    {
                        Fault(response, "Receiver", "Unknown series: " + unknown);
                        return;
                    }
                    result = new[]
                    {
                        new XElement("return",
                            new XElement("groups", operation.Elements("seriesid").Select(id => series[id.Value.Trim()].Last()).Select(rate => new XElement("series",
                                new XElement("seriesid", "SEK" + rate.Currency + "PMI"),
                                new XElement("unit", rate.Unit),
                                new XElement("resultrows",
                                    new XElement("date", Date(rate)),
                                    new XElement("value", rate.Value.ToString(CultureInfo.InvariantCulture))))))),
                    };
                    break;
                // Operations the real SWEA service offers besides these four, such as
                // getCrossRates or getInterestAndExchangeRates for a date range, get a Sender
                // fault in this stub.
                default:
                    Fault(response, "Sender", "No operation " + operation.Name.LocalName);
                    return;
            }
            Envelope(response, operation.Name.LocalName + "Response", new XElement(Swea + (operation.Name.LocalName + "Response"), new XAttribute(XNamespace.Xmlns + "ns", Swea), result));
        }

        private static string Date(Rate rate)
        {
            return rate.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static void Fault(Response response, string code, string reason)
        {
            response.Status = 500;
            Envelope(response, "Fault", new XElement(Soap + "Fault",
                new XElement(Soap + "Code", new XElement(Soap + "Value", "soapenv:" + code)),
                new XElement(Soap + "Reason", new XElement(Soap + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), reason))));
        }

        private static void Envelope(Response response, string action, XElement body)
        {
            Xml(response, new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soapenv", Soap), new XElement(Soap + "Body", body)),
                "application/soap+xml; charset=utf-8; action=\"urn:" + action + "\"");
        }
    }
}
