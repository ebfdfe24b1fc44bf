// Stand-in for the MSXML node interfaces that 006, 007 and 008 name (the parts' own copies are COM
// interop declarations and stay out of the build). Without COM these are plain managed interfaces:
// DOMDocument30 hands out nodes that implement them over System.Xml.
namespace MSXML2
{
    public interface IXMLDOMNode
    {
        /// <summary>
        /// The text of the node and all its descendants; setting it replaces the children with one text node.
        /// </summary>
        string text { get; set; }
    }

    public interface IXMLDOMElement : IXMLDOMNode
    {
        IXMLDOMNode appendChild(IXMLDOMNode newChild);
    }

    public interface IXMLDOMProcessingInstruction : IXMLDOMNode
    {
    }

    public interface IXMLDOMText : IXMLDOMNode
    {
    }

    public interface IXMLDOMNodeList
    {
        /// <summary>
        /// The node at the index, or null past the end.
        /// </summary>
        IXMLDOMNode this[int index] { get; }
    }

    public interface IXMLDOMParseError
    {
        string reason { get; }
    }
}
