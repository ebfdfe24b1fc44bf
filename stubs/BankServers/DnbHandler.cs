// Stand-in for DNB's rate list at www.dnb.no (part of stubs/BankServers), from the data file's rates.
namespace BankServers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// www.dnb.no: the bank's rate list kursliste_EN.csv, the last day's rates against NOK from the data
    /// file's DNBNO rates: a line with the list's time ("dd.MM.yyyy HH:mm"), a header line, then one line
    /// a currency: name, unit, code, buy, sell, middle rate.
    /// </summary>
    public class DnbHandler : RateSourceHandler
    {
        public override void Handle(Request request, Response response)
        {
            if (request.Method != "GET" || !PathOf(request).Equals("/portalfront/datafiles/miscellaneous/csv/kursliste_EN.csv", StringComparison.OrdinalIgnoreCase))
            {
                NotFound(response, "No such resource");
                return;
            }
            List<Rate> rates = Latest(Rates("DNBNO"));
            if (rates.Count == 0)
            {
                NotFound(response, "No rates");
                return;
            }
            StringBuilder csv = new StringBuilder();
            csv.Append(rates[0].Date.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture)).Append(",,,,,\r\n");
            csv.Append("Country,Unit,Currency,Buy,Sell,Middle rate\r\n");
            foreach (Rate rate in rates)
                csv.Append(rate.Currency).Append(',').Append(rate.Unit).Append(',').Append(rate.Currency).Append(",,,").Append(rate.Value.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            response.ContentType = "text/csv; charset=utf-8";
            response.Text(csv.ToString());
        }
    }
}
