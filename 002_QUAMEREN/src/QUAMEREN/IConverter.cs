using System.Xml;

namespace QUAMEREN
{
    /// <summary>
    /// A plug-in exported under a "Channel" that converts the ERP's payments, statements, currency
    /// lists and payment forms for one bank; the Converter routes to it.
    /// </summary>
    public interface IConverter
    {
        bool GetPaymentMethods(ref XmlDocument resultXml);

        bool ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml);

        bool ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml);

        bool ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml);

        bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel);

        bool Version(ref XmlDocument resultXml);
    }
}
