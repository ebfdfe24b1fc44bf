using System.Xml;
using QUAMEREN.Common;

namespace camt05200101
{
    /// <summary>
    /// Converts a camt.052.001.01 account report into the CAMT52 model, through the logic that
    /// every camt.052 version shares.
    /// </summary>
    public class CAMT052Converter
    {
        public bool Convert(XmlDocument camt, ref XmlDocument resultXml)
        {
            return CAMT052Helper.Convert(camt, ref resultXml);
        }
    }
}
