/*
 * Picks a provider-specific exchange-rate service from a code string and returns that provider's
 * XmlDocument unchanged. The code is set in the constructor and can be replaced later through
 * SetCountryCode. Each call to GetExchangeRates or GetExchangeRatesAsync reads the current code,
 * creates a new provider instance and forwards the call to it. An unknown code raises an
 * exception.
 */
using System;
using System.Threading.Tasks;
using System.Xml;

namespace CurrencyWebservice
{
    public class CurrencyService : ICurrencyService
    {
        /// <summary>
        /// Kept between calls, so a later SetCountryCode changes which provider the next fetch
        /// uses.
        /// </summary>
        private string CountryCode { get; set; }

        public CurrencyService(string countryCode)
        {
            CountryCode = countryCode;
        }

        /// <summary>
        /// Only the stored code changes, and no provider is created until a fetch method runs.
        /// </summary>
        public void SetCountryCode(string countryCode)
        {
            CountryCode = countryCode;
        }

        public XmlDocument GetExchangeRates()
        {
            try
            {
                // Matching is exact and case-sensitive, so "no" or " NO" goes to default. "DNBNO"
                // and "ECB" are provider keys rather than country codes, and a null code also
                // reaches default.
                switch (CountryCode)
                {
                    case "NO":
                        NOCurrencyService currencyServiceNO = new NOCurrencyService();
                        return currencyServiceNO.GetExchangeRates();
                    case "SE":
                        SECurrencyService currencyServiceSE = new SECurrencyService();
                        return currencyServiceSE.GetExchangeRates();
                    case "DK":
                        DKCurrencyService currencyServiceDK = new DKCurrencyService();
                        return currencyServiceDK.GetExchangeRates();
                    case "DNBNO":
                        DNBCurrencyService currencyServiceDNBNO = new DNBCurrencyService();
                        return currencyServiceDNBNO.GetExchangeRates();
                    case "ECB":
                        ECBCurrencyService currencyServiceIE = new ECBCurrencyService();
                        return currencyServiceIE.GetExchangeRates();
                    default:
                        // A plain Exception is thrown here, so callers can't tell this case apart
                        // by exception type.
                        throw new Exception("Unknown country code supplied");
                }
            }
            catch (Exception)
            {
                // The bare throw passes the original exception and its stack trace to the caller
                // unchanged.
                throw;
            }
        }

        /// <summary>
        /// Uses the same mapping as GetExchangeRates but awaits each provider's async fetch instead
        /// of its blocking one.
        /// </summary>
        public async Task<XmlDocument> GetExchangeRatesAsync()
        {
            try
            {
                switch (CountryCode)
                {
                    case "NO":
                        NOCurrencyService currencyServiceNO = new NOCurrencyService();
                        return await currencyServiceNO.GetExchangeRatesAsync();
                    case "SE":
                        SECurrencyService currencyServiceSE = new SECurrencyService();
                        return await currencyServiceSE.GetExchangeRatesAsync();
                    case "DK":
                        DKCurrencyService currencyServiceDK = new DKCurrencyService();
                        return await currencyServiceDK.GetExchangeRatesAsync();
                    case "DNBNO":
                        DNBCurrencyService currencyServiceDNBNO = new DNBCurrencyService();
                        return await currencyServiceDNBNO.GetExchangeRatesAsync();
                    case "ECB":
                        ECBCurrencyService currencyServiceIE = new ECBCurrencyService();
                        return await currencyServiceIE.GetExchangeRatesAsync();
                    default:
                        throw new Exception("Unknown country code supplied");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
