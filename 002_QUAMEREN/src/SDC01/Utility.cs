/*
 * Converts between fixed-width bank text records and XML in both directions. CreateXMLAccStatement
 * parses one account-statement line at a time into an XmlDocument. The Create… builders each turn
 * one payment XML node into a single fixed-width payment record string. Statement parsing carries
 * state across calls: a "11" line creates a Kontoudtog element and hands it back through the ref
 * parameter, and later "25" lines append Postering elements under it, so lines must be fed in file
 * order with the same ref variable. The builders share one pattern: start from a record type code,
 * append child-element texts in a fixed order padded to field widths, reformat dates with
 * FormatShortDate or FormatLongDate, and join postal code and city with TrimPostnrBy.
 */
using System;
using System.Xml;

namespace SDC01 {
	/// <summary>
	/// Static helpers with no fields, so the only state kept between calls is what callers pass by
	/// ref.
	/// </summary>
	internal class Utility {

		/// <summary>
		/// Parses one fixed-width statement line, chosen by its first two characters, and adds the
		/// matching elements to resultXml. objKontoudtogNode is both input and output: the "11"
		/// case sets it and the "25" case reads it, so it must be kept between calls. Lines of type
		/// "02", "80" or "89", or with any code not listed, add nothing.
		/// </summary>
		internal static void CreateXMLAccStatement(string strLine, ref XmlDocument resultXml, ref XmlNode objKontoudtogNode) {
			XmlNode objRootNode;
			XmlNode objNewNode = null;
			XmlNode objNode = null;
			string strNamespace = "";
			string strNodetype;
			int intPos = 0;
			int intShifts = 0;
			// Sized to exactly the 36 slots InitAccXMLTags writes (indices 0 to 35); a smaller
			// array would throw IndexOutOfRangeException there.
			string[] strNodes = new string[36];
			InitAccXMLTags(ref strNodes);

			// The record type is the first two characters; a line shorter than two characters
			// throws ArgumentOutOfRangeException here.
			strNodetype = strLine.Substring(0, 2);
			objRootNode = resultXml.DocumentElement;
			// Every new element is created in the root's namespace URI, so it serializes inside
			// the root's default namespace instead of getting its own empty xmlns declaration.
			strNamespace = objRootNode.NamespaceURI;

			switch (strNodetype) {
				case "02":
				//Modtagertransaktion
				case "89":
				//Global Link - Ikke i dokumentationen
				case "80":
					break;
				// Start record: opens a new Kontoudtog under the document root and returns it
				// through objKontoudtogNode, so each "11" line starts a new statement and later
				// "25" lines attach to the newest one. Dannelsestidspunkt, Startsaldo and
				// Slutsaldo are written empty; only Regnummer and Kontonummer come from the line,
				// which must be at least 35 characters long.
				case "11":
					//Startrecord
					objKontoudtogNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", strNamespace);
					objKontoudtogNode.InnerText = "";
					objRootNode.AppendChild(objKontoudtogNode);

					// From here on, children go under the new Kontoudtog instead of the document
					// root.
					objRootNode = objKontoudtogNode;
					//<Dannelsestidspunkt>2006-12-05T09:37:12</Dannelsestidspunkt>
					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", strNamespace);
					objNewNode.InnerText = "";
					objRootNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", strNamespace);
					// Characters 21 to 24 are the four-character Regnummer, copied as is.
					objNewNode.InnerText = strLine.Substring(21, 4);
					objRootNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", strNamespace);
					// Characters 25 to 34 hold a ten-character account number with leading zeros
					// removed, so "0001234567" becomes "1234567" and an all-zero field becomes an
					// empty string.
					objNewNode.InnerText = strLine.Substring(25, 10).TrimStart('0');
					objRootNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", strNamespace);
					objNewNode.InnerText = "";
					objRootNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", strNamespace);
					objNewNode.InnerText = "";
					objRootNode.AppendChild(objNewNode);
					return;

				// Transaction record: appends one Postering under the Kontoudtog set by the latest
				// "11" call. The line must reach position 171 for the advis count, plus 35 more
				// characters for each advis line read below.
				case "25":
					objNode = objKontoudtogNode;

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", strNamespace);
					objNode.AppendChild(objNewNode);
					objNode = objNewNode;

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstype", strNamespace);
					// Characters 11 and 12 are copied as the posting type code.
					objNewNode.InnerText = strLine.Substring(11, 2);
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringsdato", strNamespace);
					// Characters 14 to 23 hold a dashed date in the form YYYY-MM-DD, and removing
					// the dashes gives YYYYMMDD. Rentedato at 24 to 33 is converted the same way.
					objNewNode.InnerText = strLine.Substring(14, 10).Replace("-", "");
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Rentedato", strNamespace);
					objNewNode.InnerText = strLine.Substring(24, 10).Replace("-", "");
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", strNamespace);
					// The currency code is taken from 66 to 68, right after the Saldo sign at 65.
					objNewNode.InnerText = strLine.Substring(66, 3);
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakurs", strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Belob", strNamespace);
					// Builds the amount with a comma decimal: twelve integer digits at 34 to 45
					// with leading zeros stripped, one more digit at 46, then the two decimals at
					// 47 and 48. For example "000000001234" + "5" + "67" gives "12345,67". An
					// all-zero amount gives "0,00" because the digit at 46 is kept even when the
					// twelve before it trim to nothing.
					string strBelob = strLine.Substring(34, 12).TrimStart('0') + strLine.Substring(46, 1) + "," + strLine.Substring(47, 2);
					// The sign is at position 49. Only "-" prefixes the amount; any other
					// character leaves it unsigned.
					if (strLine.Substring(49, 1) == "-") {
						objNewNode.InnerText = "-" + strBelob;
					} else {
						objNewNode.InnerText = strBelob;
					}
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Posteringstekst", strNamespace);
					// Posteringstekst is the 60 characters at 77 to 136, kept with any trailing
					// spaces.
					objNewNode.InnerText = strLine.Substring(77, 60);
					objNode.AppendChild(objNewNode);

					//Mangler data
					//<Egenreference />
					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Egenreference", strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					//<Afsenderreference />
					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Afsenderreference", strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					//<Bankreference></Bankreference>"
					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Bankreference", strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Saldo", strNamespace);
					// Saldo uses the same layout as Belob but shifted 16 characters, with the
					// integer at 50-61, one digit at 62, decimals at 63-64 and the sign at 65.
					// Valutakode follows the sign and is read as 66-68 above.
					strBelob = strLine.Substring(50, 12).TrimStart('0') + strLine.Substring(62, 1) + "," + strLine.Substring(63, 2);
					if (strLine.Substring(65, 1) == "-") {
						objNewNode.InnerText = "-" + strBelob;
					} else {
						objNewNode.InnerText = strBelob;
					}
					objNode.AppendChild(objNewNode);

					//Mangler tekstdata
					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[12], strNamespace);
					// Entries 12 to 35 of the name table become 24 empty elements, appended in
					// table order from Kontonavn to Reftekst6. Their order in every Postering
					// follows the table, so reordering InitAccXMLTags reorders the output.
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[13], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[14], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[15], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[16], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[17], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[18], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[19], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[20], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[21], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[22], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[23], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[24], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[25], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[26], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[27], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[28], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[29], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[30], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[31], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[32], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[33], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[34], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					objNewNode = resultXml.CreateNode(XmlNodeType.Element, strNodes[35], strNamespace);
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);

					//Advisering, evt tager et alternativ
					objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", strNamespace);
					// Advisering is appended empty first and the Tekst children are added to it
					// below, so the element exists even when there are no advis lines.
					objNewNode.InnerText = "";
					objNode.AppendChild(objNewNode);
					//Antal advisøreringer
					strBelob = strLine.Substring(170, 2);
					intShifts = 0;
					switch (strBelob) {
						case "01":
						case "1":
						case " 1":
							intShifts = 1;
							break;
						case "02":
						case "2":
						case " 2":
							intShifts = 2;
							break;
						case "03":
						case "3":
						case " 3":
							intShifts = 3;
							break;
					}
					if (intShifts > 0) {
						// intPos starts 35 before the first text, so each read at intPos + 35
						// moves one 35-character block along. With three advis lines the texts
						// come from 172 to 206, 207 to 241 and 242 to 276, so the line must be at
						// least 277 characters long.
						intPos = 137;
						objNode = objNewNode;
						objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", strNamespace);
						objNewNode.InnerText = strLine.Substring(intPos + 35, 35);
						objNode.AppendChild(objNewNode);
						intPos += 35;
						// The first text was read above; this loop adds the remaining intShifts −
						// 1 lines.
						for (int index = 1; index < intShifts; index++) {
							objNewNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", strNamespace);
							objNewNode.InnerText = strLine.Substring(intPos + 35, 35);
							objNode.AppendChild(objNewNode);
							intPos += 35;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Fills the 36 element names into the caller's array by index. The "25" case in
		/// CreateXMLAccStatement reads slots 12 to 35 by position, so changing an index here
		/// changes which element name appears at that place in each Postering.
		/// </summary>
		private static void InitAccXMLTags(ref string[] xmlTags) {
			//2-80
			xmlTags[0] = "Posteringstype";
			xmlTags[1] = "Posteringsdato";
			xmlTags[2] = "Rentedato";
			xmlTags[3] = "Valutakode";
			xmlTags[4] = "Valutakurs";
			xmlTags[5] = "Belob";
			xmlTags[6] = "Posteringstekst";
			xmlTags[7] = "Egenreference";
			xmlTags[8] = "Afsenderreference";
			xmlTags[9] = "Bankreference";
			xmlTags[10] = "Saldo";
			//835-871
			xmlTags[11] = "Tekst";
			xmlTags[12] = "Kontonavn";
			xmlTags[13] = "IBAN";
			xmlTags[14] = "Tilbageforsel";
			xmlTags[15] = "Indbetaler1";
			xmlTags[16] = "Indbetaler2";
			xmlTags[17] = "Indbetaler3";
			xmlTags[18] = "Indbetaler4";
			xmlTags[19] = "Indbetaler5";
			xmlTags[20] = "Debitorident";
			xmlTags[21] = "Refprimdok";
			xmlTags[22] = "Meddelelsesnr";
			xmlTags[23] = "Arkivopl";
			xmlTags[24] = "Refkode1";
			xmlTags[25] = "Reftekst1";
			xmlTags[26] = "Refkode2";
			xmlTags[27] = "Reftekst2";
			xmlTags[28] = "Refkode3";
			xmlTags[29] = "Reftekst3";
			xmlTags[30] = "Refkode4";
			xmlTags[31] = "Reftekst4";
			xmlTags[32] = "Refkode5";
			xmlTags[33] = "Reftekst5";
			xmlTags[34] = "Refkode6";
			xmlTags[35] = "Reftekst6";
		}

		/// <summary>
		/// Builds a type "3" record in this order: sender reg and account, DDMMYY date, amount
		/// right-aligned in 15, advis flag, sender reference in 20, receiver reg and account, four
		/// spaces, and receiver reference in 20. Every child read must exist: SelectSingleNode
		/// returns null for a missing element, and reading InnerText then throws
		/// NullReferenceException.
		/// </summary>
		internal static void CreateDomesticAccountTransferShort(ref string strBetaling, ref XmlNode objNode) {
			strBetaling = "3";
			// Reg number and account are joined without padding, so their widths come straight
			// from the XML.
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += FormatShortDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			// PadLeft and PadRight only widen a value. A value longer than its field is kept whole
			// and pushes every later field to the right.
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
			// Afsenderadvis "0" is written as "N"; any other text is copied verbatim, at its own
			// length.
			if (objNode.SelectSingleNode("Afsenderadvis").InnerText.Equals("0")) {
				strBetaling += "N";
			} else {
				strBetaling += objNode.SelectSingleNode("Afsenderadvis").InnerText;
			}
			strBetaling += objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(20);
			strBetaling += objNode.SelectSingleNode("Modtagerbankregnr").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText;
			strBetaling += "".PadRight(4);
			strBetaling += objNode.SelectSingleNode("Modtagerreference").InnerText.PadRight(20);
		}

		/// <summary>
		/// Builds a type "6" record. It follows the type "3" layout up to the sender reference. It
		/// then adds a J/N sender flag, the sender name, address and postal code blocks, a blank
		/// block of the same widths, the receiver reg and account, and the advis block.
		/// </summary>
		internal static void CreateDomesticAccountTransferLongLet(ref string strBetaling, ref XmlNode objNode) {
			XmlNodeList nodeList;
			XmlNode objNewNode;
			int intTlr;
			string strFiller = "";

			strBetaling = "6";
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += FormatShortDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
			if (objNode.SelectSingleNode("Afsenderadvis").InnerText.Equals("0")) {
				strBetaling += "N";
			} else {
				strBetaling += objNode.SelectSingleNode("Afsenderadvis").InnerText;
			}
			strBetaling += objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(20);
			// J when Afsender1 contains anything besides whitespace, N otherwise; the text itself
			// is written below either way.
			if (!objNode.SelectSingleNode("Afsender1").InnerText.Trim().Equals("")) {
				strBetaling += "J";
			} else {
				strBetaling += "N";
			}
			strBetaling += strFiller.PadRight(18);
			strBetaling += objNode.SelectSingleNode("Afsender1").InnerText.PadRight(32);
			strBetaling += objNode.SelectSingleNode("Afsender3").InnerText.PadRight(32);
			strBetaling += objNode.SelectSingleNode("Afsenderpostnr").InnerText.PadRight(4);
			// Four space-filled fields with the same widths as the sender block just written (18,
			// 32, 32 and 4).
			strBetaling += "".PadRight(18);
			strBetaling += "".PadRight(32);
			strBetaling += "".PadRight(32);
			strBetaling += "".PadRight(4);
			strBetaling += objNode.SelectSingleNode("Modtagerbankregnr").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText;

			nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			// Three-digit advis count padded with zeros: 2 lines give "002" and 12 give "012". At
			// 1000 lines or more the repeat count goes negative and the String constructor throws
			// ArgumentOutOfRangeException.
			strBetaling += new String('0', 3 - nodeList.Count.ToString().Length) + nodeList.Count.ToString();
			// The guard is needed because a do-while body runs at least once. On an empty list,
			// Item(0) returns null and reading InnerText would throw. Each Tekst is appended
			// unpadded.
			if (nodeList.Count > 0) {
				intTlr = 0;
				do {
					objNewNode = nodeList.Item(intTlr);
					strBetaling += objNewNode.InnerText;
					intTlr++;
				} while (intTlr < nodeList.Count);
			}
        }

		/// <summary>
		/// Builds a "K061" record with the same fields as the type "6" record. It uses an
		/// eight-digit DDMMYYYY date and has no 86-character blank block before the receiver
		/// account.
		/// </summary>
		internal static void CreateDomesticAccountTransferLongAcc(ref string strBetaling, ref XmlNode objNode) {
            XmlNodeList nodeList;
            XmlNode objNewNode;
            int intTlr;
            string strFiller = "";

            strBetaling = "K061";
            strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
            strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
            strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
            if (objNode.SelectSingleNode("Afsenderadvis").InnerText.Equals("0")) {
                strBetaling += "N";
            } else {
                strBetaling += objNode.SelectSingleNode("Afsenderadvis").InnerText;
            }
            strBetaling += objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(20);
            if (!objNode.SelectSingleNode("Afsender1").InnerText.Trim().Equals("")) {
                strBetaling += "J";
            } else {
                strBetaling += "N";
            }
            // PadLeft on an empty string gives 18 spaces, the same result as PadRight in the other
            // builders.
            strBetaling += strFiller.PadLeft(18);
            strBetaling += objNode.SelectSingleNode("Afsender1").InnerText.PadRight(32);
            strBetaling += objNode.SelectSingleNode("Afsender3").InnerText.PadRight(32);
            strBetaling += objNode.SelectSingleNode("Afsenderpostnr").InnerText.PadRight(4);
            strBetaling += objNode.SelectSingleNode("Modtagerbankregnr").InnerText;
            strBetaling += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText;

            nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            strBetaling += new String('0', 3 - nodeList.Count.ToString().Length) + nodeList.Count.ToString();
            if (nodeList.Count > 0) {
                intTlr = 0;
                do {
                    objNewNode = nodeList.Item(intTlr);
                    strBetaling += objNewNode.InnerText;
                    intTlr++;
                } while (intTlr < nodeList.Count);
            }
        }

		/// <summary>
		/// The record type is whatever Betalingsmetode holds, and it also picks the tail: "K106"
		/// ends with Kanal and Modtagerreference, and any other value ends with the counted advis
		/// block. This layout has no advis flag and no sender reference.
		/// </summary>
		internal static void CreateDomesticEuroTransfer(ref string strBetaling, ref XmlNode objNode) {
			XmlNodeList nodeList;
			XmlNode objNewNode;
			int intTlr;

			strBetaling = objNode.SelectSingleNode("Betalingsmetode").InnerText;
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
			strBetaling += objNode.SelectSingleNode("Modtagerbankregnr").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText;
			// The J/N flag reports whether Kategorikode has non-blank text; the code itself
			// follows after the country code.
			if (!objNode.SelectSingleNode("Kategorikode").InnerText.Trim().Equals("")) {
				strBetaling += "J";
			} else {
				strBetaling += "N";
			}
			strBetaling += objNode.SelectSingleNode("Modtagerhjemlandskode").InnerText;
			strBetaling += objNode.SelectSingleNode("Kategorikode").InnerText;
			strBetaling += objNode.SelectSingleNode("Indforsel").InnerText;
			// The four supplementary declaration fields are joined with no separator or padding.
			strBetaling += objNode.SelectSingleNode("Suppanmeldelse1").InnerText + objNode.SelectSingleNode("Suppanmeldelse2").InnerText + objNode.SelectSingleNode("Suppanmeldelse3").InnerText + objNode.SelectSingleNode("Suppanmeldelse4").InnerText;
			if (objNode.SelectSingleNode("Betalingsmetode").InnerText == "K106") {
				strBetaling += objNode.SelectSingleNode("Kanal").InnerText;
				strBetaling += objNode.SelectSingleNode("Modtagerreference").InnerText;
			} else {
				nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
				strBetaling += new String('0', 3 - nodeList.Count.ToString().Length) + nodeList.Count.ToString();
				if (nodeList.Count > 0) {
					intTlr = 0;
					do {
						objNewNode = nodeList.Item(intTlr);
						strBetaling += objNewNode.InnerText;
						intTlr++;
					} while (intTlr < nodeList.Count);
				}
			}
		}

		/// <summary>
		/// Builds a "K006" record. After the common sender prefix come the J/N sender flag and
		/// sender address blocks, then a creditor number zero-padded to 10, Kanal, a debtor
		/// identification zero-padded to 19, and the advis block.
		/// </summary>
		internal static void CreateDomesticPaymentform(ref string strBetaling, ref XmlNode objNode) {
			XmlNodeList nodeList;
			XmlNode objNewNode;
			int intTlr;
			string strFiller = "";

			strBetaling = "K006";
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
			if (objNode.SelectSingleNode("Afsenderadvis").InnerText.Equals("0")) {
				strBetaling += "N";
			} else {
				strBetaling += objNode.SelectSingleNode("Afsenderadvis").InnerText;
			}
			strBetaling += objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(20);
			if (!objNode.SelectSingleNode("Afsender1").InnerText.Trim().Equals("")) {
				strBetaling += "J";
			} else {
				strBetaling += "N";
			}
			strBetaling += strFiller.PadRight(18);
			strBetaling += objNode.SelectSingleNode("Afsender1").InnerText.PadRight(32);
			strBetaling += objNode.SelectSingleNode("Afsender3").InnerText.PadRight(32);
			strBetaling += objNode.SelectSingleNode("Afsenderpostnr").InnerText.PadRight(4);
			// PadLeft with '0' turns "12345" into "0000012345"; a longer value is kept whole.
			strBetaling += objNode.SelectSingleNode("Kreditornummer").InnerText.PadLeft(10, '0');
			strBetaling += objNode.SelectSingleNode("Kanal").InnerText;
			//'Afsenderreference= debitoridentifikation. Data flyttes til Modtagerreference
			//'Modtagerreference skal være numerisk--> giver fejl i debitorservice
			strBetaling += objNode.SelectSingleNode("Debitoridentifikation").InnerText.PadLeft(19, '0');
			nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			strBetaling += new String('0', 3 - nodeList.Count.ToString().Length) + nodeList.Count.ToString();
			if (nodeList.Count > 0) {
				intTlr = 0;
				do {
					objNewNode = nodeList.Item(intTlr);
					strBetaling += objNewNode.InnerText;
					intTlr++;
				} while (intTlr < nodeList.Count);
			}
		}

		/// <summary>
		/// Builds a short "K020" record with the fixed code "71" after the creditor number and the
		/// debtor identification zero-padded to 15 digits. It has no advis block.
		/// </summary>
		internal static void CreateDomesticPaymentform71(ref string strBetaling, ref XmlNode objNode) {
			strBetaling = "K020";
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
			if (objNode.SelectSingleNode("Afsenderadvis").InnerText.Equals("0")) {
				strBetaling += "N";
			} else {
				strBetaling += objNode.SelectSingleNode("Afsenderadvis").InnerText;
			}
			strBetaling += objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(20);
			strBetaling += objNode.SelectSingleNode("Kreditornummer").InnerText;
			strBetaling += "71";
			strBetaling += objNode.SelectSingleNode("Debitoridentifikation").InnerText.PadLeft(15, '0');
		}

		/// <summary>
		/// Builds a "K073" record: the fixed code "73" after the creditor number, then the J/N
		/// sender flag, sender address blocks and the advis block. It has no debtor identification.
		/// </summary>
		internal static void CreateDomesticPaymentform73(ref string strBetaling, ref XmlNode objNode) {
			XmlNodeList nodeList;
			XmlNode objNewNode;
			int intTlr;
			string strFiller = "";

			strBetaling = "K073";
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
			if (objNode.SelectSingleNode("Afsenderadvis").InnerText.Equals("0")) {
				strBetaling += "N";
			} else {
				strBetaling += objNode.SelectSingleNode("Afsenderadvis").InnerText;
			}
			strBetaling += objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(20);
			strBetaling += objNode.SelectSingleNode("Kreditornummer").InnerText;
			strBetaling += "73";
			if (!objNode.SelectSingleNode("Afsender1").InnerText.Trim().Equals("")) {
				strBetaling += "J";
			} else {
				strBetaling += "N";
			}
			strBetaling += strFiller.PadRight(18);
			strBetaling += objNode.SelectSingleNode("Afsender1").InnerText.PadRight(32);
			strBetaling += objNode.SelectSingleNode("Afsender3").InnerText.PadRight(32);
			strBetaling += objNode.SelectSingleNode("Afsenderpostnr").InnerText.PadRight(4);
			nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			strBetaling += new String('0', 3 - nodeList.Count.ToString().Length) + nodeList.Count.ToString();
			if (nodeList.Count > 0) {
				intTlr = 0;
				do {
					objNewNode = nodeList.Item(intTlr);
					strBetaling += objNewNode.InnerText;
					intTlr++;
				} while (intTlr < nodeList.Count);
			}
		}

		/// <summary>
		/// Builds a "K075" record: the fixed code "75" after the creditor number, the debtor
		/// identification zero-padded to 16 digits, then the advis block.
		/// </summary>
		internal static void CreateDomesticPaymentform75(ref string strBetaling, ref XmlNode objNode) {
			XmlNodeList nodeList;
			XmlNode objNewNode;
			int intTlr;

			strBetaling = "K075";
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
			if (objNode.SelectSingleNode("Afsenderadvis").InnerText.Equals("0")) {
				strBetaling += "N";
			} else {
				strBetaling += objNode.SelectSingleNode("Afsenderadvis").InnerText;
			}
			strBetaling += objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(20);
			strBetaling += objNode.SelectSingleNode("Kreditornummer").InnerText;
			strBetaling += "75";
			strBetaling += objNode.SelectSingleNode("Debitoridentifikation").InnerText.PadLeft(16, '0');
			nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			strBetaling += new String('0', 3 - nodeList.Count.ToString().Length) + nodeList.Count.ToString();
			if (nodeList.Count > 0) {
				intTlr = 0;
				do {
					objNewNode = nodeList.Item(intTlr);
					strBetaling += objNewNode.InnerText;
					intTlr++;
				} while (intTlr < nodeList.Count);
			}
		}

		/// <summary>
		/// Builds a type "9" record with a DDMMYY date. Sender reference, creditor number and
		/// receiver reference are appended with no padding, so each keeps the length it has in the
		/// XML.
		/// </summary>
		internal static void CreateDomesticErhvervsserviceTransfer(ref string strBetaling, ref XmlNode objNode) {
			XmlNodeList nodeList;
			XmlNode objNewNode;
			int intTlr;

			strBetaling = "9";
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += FormatShortDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
			if (objNode.SelectSingleNode("Afsenderadvis").InnerText.Equals("0")) {
				strBetaling += "N";
			} else {
				strBetaling += objNode.SelectSingleNode("Afsenderadvis").InnerText;
			}
			strBetaling += objNode.SelectSingleNode("Afsenderreference").InnerText;
			strBetaling += objNode.SelectSingleNode("Kreditornummer").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtagerreference").InnerText;
			nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			strBetaling += new String('0', 3 - nodeList.Count.ToString().Length) + nodeList.Count.ToString();
			if (nodeList.Count > 0) {
				intTlr = 0;
				do {
					objNewNode = nodeList.Item(intTlr);
					strBetaling += objNewNode.InnerText;
					intTlr++;
				} while (intTlr < nodeList.Count);
			}
		}

		/// <summary>
		/// Builds a "K014" record. Unlike the other domestic layouts, the sender part is the
		/// account number alone, without Afsenderbankregnr. It ends with the receiver reg and
		/// account.
		/// </summary>
		internal static void CreateDomesticGiroAccountTransfer(ref string strBetaling, ref XmlNode objNode) {
			strBetaling = "K014";
			strBetaling += objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
			if (objNode.SelectSingleNode("Afsenderadvis").InnerText.Equals("0")) {
				strBetaling += "N";
			} else {
				strBetaling += objNode.SelectSingleNode("Afsenderadvis").InnerText;
			}
			strBetaling += objNode.SelectSingleNode("Modtagerbankregnr").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText;
		}

		/// <summary>
		/// Builds a "K017" record with only the sender account, DDMMYYYY date, amount, advis flag
		/// and receiver account.
		/// </summary>
		internal static void CreateDomesticAccountGiroTransfer(ref string strBetaling, ref XmlNode objNode) {
			strBetaling = "K017";
			strBetaling += objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
			if (objNode.SelectSingleNode("Afsenderadvis").InnerText.Equals("0")) {
				strBetaling += "N";
			} else {
				strBetaling += objNode.SelectSingleNode("Afsenderadvis").InnerText;
			}
			strBetaling += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText;
		}

		/// <summary>
		/// Builds a type "5" record. After the sender reference come one space and 18 spaces, then
		/// the sender and receiver name and address fields with no padding, and the advis block.
		/// </summary>
		internal static void CreateDomesticCheckTransfer(ref string strBetaling, ref XmlNode objNode) {
			XmlNodeList nodeList;
			XmlNode objNewNode;
			int intTlr;
			string strFiller = "";

			strBetaling = "5";
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += FormatShortDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(15);
			if (objNode.SelectSingleNode("Afsenderadvis").InnerText.Equals("0")) {
				strBetaling += "N";
			} else {
				strBetaling += objNode.SelectSingleNode("Afsenderadvis").InnerText;
			}
			strBetaling += objNode.SelectSingleNode("Afsenderreference").InnerText;
			strBetaling += " ";
			strBetaling += strFiller.PadRight(18);
			strBetaling += objNode.SelectSingleNode("Afsender1").InnerText;
			strBetaling += objNode.SelectSingleNode("Afsender3").InnerText;
			strBetaling += objNode.SelectSingleNode("Afsenderpostnr").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtagerattention").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtagernavn").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtageradresse").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtagerpostnr").InnerText;
			nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			strBetaling += new String('0', 3 - nodeList.Count.ToString().Length) + nodeList.Count.ToString();
			if (nodeList.Count > 0) {
				intTlr = 0;
				do {
					objNewNode = nodeList.Item(intTlr);
					strBetaling += objNewNode.InnerText;
					intTlr++;
				} while (intTlr < nodeList.Count);
			}
		}

		/// <summary>
		/// Builds a "K037" record in which most text fields are 35-character blocks. Defaults
		/// replace empty inputs: Kurstype becomes "N" and Omkostningskode1 becomes "1".
		/// Modvaerdibelob "0" gives a 14-space counter-value, and the fee flag is N when
		/// Gebyrkontonr is empty or ten zeros. The record ends with 153 spaces.
		/// </summary>
		internal static void CreateForeignTranfer(ref string strBetaling, ref XmlNode objNode) {
			XmlNodeList nodeList;
			XmlNode objNewNode;
			int intTlr;
			string strFiller = "";

			strBetaling = "K037";
			strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Kanal").InnerText;
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;

			strBetaling += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(35);
			strBetaling += objNode.SelectSingleNode("Valutakode").InnerText;
			// Amounts in the foreign layouts are right-aligned in 14 characters, not the 15 used
			// by the domestic ones.
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(14);

			strBetaling += objNode.SelectSingleNode("Modvaerdivalutakode").InnerText.PadRight(3);
			if (objNode.SelectSingleNode("Modvaerdibelob").InnerText == "0") {
				strBetaling += strFiller.PadLeft(14);

			} else {
				strBetaling += objNode.SelectSingleNode("Modvaerdibelob").InnerText.PadLeft(14);
			}

			// Receiver and receiver-bank details form eight 35-character blocks; postal code and
			// city share one block through TrimPostnrBy.
			strBetaling += (
							objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(35)
							+ objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(35)
							+ TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText).PadRight(35)
							+ objNode.SelectSingleNode("Modtagerland").InnerText.PadRight(35)
							+ objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(35)
							+ objNode.SelectSingleNode("Modtagerbankadresse").InnerText.PadRight(35)
							+ TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText).PadRight(35)
							+ objNode.SelectSingleNode("Modtagerbankland").InnerText.PadRight(35)
							);

			nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			// Advis lines are padded to 35 and topped up with blank blocks to four. Two lines give
			// the two texts plus two blank blocks, 140 characters in all, and no lines give four
			// blank blocks. With more than four lines, all are written and no blank block is
			// added.
			if (nodeList.Count > 0) {
				intTlr = 0;
				do {
					objNewNode = nodeList.Item(intTlr);
					strBetaling += objNewNode.InnerText.PadRight(35);
					intTlr++;
				} while (intTlr < nodeList.Count);
				if (nodeList.Count < 4) {
					intTlr = 0;
					do {
						strBetaling += strFiller.PadRight(35);
						intTlr++;
					} while (intTlr < 4 - nodeList.Count);
				}
			} else {
				intTlr = 0;
				do {
					strBetaling += strFiller.PadRight(35);
					intTlr++;
				} while (intTlr < 4);
			}

			// The three bank message blocks are followed by 105 spaces, the width of three more
			// empty 35-character blocks.
			strBetaling += objNode.SelectSingleNode("Bankmeddelelse1").InnerText.PadRight(35)
							+ objNode.SelectSingleNode("Bankmeddelelse2").InnerText.PadRight(35)
							+ objNode.SelectSingleNode("Bankmeddelelse3").InnerText.PadRight(35)
							+ "".PadRight(105);
			if (objNode.SelectSingleNode("Kurstype").InnerText.Equals("")) {
				strBetaling += "N";
			} else {
				strBetaling += objNode.SelectSingleNode("Kurstype").InnerText;
			}
			// Kursaftalenummer is zero-padded to 10 and Kurs is right-aligned in 14 with spaces.
			strBetaling += objNode.SelectSingleNode("Kursaftalenummer").InnerText.PadLeft(10, '0');
			strBetaling += objNode.SelectSingleNode("Kurs").InnerText.PadLeft(14);
			// N marks no separate fee account. The reg and account are still written below, joined
			// and padded to 14.
			if (objNode.SelectSingleNode("Gebyrkontonr").InnerText == "" || objNode.SelectSingleNode("Gebyrkontonr").InnerText == "0000000000") {
				strBetaling += "N";
			} else {
				strBetaling += "J";
			}
			strBetaling += (objNode.SelectSingleNode("Gebyrregnr").InnerText + objNode.SelectSingleNode("Gebyrkontonr").InnerText).PadRight(14);
			if (objNode.SelectSingleNode("Omkostningskode1").InnerText.Equals("")) {
				strBetaling += "1";
			} else {
				strBetaling += objNode.SelectSingleNode("Omkostningskode1").InnerText;
			}
			strBetaling += strFiller.PadRight(153);
		}

		/// <summary>
		/// Builds a "K084" record. Most fields are appended unpadded except the amount in 14 and
		/// the blank 35-character blocks that top missing advis lines up to four; the advis texts
		/// themselves are not padded. It ends with the exchange-rate fields, the J/N Kategorikode
		/// flag and the declaration fields.
		/// </summary>
		internal static void CreateForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode) {
			XmlNodeList nodeList;
			XmlNode objNewNode;
			int intTlr;
			string strFiller = "";

			strBetaling = "K084";
			strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText;
			strBetaling += objNode.SelectSingleNode("Valutakode").InnerText;
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(14);
			strBetaling += objNode.SelectSingleNode("Modvaerdivalutakode").InnerText;
			strBetaling += objNode.SelectSingleNode("Modvaerdibelob").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtagernavn").InnerText
							+ objNode.SelectSingleNode("Modtageradresse").InnerText
							+ TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText)
							+ objNode.SelectSingleNode("Modtagerland").InnerText;

			nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			if (nodeList.Count > 0) {
				intTlr = 0;
				do {
					objNewNode = nodeList.Item(intTlr);
					strBetaling += objNewNode.InnerText;
					intTlr++;
				} while (intTlr < nodeList.Count);
				// Each missing line up to four adds 35 spaces, so one text line is followed by 105
				// spaces.
				if (nodeList.Count < 4) {
					intTlr = 0;
					do {
						strBetaling += strFiller.PadRight(35);
						intTlr++;
					} while (intTlr < 4 - nodeList.Count);
				}
			} else {
				intTlr = 0;
				do {
					strBetaling += strFiller.PadRight(35);
					intTlr++;
				} while (intTlr < 4);
			}

			strBetaling += objNode.SelectSingleNode("Kurstype").InnerText;
			strBetaling += objNode.SelectSingleNode("Kursaftalenummer").InnerText;
			strBetaling += objNode.SelectSingleNode("Kurs").InnerText;
			if (!objNode.SelectSingleNode("Kategorikode").InnerText.Trim().Equals("")) {
				strBetaling += "J";
			} else {
				strBetaling += "N";
			}
			strBetaling += objNode.SelectSingleNode("Modtagerhjemlandskode").InnerText;
			strBetaling += objNode.SelectSingleNode("Kategorikode").InnerText;
			strBetaling += objNode.SelectSingleNode("Indforsel").InnerText;
			strBetaling += objNode.SelectSingleNode("Suppanmeldelse1").InnerText + objNode.SelectSingleNode("Suppanmeldelse2").InnerText + objNode.SelectSingleNode("Suppanmeldelse3").InnerText + objNode.SelectSingleNode("Suppanmeldelse4").InnerText;
		}

		/// <summary>
		/// Builds a "K088" record with the receiver and sender name and address groups joined
		/// unpadded; the sender group includes Afsender4 and a postal code and city from
		/// TrimPostnrBy. It allows eight advis lines: each missing one up to eight becomes 35
		/// spaces, and with none the block is 280 spaces.
		/// </summary>
		internal static void CreateForeignCheckTranfer(ref string strBetaling, ref XmlNode objNode) {
			XmlNodeList nodeList;
			XmlNode objNewNode;
			int intTlr;
			string strFiller = "";

			strBetaling = "K088";
			strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
			strBetaling += objNode.SelectSingleNode("Modtagernavn").InnerText
							+ objNode.SelectSingleNode("Modtageradresse").InnerText
							+ TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText)
							+ objNode.SelectSingleNode("Modtagerland").InnerText;
			strBetaling += objNode.SelectSingleNode("Valutakode").InnerText;
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(14);
			strBetaling += objNode.SelectSingleNode("Modvaerdivalutakode").InnerText;
			strBetaling += objNode.SelectSingleNode("Modvaerdibelob").InnerText;
			strBetaling += objNode.SelectSingleNode("Kanal").InnerText;
			strBetaling += objNode.SelectSingleNode("Afsender1").InnerText + objNode.SelectSingleNode("Afsender3").InnerText + objNode.SelectSingleNode("Afsender4").InnerText + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText);

			nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			if (nodeList.Count > 0) {
				intTlr = 0;
				do {
					objNewNode = nodeList.Item(intTlr);
					strBetaling += objNewNode.InnerText;
					intTlr++;
				} while (intTlr < nodeList.Count);
				if (nodeList.Count < 8) {
					intTlr = 0;
					do {
						strBetaling += strFiller.PadRight(35);
						intTlr++;
					} while (intTlr < 8 - nodeList.Count);
				}
			} else {
				intTlr = 0;
				do {
					strBetaling += strFiller.PadRight(35);
					intTlr++;
				} while (intTlr < 8);
			}

			strBetaling += objNode.SelectSingleNode("Kurstype").InnerText;
			strBetaling += objNode.SelectSingleNode("Kursaftalenummer").InnerText;
			strBetaling += objNode.SelectSingleNode("Kurs").InnerText;
		}

		/// <summary>
		/// Builds a "K086" record with both account numbers in 35-character blocks and the amount
		/// in 14. Then come four receiver blocks, four receiver-bank blocks, three bank messages
		/// plus one blank block, four advis blocks padded as in K037, and a cost code defaulting to
		/// "1".
		/// </summary>
		internal static void CreateTransferForeignAccount(ref string strBetaling, ref XmlNode objNode) {
			XmlNodeList nodeList;
			XmlNode objNewNode;
			int intTlr;
			string strFiller = "";

			strBetaling = "K086";
			strBetaling += FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
			strBetaling += objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadRight(35);
			strBetaling += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(35);
			strBetaling += objNode.SelectSingleNode("Valutakode").InnerText;
			strBetaling += objNode.SelectSingleNode("Belob").InnerText.PadLeft(14);
			strBetaling += objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(35)
							+ objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(35)
							+ TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText).PadRight(35)
							+ objNode.SelectSingleNode("Modtagerland").InnerText.PadRight(35);
			strBetaling += objNode.SelectSingleNode("Modtagerbanknavn").InnerText.PadRight(35)
							+ objNode.SelectSingleNode("Modtagerbankadresse").InnerText.PadRight(35)
							+ TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText).PadRight(35)
							+ objNode.SelectSingleNode("Modtagerbankland").InnerText.PadRight(35);



			strBetaling += objNode.SelectSingleNode("Bankmeddelelse1").InnerText.PadRight(35)
							+ objNode.SelectSingleNode("Bankmeddelelse2").InnerText.PadRight(35)
							+ objNode.SelectSingleNode("Bankmeddelelse3").InnerText.PadRight(35)
							+ strFiller.PadRight(35);

			nodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			if (nodeList.Count > 0) {
				intTlr = 0;
				do {
					objNewNode = nodeList.Item(intTlr);
					strBetaling += objNewNode.InnerText.PadRight(35);
					intTlr++;
				} while (intTlr < nodeList.Count);
				if (nodeList.Count < 4) {
					intTlr = 0;
					do {
						strBetaling += strFiller.PadRight(35);
						intTlr++;
					} while (intTlr < 4 - nodeList.Count);
				}
			} else {
				intTlr = 0;
				do {
					strBetaling += strFiller.PadRight(35);
					intTlr++;
				} while (intTlr < 4);
			}

			if (objNode.SelectSingleNode("Omkostningskode1").InnerText == "") {
				strBetaling += "1";
			} else {
				strBetaling += objNode.SelectSingleNode("Omkostningskode1").InnerText;
			}
		}

		/// <summary>
		/// Turns a YYYYMMDD string into DDMMYY by taking the day at 6 to 7, the month at 4 to 5 and
		/// the year digits at 2 to 3. Input shorter than eight characters throws
		/// ArgumentOutOfRangeException, and dashed dates do not fit these positions.
		/// </summary>
		private static String FormatShortDate(string strDate) {
			//DDMMÅÅ
			return strDate.Substring(6, 2) + strDate.Substring(4, 2) + strDate.Substring(2, 2);
		}

		/// <summary>
		/// Uses the same positions as FormatShortDate but keeps the full four-digit year, so
		/// YYYYMMDD becomes DDMMYYYY.
		/// </summary>
		private static string FormatLongDate(String strDate) {
			//DDMMÅÅÅÅ
			return strDate.Substring(6, 2) + strDate.Substring(4, 2) + strDate.Substring(0, 4);
		}

		/// <summary>
		/// Joins postal code and city with one space and ties the result's length to the original
		/// postal code field. Characters freed by trimming are appended as trailing spaces after
		/// the city, and three-digit codes get a leading zero.
		/// </summary>
		private static String TrimPostnrBy(string strPostnr, string strBy) {
			int intByte = 0;
			string strNull = "";
			string strFiller = "";
			int intPlads = 0;
			int intPosLen = strPostnr.Length;

			if (strPostnr.Trim().Length == 3) {
				strNull = "0" + strPostnr.Trim();
			} else {
				strNull = strPostnr.Trim();
			}
			intByte = strNull.Length;

			// intPlads is the untrimmed length minus the trimmed, zero-filled length minus one.
			// For "800   " (six characters) the code becomes "0800", intPlads is 6 − 4 − 1 = 1,
			// and the result is "0800 " + city + one space.
			intPlads = intPosLen - intByte - 1;
			if (intPlads > 0) {
				return strNull + " " + strBy + strFiller.PadRight(intPlads);
			} else {
				// When there is no room, the untrimmed code is used as given. Examples are "1000"
				// (4 − 4 − 1 = −1) and a bare "800" (3 − 4 − 1 = −2), so a bare three-digit code
				// gets no leading zero.
				return strPostnr + " " + strBy;
			}
		}
	}
}
