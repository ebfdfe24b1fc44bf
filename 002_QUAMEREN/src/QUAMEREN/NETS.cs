/*
 * Converts a text file of fixed-width records into an XML document. ConvertStandardFormat reads
 * the lines and resets the target document to an empty result root. It then passes each line, in
 * file order, to CreateXMLStandardFormat. That method picks a layout from the first five
 * characters and appends one element per record, with child elements cut from fixed character
 * positions. Most records hang directly under the root, but FI040 and FI041 records attach to
 * whatever element was appended last, so the order of lines decides their nesting.
 */
using System.Xml;

namespace QUAMEREN
{
	public class NETS
	{
		
		/// <summary>
		/// docXMLIn is filled in place rather than reassigned, and LoadXml discards whatever it
		/// held before. The method returns true whenever no exception escapes. A line that throws
		/// stops the loop and leaves the document holding only the records converted before it.
		/// </summary>
		public bool ConvertStandardFormat(ref string strFilePathName, ref XmlDocument docXMLIn)
		{
			int intRecords = 0;
			int i = 0;
			string[] strDocument = null;
			
			// The returned count bounds the loop below, so strDocument must hold at least that
			// many entries.
			intRecords = CommonTools.ReadFileLine(strFilePathName, ref strDocument);
			
			// The root is created without a namespace, so every element built from its
			// NamespaceURI also gets an empty namespace.
			docXMLIn.LoadXml("<result></result>");
			
			for (i = 0; i < intRecords; i++) {
				// Lines are processed strictly in order because FI040 and FI041 records attach to
				// the root's last child at the moment they are read.
				CreateXMLStandardFormat(ref strDocument[i], ref docXMLIn);
			}
			
			return true;
			
		}
		
		/// <summary>
		/// Records whose five-character code matches no case are ignored without error. Each layout
		/// reads fixed offsets, and Substring throws ArgumentOutOfRangeException if the line ends
		/// before a field does.
		/// </summary>
		public void CreateXMLStandardFormat(ref string strDocument, ref XmlDocument objXMLdoc)
		{
			XmlNode Node;
			XmlNode RootNode;
			string strNamespaceURI;
			
			// A line shorter than five characters throws here, before any node is added.
			switch (strDocument.Substring(0, 5)) {
				case "FI010":
					RootNode = objXMLdoc.DocumentElement;
					strNamespaceURI = RootNode.NamespaceURI;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Leverancestart", strNamespaceURI);
					RootNode.AppendChild(Node);
					
					XmlNode LeveranceStart = Node;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Systemid", strNamespaceURI);
					// Systemid and Recordtype split the switch key itself, so FI010 yields "FI"
					// and "010".
					Node.InnerText = strDocument.Substring(0, 2);
					LeveranceStart.AppendChild(Node);
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Recordtype", strNamespaceURI);
					Node.InnerText = strDocument.Substring(2, 3);
					LeveranceStart.AppendChild(Node);
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Dataafsender", strNamespaceURI);
					Node.InnerText = strDocument.Substring(5, 8);
					LeveranceStart.AppendChild(Node);
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Datamodtager", strNamespaceURI);
					// The line must be at least 23 characters long, since this field spans
					// positions 13 to 22.
					Node.InnerText = strDocument.Substring(13, 10);
					LeveranceStart.AppendChild(Node);
					break;
				case "FI020":
					RootNode = objXMLdoc.DocumentElement;
					strNamespaceURI = RootNode.NamespaceURI;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Sektionstart", strNamespaceURI);
					RootNode.AppendChild(Node);
					
					XmlNode SektionStart = Node;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Systemid", strNamespaceURI);
					Node.InnerText = strDocument.Substring(0, 2);
					SektionStart.AppendChild(Node);
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Recordtype", strNamespaceURI);
					Node.InnerText = strDocument.Substring(2, 3);
					SektionStart.AppendChild(Node);
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Kreditornummer", strNamespaceURI);
					Node.InnerText = strDocument.Substring(5, 8);
					SektionStart.AppendChild(Node);
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Kontonummer", strNamespaceURI);
					Node.InnerText = strDocument.Substring(13, 14);
					SektionStart.AppendChild(Node);
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Gebyrkontonummer", strNamespaceURI);
					// The line must be at least 41 characters long, since this field spans
					// positions 27 to 40.
					Node.InnerText = strDocument.Substring(27, 14);
					SektionStart.AppendChild(Node);
					break;
				case "FI030":
					RootNode = objXMLdoc.DocumentElement;
					strNamespaceURI = RootNode.NamespaceURI;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Betaling", strNamespaceURI);
					
					RootNode.AppendChild(Node);
					XmlNode Betaling = Node;
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Systemid", strNamespaceURI);
					Node.InnerText = strDocument.Substring(0, 2);
					Betaling.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Recordtype", strNamespaceURI);
					Node.InnerText = strDocument.Substring(2, 3);
					Betaling.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Indbetalingsdato", strNamespaceURI);
					Node.InnerText = strDocument.Substring(5, 8);
					Betaling.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Kortartkode", strNamespaceURI);
					Node.InnerText = strDocument.Substring(13, 2);
					Betaling.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Betalerid", strNamespaceURI);
					Node.InnerText = strDocument.Substring(15, 19);
					Betaling.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Arkivnummer", strNamespaceURI);
					Node.InnerText = strDocument.Substring(34, 22);
					Betaling.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Bogføringsdato", strNamespaceURI);
					// Only this date goes through FormatDate; Indbetalingsdato above is copied
					// unchanged.
					Node.InnerText = FormatDate(strDocument.Substring(56, 8));
					Betaling.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Kreditbeløb", strNamespaceURI);
					Node.InnerText = strDocument.Substring(64, 15);
					Betaling.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Gebyrtype", strNamespaceURI);
					// Positions 79 to 100 are never read. The last field ends at position 111, so
					// the line must be at least 112 characters long.
					Node.InnerText = strDocument.Substring(101, 2);
					Betaling.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Gebyrbeløb", strNamespaceURI);
					Node.InnerText = strDocument.Substring(103, 9);
					Betaling.AppendChild(Node);
					break;
				case "FI040":
					// The parent is the root's last child, normally the preceding FI030 Betaling
					// element. Because the new element goes inside that child, later FI040 and
					// FI041 lines nest under the same parent. With no earlier top-level record,
					// LastChild is null and the next line throws NullReferenceException.
					RootNode = objXMLdoc.DocumentElement.LastChild;
					strNamespaceURI = RootNode.NamespaceURI;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "NavnAdresse", strNamespaceURI);
					RootNode.AppendChild(Node);
					XmlNode NavnAdr = Node;
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Systemid", strNamespaceURI);
					Node.InnerText = strDocument.Substring(0, 2);
					NavnAdr.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Recordtype", strNamespaceURI);
					Node.InnerText = strDocument.Substring(2, 3);
					NavnAdr.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Recordnummer", strNamespaceURI);
					// Positions 5 and 6 are skipped. Tekst ends at position 65, so the line must
					// be at least 66 characters long.
					Node.InnerText = strDocument.Substring(7, 2);
					NavnAdr.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Arkivnummer", strNamespaceURI);
					Node.InnerText = strDocument.Substring(9, 22);
					NavnAdr.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Tekst", strNamespaceURI);
					Node.InnerText = strDocument.Substring(31, 35);
					NavnAdr.AppendChild(Node);
					break;
				case "FI041":
					// Uses the same parent rule as FI040, so a message lands beside any name and
					// address elements under the last top-level record.
					RootNode = objXMLdoc.DocumentElement.LastChild;
					strNamespaceURI = RootNode.NamespaceURI;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Meddelelse", strNamespaceURI);
					RootNode.AppendChild(Node);
					
					XmlNode Meddelelse = Node;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Systemid", strNamespaceURI);
					Node.InnerText = strDocument.Substring(0, 2);
					Meddelelse.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Recordtype", strNamespaceURI);
					Node.InnerText = strDocument.Substring(2, 3);
					Meddelelse.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Recordnummer", strNamespaceURI);
					Node.InnerText = strDocument.Substring(7, 2);
					Meddelelse.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Arkivnummer", strNamespaceURI);
					Node.InnerText = strDocument.Substring(9, 22);
					Meddelelse.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Tekst", strNamespaceURI);
					Node.InnerText = strDocument.Substring(31, 35);
					Meddelelse.AppendChild(Node);
					break;
				case "FI080":
					RootNode = objXMLdoc.DocumentElement;
					strNamespaceURI = RootNode.NamespaceURI;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Sektionslut", strNamespaceURI);
					RootNode.AppendChild(Node);
					
					XmlNode SektionSlut = Node;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Systemid", strNamespaceURI);
					Node.InnerText = strDocument.Substring(0, 2);
					SektionSlut.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Recordtype", strNamespaceURI);
					Node.InnerText = strDocument.Substring(2, 3);
					SektionSlut.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Kreditornummer", strNamespaceURI);
					// The line must be at least 13 characters long for this field.
					Node.InnerText = strDocument.Substring(5, 8);
					SektionSlut.AppendChild(Node);
					break;
				case "FI090":
					RootNode = objXMLdoc.DocumentElement;
					strNamespaceURI = RootNode.NamespaceURI;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Leveranceslut", strNamespaceURI);
					RootNode.AppendChild(Node);
					
					XmlNode LeveranceSlut = Node;
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Systemid", strNamespaceURI);
					Node.InnerText = strDocument.Substring(0, 2);
					LeveranceSlut.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Recordtype", strNamespaceURI);
					Node.InnerText = strDocument.Substring(2, 3);
					LeveranceSlut.AppendChild(Node);
					
					Node = objXMLdoc.CreateNode(XmlNodeType.Element, "Dataafsender", strNamespaceURI);
					Node.InnerText = strDocument.Substring(5, 8);
					LeveranceSlut.AppendChild(Node);
					break;
			}
		}
		
		/// <summary>
		/// Moves the last two characters to the front, then the middle two, then the first four.
		/// For example, "ABCDEFGH" becomes "GHEFABCD". The input needs at least eight characters,
		/// or Substring throws.
		/// </summary>
		private string FormatDate(string strDate)
		{
			return strDate.Substring(6, 2) + strDate.Substring(4, 2) + strDate.Substring(0, 4);
		}
		
	}
}
