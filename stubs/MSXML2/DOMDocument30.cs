// Stand-in for MSXML's DOMDocument30 (a COM class, which can't be had here), with the members that 006,
// 007 and 008 call, backed by System.Xml's XmlDocument. As in MSXML, a node taken from another document
// can be appended, and loadXML replaces the whole document and returns false with parseError set when
// the text is not well-formed.
namespace MSXML2
{
    using System.Xml;

    public class DOMDocument30 : IXMLDOMNode
    {
        private readonly XmlDocument document = new XmlDocument { XmlResolver = null };
        private ParseError error = new ParseError(string.Empty);
        private bool resolve = true;

        /// <summary>
        /// The whole document as XML text.
        /// </summary>
        public string xml
        {
            get { return document.OuterXml; }
        }

        public string text
        {
            get { return document.InnerText; }
            set { document.InnerText = value; }
        }

        public bool resolveExternals
        {
            get { return resolve; }
            set { resolve = value; }
        }

        public IXMLDOMParseError parseError
        {
            get { return error; }
        }

        public IXMLDOMElement documentElement
        {
            get { return Node.Of(document.DocumentElement); }
        }

        public bool loadXML(string bstrXML)
        {
            document.XmlResolver = resolve ? new XmlUrlResolver() : null;
            try
            {
                document.LoadXml(bstrXML);
                error = new ParseError(string.Empty);
                return true;
            }
            catch (XmlException ex)
            {
                document.RemoveAll();
                error = new ParseError(ex.Message);
                return false;
            }
        }

        public IXMLDOMElement createElement(string tagName)
        {
            return Node.Of(document.CreateElement(tagName));
        }

        public IXMLDOMText createTextNode(string data)
        {
            return Node.Of(document.CreateTextNode(data));
        }

        /// <summary>
        /// The target "xml" gives the XML declaration, as MSXML writes it.
        /// </summary>
        public IXMLDOMProcessingInstruction createProcessingInstruction(string target, string data)
        {
            if (target == "xml")
            {
                XmlDocument parsed = new XmlDocument();
                parsed.LoadXml("<?xml " + data + "?><x/>");
                XmlDeclaration declaration = (XmlDeclaration)parsed.FirstChild;
                return Node.Of(document.CreateXmlDeclaration(declaration.Version, declaration.Encoding.Length == 0 ? null : declaration.Encoding, declaration.Standalone.Length == 0 ? null : declaration.Standalone));
            }
            return Node.Of(document.CreateProcessingInstruction(target, data));
        }

        public IXMLDOMNode appendChild(IXMLDOMNode newChild)
        {
            return Node.Of(document.AppendChild(Node.Adopt(document, newChild)));
        }

        public IXMLDOMNodeList getElementsByTagName(string tagName)
        {
            return new NodeList(document.GetElementsByTagName(tagName));
        }

        /// <summary>
        /// One wrapper for every kind of node the callers use.
        /// </summary>
        private class Node : IXMLDOMElement, IXMLDOMProcessingInstruction, IXMLDOMText
        {
            private readonly XmlNode node;

            private Node(XmlNode node)
            {
                this.node = node;
            }

            public string text
            {
                get { return node.InnerText; }
                set { node.InnerText = value; }
            }

            public static Node Of(XmlNode node)
            {
                return node == null ? null : new Node(node);
            }

            /// <summary>
            /// The System.Xml node of a wrapper, imported when it belongs to another document.
            /// </summary>
            public static XmlNode Adopt(XmlDocument owner, IXMLDOMNode child)
            {
                XmlNode xmlNode = ((Node)child).node;
                return xmlNode.OwnerDocument == owner ? xmlNode : owner.ImportNode(xmlNode, true);
            }

            public IXMLDOMNode appendChild(IXMLDOMNode newChild)
            {
                return Of(node.AppendChild(Adopt(node.OwnerDocument, newChild)));
            }
        }

        private class NodeList : IXMLDOMNodeList
        {
            private readonly XmlNodeList nodes;

            public NodeList(XmlNodeList nodes)
            {
                this.nodes = nodes;
            }

            public IXMLDOMNode this[int index]
            {
                get { return Node.Of(nodes[index]); }
            }
        }

        private class ParseError : IXMLDOMParseError
        {
            public ParseError(string reason)
            {
                this.reason = reason;
            }

            public string reason { get; }
        }
    }
}
