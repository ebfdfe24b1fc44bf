using System.Xml;

namespace QUAMEREN
{
    /// <summary>
    /// A plug-in exported under a "Channel" that converts XML payments and statements; the
    /// XmlConverter routes to it.
    /// </summary>
    public interface IXmlConverter
    {
        bool Version(ref XmlDocument resultXml);

        bool ConvertAccountStatement(XmlDocument accountStatement, ref XmlDocument resultXml);

        bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel, bool batch = false);
    }
}
