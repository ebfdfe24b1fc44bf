/*
 * Fetches Riksbank SWEA series names and latest exchange rates through a SOAP 1.2 HTTPS client and
 * returns them as XmlDocuments. Most public methods call one client operation and turn the
 * serialized response into a document. The rate methods instead map each series into a
 * CurrencyModelList with SEK as the base. GetExchangeRates and its async twin ask for the names in
 * group 130, fill the shared id list and the id-to-description dictionary, then pass the ids to
 * the latest-rates call, which looks up each returned series in that dictionary. Every catch block
 * only rethrows the exception unchanged.
 */
using CurrencyWebservice.Common;
using CurrencyWebservice.Models;
using CurrencyWebservice.Models.Enum;
using CurrencyWebservice.SweaWebService;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace CurrencyWebservice
{
    public class SECurrencyService : IDisposable, ICurrencyService
    {
        /// <summary>
        /// The constructor builds this one client, every call uses it, and Dispose closes it.
        /// </summary>
        private SweaWebServicePortTypeClient client;
        /// <summary>
        /// Series ids from the last names call; rebuilt on each GetExchangeRates call.
        /// </summary>
        private List<string> StringList;
        /// <summary>
        /// Maps a series id to its short description from the names call. The rate methods read it,
        /// so it is null until a GetExchangeRates call has filled it.
        /// </summary>
        private Dictionary<string, string> CodeCountryDictionary;

        /// <summary>
        /// Group id passed to the names call in GetExchangeRates; the parameters named groupId in
        /// other methods hide it.
        /// </summary>
        private readonly int groupId = 130; // Exchange rate

        /// <summary>
        /// Builds the binding in code: SOAP 1.2 text encoding in UTF-8 over HTTPS, anonymous
        /// authentication, the default system proxy and buffered transfer.
        /// </summary>
        public SECurrencyService()
        {
            CustomBinding cb = new CustomBinding();
            cb.Name                     = "SVEA12";
            // TimeSpan(days, hours, minutes, seconds, ms): ten minutes for both send and receive.
            cb.SendTimeout              = new TimeSpan(0, 0, 10, 0, 0);
            cb.ReceiveTimeout           = new TimeSpan(0, 0, 10, 0, 0);

            var messageencoding                   = new TextMessageEncodingBindingElement();
            messageencoding.MessageVersion        = MessageVersion.Soap12;
            messageencoding.WriteEncoding         = Encoding.UTF8;
            // Reader quotas and message sizes are raised to Int32.MaxValue so that the default
            // limits do not reject large responses.
            messageencoding.ReaderQuotas.MaxDepth = Int32.MaxValue;
            messageencoding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            messageencoding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            messageencoding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            messageencoding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;

            var httpsTransport = new HttpsTransportBindingElement
            {
                ManualAddressing = false,
                MaxReceivedMessageSize = 2147483647,
                AllowCookies = false,
                AuthenticationScheme = AuthenticationSchemes.Anonymous,
                BypassProxyOnLocal = false,
                MaxBufferSize = Int32.MaxValue,
                ProxyAuthenticationScheme = AuthenticationSchemes.Anonymous,
                TransferMode = TransferMode.Buffered,
                UseDefaultWebProxy = true
            };

            // Order matters: WCF requires the transport element to be last in a custom binding, so
            // encoding is added first.
            cb.Elements.Add(messageencoding);
            cb.Elements.Add(httpsTransport);

            EndpointAddress ea =  new EndpointAddress("https://swea.riksbank.se:443/sweaWS/services/SweaWebServiceHttpSoap12Endpoint");
            client                      = new SweaWebServicePortTypeClient(cb, ea);
        }

        public async Task<XmlDocument> GetAllCrossNamesAsync()
        {
            try
            {
                XmlDocument response = new XmlDocument();

                // The async response wrapper is serialized as a whole, so the document root
                // differs from the sync version, which serializes the bare Series array.
                getAllCrossNamesResponse r = await client.getAllCrossNamesAsync(LanguageType.en);
                response.LoadXml(Serializer.Serialize(r));

                return response;
            }
            catch (System.Exception) { throw; }
        }

        public XmlDocument GetAllCrossNames()
        {
            try
            {
                XmlDocument response = new XmlDocument();
                
                Series[] r = client.getAllCrossNames(LanguageType.en);  
                response.LoadXml(Serializer.Serialize(r));

                return response;
            }
            catch (System.Exception) { throw; }
        }

        public async Task<XmlDocument> GetInterestAndExchangeNamesAsync(int groupId)
        {
            try
            {
                XmlDocument response = new XmlDocument();

                getInterestAndExchangeNamesResponse r = await client.getInterestAndExchangeNamesAsync(groupId, LanguageType.en);

                response.LoadXml(Serializer.Serialize(r));

                return response;
            }
            catch (System.Exception) { throw; }
        }

        public XmlDocument GetInterestAndExchangeNames(int groupId)
        {
            try
            {
                XmlDocument response = new XmlDocument();
                GroupSeries[] r = client.getInterestAndExchangeNames(groupId, LanguageType.en);
                response.LoadXml(Serializer.Serialize(r));

                return response;
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// Returns the raw response object, unlike the public variants, so GetExchangeRatesAsync
        /// can read seriesid and shortdescription directly.
        /// </summary>
        async Task<getInterestAndExchangeNamesResponse> GetInterestAndExchangeNamesObjectAsync(int groupId)
        {
            try
            {
                getInterestAndExchangeNamesResponse r = await client.getInterestAndExchangeNamesAsync(groupId, LanguageType.en);

                return r;
            }
            catch (System.Exception) { throw; }
        }

        GroupSeries[] GetInterestAndExchangeNamesObject(int groupId)
        {
            try
            {
                return client.getInterestAndExchangeNames(groupId, LanguageType.en);
            }
            catch (System.Exception) { throw; }
        }

        public async Task<XmlDocument> GetInterestAndExchangeGroupNamesAsync()
        {
            try
            {
                XmlDocument response = new XmlDocument();

                getInterestAndExchangeGroupNamesResponse r = await client.getInterestAndExchangeGroupNamesAsync(LanguageType.en);

                response.LoadXml(Serializer.Serialize(r));
                return response;
            }
            catch (System.Exception) { throw; }
        }

        public XmlDocument GetInterestAndExchangeGroupNames()
        {
            try
            {
                XmlDocument response = new XmlDocument();
                Group[] r = client.getInterestAndExchangeGroupNames(LanguageType.en);
                response.LoadXml(Serializer.Serialize(r));

                return response;
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// Builds SEK-based rates from the given series ids. It needs CodeCountryDictionary filled
        /// by GetExchangeRatesAsync first, because every returned series id is looked up there.
        /// </summary>
        public async Task<XmlDocument> GetLatestInterestAndExhangeRatesAsync(string[] ids)
        {
            try
            {
                XmlDocument response = new XmlDocument();

                // In the async form the Result arrives wrapped in @return.
                getLatestInterestAndExchangeRatesResponse r = await client.getLatestInterestAndExchangeRatesAsync(LanguageType.en, ids);

                CurrencyModelList Currency = new CurrencyModelList();
                Currency.BaseCurrency = "SEK";
                // Direction holds the enum member name, From.
                Currency.Direction = DirectionEnum.From.ToString();

                foreach (var g in r.@return.groups)
                {

                    foreach (var s in g.series)
                    {
                        // Only the first result row of each series is used. A trimmed id missing
                        // from the dictionary, an empty resultrows array, or a null date or value
                        // throws. Unit falls back to 100 when absent. The date is formatted as
                        // dd-MM-yyyy HH:mm:ss, parsed straight back, then written in invariant
                        // general form: 5 March 2020 becomes "05-03-2020 00:00:00" and finally
                        // "03/05/2020 00:00:00".
                        var currency = new CurrencyModel
                        {
                            CountryCode = CodeCountryDictionary[s.seriesid.Trim()],

                            Unit = s.unit ?? 100,

                            ExchangeRateDate = DateTime.ParseExact(
                                s.resultrows[0]
                                .date
                                .Value
                                .ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                               "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                            .ToString(CultureInfo.InvariantCulture),

                            Value = Convert.ToDecimal(
                               s.resultrows[0].value.Value,
                               CultureInfo.InvariantCulture)
                        };

                        // Rows whose value converts to 0 are left out of the result list.
                        if (currency.Value != 0)
                            Currency.CurrencyModels.Add(currency);
                    }
                }

                // The filled list is serialized, and the XML string is parsed into the returned
                // document.
                response.LoadXml(Serializer.Serialize(Currency));

                return response;
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// Same mapping as the async version, but the Result comes back directly; it has the same
        /// dependency on CodeCountryDictionary.
        /// </summary>
        public XmlDocument GetLatestInterestAndExhangeRates(string[] ids)
        {
            try
            {
                XmlDocument response = new XmlDocument();

                Result r = client.getLatestInterestAndExchangeRates(LanguageType.en, ids);

                CurrencyModelList Currency = new CurrencyModelList();
                Currency.BaseCurrency = "SEK";
                Currency.Direction = DirectionEnum.From.ToString();

                foreach (var g in r.groups)
                {

                    foreach (var s in g.series)
                    {
                        // Same field rules as the async version: a missing id, empty rows, or a
                        // null date or value throws, and unit defaults to 100.
                        var currency = new CurrencyModel
                        {
                            CountryCode = CodeCountryDictionary[s.seriesid.Trim()],

                            Unit = s.unit ?? 100,

                            ExchangeRateDate = DateTime.ParseExact(
                                s.resultrows[0]
                                .date
                                .Value
                                .ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                               "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                            .ToString(CultureInfo.InvariantCulture),

                            Value = Convert.ToDecimal(
                               s.resultrows[0].value.Value,
                               CultureInfo.InvariantCulture)
                        };

                        if (currency.Value != 0)
                            Currency.CurrencyModels.Add(currency);
                    }
                }

                response.LoadXml(Serializer.Serialize(Currency));

                return response;
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// Both shared fields are replaced before filling, so ids from an earlier call never carry
        /// over into this one.
        /// </summary>
        public async Task<XmlDocument> GetExchangeRatesAsync()
        {
            try
            {
                getInterestAndExchangeNamesResponse r = await GetInterestAndExchangeNamesObjectAsync(groupId);

                StringList = new List<string>();
                CodeCountryDictionary = new Dictionary<string, string>();

                foreach (var g in r.@return)
                {
                    StringList.Add(g.seriesid);
                    // Add throws ArgumentException if the names response repeats a series id.
                    CodeCountryDictionary.Add(g.seriesid, g.shortdescription);
                }

                // Awaited only after the dictionary is filled, since the rate mapping reads it.
                return await GetLatestInterestAndExhangeRatesAsync(StringList.ToArray());
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// Sync twin of GetExchangeRatesAsync; the inner try only rethrows, so failures in either
        /// step surface the same way.
        /// </summary>
        public XmlDocument GetExchangeRates()
        {
            try
            {
                try
                {
                    GroupSeries[] r = GetInterestAndExchangeNamesObject(groupId);

                    StringList = new List<string>();
                    CodeCountryDictionary = new Dictionary<string, string>();

                    foreach (var g in r)
                    {
                        StringList.Add(g.seriesid);
                        CodeCountryDictionary.Add(g.seriesid, g.shortdescription);
                    }
                }
                catch(System.Exception) { throw; }

                // Runs only after the loop has filled CodeCountryDictionary, which the rate
                // mapping reads.
                return GetLatestInterestAndExhangeRates(StringList.ToArray());
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// Closes the client only when disposing is true; subclasses can override it to release
        /// more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                client.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppresses finalization for any derived type that adds a finalizer.
            GC.SuppressFinalize(this);
        }
    }
}
