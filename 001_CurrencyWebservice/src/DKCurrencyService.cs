/*
 * Downloads the Danish central bank's XML rate feed, turns it into a CurrencyModelList and returns
 * that list serialised into a new XmlDocument. The async and blocking methods follow the same
 * steps. Base currency comes from the feed's refcur attribute and the direction is From. Every
 * rate gets Unit 100 and one shared date, and rates of zero are dropped. One HttpClient is created
 * per instance and released by Dispose, so an instance can't fetch after it has been disposed.
 */
using CurrencyWebservice.Common;
using CurrencyWebservice.Models;
using CurrencyWebservice.Models.Enum;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;

namespace CurrencyWebservice
{
    public class DKCurrencyService : IDisposable, ICurrencyService
    {
        /// <summary>
        /// Created in the constructor and shared by both fetch methods until Dispose releases it.
        /// </summary>
        private HttpClient client;
        private const string url = "http://www.nationalbanken.dk/_vti_bin/DN/DataService.svc/CurrencyRatesXML?lang=en";

        public DKCurrencyService()
        {
            client = new HttpClient();
        }

        public async Task<XmlDocument> GetExchangeRatesAsync()
        {
            try
            {
                XmlDocument response = new XmlDocument();
                XmlDocument result = new XmlDocument();
                CurrencyModelList resultList = new CurrencyModelList();
                
                response.LoadXml(await client.GetStringAsync(url));
                
                // If the exchangerates element or its refcur attribute is missing, this line
                // throws a NullReferenceException, which the catch rethrows.
                resultList.BaseCurrency = response.SelectSingleNode("//exchangerates").Attributes["refcur"].Value;
                resultList.Direction = DirectionEnum.From.ToString();

                // The date is read once from the dailyrates id attribute. It is parsed with
                // invariant culture and written back in the invariant "MM/dd/yyyy HH:mm:ss" form,
                // and every model below shares it.
                string exchangeRateDate = Convert.ToDateTime(response.SelectSingleNode("//dailyrates").Attributes["id"].Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                foreach (XmlNode currency in response.SelectNodes("//currency"))
                {
                    // Unit is fixed at 100 for every row instead of being read from the feed. The
                    // rate is parsed with invariant culture, so a dot is the decimal separator, as
                    // in "745.30".
                    CurrencyModel model = new CurrencyModel()
                    {
                        CountryCode = currency.Attributes["code"].Value,
                        Unit = 100,
                        ExchangeRateDate = exchangeRateDate,
                        Value = Convert.ToDecimal(currency.Attributes["rate"].Value, CultureInfo.InvariantCulture)
                    };
                    // Rows whose rate parses to zero are left out of the list.
                    if (model.Value != 0)
                    {
                        resultList.CurrencyModels.Add(model);
                    }
                }
                // Serializer turns the list into an XML string, which is parsed into a new
                // document, so callers get the normalised model rather than the raw feed.
                result.LoadXml(Serializer.Serialize(resultList));
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public XmlDocument GetExchangeRates()
        {
            try
            {
                XmlDocument response = new XmlDocument();
                XmlDocument result = new XmlDocument();
                CurrencyModelList resultList = new CurrencyModelList();

                // Blocks on .Result, so an HTTP failure reaches the caller wrapped in an
                // AggregateException instead of as HttpRequestException.
                response.LoadXml(client.GetStringAsync(url).Result);

                resultList.BaseCurrency = response.SelectSingleNode("//exchangerates").Attributes["refcur"].Value;
                resultList.Direction = DirectionEnum.From.ToString();

                string exchangeRateDate = Convert.ToDateTime(response.SelectSingleNode("//dailyrates").Attributes["id"].Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                foreach (XmlNode currency in response.SelectNodes("//currency"))
                {
                    CurrencyModel model = new CurrencyModel()
                    {
                        CountryCode = currency.Attributes["code"].Value,
                        Unit = 100,
                        ExchangeRateDate = exchangeRateDate,
                        Value = Convert.ToDecimal(currency.Attributes["rate"].Value, CultureInfo.InvariantCulture)
                    };
                    if (model.Value != 0)
                    {
                        resultList.CurrencyModels.Add(model);
                    }
                }
                result.LoadXml(Serializer.Serialize(resultList));
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Releases the managed HttpClient only when disposing is true, which is the case when it
        /// is called from Dispose().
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
