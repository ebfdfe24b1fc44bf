/*
 * Serialize writes an object as XML text with no declaration and no xmlns attributes on the root,
 * and Deserialize reads such text back into the type.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace QUAMEREN.Common
{
    /// <summary>
    /// Turns the export models into XML text that XmlDocument.LoadXml takes, and back.
    /// </summary>
    public static class Serializer
    {
        public static string Serialize<T>(T obj)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // An empty prefix mapped to the empty namespace keeps XmlSerializer from adding its
            // default xsi and xsd declarations.
            namespaces.Add(string.Empty, string.Empty);
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj, namespaces);
            }
            // The writer is disposed before this read, so all its output has been flushed into the
            // text.
            return text.ToString();
        }

        public static T Deserialize<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
