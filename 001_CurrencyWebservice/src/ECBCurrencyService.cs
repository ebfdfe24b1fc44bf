/*
 * Queries the ECB statistical REST service for euro reference rates over a date window, parses the
 * SDMX generic XML reply into a CurrencyModelList and returns it serialised as an XmlDocument. The
 * direction is To, while the other providers here use From. CreateDateStrings chooses the window's
 * start and end from the local clock and weekday. ProcessResult then walks each Series element: it
 * takes the base currency from the first series that has a key, the code and unit multiplier from
 * the series attributes, and the value and date from its first observation. One HttpClient is held
 * per instance and released by Dispose.
 */
using CurrencyWebservice.Common;
using CurrencyWebservice.Models;
using CurrencyWebservice.Models.Enum;
using SECurrencyWebservice.Common;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;

namespace CurrencyWebservice
{
    public class ECBCurrencyService : ICurrencyService, IDisposable
    {
        /// <summary>
        /// Created in the constructor and used by both fetch methods until Dispose releases it.
        /// </summary>
        private HttpClient client;

        public ECBCurrencyService()
        {
            client = new HttpClient();
        }

        public XmlDocument GetExchangeRates()
        {
            try
            {
                string fromDateString = string.Empty;
                string toDateString = string.Empty;
                // Every branch of CreateDateStrings assigns both strings, so the string.Empty
                // starting values never reach the URL.
                CreateDateStrings(ref fromDateString, ref toDateString);

                // The empty second position in the SDMX series key acts as a wildcard, so every
                // series that matches the other positions is requested for the window.
                string url = "https://sdw-wsrest.ecb.europa.eu/service/data/EXR/D..EUR.SP00.A?startPeriod=" + fromDateString + "&endPeriod=" + toDateString;
                XmlDocument response = new XmlDocument();
                XmlDocument result = new XmlDocument();
                CurrencyModelList resultList = new CurrencyModelList();
                resultList.Direction = DirectionEnum.To.ToString();
                response.LoadXml(client.GetStringAsync(url).Result);
                // ProcessResult fills both BaseCurrency and CurrencyModels, because nothing sets
                // them before this point.
                ProcessResult(response, ref resultList);
                result.LoadXml(Serializer.Serialize(resultList));
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<XmlDocument> GetExchangeRatesAsync()
        {
            try
            {
                string fromDateString = string.Empty;
                string toDateString = string.Empty;
                CreateDateStrings(ref fromDateString, ref toDateString);

                string url = "https://sdw-wsrest.ecb.europa.eu/service/data/EXR/D..EUR.SP00.A?startPeriod=" + fromDateString + "&endPeriod=" + toDateString;
                XmlDocument response = new XmlDocument();
                XmlDocument result = new XmlDocument();
                CurrencyModelList resultList = new CurrencyModelList();
                resultList.Direction = DirectionEnum.To.ToString();
                // The async path awaits the download, while GetExchangeRates blocks on .Result,
                // where failures arrive wrapped in an AggregateException.
                response.LoadXml(await client.GetStringAsync(url));
                ProcessResult(response, ref resultList);
                result.LoadXml(Serializer.Serialize(resultList));
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes a one-day window as yyyy-MM-dd strings, with the start in replaceOne and the end
        /// in replaceTwo, based on DateTime.Now, which is local time.
        /// </summary>
        private void CreateDateStrings(ref string replaceOne, ref string replaceTwo)
        {
            // On a weekday at 16:00 or later, the window runs from today to tomorrow, so Wednesday
            // 17:00 gives Wednesday to Thursday. Monday at 16:xx also lands here, because this
            // test runs before the Monday check.
            if (DateTime.Now.Hour >= 16 && !(DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday))
            {
                // The year, the zero-padded month from "MM" and the zero-padded day from "dd" are
                // joined with hyphens.
                replaceOne = DateTime.Now.Year.ToString() + "-" + DateTime.Now.ToString("MM") + "-" + DateTime.Now.ToString("dd");
                replaceTwo = DateTime.Now.AddDays(1).Year.ToString() + "-" + DateTime.Now.AddDays(1).ToString("MM") + "-" + DateTime.Now.AddDays(1).ToString("dd");
            }
            else if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday || (DateTime.Now.Hour <= 16 && DateTime.Now.DayOfWeek == DayOfWeek.Monday))
            {
                // Reached on Saturday, on Sunday, or on Monday before 16:00. The window runs from
                // the date that Formatters.GetDayOfWeek returns for Friday to the day after it.
                DateTime fridayDate = Formatters.GetDayOfWeek(DateTime.Now, DayOfWeek.Friday, -1);
                replaceOne = fridayDate.Year.ToString() + "-" + fridayDate.ToString("MM") + "-" + fridayDate.ToString("dd");
                replaceTwo = fridayDate.AddDays(1).Year.ToString() + "-" + fridayDate.AddDays(1).ToString("MM") + "-" + fridayDate.AddDays(1).ToString("dd");
            }
            else
            {
                // The remaining case is Tuesday to Friday before 16:00, where the window runs from
                // yesterday to today, so Tuesday 10:00 gives Monday to Tuesday.
                replaceOne = DateTime.Now.AddDays(-1).Year.ToString() + "-" + DateTime.Now.AddDays(-1).ToString("MM") + "-" + DateTime.Now.AddDays(-1).ToString("dd");
                replaceTwo = DateTime.Now.Year.ToString() + "-" + DateTime.Now.ToString("MM") + "-" + DateTime.Now.ToString("dd");
            }
        }

        private void ProcessResult(XmlDocument toProcess, ref CurrencyModelList resultList)
        {
            try
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(toProcess.NameTable);
                // Binds the SDMX generic data namespace to the prefix "generic". XPath without
                // that prefix would match none of the reply's namespaced elements.
                nsmgr.AddNamespace("generic", "http://www.sdmx.org/resources/sdmxml/schemas/v2_1/data/generic");

                foreach (XmlNode node in toProcess.SelectNodes("//generic:Series", nsmgr))
                {
                    CurrencyModel model = new CurrencyModel();
                    
                    // Only the first series that has a SeriesKey sets BaseCurrency, and later
                    // series never change it.
                    if (string.IsNullOrEmpty(resultList.BaseCurrency))
                    {
                        XmlNode keyNode = node.SelectSingleNode("generic:SeriesKey", nsmgr);
                        if(keyNode != null)
                        {
                            // Scans the key's child elements for the one whose id is
                            // CURRENCY_DENOM. If none matches, FirstOrDefault returns null, the
                            // Attributes access throws NullReferenceException, and the catch
                            // rethrows it.
                            resultList.BaseCurrency = keyNode.Cast<XmlNode>().Where(x => x.Attributes["id"].Value.Equals("CURRENCY_DENOM")).FirstOrDefault().Attributes["value"].Value;
                        }
                    }

                    XmlNode attributeNode = node.SelectSingleNode("generic:Attributes", nsmgr);
                    if (attributeNode != null)
                    {
                        XmlNodeList valueList = attributeNode.SelectNodes("generic:Value", nsmgr);
                        // The UNIT value becomes the code, and Formatters.GetExchangeMultiplier
                        // turns the UNIT_MULT value into the unit. A missing entry throws as
                        // above, and a series without an Attributes node leaves the model's code
                        // and unit unset.
                        model.CountryCode = valueList.Cast<XmlNode>().Where(x => x.Attributes["id"].Value.Equals("UNIT")).FirstOrDefault().Attributes["value"].Value;
                        model.Unit = Formatters.GetExchangeMultiplier(valueList.Cast<XmlNode>().Where(x => x.Attributes["id"].Value.Equals("UNIT_MULT")).FirstOrDefault().Attributes["value"].Value);
                    }

                    // Only the first Obs of each series is read, even when the window holds two
                    // days of observations.
                    XmlNode currencyNode = node.SelectSingleNode("generic:Obs", nsmgr);
                    if (currencyNode != null)
                    {
                        XmlNode valueNode = currencyNode.SelectSingleNode("generic:ObsValue", nsmgr);
                        if (valueNode != null)
                        {
                            model.Value = Convert.ToDecimal(valueNode.Attributes["value"].Value, CultureInfo.InvariantCulture);
                        }

                        XmlNode dateNode = currencyNode.SelectSingleNode("generic:ObsDimension", nsmgr);
                        if (dateNode != null)
                        {
                            model.ExchangeRateDate = Convert.ToDateTime(dateNode.Attributes["value"].Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                        }

                        // A series without an Obs element adds nothing, and zero values are
                        // dropped as with the other providers.
                        if (model.Value != 0)
                        {
                            resultList.CurrencyModels.Add(model);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Releases the HttpClient only when disposing is true, which is the case when it is called
        /// from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                client.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
