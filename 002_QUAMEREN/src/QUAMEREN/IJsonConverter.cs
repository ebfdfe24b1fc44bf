using System.Xml;

namespace QUAMEREN
{
    /// <summary>
    /// A plug-in exported under a "Channel" that turns an in-house payment document into JSON; the
    /// JsonConverter routes to it.
    /// </summary>
    public interface IJsonConverter
    {
        string ConvertPayment(string channel, XmlDocument inhouse);
    }
}
