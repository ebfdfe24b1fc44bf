// Stand-in for Norges Bank's SDMX rate service data.norges-bank.no (part of stubs/BankServers).
namespace BankServers
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// data.norges-bank.no: the SDMX REST service of exchange rates against NOK (dataflow EXR, key
    /// FREQ.BASE_CUR.QUOTE_CUR.TENOR, lastNObservations honoured), answered as SDMX-ML 2.1
    /// structure-specific data from the data file's NO rates.
    /// </summary>
    public class NorgesBankHandler : RateSourceHandler
    {
        private static readonly XNamespace Message = "http://www.sdmx.org/resources/sdmxml/schemas/v2_1/message";
        private static readonly XNamespace StructureSpecific = "http://www.sdmx.org/resources/sdmxml/schemas/v2_1/data/structurespecific";

        public override void Handle(Request request, Response response)
        {
            const string prefix = "/api/data/EXR/";
            if (request.Method != "GET" || !PathOf(request).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                NotFound(response, "No such resource");
                return;
            }
            string[] key = PathOf(request).Substring(prefix.Length).Split('.');
            // Of the query only lastNObservations is read here; startPeriod, endPeriod and format,
            // which the real service honours, are ignored, so each answer is SDMX-ML over all
            // stored dates.
            string last = Query(request, "lastNObservations");
            // FREQ, QUOTE_CUR and TENOR are fixed at B, NOK and SP, so a key asking for another
            // frequency, such as M, finds no series and gets a 404.
            var series = Rates("NO")
                .Where(rate => KeyMatches(key, 0, "B") && KeyMatches(key, 1, rate.Currency) && KeyMatches(key, 2, "NOK") && KeyMatches(key, 3, "SP"))
                .GroupBy(rate => rate.Currency)
                .Select(rates => new XElement("Series",
                    new XAttribute("FREQ", "B"),
                    new XAttribute("BASE_CUR", rates.Key),
                    new XAttribute("QUOTE_CUR", "NOK"),
                    new XAttribute("TENOR", "SP"),
                    new XAttribute("UNIT_MULT", UnitMultiplier(rates.Last().Unit)),
                    rates.Skip(last == null ? 0 : Math.Max(0, rates.Count() - int.Parse(last, CultureInfo.InvariantCulture)))
                        .Select(rate => new XElement("Obs",
                            new XAttribute("TIME_PERIOD", rate.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                            new XAttribute("OBS_VALUE", rate.Value.ToString(CultureInfo.InvariantCulture))))))
                .ToList();
            if (series.Count == 0)
            {
                NotFound(response, "No Results Found");
                return;
            }
            Xml(response, new XElement(Message + "StructureSpecificData",
                new XAttribute(XNamespace.Xmlns + "message", Message),
                new XAttribute(XNamespace.Xmlns + "ss", StructureSpecific),
                new XElement(Message + "Header",
                    new XElement(Message + "ID", Guid.NewGuid().ToString("N")),
                    new XElement(Message + "Test", "false"),
                    new XElement(Message + "Prepared", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture))),
                new XElement(Message + "DataSet",
                    new XAttribute(StructureSpecific + "structureRef", "NB_EXR_1_0"),
                    series)),
                "application/vnd.sdmx.structurespecificdata+xml;version=2.1");
        }
    }
}
