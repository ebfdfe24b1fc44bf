/*
 * Extension methods that turn an XML-serializable object into an XML string and back with
 * XmlSerializer, so a value written by Serialize can be read with Deserialize for the same type T.
 */
using System.IO;
using System.Xml.Serialization;

namespace CurrencyWebservice.Common
{
    public static class Serializer
    {
        public static T Deserialize<T>(this string toDeserialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringReader textReader = new StringReader(toDeserialize))
            {
                // XML that does not match T makes this throw, and the using block still disposes
                // the reader.
                return (T)xmlSerializer.Deserialize(textReader);
            }
        }

        public static string Serialize<T>(this T toSerialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                // A StringWriter reports UTF-16, so the XML declaration in the returned string
                // names utf-16.
                return textWriter.ToString();
            }
        }
    }
}
