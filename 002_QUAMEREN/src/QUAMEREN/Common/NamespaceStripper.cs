using System.Xml;

namespace QUAMEREN.Common
{
    /// <summary>
    /// Copies a document with every element and attribute under its local name, without prefixes,
    /// namespaces or xmlns declarations, so plain XPath finds its nodes.
    /// </summary>
    public class NamespaceStripper
    {
        public XmlDocument StripNamespace(XmlDocument doc)
        {
            XmlDocument result = new XmlDocument();
            if (doc.DocumentElement != null)
                result.AppendChild(Strip(doc.DocumentElement, result));
            return result;
        }

        private static XmlNode Strip(XmlNode node, XmlDocument target)
        {
            if (node.NodeType != XmlNodeType.Element)
                return target.ImportNode(node, true);

            XmlElement element = target.CreateElement(node.LocalName);
            foreach (XmlAttribute attribute in node.Attributes)
            {
                if (attribute.Name != "xmlns" && attribute.Prefix != "xmlns")
                    element.SetAttribute(attribute.LocalName, attribute.Value);
            }
            foreach (XmlNode child in node.ChildNodes)
                element.AppendChild(Strip(child, target));
            return element;
        }
    }
}
