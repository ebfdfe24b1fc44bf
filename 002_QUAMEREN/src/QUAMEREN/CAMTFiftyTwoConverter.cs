/*
 * Brings a camt.052 document into a form with a Document root and passes it to the
 * CAMT052Converter of the matching version. A root with any other local name is wrapped in a new
 * Document element in the same namespace, and the result is reparsed. The root namespace URI then
 * selects one of eight converters, versions 001.01 to 001.08; any other URI throws. The method
 * returns true and rethrows every exception.
 */
using camt05200101;
using camt05200102;
using camt05200103;
using camt05200104;
using camt05200105;
using camt05200106;
using camt05200107;
using camt05200108;
using QUAMEREN.Common;
using QUAMEREN.Models;
using QUAMEREN.Models.Enum;
using System;
using System.Text;
using System.Xml;

namespace QUAMEREN
{
    public class CAMTFiftyTwoConverter
    {
        /// <summary>
        /// resultXml is filled by the selected converter; this method only chooses which converter
        /// runs.
        /// </summary>
        public bool ConvertCAMTFiftyTwo(XmlDocument camt, ref XmlDocument resultXml)
        {
            try
            {
                // An ordinal, case-sensitive comparison of the local name; the prefix is ignored.
                if (!camt.DocumentElement.LocalName.Equals("Document"))
                {
                    string version = camt.DocumentElement.NamespaceURI;
                    // The URI is needed twice: to create the wrapper in the same namespace and to
                    // choose the converter version.
                    if (string.IsNullOrEmpty(version)) throw new Exception("Namespace is blank. Unable to resolve version");

                    // The wrapper gets the root's namespace, so the reparsed Document carries the
                    // URI that the switch reads.
                    var ele = camt.CreateElement("Document", version);

                    // The XML declaration, when present, is the first child and cannot be moved
                    // into an element, so the root element itself is taken instead.
                    if (camt.FirstChild.NodeType != XmlNodeType.XmlDeclaration)
                    {
                        // AppendChild moves the root element out of the caller's XmlDocument,
                        // which is left without a root element.
                        ele.AppendChild(camt.DocumentElement);
                    }
                    else
                    {
                        ele.AppendChild(camt.DocumentElement);
                    }

                    // Reparsing the wrapper's markup makes Document the new DocumentElement; ele
                    // itself was never attached to a document.
                    camt = new XmlDocument();
                    camt.LoadXml(ele.OuterXml);
                }

                // Exact string match: a URI that differs in case or in any character falls to the
                // default branch.
                switch (camt.DocumentElement.NamespaceURI)
                {
                    case "urn:iso:std:iso:20022:tech:xsd:camt.052.001.01":
                        camt05200101.CAMT052Converter camt5201Converter = new camt05200101.CAMT052Converter();
                        camt5201Converter.Convert(camt, ref resultXml);
                        break;
                    case "urn:iso:std:iso:20022:tech:xsd:camt.052.001.02":
                        camt05200102.CAMT052Converter camt5202Converter = new camt05200102.CAMT052Converter();
                        camt5202Converter.Convert(camt, ref resultXml);
                        break;
                    case "urn:iso:std:iso:20022:tech:xsd:camt.052.001.03":
                        camt05200103.CAMT052Converter camt5203Converter = new camt05200103.CAMT052Converter();
                        camt5203Converter.Convert(camt, ref resultXml);
                        break;
                    case "urn:iso:std:iso:20022:tech:xsd:camt.052.001.04":
                        camt05200104.CAMT052Converter camt5204Converter = new camt05200104.CAMT052Converter();
                        camt5204Converter.Convert(camt, ref resultXml);
                        break;
                    case "urn:iso:std:iso:20022:tech:xsd:camt.052.001.05":
                        camt05200105.CAMT052Converter camt5205Converter = new camt05200105.CAMT052Converter();
                        camt5205Converter.Convert(camt, ref resultXml);
                        break;
                    case "urn:iso:std:iso:20022:tech:xsd:camt.052.001.06":
                        camt05200106.CAMT052Converter camt5206Converter = new camt05200106.CAMT052Converter();
                        camt5206Converter.Convert(camt, ref resultXml);
                        break;
                    case "urn:iso:std:iso:20022:tech:xsd:camt.052.001.07":
                        camt05200107.CAMT052Converter camt5207Converter = new camt05200107.CAMT052Converter();
                        camt5207Converter.Convert(camt, ref resultXml);
                        break;
                    case "urn:iso:std:iso:20022:tech:xsd:camt.052.001.08":
                        camt05200108.CAMT052Converter camt5208Converter = new camt05200108.CAMT052Converter();
                        camt5208Converter.Convert(camt, ref resultXml);
                        break;
                    default:
                        throw new Exception("Invalid CAMT052 file");
                }
                return true;
            }
            catch(Exception)
            {
                throw;
            }
        }
    }
}
