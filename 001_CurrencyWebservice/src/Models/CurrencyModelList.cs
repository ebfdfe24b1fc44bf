/*
 * XML-serializable shape of an exchange-rate result: base currency and direction become attributes
 * of the list, which holds one entry per currency with its code, unit, date and value.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace CurrencyWebservice.Models
{
    [System.Serializable]
    public class CurrencyModelList
    {
        public CurrencyModelList()
        {
            // Created empty so that entries can be added right away.
            CurrencyModels = new List<CurrencyModel>();
        }

        [XmlAttribute]
        public string BaseCurrency { get; set; }

        [XmlAttribute]
        public string Direction { get; set; }

        public List<CurrencyModel> CurrencyModels { get; set; }
    }

    [System.Serializable]
    public class CurrencyModel
    {
        public string CountryCode { get; set; }

        public double Unit { get; set; }

        public string ExchangeRateDate { get; set; }

        public decimal Value { get; set; }
    }
}
