// Stand-in for Nationalbanken's rate service at www.nationalbanken.dk (part of stubs/BankServers).
namespace BankServers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// www.nationalbanken.dk (plain http): the data service's CurrencyRatesXML, the last day's rates
    /// against DKK in its exchangerates XML, from the data file's DK rates, quoted as the bank does for
    /// 100 units.
    /// </summary>
    public class NationalbankenHandler : RateSourceHandler
    {
        public override void Handle(Request request, Response response)
        {
            if (request.Method != "GET" || !PathOf(request).Equals("/_vti_bin/DN/DataService.svc/CurrencyRatesXML", StringComparison.OrdinalIgnoreCase))
            {
                NotFound(response, "No such resource");
                return;
            }
            List<Rate> rates = Latest(Rates("DK"));
            if (rates.Count == 0)
            {
                NotFound(response, "No rates");
                return;
            }
            Xml(response, new XElement("exchangerates",
                new XAttribute("refcur", "DKK"),
                new XElement("dailyrates",
                    new XAttribute("id", rates[0].Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                    rates.Select(rate => new XElement("currency",
                        new XAttribute("code", rate.Currency),
                        new XAttribute("desc", rate.Currency),
                        new XAttribute("rate", (rate.Value * 100 / rate.Unit).ToString("0.####", CultureInfo.InvariantCulture)))))),
                "text/xml; charset=utf-8");
        }
    }
}
