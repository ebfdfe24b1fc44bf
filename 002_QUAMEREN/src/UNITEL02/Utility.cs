/*
 * Builds one payment record at a time as a single text line of comma-separated, double-quoted
 * fields, reading each value from a named child element of a payment XML node. Each of the six
 * internal builders writes one record layout, using control values such as Betalingsmetode, Kanal
 * and Kanal2 to choose which elements fill which fields and where empty fields stand in. The
 * builders share no state: each rebuilds the ref string from scratch, and postal code and city
 * pairs are merged into one field by the private TrimPostnrBy helper. A field's position is set
 * only by how many fields were appended before it, so adding or dropping one append shifts every
 * later field.
 */
using System;
using Microsoft.VisualBasic;
using System.Xml;


namespace UNITEL02 {
	/// <summary>
	/// Holds only static members and no fields, so the builders can be called in any order without
	/// affecting one another.
	/// </summary>
	class Utility {

        /// <summary>
        /// Builds the domestic account transfer record, with Kanal deciding which recipient,
        /// notification and reference fields are filled. Kanal 5 leaves the recipient address
        /// empty, Kanal 1, 2 and 4 write the Advisering texts and sender block, and Kanal 3 and 5
        /// write only the currency there. The second Kanal switch reads objAdvisering, which is set
        /// by the first switch, so the two must stay in this order. Every element read must exist
        /// under objNode, because SelectSingleNode returns null for a missing element and reading
        /// InnerText on null throws.
        /// </summary>
        internal static void CreateDomesticAccountTransfer(ref String strBetaling, ref XmlNode objNode) {
			int Index;
			String strQuote = "," + Strings.Chr(34); // ,"
			String strBlank = Strings.Chr(34).ToString(); // "
			XmlNodeList objAdvisering;
			XmlNode objTekst;
			
			// The first field is the empty pair "" with no leading comma, and any earlier content
			// of strBetaling is discarded. Every later field is appended as strQuote, value,
			// strBlank, giving ,"value"; for example, a Betalingsmetode text X turns "" into
			// "","X".
			strBetaling = strBlank + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsmetode").InnerText + strBlank;
			// Nine empty fields, 3 to 11. The loop bounds match the field numbers, so the
			// recipient name becomes field 12.
			for (int i = 3; i <= 11; i++) strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagernavn").InnerText + strBlank;

			// Kanal 5 writes three empty fields in place of the address, postal line and country,
			// so both branches still fill fields 13 to 15.
			if (objNode.SelectSingleNode("Kanal").InnerText == "5")
			{
				strBetaling = strBetaling + strQuote + strBlank;
				strBetaling = strBetaling + strQuote + strBlank;
				strBetaling = strBetaling + strQuote + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtageradresse").InnerText + strBlank;
				strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText) + strBlank;
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerland").InnerText + strBlank;
			}

			// Field 16 is empty here. Field 17, written next, is the recipient account.
			strBetaling = strBetaling + strQuote + strBlank;

			// The account field depends on the registration number only when Kanal is 4 and Kanal2
			// is 100. In that case 2323 is joined with CPRnr, 2589 with Modtagernummer, and any
			// other value with Modtagerbankkontonr. Every other case joins the registration and
			// account number directly, with no separator; for example, 1234 and 5678 become
			// 12345678.
			if (objNode.SelectSingleNode("Kanal").InnerText == "4" && objNode.SelectSingleNode("Kanal2").InnerText == "100")
			{
				switch (objNode.SelectSingleNode("Modtagerbankregnr").InnerText)
				{
					case "2323":
						strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("CPRnr").InnerText + strBlank;
						break;
					case "2589":
						// An empty Modtagernummer sends SEnr into the same field instead.
						if (!string.IsNullOrEmpty(objNode.SelectSingleNode("Modtagernummer").InnerText))
						{
							strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("Modtagernummer").InnerText + strBlank;
						}
						else
						{
							strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("SEnr").InnerText + strBlank;
						}
						break;
					default:
						strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strBlank;
						break;
				}
			}
			
			else
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strBlank;
			}

			// Five empty fields, 18 to 22, close the recipient block before the Kanal-specific
			// block of fields 23 to 32.
			for (int i = 18; i <= 22; i++) {
				strBetaling = strBetaling + strQuote + strBlank; 
				}
			// Stays null unless Kanal is 1, 2 or 4. The second switch reads it only for Kanal 2
			// and 4, and the first switch has already set it for those.
			objAdvisering = null;

			// Every branch writes exactly ten fields, 23 to 32, so the amount lands in field 33
			// whatever the Kanal. Branch 1/2/4 writes four texts, a flag, three sender fields, a
			// currency and a flag. Branch 3/5 writes eight blanks, the currency and a blank. The
			// default branch writes ten blanks.
			switch (objNode.SelectSingleNode("Kanal").InnerText.ToString())
			{
				case "1":
				case "2":
				case "4":
					// For these channels the Advisering element must exist. An Advisering element
					// with no Tekst children gives Count 0, and the else branch then writes four
					// empty fields.
					objAdvisering = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
					if ((objAdvisering.Count > 0))
					{
						// Fields 23 to 26 receive exactly four entries. With more than four Tekst
						// elements, only the first four go here; for Kanal 2 and 4 the rest are
						// written later from field 54 on. With fewer than four, blanks pad the
						// gap, so two texts give text, text, blank, blank.
						if ((objAdvisering.Count > 4))
						{
							for (Index = 0; Index <= 3; Index++)
							{
								objTekst = objAdvisering.Item(Index);
								strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
							}
						}
						else
						{
							for (Index = 0; Index <= objAdvisering.Count - 1; Index++)
							{
								objTekst = objAdvisering.Item(Index);
								strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
							}
						}

						if ((objAdvisering.Count < 4))
						{
							// Adds 4 - Count blanks. With Count 1, Index runs from 0 to 2 and
							// three blanks are added.
							for (Index = 0; Index <= 4 - objAdvisering.Count - 1; Index++)
							{
								strBetaling = strBetaling + strQuote + strBlank; }
						}
					}

					else
					{
						for (Index = 0; Index <= 4 - 1; Index++) {
							strBetaling = strBetaling + strQuote + strBlank; }
					}

					// Field 27 is a 1/0 flag for whether Afsender1 is non-empty, and Afsender1's
					// own text follows in field 28.
					if (objNode.SelectSingleNode("Afsender1").InnerText.ToString() != string.Empty)
					{
						strBetaling = strBetaling + strQuote + 1 + strBlank; // AfsVirk = Ja
					}
					else
					{
						strBetaling = strBetaling + strQuote + 0 + strBlank; // AfsVirk = Nej
					}

					strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsender1").InnerText + strBlank;
					strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsender3").InnerText + strBlank;
					// The sender's postal code and city share field 30, merged by TrimPostnrBy in
					// the same way as the recipient's.
					strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText) + strBlank;

					// When Modvaerdivalutakode is set, it replaces Valutakode in field 31 and
					// field 32 becomes 1. Otherwise field 31 takes Valutakode and field 32 is 0.
					if (objNode.SelectSingleNode("Modvaerdivalutakode").InnerText.ToString() != string.Empty)
					{
						strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modvaerdivalutakode").InnerText + strBlank;
						strBetaling = strBetaling + strQuote + 1 + strBlank;
					}
					else
					{
						strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Valutakode").InnerText + strBlank;
						strBetaling = strBetaling + strQuote + 0 + strBlank;
					}
					break;
				case "3":
				case "5":
					// Eight blanks cover fields 23 to 30, so Valutakode lands in field 31, as it
					// does in the other branch.
					for (int i = 23; i <= 30; i++) { strBetaling = strBetaling + strQuote + strBlank; }
					strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Valutakode").InnerText + strBlank;
					strBetaling = strBetaling + strQuote + strBlank;
					break;
				default:
					// Ten blanks keep the field count for any Kanal outside 1 to 5.
					for (int i = 23; i <= 32; i++) { strBetaling = strBetaling + strQuote + strBlank; }
					break;
			}

			// Every comma in the amount text becomes a point, so 1250,75 is written as 1250.75.
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Belob").InnerText.Replace(",", ".") + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsdato").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Indforsel").InnerText + strBlank;
			// Field 36 is empty. Field 37 joins the sender registration and account numbers with
			// no separator.
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderreference").InnerText + strBlank;
			// Tjek om der er en kategorikode
			if (objNode.SelectSingleNode("Kategorikode").InnerText.ToString() != string.Empty)
			{
				// This flag is field 39. Modtagerhjemlandskode follows in field 40 and the
				// category code itself in field 41.
				strBetaling = strBetaling + strQuote + 1 + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + 0 + strBlank;
			}

			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerhjemlandskode").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kategorikode").InnerText + strBlank;
			// The four Suppanmeldelse parts are concatenated into the single field 42, with
			// nothing between them.
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Suppanmeldelse1").InnerText + objNode.SelectSingleNode("Suppanmeldelse2").InnerText + objNode.SelectSingleNode("Suppanmeldelse3").InnerText + objNode.SelectSingleNode("Suppanmeldelse4").InnerText + strBlank;
			// Eight blanks fill fields 43 to 50.
			for (int i = 43; i <= 50; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			// Field 51 carries Kanal2 only for Kanal 3 and 4, and is empty for every other Kanal.
			if ((objNode.SelectSingleNode("Kanal").InnerText.ToString() == "3") || (objNode.SelectSingleNode("Kanal").InnerText.ToString() == "4"))
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kanal2").InnerText + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + strBlank;
			}

			// Fills fields 52 to 93 according to the channel. Kanal 1 and 5 write all 42 as
			// blanks, and Kanal 3 puts Modtagerreference in field 53. Kanal 2 and 4 add the
			// overflow notification texts and three trailing fields. No case matches other Kanal
			// values, so for them the line ends after field 51.
			switch (objNode.SelectSingleNode("Kanal").InnerText.ToString())
			{
				case "1":
				case "5":
					for (int i = 52; i <= 93; i++) { strBetaling = strBetaling + strQuote + strBlank; }
					break;
				case "3":
					strBetaling = strBetaling + strQuote + strBlank;
					strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerreference").InnerText + strBlank;
					// Forty blanks, 54 to 93, complete the line after the reference.
					for (int i = 54; i <= 93; i++) { strBetaling = strBetaling + strQuote + strBlank; }
					break;
				case "2":
				case "4":
					strBetaling = strBetaling + strQuote + strBlank;
					// Field 53 takes Modtagerreference only for Kanal 4. Kanal 2 leaves it empty.
					if (objNode.SelectSingleNode("Kanal").InnerText == "4")
					{
						strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerreference").InnerText + strBlank;
					}
					else
					{
						strBetaling = strBetaling + strQuote + strBlank;
					}
					// Fields 54 to 90 hold the Tekst elements from the fifth on, followed by
					// blanks. With 7 texts, items 4 to 6 fill three fields and 41 - 7 = 34 blanks
					// follow, giving 37 in all. With exactly 41 texts, items 4 to 40 fill the 37
					// fields and no padding is added. With four or fewer texts, the else branch
					// writes 37 blanks.
					if ((objAdvisering.Count > 4))
					{
						// This loop only moves Index to 4. The next loop starts from that value,
						// which skips the four texts already placed in fields 23 to 26.
						for (Index = 0; Index <= 3; Index++)
						{
							objTekst = objAdvisering.Item(Index);
						}

						for (Index = Index; Index <= objAdvisering.Count - 1; Index++)
						{
							objTekst = objAdvisering.Item(Index);
							strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
						}
						if ((objAdvisering.Count < 41))
						{
							for (Index = 0; Index <= 41 - objAdvisering.Count - 1; Index++)
							{
								strBetaling = strBetaling + strQuote + strBlank;
							}
						}
					}
					else
					{
						for (Index = 4; Index <= 40; Index++) { strBetaling = strBetaling + strQuote + strBlank; }
					}
					// Field 91 is 0 for Kanal 4 and 1 for Kanal 2. Afsenderkundenummer and
					// Dokumentreference then fill fields 92 and 93.
					if ((objNode.SelectSingleNode("Kanal").InnerText != "2"))
					{
						strBetaling = strBetaling + strQuote + 0 + strBlank;
					}
					else
					{
						strBetaling = strBetaling + strQuote + 1 + strBlank;
					}
					strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderkundenummer").InnerText + strBlank;
					strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Dokumentreference").InnerText + strBlank;
					break;
			}
		}

	

        /// <summary>
        /// Builds the domestic record that carries Kreditornummer in field 17 and
        /// Debitoridentifikation after the Kanal field. Unlike the account transfer, it does not
        /// branch on Kanal: the recipient address, Advisering texts and sender block are always
        /// written, and Kanal is copied into field 45 as a plain value. The Advisering element must
        /// exist, because its Tekst list is read unconditionally and reused for the overflow texts
        /// near the end. The record ends at field 93.
        /// </summary>
        internal static void CreateDomesticPaymentformTransfer(ref String strBetaling, ref XmlNode objNode) {
			int Index;
			String strQuote = "," + Strings.Chr(34); // ,"
			String strBlank = Strings.Chr(34).ToString(); // "
			XmlNodeList objAdvisering;
			XmlNode objTekst;

			strBetaling = strBlank + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsmetode").InnerText + strBlank;
			for (int i = 3; i <= 11; i++) {
				strBetaling = strBetaling + strQuote + strBlank; 
				}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagernavn").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtageradresse").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText) + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerland").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kreditornummer").InnerText + strBlank;
			// Fields 18 to 22 are empty, so the four Advisering entries start at field 23, as in
			// the other layouts.
			for (int i = 18; i <= 22; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			objAdvisering = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			if ((objAdvisering.Count > 0))
			{
				// Same four-slot rule as the account transfer: the first four texts, or all of
				// them padded with blanks to four.
				if ((objAdvisering.Count > 4))
				{
					for (Index = 0; Index <= 4 - 1; Index++)
					{
						objTekst = objAdvisering.Item(Index);
						strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
					}
				}
				else
				{
					for (Index = 0; Index <= objAdvisering.Count - 1; Index++)
					{
						objTekst = objAdvisering.Item(Index);
						strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
					}
				}
				if ((objAdvisering.Count < 4))
				{
					for (Index = 0; Index <= 4 - objAdvisering.Count - 1; Index++)
					{
						strBetaling = strBetaling + strQuote + strBlank;
					}
				}
			}
			else
			{
				for (Index = 0; Index <= 4 - 1; Index++) { strBetaling = strBetaling + strQuote + strBlank; }
			}
			if (objNode.SelectSingleNode("Afsender1").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + 1 + strBlank; // AfsVirk = Ja
			}
			else
			{
				strBetaling = strBetaling + strQuote + 0 + strBlank; // AfsVirk = Nej
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsender1").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsender3").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText) + strBlank;
			// The currency rule is the same as in the account transfer: a non-empty
			// Modvaerdivalutakode replaces Valutakode in field 31 and sets the flag in field 32 to
			// 1.
			if (objNode.SelectSingleNode("Modvaerdivalutakode").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modvaerdivalutakode").InnerText + strBlank;
				strBetaling = strBetaling + strQuote + 1 + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Valutakode").InnerText + strBlank;
				strBetaling = strBetaling + strQuote + 0 + strBlank;
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Belob").InnerText.Replace(",", ".") + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsdato").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Indforsel").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderreference").InnerText + strBlank;
			// Tjek om der er en kategorikode
			if (objNode.SelectSingleNode("Kategorikode").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + 1 + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + 0 + strBlank;
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerhjemlandskode").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kategorikode").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Suppanmeldelse1").InnerText + objNode.SelectSingleNode("Suppanmeldelse2").InnerText + objNode.SelectSingleNode("Suppanmeldelse3").InnerText + objNode.SelectSingleNode("Suppanmeldelse4").InnerText + strBlank;
			// Fields 43 and 44 are empty, Kanal goes to field 45 and Debitoridentifikation to
			// field 46. The five blanks that follow cover fields 47 to 51.
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kanal").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Debitoridentifikation").InnerText + strBlank;
			for (int i = 47; i <= 51; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			strBetaling = strBetaling + strQuote + strBlank;
			// After the empty field 52, Modtagerreference fills field 53.
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerreference").InnerText + strBlank;
			// Fields 54 to 90 carry the Tekst elements after the fourth, padded so that texts plus
			// blanks number 37 for up to 41 texts. The first loop only moves Index to 4, so the
			// second loop starts there.
			if ((objAdvisering.Count > 4))
			{
				for (Index = 0; Index <= 4 - 1; Index++)
				{
					objTekst = objAdvisering.Item(Index);
				}
				for (Index = Index; Index <= objAdvisering.Count - 1; Index++)
				{
					objTekst = objAdvisering.Item(Index);
					strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
				}
				if ((objAdvisering.Count < 41))
				{
					for (Index = 0; Index <= 41 - objAdvisering.Count - 1; Index++)
					{
						strBetaling = strBetaling + strQuote + strBlank;
					}
				}
			}
			else
			{
				for (Index = 4; Index <= 40; Index++) { strBetaling = strBetaling + strQuote + strBlank; }
			}
			// Fields 91 to 93 are left empty in this layout.
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
		}

        
        /// <summary>
        /// Builds the domestic check record: recipient name and address, no recipient account, the
        /// usual Advisering and sender blocks, and the Kanal value near the end. Fields 16 to 22
        /// are all empty because no account is written. Only the first four Advisering texts are
        /// used, and texts beyond the fourth are not written anywhere in this layout.
        /// </summary>
        internal static void CreateDomesticCheckTransfer(ref string strBetaling, ref XmlNode objNode) {
			int Index;
			string strQuote = "," + Strings.Chr(34); // ,"
			string strBlank = Strings.Chr(34).ToString(); // "
			XmlNodeList objAdvisering;
			XmlNode objTekst;
			
			strBetaling = strBlank + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsmetode").InnerText + strBlank;
			for (int i = 3; i <= 11; i++) { strBetaling = strBetaling + strQuote + strBlank;	}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagernavn").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtageradresse").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText) + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerland").InnerText + strBlank;

			// Seven blanks stand in place of fields 16 to 22.
			for (int i = 16; i <= 22; i++) {	strBetaling = strBetaling + strQuote + strBlank; }
			
			objAdvisering = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			if ((objAdvisering.Count > 0))
			{
				if ((objAdvisering.Count > 4))
				{
					for (Index = 0; Index <= 4 - 1; Index++)
					{
						objTekst = objAdvisering.Item(Index);
						strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
					}
				}
				else
				{
					for (Index = 0; Index <= objAdvisering.Count - 1; Index++)
					{
						objTekst = objAdvisering.Item(Index);
						strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
					}
				}

				if ((objAdvisering.Count < 4))
				{
					for (Index = 0; Index <= 4 - objAdvisering.Count - 1; Index++)  { strBetaling = strBetaling + strQuote + strBlank; }
				}
			}

			else
			{
				for (Index = 0; Index <= 4 - 1; Index++) { strBetaling = strBetaling + strQuote + strBlank; }
			}
			if (objNode.SelectSingleNode("Afsender1").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + 1 + strBlank; // AfsVirk = Ja
			}
			else
			{
				strBetaling = strBetaling + strQuote + 0 + strBlank; // AfsVirk = Nej
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsender1").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsender3").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText) + strBlank;
			if (objNode.SelectSingleNode("Modvaerdivalutakode").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modvaerdivalutakode").InnerText + strBlank;
				strBetaling = strBetaling + strQuote + 1 + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Valutakode").InnerText + strBlank;
				strBetaling = strBetaling + strQuote + 0 + strBlank;
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Belob").InnerText.Replace(",", ".") + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsdato").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Indforsel").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderreference").InnerText + strBlank;
			// Tjek om der er en kategorikode
			if (objNode.SelectSingleNode("Kategorikode").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + 1 + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + 0 + strBlank; 
			}
			
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerhjemlandskode").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kategorikode").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Suppanmeldelse1").InnerText + objNode.SelectSingleNode("Suppanmeldelse2").InnerText + objNode.SelectSingleNode("Suppanmeldelse3").InnerText + objNode.SelectSingleNode("Suppanmeldelse4").InnerText + strBlank;
			// After the Suppanmeldelse field 42, four blanks come before the Kanal value and fifty
			// blanks come after it. No reference or overflow texts are written here.
			for (int i = 39; i <= 42; i++) { strBetaling = strBetaling + strQuote + strBlank;	}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kanal").InnerText + strBlank;
			for (int i = 44; i <= 93; i++) { strBetaling = strBetaling + strQuote + strBlank; }
		}

 
        /// <summary>
        /// Builds the foreign account transfer record, with Betalingsmetode steering several
        /// fields. Method 56 leaves the bank country code empty and writes only the recipient
        /// account. Any other method writes the recipient bank's code, account, name, address,
        /// postal line, country and SWIFT in fields 16 to 22. Method 51 leaves the Kursaftalenummer
        /// and Kurs fields empty. Omkostningskode1 is appended after the final blank run, as field
        /// 94.
        /// </summary>
        internal static void CreateForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode) {
			int Index;
			string strQuote = "," + Strings.Chr(34); // ,"
			string strBlank = Strings.Chr(34).ToString(); // "
			XmlNodeList objAdvisering;
			XmlNode objTekst;

			strBetaling = strBlank + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsmetode").InnerText + strBlank;
			// Only eight blanks here, fields 3 to 10, because in this layout field 11 holds the
			// bank country code instead of a blank.
			for (int i = 3; i <= 10; i++) { strBetaling = strBetaling + strQuote + strBlank; }

			// 56.ToString() yields "56", so this is a plain text match on Betalingsmetode.
			if ((objNode.SelectSingleNode("Betalingsmetode").InnerText != 56.ToString()))
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbanklandekode").InnerText + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + strBlank;
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagernavn").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtageradresse").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText) + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerland").InnerText + strBlank;

			// Both branches write seven fields, 16 to 22. For method 56 these are a blank, the
			// joined registration and account number, and five blanks.
			if (objNode.SelectSingleNode("Betalingsmetode").InnerText == 56.ToString())
			{
				strBetaling = strBetaling + strQuote + strBlank;
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strBlank;
				for (int i = 18; i <= 22; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			}
			else
			{
				// Bank code and bank number are joined into field 16, and registration and account
				// number into field 17.
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText + strBlank;
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strBlank;
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbanknavn").InnerText + strBlank;
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankadresse").InnerText + strBlank;

				// TrimPostnrBy is called only when either part is non-empty. With both parts empty
				// it returns a single space, because its else branch joins two empty strings
				// around a space; the blank branch keeps that field empty instead.
				if ((objNode.SelectSingleNode("Modtagerbankpostnr").InnerText != string.Empty || objNode.SelectSingleNode("Modtagerbankby").InnerText != string.Empty))
				{
					strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText) + strBlank;
				}
				else
				{
					strBetaling = strBetaling + strQuote + strBlank;
				}
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankland").InnerText + strBlank;
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankswift").InnerText + strBlank;
			}
			objAdvisering = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			// The Advisering element must exist. Only its first four Tekst children are used in
			// this layout, padded with blanks to four.
			if ((objAdvisering.Count > 0))
			{
				// Adviseringsfritekst
				if ((objAdvisering.Count > 4))
				{
					for (Index = 0; Index <= 4 - 1; Index++)
					{
						objTekst = objAdvisering.Item(Index);
						strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
					}
				}
				else
				{
					for (Index = 0; Index <= objAdvisering.Count - 1; Index++)
					{
						objTekst = objAdvisering.Item(Index);
						strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
					}
				}

				if ((objAdvisering.Count < 4))
				{
					for (Index = 0; Index <= 4 - objAdvisering.Count - 1; Index++) {
						strBetaling = strBetaling + strQuote + strBlank; }
				}
			}

			else
			{
				for (Index = 0; Index <= 4 - 1; Index++) { strBetaling = strBetaling + strQuote + strBlank; }
			}

			if (objNode.SelectSingleNode("Afsender1").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + 1 + strBlank; // AfsVirk = Ja
			}
			else
			{
				strBetaling = strBetaling + strQuote + 0 + strBlank; // AfsVirk = Nej
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsender1").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsender3").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText) + strBlank;
			if (objNode.SelectSingleNode("Modvaerdivalutakode").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modvaerdivalutakode").InnerText + strBlank;
				strBetaling = strBetaling + strQuote + 1 + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Valutakode").InnerText + strBlank;
				strBetaling = strBetaling + strQuote + 0 + strBlank;
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Belob").InnerText.Replace(",", ".") + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsdato").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Indforsel").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderreference").InnerText + strBlank;
			// Tjek om der er en kategorikode
			if (objNode.SelectSingleNode("Kategorikode").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + 1 + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + 0 + strBlank;
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerhjemlandskode").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kategorikode").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Suppanmeldelse1").InnerText + objNode.SelectSingleNode("Suppanmeldelse2").InnerText + objNode.SelectSingleNode("Suppanmeldelse3").InnerText + objNode.SelectSingleNode("Suppanmeldelse4").InnerText + strBlank;
			// Field 43 is empty. Fields 44 and 47 carry Kursaftalenummer and Kurs unless
			// Betalingsmetode is 51, with blanks in fields 45, 46 and 48.
			strBetaling = strBetaling + strQuote + strBlank;

			if ((objNode.SelectSingleNode("Betalingsmetode").InnerText == 51.ToString()))
			{
				strBetaling = strBetaling + strQuote + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kursaftalenummer").InnerText + strBlank;
			}
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;

			if ((objNode.SelectSingleNode("Betalingsmetode").InnerText == 51.ToString()))
			{
				strBetaling = strBetaling + strQuote + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kurs").InnerText + strBlank;
			}

			strBetaling = strBetaling + strQuote + strBlank;
			// The two bank messages fill fields 49 and 50. The following loop's bounds match the
			// field numbers 51 to 93 that it blanks.
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Bankmeddelelse1").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Bankmeddelelse2").InnerText + strBlank;
			for (int i = 51; i <= 93; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			// Omkostningskode1 is field 94, the last field of this layout.
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Omkostningskode1").InnerText + strBlank;
		}
        
 
        /// <summary>
        /// Builds the foreign check record. It differs from the foreign account layout in several
        /// ways: the bank country code is written unconditionally in field 11, and fields 16 to 22
        /// are left empty. Valutakode is always written in field 31, and Kanal and Kursaftalenummer
        /// sit in fields 43 and 44 whatever the method. Only the first four Advisering texts are
        /// used. As in the account layout, the line ends with Omkostningskode1 in field 94.
        /// </summary>
        internal static void CreateForeignCheckTranfer(ref string strBetaling, ref XmlNode objNode) {
			int Index;
			string strQuote = "," + Strings.Chr(34); // ,"
			string strBlank = Strings.Chr(34).ToString(); // "
			XmlNodeList objAdvisering;
			XmlNode objTekst;

			strBetaling = strBlank + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsmetode").InnerText + strBlank;
			for (int i = 3; i <= 10; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbanklandekode").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagernavn").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtageradresse").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText) + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerland").InnerText + strBlank;

			for (int i = 16; i <= 22; i++) { strBetaling = strBetaling + strQuote + strBlank; }

			objAdvisering = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
			if ((objAdvisering.Count > 0))
			{
				if ((objAdvisering.Count > 4))
				{
					for (Index = 0; Index <= 4 - 1; Index++)
					{
						objTekst = objAdvisering.Item(Index);
						strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
					}
				}
				else
				{
					for (Index = 0; Index <= objAdvisering.Count - 1; Index++)
					{
						objTekst = objAdvisering.Item(Index);
						strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
					}
				}
				if ((objAdvisering.Count < 4))
				{
					for (Index = 0; Index <= 4 - objAdvisering.Count - 1; Index++) { strBetaling = strBetaling + strQuote + strBlank; }
				}
			}

			else
			{
				for (Index = 0; Index <= 4 - 1; Index++) { strBetaling = strBetaling + strQuote + strBlank; }
			}
			if (objNode.SelectSingleNode("Afsender1").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + 1 + strBlank; // AfsVirk = Ja
			}
			else
			{
				strBetaling = strBetaling + strQuote + 0 + strBlank; // AfsVirk = Nej
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsender1").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsender3").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText) + strBlank;
			// Valutakode is written even when Modvaerdivalutakode is set; only the following flag
			// records whether it is.
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Valutakode").InnerText + strBlank;
			if (objNode.SelectSingleNode("Modvaerdivalutakode").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + 1 + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + 0 + strBlank;
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Belob").InnerText.Replace(",", ".") + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsdato").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Indforsel").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderreference").InnerText + strBlank;
			// Tjek om der er en kategorikode
			if (objNode.SelectSingleNode("Kategorikode").InnerText.ToString() != string.Empty)
			{
				strBetaling = strBetaling + strQuote + 1 + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + 0 + strBlank;
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerhjemlandskode").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kategorikode").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Suppanmeldelse1").InnerText + objNode.SelectSingleNode("Suppanmeldelse2").InnerText + objNode.SelectSingleNode("Suppanmeldelse3").InnerText + objNode.SelectSingleNode("Suppanmeldelse4").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kanal").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kursaftalenummer").InnerText + strBlank;
			// Four blanks fill fields 45 to 48. The two bank messages go in fields 49 and 50, then
			// 43 blanks, with Omkostningskode1 last as field 94.
			for (int i = 45; i <= 48; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Bankmeddelelse1").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Bankmeddelelse2").InnerText + strBlank;
			for (int i = 51; i <= 93; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Omkostningskode1").InnerText + strBlank;
		}
        /// <summary>
        /// Builds the longest layout, 111 fields, in which Kanal2 decides what fills fields 23 to
        /// 26. NS puts Debitoridentifikation first, FS and ES put Modtagerreference first (each
        /// followed by three blanks), and any other value writes up to four Advisering texts. After
        /// the shared part ending at field 94, it appends Kanal, a J/N flag, Suppanmeldelse4, the
        /// fee account and the first three Suppanmeldelse parts as separate fields.
        /// Afsenderbankiban is the only element allowed to be missing; every other element read
        /// must exist.
        /// </summary>
        internal static void CreateRequestForTranfer(ref string strBetaling, ref XmlNode objNode) {
			int Index;
			string strQuote = "," + Strings.Chr(34); // ,"
			string strBlank = Strings.Chr(34).ToString(); // "
			XmlNodeList objAdvisering;
			XmlNode objTekst;
			
			strBetaling = strBlank + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsmetode").InnerText + strBlank;
			for (int i = 3; i <= 11; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagernavn").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtageradresse").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText) + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerland").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			// Field 17 holds Modtagerbankkontonr alone, without a registration number. The bank
			// postal line in field 20 is built even when both of its parts are empty.
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbanknavn").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankadresse").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText) + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankland").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerbankswift").InnerText + strBlank;
			// Every Kanal2 case writes four fields, so the blanks in 27 to 30 and Valutakode in
			// field 31 line up whichever case runs.
			switch (objNode.SelectSingleNode("Kanal2").InnerText)
			{
				case "NS":
					strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Debitoridentifikation").InnerText + strBlank;
					strBetaling = strBetaling + strQuote + strBlank;
					strBetaling = strBetaling + strQuote + strBlank;
					strBetaling = strBetaling + strQuote + strBlank;
					break;
				case "FS":
					strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerreference").InnerText + strBlank;
					strBetaling = strBetaling + strQuote + strBlank;
					strBetaling = strBetaling + strQuote + strBlank;
					strBetaling = strBetaling + strQuote + strBlank;
					break;
				case "ES":
					strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Modtagerreference").InnerText + strBlank;
					strBetaling = strBetaling + strQuote + strBlank;
					strBetaling = strBetaling + strQuote + strBlank;
					strBetaling = strBetaling + strQuote + strBlank;
					break;
				default:
					objAdvisering = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
					// Math.Min caps the texts at four. With more than four Tekst elements the
					// extras are not written, and with fewer the gap is padded with blanks. The
					// Advisering element is needed only in this default case.
					if ((objAdvisering.Count > 0))
					{
						// Adviseringsfritekst
						for (Index = 0; Index <= Math.Min(objAdvisering.Count, 4) - 1; Index++)
						{
							objTekst = objAdvisering.Item(Index);
							strBetaling = strBetaling + strQuote + objTekst.InnerText + strBlank;
						}
						if ((objAdvisering.Count < 4))
						{
							for (Index = 0; Index <= 4 - objAdvisering.Count - 1; Index++) { strBetaling = strBetaling + strQuote + strBlank; }
						}
					}
					else
					{
						for (Index = 0; Index <= 4 - 1; Index++) {	strBetaling = strBetaling + strQuote + strBlank; }
					}
					break;
			}
			for (int i = 27; i <= 30; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Valutakode").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Belob").InnerText.Replace(",", ".") + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Betalingsdato").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			// Field 37 prefers a non-empty Afsenderbankiban. The null check lets that element be
			// absent, and then Afsenderbankkontonr is written on its own, without the registration
			// number.
			if (objNode.SelectSingleNode("Afsenderbankiban") != null && objNode.SelectSingleNode("Afsenderbankiban").InnerText != string.Empty)
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderbankiban").InnerText + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strBlank;
			}
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Afsenderreference").InnerText + strBlank;
			for (int i = 39; i <= 43; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kursaftalenummer").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kurs").InnerText + strBlank;
			// Forty-six blanks fill fields 48 to 93, so Omkostningskode1 sits in field 94, as in
			// the other foreign layouts.
			for (int i = 48; i <= 93; i++) { strBetaling = strBetaling + strQuote + strBlank; }
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Omkostningskode1").InnerText + strBlank;

			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Kanal").InnerText + strBlank;
			// Field 96 is J when any of Kursaftalenummer, Kurs, Afsender1, Gebyrkontonr or
			// Suppanmeldelse1 is non-empty, and N only when all five are empty.
			if (objNode.SelectSingleNode("Kursaftalenummer").InnerText != "" || objNode.SelectSingleNode("Kurs").InnerText != "" || objNode.SelectSingleNode("Afsender1").InnerText != "" || objNode.SelectSingleNode("Gebyrkontonr").InnerText != "" || objNode.SelectSingleNode("Suppanmeldelse1").InnerText != "")
			{
				strBetaling = strBetaling + strQuote + "J" + strBlank;
			}
			else
			{
				strBetaling = strBetaling + strQuote + "N" + strBlank;
			}

			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Suppanmeldelse4").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			// Gebyrregnr and Gebyrkontonr are joined into field 104. Suppanmeldelse1 to 3 follow
			// as separate fields 109 to 111, while Suppanmeldelse4 went alone into field 98.
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Gebyrregnr").InnerText + objNode.SelectSingleNode("Gebyrkontonr").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Suppanmeldelse1").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Suppanmeldelse2").InnerText + strBlank;
			strBetaling = strBetaling + strQuote + objNode.SelectSingleNode("Suppanmeldelse3").InnerText + strBlank;
		}
        
        /// <summary>
        /// Joins a postal code and a city with one space. The postal code is trimmed first, and a
        /// three-character code gets a leading 0. The spaces removed by trimming are added back
        /// after the city, minus one for the separator, so the result is as long as the untrimmed
        /// postal code plus the city. For example, "800" padded to 10 characters becomes "0800",
        /// intBlanks is 10 - 4 - 1 = 5, and the result is "0800 ", then the city, then five spaces.
        /// </summary>
        private static string TrimPostnrBy(string strPostnr, string strBy) {
			// Trim Postnr og by for at undgå meget store blanktegn mellem de to felter
			int intLength;
			string strReadValue;
			int intBlanks;
			string strBlanks = "";
			// Length before trimming, used to measure how much padding the caller's value carried.
			int intLengthPostnr = strPostnr.Length;
			if (strPostnr.Trim().Length == 3) // Indsæt 0 i foranstillet postnr (Postnr uden 0 foranstillet som 022)
			{
				strReadValue = "0" + strPostnr.Trim();
				intLength = strReadValue.Length;
			}
			else
			{
				strReadValue = strPostnr.Trim();
				intLength = strReadValue.Length;
			}
			intLength = strReadValue.Length;
			// Counts the spaces removed by trimming, minus one for the separator, with an added
			// zero using up one of them. For example, "800" padded to 5 characters gives 5 - 4 - 1
			// = 0.
			intBlanks = intLengthPostnr - intLength - 1;
			// With no spare spaces left, the else branch returns the caller's untrimmed postal
			// code with the city. For example, "2100" with no padding gives -1 and returns "2100 "
			// followed by the city.
			if (intBlanks > 0)
			{
				// strBlanks is empty, so PadRight(intBlanks) yields exactly intBlanks spaces.
				return strReadValue + " " + strBy + strBlanks.PadRight(intBlanks);
			}
			else
			{
				return strPostnr + " " + strBy;
			}
		}

        
		
	}
}
