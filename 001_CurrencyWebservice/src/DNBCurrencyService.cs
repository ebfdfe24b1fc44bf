/*
 * Downloads a CSV rate list, reads it record by record with the LumenWorks CsvReader and returns
 * the rates as a serialised CurrencyModelList inside an XmlDocument. Base currency is fixed to NOK
 * and the direction is From. Record 0 supplies the timestamp shared by every model, record 1 is
 * skipped, and each record from index 2 onward describes one currency. Unlike the other providers,
 * the class holds no client field and builds a new HttpClient on every call.
 */
using CurrencyWebservice.Common;
using CurrencyWebservice.Models;
using CurrencyWebservice.Models.Enum;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace CurrencyWebservice
{
    public class DNBCurrencyService : ICurrencyService
    {
        public async Task<XmlDocument> GetExchangeRatesAsync()
        {
            try
            {
                XmlDocument result = new XmlDocument();
                CurrencyModelList resultList = new CurrencyModelList();
                resultList.BaseCurrency = "NOK";
                resultList.Direction = DirectionEnum.From.ToString();

                // A new client is created on each call because the class keeps no shared client.
                var client = new HttpClient();
                // hasHeaders is false, so the first line comes back as an ordinary record and is
                // counted by offset.
                using (CsvReader csv = new CsvReader(await client.GetStreamAsync("https://www.dnb.no/portalfront/datafiles/miscellaneous/csv/kursliste_EN.csv"), false, Encoding.UTF8))
                {
                    string exchangeRateDate = string.Empty;
                    // offset is the zero-based record index. It separates the date record, the
                    // skipped record and the data records.
                    int offset = 0;
                    while (csv.ReadNextRecord())
                    {
                        if (offset == 0)
                        {
                            // Column 0 of the first record must match dd.MM.yyyy HH:mm exactly,
                            // for example "05.03.2020 14:30", which is written out as "03/05/2020
                            // 14:30:00". Any other shape throws FormatException.
                            exchangeRateDate = DateTime.ParseExact(csv[0], "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                        }

                        // Record 1 is skipped. From record 2 on, column 2 is read as the code,
                        // column 1 as the unit and column 5 as the rate.
                        if (offset > 1)
                        {
                            CurrencyModel model = new CurrencyModel();
                            model.CountryCode = csv[2];
                            model.Unit = csv[1] != "" ? Convert.ToDouble(csv[1]) : 100;
                            model.ExchangeRateDate = exchangeRateDate;
                            // An empty rate becomes 0M, and the check below then drops that row.
                            model.Value = csv[5] != "" ? Convert.ToDecimal(csv[5], CultureInfo.InvariantCulture) : 0M;
                            if (model.Value != 0)
                            {
                                resultList.CurrencyModels.Add(model);
                            }
                        }
                        offset++;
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
        /// Parses exactly as the async method does, but blocks on the stream request through
        /// .Result.
        /// </summary>
        public XmlDocument GetExchangeRates()
        {
            try
            {
                XmlDocument result = new XmlDocument();
                CurrencyModelList resultList = new CurrencyModelList();
                resultList.BaseCurrency = "NOK";
                resultList.Direction = DirectionEnum.From.ToString();

                var client = new HttpClient();
                using (CsvReader csv = new CsvReader(client.GetStreamAsync("https://www.dnb.no/portalfront/datafiles/miscellaneous/csv/kursliste_EN.csv").Result, false, Encoding.UTF8))
                {
                    string exchangeRateDate = string.Empty;
                    int offset = 0;
                    while (csv.ReadNextRecord())
                    {
                        if (offset == 0)
                        {
                            exchangeRateDate = DateTime.ParseExact(csv[0], "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                        }

                        if (offset > 1)
                        {
                            CurrencyModel model = new CurrencyModel();
                            model.CountryCode = csv[2];
                            model.Unit = csv[1] != "" ? Convert.ToDouble(csv[1]) : 100;
                            model.ExchangeRateDate = exchangeRateDate;
                            model.Value = csv[5] != "" ? Convert.ToDecimal(csv[5], CultureInfo.InvariantCulture) : 0M;
                            if (model.Value != 0)
                            {
                                resultList.CurrencyModels.Add(model);
                            }
                        }
                        offset++;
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
    }
}
