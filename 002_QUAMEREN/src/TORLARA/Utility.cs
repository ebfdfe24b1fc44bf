/*
 * Builds the text record for one payment from a Betaling node; ConvertPayment calls it once per
 * payment. Each field is read from a named child element, flattened to one line by SingleLine, and
 * appended after a colon-tagged prefix, with CR LF between lines. Optional fields are written only
 * when their element text is non-empty, and the count argument decides whether the shared header
 * fields come first.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using QUAMEREN;

namespace TORLARA
{
    class Utility
    {
        /// <summary>
        /// Adds to strBetaling instead of returning a value; for count 0 it first overwrites
        /// strBetaling with the header fields. Every child element read here must exist on objNode,
        /// because SelectSingleNode returns null for a missing one. Kanal must have at least one
        /// character, because its first character is taken.
        /// </summary>
        internal static void CreateRequestForTranfer(ref string strBetaling, ref XmlNode objNode, int count)
        {
            string strBic = "";
            string strLB = Char.ConvertFromUtf32(13) + Char.ConvertFromUtf32(10);

            if (count == 0)
            {
                // The :20 reference is the current local time as ddMMyyHHmmss followed by '-' and
                // the count, which is always 0 in this branch.
                strBetaling = ":20:" + DateTime.Now.ToString("ddMMyyHHmmss") + "-" + count.ToString();
                

                strBetaling = strBetaling + strLB + ":28D:1/1";
                strBetaling = strBetaling + strLB + ":50H:/" + SingleLine(objNode.SelectSingleNode("Afsenderbankiban").InnerText);
                strBetaling = strBetaling + strLB + SingleLine(objNode.SelectSingleNode("Bankaftalenummer").InnerText);
                strBetaling = strBetaling + strLB + ":52A:" + SingleLine(objNode.SelectSingleNode("Afsenderbankswift").InnerText);
                // Only the last six characters of Betalingsdato are kept, so the element text
                // needs at least six characters.
                strBetaling = strBetaling + strLB + ":30:" + SingleLine(objNode.SelectSingleNode("Betalingsdato").InnerText.Substring(objNode.SelectSingleNode("Betalingsdato").InnerText.Length - 6, 6));
                // Ends the header with a line break so that :21 starts on its own line; later
                // payments begin directly with :21.
                strBetaling = strBetaling + strLB;
            }

            strBetaling = strBetaling + ":21:" + SingleLine(objNode.SelectSingleNode("Afsenderreference").InnerText);

            if (objNode.SelectSingleNode("Kursaftalenummer").InnerText != "")
            {
                strBetaling = strBetaling + strLB + ":21F:" + SingleLine(objNode.SelectSingleNode("Kursaftalenummer").InnerText);
            }

            if (objNode.SelectSingleNode("Betalingsmetode").InnerText != "")
            {
                strBetaling = strBetaling + strLB + ":23E:" + SingleLine(objNode.SelectSingleNode("Betalingsmetode").InnerText);
            }

            strBetaling = strBetaling + strLB + ":32B:" + SingleLine(objNode.SelectSingleNode("Valutakode").InnerText) + SingleLine(objNode.SelectSingleNode("Belob").InnerText);

            string Kanal = objNode.SelectSingleNode("Kanal").InnerText;

            if (objNode.SelectSingleNode("Modtagerbankkode").InnerText != "" && objNode.SelectSingleNode("Modtagerbankswift").InnerText != "")
            {
                strBetaling = strBetaling + strLB + ":57A://" + SingleLine(objNode.SelectSingleNode("Modtagerbankkode").InnerText) + SingleLine(objNode.SelectSingleNode("Modtagerbanknummer").InnerText) + strLB + SingleLine(objNode.SelectSingleNode("Modtagerbankswift").InnerText);
            }
            else if (objNode.SelectSingleNode("Modtagerbankswift").InnerText != "")
            { 
                strBetaling = strBetaling + strLB + ":57A:" + SingleLine(objNode.SelectSingleNode("Modtagerbankswift").InnerText);
            }
            else if (objNode.SelectSingleNode("Modtagerbankkode").InnerText != "")
            {
                strBetaling = strBetaling + strLB + ":57C://" + SingleLine(objNode.SelectSingleNode("Modtagerbankkode").InnerText) + SingleLine(objNode.SelectSingleNode("Modtagerbanknummer").InnerText);
            }

            Kanal = objNode.SelectSingleNode("Kanal").InnerText;

            // IBAN wins. Otherwise the registration and account numbers are joined directly, so
            // '1234' and '567890' give ':59:/1234567890'.
            if (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText != "")
            {
                strBetaling = strBetaling + strLB + ":59:/" + SingleLine(objNode.SelectSingleNode("ModtagerbankIBAN").InnerText);
            }
            else if (objNode.SelectSingleNode("Modtagerbankregnr").InnerText != "" || objNode.SelectSingleNode("Modtagerbankkontonr").InnerText != "")
            {
                strBetaling = strBetaling + strLB + ":59:/" + SingleLine(objNode.SelectSingleNode("Modtagerbankregnr").InnerText) + SingleLine(objNode.SelectSingleNode("Modtagerbankkontonr").InnerText);
            }

            if ((objNode.SelectSingleNode("Modtagernavn").InnerText) != "")
            {
                strBetaling = strBetaling + strLB + SingleLine(objNode.SelectSingleNode("Modtagernavn").InnerText);
            }

            if ((objNode.SelectSingleNode("Modtageradresse").InnerText) != "")
            {
                strBetaling = strBetaling + strLB + SingleLine(objNode.SelectSingleNode("Modtageradresse").InnerText);
            }

            // Postal code and city are joined by a space, so when both are empty the result is
            // exactly ' ' and is skipped. Otherwise it is cut to 35 characters and trimmed, so an
            // empty postal code with city 'Odense' gives 'Odense'.
            strBic = SingleLine(objNode.SelectSingleNode("Modtagerpostnr").InnerText) + " " + SingleLine(objNode.SelectSingleNode("Modtagerby").InnerText);

            if (strBic != " ")
            {
                if (strBic.Length > 35)
                {
                    strBic = strBic.Substring(0, 35);
                }
                else
                {
                    strBic = strBic.Substring(0, strBic.Length);
                }

                strBic = strBic.Trim();
                strBetaling = strBetaling + strLB + strBic;
            }

            int intCounter = 0;
            XmlNodeList colItems = null;
            XmlNode objSubNode = null;

            Kanal = objNode.SelectSingleNode("Kanal").InnerText;

            // Advisering must exist. Each non-empty Tekst adds a line, and item 0 goes on the
            // ':70:' line itself. If item 0 is empty, ':70:' stays bare and the next text starts
            // on a new line.
            colItems = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");

            if (colItems.Count > 0)
            {
                intCounter = 0;
                strBetaling = strBetaling + strLB + ":70:";

                do
                {
                    objSubNode = colItems.Item(intCounter);

                    if (objSubNode.InnerText != "")
                    {
                        if (intCounter == 0)
                        {
                            strBetaling = strBetaling + SingleLine(objSubNode.InnerText);
                        }
                        else
                        {
                            strBetaling = strBetaling + strLB + SingleLine(objSubNode.InnerText);
                        }
                    }
                    intCounter = intCounter + 1;

                } while(intCounter < colItems.Count);
            }

            Kanal = objNode.SelectSingleNode("Kanal").InnerText;

            if (Kanal.Substring(0, 1) == "F")
            {
                if (objNode.SelectSingleNode("Kategorikode").InnerText != "")
                {
                    strBetaling = strBetaling + strLB + ":77B:/" + SingleLine(objNode.SelectSingleNode("Kategorikode").InnerText) + "/" + SingleLine(objNode.SelectSingleNode("Modtagerlandekode").InnerText);

                    if (objNode.SelectSingleNode("Suppanmeldelse1").InnerText != "")
                    {
                        strBetaling = strBetaling + "//" + SingleLine(objNode.SelectSingleNode("Suppanmeldelse1").InnerText);
                    }
                }
                else
                {
                    strBetaling = strBetaling + strLB + ":77B://" + SingleLine(objNode.SelectSingleNode("Modtagerlandekode").InnerText);
                }
			}
                
            if (objNode.SelectSingleNode("Omkostningskode1").InnerText != "")
            {
                strBetaling = strBetaling + strLB + ":71A:" + SingleLine(objNode.SelectSingleNode("Omkostningskode1").InnerText);
           }

            Kanal = objNode.SelectSingleNode("Kanal").InnerText;

            // :36 carries Kurs only for an 'F' channel that has a rate agreement number, the same
            // number that produced the :21F line.
            if (Kanal.Substring(0, 1) == "F" && objNode.SelectSingleNode("Kursaftalenummer").InnerText != "")
            {
                strBetaling = strBetaling + strLB + ":36:" + SingleLine(objNode.SelectSingleNode("Kurs").InnerText);
            }
        }

        private static string SingleLine(string text)
        {
            // CR LF is replaced before lone CR and LF, so a Windows line break becomes one space
            // instead of two.
            return text.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
        }

    }
}
