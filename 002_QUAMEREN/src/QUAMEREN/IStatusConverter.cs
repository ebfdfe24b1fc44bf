using System.Xml;

namespace QUAMEREN
{
    /// <summary>
    /// A plug-in exported under a "Channel" that converts a bank's status file; the StatusConverter
    /// routes to it.
    /// </summary>
    public interface IStatusConverter
    {
        bool ConvertStatusFile(string statusFile, ref XmlDocument resultXml);
    }
}
