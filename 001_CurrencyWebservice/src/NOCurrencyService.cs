/*
 * Fetches the most recent observation of each NOK exchange-rate series from the Norges Bank data
 * API as XML. It maps each Series element to a CurrencyModel and returns the collection serialised
 * as an XmlDocument. The direction is From, and the base currency is taken from the first series'
 * QUOTE_CUR. Each model is filled from its series' BASE_CUR and UNIT_MULT and from the TIME_PERIOD
 * and OBS_VALUE of its Obs child, and rates of zero are dropped. One HttpClient is held per
 * instance and released by Dispose, and the blocking variant waits on .Result.
 */
using CurrencyWebservice.Common;
using CurrencyWebservice.Models;
using CurrencyWebservice.Models.Enum;
using SECurrencyWebservice.Common;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;

namespace CurrencyWebservice
{
    public class NOCurrencyService : IDisposable, ICurrencyService
    {
        /// <summary>
        /// Created in the constructor and shared by both fetch methods until Dispose releases it.
        /// </summary>
        private HttpClient client;
        /// <summary>
        /// lastNObservations=1 asks for a single observation per series, which is why each Series
        /// is read through one Obs child below.
        /// </summary>
        private const string url = "https://data.norges-bank.no/api/data/EXR/B..NOK.SP?lastNObservations=1";


        public NOCurrencyService()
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
                resultList.Direction = DirectionEnum.From.ToString();
                
                response.LoadXml(await client.GetStringAsync(url));

                // The XPath //Series has no prefix, so it matches only Series elements in no
                // namespace. If the reply places them in a namespace, the loop runs zero times and
                // an empty list is returned.
                foreach (XmlNode node in response.SelectNodes("//Series"))
                {
                    // Only the first series sets BaseCurrency, and the QUOTE_CUR values of later
                    // series are not compared with it.
                    if (string.IsNullOrEmpty(resultList.BaseCurrency))
                    {
                        resultList.BaseCurrency = node.Attributes["QUOTE_CUR"].Value;
                    }

                    // BASE_CUR becomes the code, and TIME_PERIOD is written in invariant
                    // "MM/dd/yyyy HH:mm:ss" form. A series missing any of these attributes or its
                    // Obs child throws NullReferenceException, which the catch rethrows.
                    CurrencyModel model = new CurrencyModel()
                    {
                        CountryCode = node.Attributes["BASE_CUR"].Value,
                        ExchangeRateDate = Convert.ToDateTime(node.SelectSingleNode("Obs").Attributes["TIME_PERIOD"].Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
                        Unit = Formatters.GetExchangeMultiplier(node.Attributes["UNIT_MULT"].Value),
                        Value = Convert.ToDecimal(node.SelectSingleNode("Obs").Attributes["OBS_VALUE"].Value, CultureInfo.InvariantCulture)
                    };

                    // Rates that parse to zero are left out of the list.
                    if (model.Value != 0)
                    {
                        resultList.CurrencyModels.Add(model);
                    }
                }
                // The list is serialised to an XML string and parsed into a new document, so
                // callers never see the raw API reply.
                result.LoadXml(Serializer.Serialize(resultList));
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Follows the same mapping as the async method but blocks on .Result, so HTTP failures
        /// arrive wrapped in an AggregateException.
        /// </summary>
        public XmlDocument GetExchangeRates()
        {
            try
            {
                XmlDocument response = new XmlDocument();
                XmlDocument result = new XmlDocument();
                CurrencyModelList resultList = new CurrencyModelList();
                resultList.Direction = DirectionEnum.From.ToString();

                response.LoadXml(client.GetStringAsync(url).Result);

                foreach (XmlNode node in response.SelectNodes("//Series"))
                {
                    if (string.IsNullOrEmpty(resultList.BaseCurrency))
                    {
                        resultList.BaseCurrency = node.Attributes["QUOTE_CUR"].Value;
                    }

                    CurrencyModel model = new CurrencyModel()
                    {
                        CountryCode = node.Attributes["BASE_CUR"].Value,
                        ExchangeRateDate = Convert.ToDateTime(node.SelectSingleNode("Obs").Attributes["TIME_PERIOD"].Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
                        Unit = Formatters.GetExchangeMultiplier(node.Attributes["UNIT_MULT"].Value),
                        Value = Convert.ToDecimal(node.SelectSingleNode("Obs").Attributes["OBS_VALUE"].Value, CultureInfo.InvariantCulture)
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
