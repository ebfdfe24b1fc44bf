/*
 * Builds one delimited text record per payment from an XML payment element, with each field
 * wrapped in double quotes and fields separated by commas. Each of the four internal builders
 * handles a group of Betalingsmetode codes, reads child elements by name and writes the finished
 * record back through its ref parameter. The builders do not call one another. They share three
 * private helpers: two reorder the digits of a date, and one joins postal code and city into a
 * single field. Field positions matter, so values that are absent or not supported are written as
 * empty quoted fields in their slots.
 */
using System;
using System.Linq;

namespace BEC01
{
    /// <summary>
    /// Stateless helper with only static members and no fields, so calls do not affect one another.
    /// </summary>
    class Utility
    {
        /// <summary>
        /// Writes a fixed 20-field record: method, sender account, sender reference, receiver
        /// account, four empty fields, amount, long date, receiver reference, eight empty fields
        /// and the sender advice text. The incoming value of strBetaling is discarded.
        /// </summary>
        internal static void CreateOwnDomesticAccountTransfer(ref string strBetaling, System.Xml.XmlNode objNode)
        {
            // strKomma is the separator plus the opening quote of the next field, and strAnf
            // closes that field, so each appended piece looks like ,"value". For example, fields A
            // then B give "A","B". Values are inserted exactly as they appear in the XML.
            string strKomma = "," + (char)34;
            string strAnf = (char)34 + "";

            // Plain assignment rather than concatenation, so the record always starts fresh with
            // the method code as its first quoted field.
            strBetaling = strAnf + objNode.SelectSingleNode("Betalingsmetode").InnerText + strAnf;
            // Registration number and account number are joined with no separator into one field.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderreference").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + strAnf; //Modtagernr
            // The counter only counts, so i = 1..3 adds three empty fields.
            for (int i = 1; i <= 3; i++)
            {
                strBetaling = strBetaling + strKomma + strAnf; //blank felt
            }
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Belob").InnerText + strAnf;
            // Betalingsdato is read as year, month and day digits and written
            // day-month-four-digit-year by FormatLongDate.
            strBetaling = strBetaling + strKomma + FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText) + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerreference").InnerText + strAnf;
            // i = 12..19 inclusive adds eight empty fields.
            for (int i = 12; i <= 19; i++)
            {
                strBetaling = strBetaling + strKomma + strAnf; //blank felt
            }
            // Final field; the record ends with a closing quote and no trailing separator.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderadvis").InnerText + strAnf;
        }
        /// <summary>
        /// Writes the domestic record. Its layout changes with the Betalingsmetode code at several
        /// points: the receiver field, where the amount goes, the Debitoridentifikation source, the
        /// tail of blanks, and whether the record stops right after the sender advice. Each switch
        /// re-reads Betalingsmetode from the node, so every branch sees the same code.
        /// </summary>
        internal static void CreateDomesticTransfer(ref string strBetaling, System.Xml.XmlNode objNode)
        {
            string strKomma = "," + (char)34;
            string strAnf = (char)34 + "";

            strBetaling = strAnf + objNode.SelectSingleNode("Betalingsmetode").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderreference").InnerText + strAnf;

            // Chooses the receiver field. Codes not listed in any case write nothing here. Within
            // the first group, if no inner condition matches, no receiver field is written either.
            switch (objNode.SelectSingleNode("Betalingsmetode").InnerText)
            {
                case "ERH350":
                case "ERH355":
                case "ERH356":
                case "ERH750":
                case "ERH755":
                case "ERH756":
                    // Order of preference: a creditor number as "GIRO" plus the number, then a
                    // bank account, then (only for ERH356) the identifier codes below.
                    if (objNode.SelectSingleNode("Kreditornummer").InnerText != "")
                    {
                        strBetaling = strBetaling + strKomma + "GIRO" + objNode.SelectSingleNode("Kreditornummer").InnerText + strAnf;
                    }
                    else if (objNode["Modtagerbankkontonr"].InnerText != "")
                    {
                        // Same joined registration-plus-account form as the sender account.
                        strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strAnf;
                    }
                    else if (objNode.SelectSingleNode("Betalingsmetode").InnerText == "ERH356")
                    {
                        // For ERH356 the preference is CPRnr, then Pnr, then SEnr, then a fallback
                        // on Modtagernummer. The indexer objNode["name"] returns the first child
                        // element with that name, and InnerText on a missing element throws
                        // NullReferenceException.
                        if (objNode["CPRnr"].InnerText != "")
                        {
                            strBetaling = strBetaling + strKomma + "NKC+" + objNode["CPRnr"].InnerText + strAnf;
                        }
                        else if (objNode["Pnr"].InnerText != "")
                        {
                            // Modtagernummer and Pnr are joined with a slash; for example "12" and
                            // "34" give "NKP+12/34".
                            strBetaling = strBetaling + strKomma + "NKP+" + objNode["Modtagernummer"].InnerText + "/" + objNode["Pnr"].InnerText + strAnf;
                        }
                        else if (objNode["SEnr"].InnerText != "")
                        {
                            // With an SEnr, a non-empty Modtagernummer selects the combined "NKR+"
                            // form; otherwise only the SEnr is sent with "NKS+".
                            if (objNode["Modtagernummer"].InnerText != "")
                            {
                                strBetaling = strBetaling + strKomma + "NKR+" + objNode["Modtagernummer"].InnerText + "/" + objNode["SEnr"].InnerText + strAnf;
                            }
                            else
                            {
                                strBetaling = strBetaling + strKomma + "NKS+" + objNode["SEnr"].InnerText + strAnf;
                            }
                        }
                        else
                        {
                            strBetaling = strBetaling + strKomma + "NKV+" + objNode["Modtagernummer"].InnerText + strAnf;
                        }
                    }
                    break;
                case "ERH351":
                case "ERH357":
                case "ERH358":
                    // The two spaces after "FI" are part of the value, so the prefix is four
                    // characters wide, like "GIRO".
                    strBetaling = strBetaling + strKomma + "FI  " + objNode.SelectSingleNode("Kreditornummer").InnerText + strAnf;
                    break;
                case "ERH352":
                case "ERH354":
                    strBetaling = strBetaling + strKomma + "GIRO" + objNode.SelectSingleNode("Kreditornummer").InnerText + strAnf;
                    break;
            }

            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagernavn").InnerText + strAnf;
            // Three fixed empty fields that keep the following fields in their positions.
            strBetaling = strBetaling + strKomma + strAnf; //Modtagerlandekode
            strBetaling = strBetaling + strKomma + strAnf; //Valutakode
            strBetaling = strBetaling + strKomma + strAnf; //Modvaerdinummer
            // For ERH750, ERH755 and ERH756 this amount field stays empty, because those codes put
            // the amount into the Modværdibeløb field further on.
            switch (objNode.SelectSingleNode("Betalingsmetode").InnerText)
            {
                case "ERH750":
                case "ERH755":
                case "ERH756":
                    strBetaling = strBetaling + strKomma + strAnf; //Belob
                    break;
                default:
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Belob").InnerText + strAnf; //Belob
                    break;
            }

            // Same long date format as the own-account transfer.
            strBetaling = strBetaling + strKomma + FormatLongDate(objNode.SelectSingleNode("Betalingsdato").InnerText) + strAnf;
            // Picks the source of Debitoridentifikation. ERH356, ERH756 and any unlisted code fall
            // to the default and use Modtagerreference.
            switch (objNode.SelectSingleNode("Betalingsmetode").InnerText)
            {
                case "ERH355":
                case "ERH755":
                    strBetaling = strBetaling + strKomma + strAnf; //Debitoridentifikation
                    break;
                case "ERH350":
                case "ERH750":
                    strBetaling = strBetaling + strKomma + "0515" + strAnf; //Debitoridentifikation
                    break;
                case "ERH351":
                case "ERH352":
                case "ERH354":
                case "ERH357":
                case "ERH358":
                    // Kanal and Debitoridentifikation are joined with no separator into one field.
                    strBetaling = strBetaling + strKomma + (objNode.SelectSingleNode("Kanal").InnerText + objNode.SelectSingleNode("Debitoridentifikation").InnerText) + strAnf; //Debitoridentifikation
                    break;
                default:
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerreference").InnerText + strAnf; //Debitoridentifikation
                    break;
            }
            strBetaling = strBetaling + strKomma + strAnf; //betalingsbetingelseskode
            // Counterpart of the earlier amount switch. For ERH750, ERH755 and ERH756 this writes
            // the currency code and then the amount. Other codes get two empty fields, so the
            // field count is the same either way.
            switch (objNode.SelectSingleNode("Betalingsmetode").InnerText)
            {
                case "ERH750":
                case "ERH755":
                case "ERH756":
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Valutakode").InnerText + strAnf; //Valutakode
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Belob").InnerText + strAnf; //Modværdibeløb
                    break;
                default:
                    strBetaling = strBetaling + strKomma + strAnf; //Valutakode
                    strBetaling = strBetaling + strKomma + strAnf; //Modværdibeløb
                    break;
            }
            // i = 15..19 adds five empty fields.
            for (int i = 15; i < 20; i++)
            {
                strBetaling = strBetaling + strKomma + strAnf; //blanke felter
            }
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderadvis").InnerText + strAnf; //Afsenderadvis
            // Tail by code. ERH350, ERH351, ERH352 and ERH750 return here, so their record ends at
            // Afsenderadvis with no sender address lines and no advice text. Codes not listed add
            // nothing here and continue.
            switch (objNode.SelectSingleNode("Betalingsmetode").InnerText)
            {
                case "ERH350":
                case "ERH351":
                case "ERH352":
                case "ERH750":
                    return;
                case "ERH354":
                case "ERH355":
                case "ERH357":
                case "ERH755":
                    // Seven empty fields (i = 21..27).
                    for (int i = 21; i < 28; i++)
                    {
                        strBetaling = strBetaling + strKomma + strAnf; //blanke felter
                    }
                    break;
                case "ERH756":
                    // Five empty fields followed by the two bank messages fill the same seven
                    // positions as the previous case.
                    for (int i = 21; i < 26; i++)
                    {
                        strBetaling = strBetaling + strKomma + strAnf; //blanke felter
                    }
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Bankmeddelelse1").InnerText + strAnf; //Juridisk påtegning 1
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Bankmeddelelse2").InnerText + strAnf; //Juridisk påtegning 2
                    break;
                case "ERH356":
                    // Same seven-position shape, ending with the sender customer number and the
                    // document reference.
                    for (int i = 21; i < 26; i++)
                    {
                        strBetaling = strBetaling + strKomma + strAnf; //blanke felter
                    }
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderkundenummer").InnerText + strAnf; //DebitorId
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Dokumentreference").InnerText + strAnf; //DokumentId
                    break;
                case "ERH358":
                    // Twelve empty fields (i = 21..32).
                    for (int i = 21; i < 33; i++)
                    {
                        strBetaling = strBetaling + strKomma + strAnf; //blanke felter
                    }
                    break;
            }
            // ERH358 gets no sender address block. Codes that returned above never reach this
            // point.
            if (objNode.SelectSingleNode("Betalingsmetode").InnerText != "ERH358")
            {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender1").InnerText + strAnf;
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender2").InnerText + strAnf;
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender3").InnerText + strAnf;
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender4").InnerText + strAnf;
                // Postal code and city become a single field through TrimPostnrBy.
                strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText) + strAnf;
            }
            System.Xml.XmlNode objRef;
            // Every Tekst child of Advisering is appended in document order with no limit or
            // padding. If Advisering is missing, SelectNodes is called on null and throws.
            System.Xml.XmlNodeList objInfo = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");

            // When the loop ends, i2 equals the number of advice texts; the ERH356 block below
            // reuses it.
            int i2 = 0;
            if (objInfo.Count > 0)
            {
                do 
                {
                    objRef = objInfo.Item(i2);
                    strBetaling = strBetaling + strKomma + objRef.InnerText + strAnf;
                    i2++;
                } while (i2 < objInfo.Count);
            }
            if (objNode.SelectSingleNode("Betalingsmetode").InnerText == "ERH356")
            {
                // When Kanal2 is "E", the || short-circuits and Kanal is not read at this point.
                if (objNode.SelectSingleNode("Kanal2").InnerText == "E" || objNode.SelectSingleNode("Kanal").InnerText == "DK2" || objNode.SelectSingleNode("Kanal").InnerText == "DK1")
                {
                    // Adding 33 makes the loop stop at 74, so it writes 41 minus the number of
                    // texts as empty fields. For example, 3 texts give i2 = 36 and 38 blanks, so
                    // texts plus blanks fill 41 positions. With 41 or more texts, no blanks are
                    // added.
                    i2 = i2 + 33; //Feltet TransfereretAftale er ikke understøttet
                    for (int i = i2; i < 74; i++)
                    {
                        strBetaling = strBetaling + strKomma + strAnf; //Blanke felter
                    }
                    strBetaling = strBetaling + strKomma + strAnf; //PBS-identifikation
                    // The null check covers the path entered through Kanal2 "E", where Kanal was
                    // never read. Any Kanal other than "DK2", including an empty or missing one,
                    // gives "DK1".
                    if (objNode["Kanal"] != null && objNode["Kanal"].InnerText == "DK2")
                    {
                        strBetaling = strBetaling + strKomma + "DK2" + strAnf; //Banktype (Kanal)
                    }
                    else
                    {
                        strBetaling = strBetaling + strKomma + "DK1" + strAnf; //Banktype (Kanal)
                    }
                    strBetaling = strBetaling + strKomma + strAnf; //Dokumenttype
                }
            }
        }
        /// <summary>
        /// Writes the foreign transfer record for ERH400 and ERH500. Other codes skip both
        /// method-specific blocks, so they get neither the reference/receiver pair nor the bank
        /// block. The date uses the six-digit short format.
        /// </summary>
        internal static void CreateForeignTransfer(ref string strBetaling, System.Xml.XmlNode objNode)
        {
            string strKomma = "," + (char)34;
            string strAnf = (char)34 + "";

            strBetaling = strAnf + objNode.SelectSingleNode("Betalingsmetode").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strAnf;
            switch (objNode.SelectSingleNode("Betalingsmetode").InnerText)
            {
                case "ERH400":
                    // An empty reference produces the same empty field as the else branch.
                    if (objNode.SelectSingleNode("Afsenderreference").InnerText != "")
                    {
                        strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderreference").InnerText + strAnf;
                    }
                    else
                    {
                        strBetaling = strBetaling + strKomma + strAnf;
                    }
                    // A non-empty IBAN is preferred over the joined registration and account
                    // number.
                    if (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText != "")
                    {
                        strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("ModtagerbankIBAN").InnerText + strAnf;
                    }
                    else
                    {
                        strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strAnf;
                    }
                    break;
                case "ERH500":
                    if (objNode.SelectSingleNode("Afsenderreference").InnerText != "")
                    {
                        strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderreference").InnerText + strAnf;
                    }
                    else
                    {
                        strBetaling = strBetaling + strKomma + strAnf;
                    }

                    // ERH500 always leaves the receiver account field empty.
                    strBetaling = strBetaling + strKomma + strAnf;
                    break;
            }
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagernavn").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtageradresse").InnerText + strAnf;
            // Postal code and city are merged into one field.
            strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText) + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerland").InnerText + strAnf;
            //Modtagernummer ej understøttet
            if (objNode.SelectSingleNode("Modvaerdivalutakode").InnerText != "")
            {
                // The amount goes into this earlier field only when a counter-value currency is
                // given. Otherwise it goes into the field after the currency code below, so
                // exactly one of the two holds the amount.
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Belob").InnerText + strAnf;
            }
            else
            {
                strBetaling = strBetaling + strKomma + strAnf;
            }

            // FormatShortDate writes day, month and two-digit year.
            strBetaling = strBetaling + strKomma + FormatShortDate(objNode.SelectSingleNode("Betalingsdato").InnerText) + strAnf;

            if (objNode.SelectSingleNode("Betalingsmetode").InnerText == "ERH400")
            {
                // The receiver SWIFT code is written only for ERH400; ERH500 gets an empty field.
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankswift").InnerText + strAnf;
            }
            else
            {
                strBetaling = strBetaling + strKomma + strAnf;
            }
            strBetaling = strBetaling + strKomma + strAnf; //Betalingsbetingelseskode

            //Modvaerdi
            if (objNode.SelectSingleNode("Modvaerdivalutakode").InnerText != "")
            {
                // The currency field holds the counter-value currency when present, otherwise the
                // payment currency Valutakode.
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modvaerdivalutakode").InnerText + strAnf;
            }
            else
            {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Valutakode").InnerText + strAnf;
            }
            // Counterpart of the earlier amount field. The amount is written here only when no
            // counter-value currency is given.
            if  (objNode.SelectSingleNode("Modvaerdivalutakode").InnerText == "") {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Belob").InnerText + strAnf;
            }
            else
            {
                strBetaling = strBetaling + strKomma + strAnf;
            }

            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kategorikode").InnerText + strAnf;
            switch (objNode.SelectSingleNode("Betalingsmetode").InnerText)
            {
                case "ERH400":
                    // Both ERH400 branches write four bank fields, so Kanal lands in the same
                    // position either way. With a bank code the first field is a slash, the code
                    // and the number; for example "XX" and "123" give "/XX123".
                    if (objNode.SelectSingleNode("Modtagerbankkode").InnerText != "")
                    {
                        strBetaling = strBetaling + strKomma + "/" + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText + strAnf;
                        strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbanknavn").InnerText + strAnf;
                        strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankadresse").InnerText + strAnf;
                        strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText) + strAnf;
                    }
                    else
                    {
                        // The bank name is left empty only when both IBAN and SWIFT are present;
                        // the address, city and country are still written.
                        if (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText != "" && objNode.SelectSingleNode("Modtagerbankswift").InnerText != "")
                        {
                            strBetaling = strBetaling + strKomma + strAnf;
                        }
                        else
                        {
                            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbanknavn").InnerText + strAnf;
                        }
                        strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankadresse").InnerText + strAnf;
                        strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText) + strAnf;
                        strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankland").InnerText + strAnf;
                    }
                    // Kanal, then an empty Modtagerbankkode2 field, make six fields in total for
                    // this case.
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kanal").InnerText + strAnf;
                    strBetaling = strBetaling + strKomma + strAnf; //Modtagerbankkode2
                    break;
                case "ERH500":
                    // Five empty fields (i = 16..20) plus Kanal also make six fields, matching the
                    // ERH400 layout from here on.
                    for (int i = 16; i < 21; i++)
                    {
                        strBetaling = strBetaling + strKomma + strAnf; //Blanke felter
                    }
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kanal").InnerText + strAnf;
                    break;
            }

            // From here on both method codes share the same layout.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Omkostningskode1").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kanal2").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + strAnf; //LegecenterNr. Modvaerdi_Pengeinstitut
            strBetaling = strBetaling + strKomma + strAnf; //LegecenterNr. noteinstitut
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Bankmeddelelse1").InnerText + strAnf; //Note_Institut 1
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Bankmeddelelse2").InnerText + strAnf; //Note_Institut 2
            // Five empty fields (i = 28..32).
            for (int i = 28; i < 33; i++)
            {
                strBetaling = strBetaling + strKomma + strAnf; //Blanke felter
            }

            System.Xml.XmlNode objRef;
            // The advice texts take at least four fields: each text is written, and if there are
            // fewer than four, empty fields make up the difference. More than four texts are all
            // written, with none dropped.
            System.Xml.XmlNodeList objInfo = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            if (objInfo.Count > 0)
            {
                int i = 0;
                do
                {
                    objRef = objInfo.Item(i);
                    strBetaling = strBetaling + strKomma + objRef.InnerText + strAnf;
                    i++;
                } while (i < objInfo.Count);

                // Pads to four; for example, 1 text gets 3 empty fields.
                if (objInfo.Count < 4)
                {
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strKomma + strAnf;
                        i++;
                    } while (i < (4 - objInfo.Count)); //Blanke felter
                }
            }
            else
            {
                // No texts gives four empty fields.
                for (int i = 0; i < 4; i++)
                {
                    strBetaling = strBetaling + strKomma + strAnf;//Blanke felter
                }
            }

            // The last two fields of the record.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Indforsel").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerlandekode").InnerText + strAnf;
        }
       
        /// <summary>
        /// Writes the foreign request record. Unlike the foreign transfer, it never branches on the
        /// method code. Its layout varies only with Kanal, the counter-value currency and the bank
        /// code, and every branch writes the same number of fields.
        /// </summary>
        internal static void CreateForeignRequest(ref string strBetaling, System.Xml.XmlNode objNode)
        {
            string strKomma = "," + (char)34;
            string strAnf = (char)34 + "";

            strBetaling = strAnf + objNode.SelectSingleNode("Betalingsmetode").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strAnf;
            // An empty reference gives the same empty field as the else branch.
            if (objNode.SelectSingleNode("Afsenderreference").InnerText != "") {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderreference").InnerText + strAnf;
            }
            else
            {
                strBetaling = strBetaling + strKomma + strAnf;
            }
            // When Kanal is "04" the receiver account field is left empty.
            if (objNode.SelectSingleNode("Kanal").InnerText != "04")
            {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strAnf;
            }
            else
            {
                strBetaling = strBetaling + strKomma + strAnf;
            }
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagernavn").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtageradresse").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText) + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerland").InnerText + strAnf;
            // The payment currency is always written here, whether or not a counter-value currency
            // is given.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Valutakode").InnerText + strAnf;
            // The amount goes into exactly one of two slots. With no counter-value currency it
            // goes here; otherwise it goes after the counter-value currency code.
            if (objNode.SelectSingleNode("Modvaerdivalutakode").InnerText == "")
            {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Belob").InnerText + strAnf;
            }
            else
            {
                strBetaling = strBetaling + strKomma + strAnf;
            }
            // Written as is, so it is an empty field when no counter-value currency is given.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modvaerdivalutakode").InnerText + strAnf;
            if (objNode.SelectSingleNode("Modvaerdivalutakode").InnerText != "")
            {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Belob").InnerText + strAnf;
            }
            else
            {
                strBetaling = strBetaling + strKomma + strAnf;
            }
            // Six-digit short date format.
            strBetaling = strBetaling + strKomma + FormatShortDate(objNode.SelectSingleNode("Betalingsdato").InnerText) + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderbankswift").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankswift").InnerText + strAnf;
            // Both branches write four fields: with a bank code, the slash-prefixed code and
            // number replace the country at the end.
            if (objNode.SelectSingleNode("Modtagerbankkode").InnerText != "")
            {
                strBetaling = strBetaling + strKomma + "/" + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText + strAnf;
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbanknavn").InnerText + strAnf;
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankadresse").InnerText + strAnf;
                strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText) + strAnf;
            }
            else
            {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbanknavn").InnerText + strAnf;
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankadresse").InnerText + strAnf;
                strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText) + strAnf;
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankland").InnerText + strAnf;
            }
            // Kanal, Kanal2, cost code and the first sender line follow in fixed order.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kanal").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kanal2").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Omkostningskode1").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender1").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + strAnf; //Reference til en aftale, som kunden bruger til en lang række handler i samme valuta
            strBetaling = strBetaling + strKomma + strAnf; //Forretningshandelsnummer - en udleveret reference i elektroniske formater nr.7,8 og 58
            strBetaling = strBetaling + strKomma + strAnf; //Værdikode
            strBetaling = strBetaling + strKomma + strAnf; //Pbs Identifikation
            // Rate, rate agreement number and the three supplementary report fields are copied as
            // is.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kurs").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kursaftalenummer").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Suppanmeldelse1").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Suppanmeldelse2").InnerText + strAnf;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Suppanmeldelse3").InnerText + strAnf;

            System.Xml.XmlNode objRef;
            System.Xml.XmlNodeList objInfo = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            // Same rule as the foreign transfer: every advice text is written, padded with empty
            // fields up to four.
            if (objInfo.Count > 0)
            {
                int i = 0;
                do
                {
                    objRef = objInfo.Item(i);
                    strBetaling = strBetaling + strKomma + objRef.InnerText + strAnf;
                    i = i + 1;
                } while (i < objInfo.Count);

                if (objInfo.Count < 4)
                {
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strKomma + strAnf;
                        i = i + 1;
                    } while (i < (4 - objInfo.Count));
                }
            }
            else
            {
                int i = 0;
                do
                {
                    strBetaling = strBetaling + strKomma + strAnf;
                    i = i + 1;
                } while (i < 4);
            }

            // Two trailing empty fields end the record.
            strBetaling = strBetaling + strKomma + strAnf;
            strBetaling = strBetaling + strKomma + strAnf;
        }

        /// <summary>
        /// Reads the digits by position: the year from 0-3, the month from 4-5 and the day from
        /// 6-7, and returns them as day, month, year. For example, "YYYYMMDD" becomes "DDMMYYYY".
        /// Characters after the eighth are ignored, and input shorter than eight characters makes
        /// Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private static string FormatLongDate(string strDate) {
            return (strDate.Substring(6, 2) + strDate.Substring(4, 2) + strDate.Substring(0, 4));
        }

        /// <summary>
        /// Same as FormatLongDate, but keeps only the last two year digits (positions 2-3), so
        /// "YYYYMMDD" becomes "DDMMYY".
        /// </summary>
        private static string FormatShortDate(string strDate)
        {
            return (strDate.Substring(6, 2) + strDate.Substring(4, 2) + strDate.Substring(2, 2));
        }
        /// <summary>
        /// Joins the postal code, a space and the city. Trailing blanks in the untrimmed postal
        /// code are moved behind the city, minus one for the separating space. For example, "8000"
        /// padded with blanks to 10 characters gives 10 - 4 - 1 = 5 spaces after the city.
        /// </summary>
        private static string TrimPostnrBy(string strPostnr, string strBy)
        {
            int intCount = 0;
            string strTal="";
            string strBlanke = "";
            int intSpecifiedLength = 0;
            // The length is measured before trimming, so padding in the source value counts toward
            // the spaces added later.
            int intActualLength = strPostnr.Length;

            // A three-digit code gets a leading zero; for example, "800" becomes "0800". Because
            // of this, a code such as "800 " (4 long) leaves no room for padding: 4 - 4 - 1 = -1.
            if (strPostnr.Trim().Length == 3)
            {
                strTal = "0" + strPostnr.Trim();
            }
            else
            {
                strTal = strPostnr.Trim();
            }

            intCount = strTal.Length;
            // A zero or negative result means no spaces are added after the city.
            intSpecifiedLength = (intActualLength - intCount) - 1;

            if (intSpecifiedLength > 0)
            {
                // PadRight on the empty string yields exactly intSpecifiedLength spaces.
                return (strTal + " " + strBy + strBlanke.PadRight(intSpecifiedLength));
            }
            else
            {
                return (strTal + " " + strBy);
            }
        }
    }
}
