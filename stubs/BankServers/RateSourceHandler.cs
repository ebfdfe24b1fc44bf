// Part of the BankServers stand-in (the bank and rate servers, which can't be had here): the base of the
// currency-rate servers' handlers, which serve the rates of the data folder's rates.csv.
namespace BankServers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// One rate of the rate sources' data file.
    /// </summary>
    public class Rate
    {
        public string Currency { get; set; }

        /// <summary>
        /// The number of currency units the rate is quoted for (1, 100, ...).
        /// </summary>
        public int Unit { get; set; }

        public DateTime Date { get; set; }

        public decimal Value { get; set; }
    }

    /// <summary>
    /// A currency-rate source: it serves the rates the run gives it in rates.csv of the data folder,
    /// one rate a line, "source,currency,unit,date,rate", e.g. "NO,USD,1,2020-03-04,9.3214". The source
    /// is the code the rate jobs take (NO, DK, ECB, DNBNO, SE); the date is yyyy-MM-dd, with " HH:mm"
    /// where the source publishes a time. Lines starting with '#' and empty lines are skipped. The file
    /// is read on each request.
    /// </summary>
    public abstract class RateSourceHandler : HostHandler
    {
        public const string RateFileName = "rates.csv";

        /// <summary>
        /// This source's rates, oldest first.
        /// </summary>
        protected List<Rate> Rates(string source)
        {
            string path = Path.Combine(Server.DataFolder, RateFileName);
            if (!File.Exists(path))
                return new List<Rate>();
            return File.ReadAllLines(path)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split(',').Select(field => field.Trim()).ToArray())
                .Where(fields => fields[0] == source)
                .Select(fields => new Rate
                {
                    Currency = fields[1],
                    Unit = int.Parse(fields[2], CultureInfo.InvariantCulture),
                    Date = DateTime.Parse(fields[3], CultureInfo.InvariantCulture),
                    Value = decimal.Parse(fields[4], CultureInfo.InvariantCulture),
                })
                .OrderBy(rate => rate.Date)
                .ToList();
        }

        /// <summary>
        /// The rates of the last day that has any.
        /// </summary>
        protected static List<Rate> Latest(List<Rate> rates)
        {
            return rates.Where(rate => rate.Date.Date == rates.Max(r => r.Date).Date).ToList();
        }

        /// <summary>
        /// The power of ten of a unit, as SDMX's UNIT_MULT gives it: 1 is "0", 100 is "2".
        /// </summary>
        protected static string UnitMultiplier(int unit)
        {
            return ((int)Math.Round(Math.Log10(unit))).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whether one dimension of an SDMX key ("USD+SEK"; empty means any) takes the value.
        /// </summary>
        protected static bool KeyMatches(string[] key, int dimension, string value)
        {
            return key.Length <= dimension || key[dimension].Length == 0 || key[dimension].Split('+').Contains(value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The path without its query.
        /// </summary>
        protected static string PathOf(Request request)
        {
            return request.Path.Split('?')[0];
        }

        /// <summary>
        /// A query parameter of the request, or null.
        /// </summary>
        protected static string Query(Request request, string name)
        {
            string[] parts = request.Path.Split(new[] { '?' }, 2);
            return parts.Length < 2 ? null : parts[1].Split('&')
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .Where(pair => Uri.UnescapeDataString(pair[0]) == name)
                .Select(pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "")
                .FirstOrDefault();
        }

        protected static void NotFound(Response response, string text)
        {
            response.Status = 404;
            response.ContentType = "text/plain";
            response.Text(text + "\n");
        }

        protected static void Xml(Response response, XElement root, string contentType)
        {
            response.ContentType = contentType;
            response.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + root.ToString(SaveOptions.DisableFormatting));
        }
    }
}
