// Stand-in for the ECB's SDMX rate service sdw-wsrest.ecb.europa.eu (part of stubs/BankServers).
namespace BankServers
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// sdw-wsrest.ecb.europa.eu: the SDMX REST service of euro reference rates (dataflow EXR, key
    /// FREQ.CURRENCY.CURRENCY_DENOM.EXR_TYPE.EXR_SUFFIX), answered as SDMX-ML 2.1 generic data with the
    /// data file's ECB rates inside the startPeriod..endPeriod window; 404 when the window holds none.
    /// </summary>
    public class EcbHandler : RateSourceHandler
    {
        /// <summary>
        /// Only the generic SDMX-ML data format is ever answered; the ECB's own service also gives
        /// SDMX-JSON or CSV when the Accept header or the format parameter asks for it, and this
        /// stub ignores both.
        /// </summary>
        private static readonly XNamespace Message = "http://www.sdmx.org/resources/sdmxml/schemas/v2_1/message";
        private static readonly XNamespace Generic = "http://www.sdmx.org/resources/sdmxml/schemas/v2_1/data/generic";

        public override void Handle(Request request, Response response)
        {
            const string prefix = "/service/data/EXR/";
            if (request.Method != "GET" || !PathOf(request).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                NotFound(response, "No such resource");
                return;
            }
            string[] key = PathOf(request).Substring(prefix.Length).Split('.');
            DateTime from = Query(request, "startPeriod") == null ? DateTime.MinValue : DateTime.Parse(Query(request, "startPeriod"), CultureInfo.InvariantCulture);
            DateTime to = Query(request, "endPeriod") == null ? DateTime.MaxValue : DateTime.Parse(Query(request, "endPeriod"), CultureInfo.InvariantCulture);
            var series = Rates("ECB")
                .Where(rate => rate.Date.Date >= from && rate.Date.Date <= to)
                .Where(rate => KeyMatches(key, 0, "D") && KeyMatches(key, 1, rate.Currency) && KeyMatches(key, 2, "EUR") && KeyMatches(key, 3, "SP00") && KeyMatches(key, 4, "A"))
                .GroupBy(rate => rate.Currency)
                .Select(rates => new XElement(Generic + "Series",
                    new XElement(Generic + "SeriesKey",
                        Value("FREQ", "D"),
                        Value("CURRENCY", rates.Key),
                        Value("CURRENCY_DENOM", "EUR"),
                        Value("EXR_TYPE", "SP00"),
                        Value("EXR_SUFFIX", "A")),
                    new XElement(Generic + "Attributes",
                        Value("UNIT", rates.Key),
                        Value("UNIT_MULT", UnitMultiplier(rates.Last().Unit))),
                    rates.Select(rate => new XElement(Generic + "Obs",
                        new XElement(Generic + "ObsDimension", new XAttribute("value", rate.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))),
                        new XElement(Generic + "ObsValue", new XAttribute("value", rate.Value.ToString(CultureInfo.InvariantCulture)))))))
                .ToList();
            if (series.Count == 0)
            {
                NotFound(response, "No results found.");
                return;
            }
            Xml(response, new XElement(Message + "GenericData",
                new XAttribute(XNamespace.Xmlns + "message", Message),
                new XAttribute(XNamespace.Xmlns + "generic", Generic),
                new XElement(Message + "Header",
                    new XElement(Message + "ID", Guid.NewGuid().ToString("N")),
                    new XElement(Message + "Test", "false"),
                    new XElement(Message + "Prepared", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture))),
                new XElement(Message + "DataSet",
                    new XAttribute("structureRef", "ECB_EXR1"),
                    series)),
                "application/vnd.sdmx.genericdata+xml;version=2.1");
        }

        private static XElement Value(string id, string value)
        {
            return new XElement(Generic + "Value", new XAttribute("id", id), new XAttribute("value", value));
        }
    }
}
