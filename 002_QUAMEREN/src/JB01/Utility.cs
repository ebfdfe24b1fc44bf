/*
 * Turns XML payment nodes into quoted, comma-separated records, supplies field-name and width
 * lists for those records, and converts fixed-width bank statement and currency lines into XML.
 * Each Create…Transfer method appends fields to the caller's string through a ref parameter. The
 * matching Create…Definition lists, after CreateCommonDefinition's two lines, one name and width
 * per field in the same order. CreateXmlAccStatementTag reads statement lines in sequence and
 * passes each posting line to CreateXMLAccPostering. Between lines it keeps the open account, its
 * closing-balance node and the latest posting's advisory and currency nodes. ParseFixed cuts a
 * currency line into array slots that CreateXMLCurrList turns into a Valuta element.
 */
using System;
using System.Xml;
using System.Text;

namespace JB01
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing is shared between calls. State that must
    /// survive from one statement line to the next lives in CreateXmlAccStatementTag's locals and
    /// is handed to CreateXMLAccPostering through ref parameters.
    /// </summary>
    class Utility
    {
        // strBetaling er fælles. Og kommer ind som et string
        // ObjNode kommer ind som et node
        internal static void CreateBankUdlandTransfer(ref string strBetaling, XmlNode objNode)
        {
            // Builds the CreateBankUdlandTransfer record with 24 quoted fields in a fixed order.
            // Each value comes from SelectSingleNode on a child of objNode, so every element named
            // here, and Advisering, must exist. A missing one gives null, the InnerText access
            // throws NullReferenceException, and strBetaling is left partly built because each
            // step assigns back to it. An element that exists but is empty simply gives an empty
            // field.
            int i;
            XmlNodeList objNodeList;
            XmlNode objCurrNode;

            // Character 34 is the double quote. Every field after the first is appended as
            // strComma, the value and strQuot, so values a, b and c come out as "a","b","c", with
            // nothing before the first quote and nothing after the last.
            string strQuot = (Char.ConvertFromUtf32(34));
            string strComma = ("," + Char.ConvertFromUtf32(34));

            // The incoming strBetaling becomes the start of the first field. It sits inside the
            // opening quote directly in front of Betalingsmetode with no comma between them, so
            // the caller's text and the payment method share one field.
            strBetaling = strQuot + strBetaling +
                          objNode.SelectSingleNode("Betalingsmetode").InnerText + strQuot;

            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Belob").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagernavn").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse2").InnerText + strQuot;
            // Postal code and town go into one field through TrimPostnrBy, which pads a
            // three-character code with a leading zero and joins the two with a space.
            strBetaling = strBetaling + strComma +
                          TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText,
                          objNode.SelectSingleNode("Modtagerby").InnerText) + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerlandekode").InnerText + strQuot;
            // Register number and account number are joined with no separator into one field, the
            // same way as the sender's pair further down.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerbankregnr").InnerText +
                          objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Betalingsdato").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Valutakode").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderbankregnr").InnerText +
                          objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strQuot;

            // Every Tekst child of Advisering is joined, in document order and with nothing
            // between them, into one field. A list with no Tekst elements takes the else branch
            // instead.
            objNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            if (objNodeList.Count > 0)
            {
                // The comma and opening quote are written once before the loop and the closing
                // quote once after it, so texts Abc and Def give the single field "AbcDef".
                strBetaling = strBetaling + strComma;
                for (i = 0; i < objNodeList.Count; i++)
                {
                    objCurrNode = objNodeList.Item(i);

                    strBetaling = strBetaling +
                                    objCurrNode.InnerText;
                }
                strBetaling = strBetaling + strQuot;
            }
            else
            {
                // An empty quoted field is still written when there is no text, so every later
                // field keeps its position in the record.
                strBetaling = strBetaling + strComma + strQuot;
            }

            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kanal").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Omkostningskode1").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kategorikode").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Indforsel").InnerText + strQuot;
            // The four Suppanmeldelse elements are run together into one field, in order 1 to 4,
            // with no separator.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Suppanmeldelse1").InnerText +
                          objNode.SelectSingleNode("Suppanmeldelse2").InnerText +
                          objNode.SelectSingleNode("Suppanmeldelse3").InnerText +
                          objNode.SelectSingleNode("Suppanmeldelse4").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerbankswift").InnerText + strQuot;
            // Bank name, address, postal code with town, and country are concatenated into one
            // field with no separators of their own. Only the space that TrimPostnrBy puts between
            // code and town appears. CreateUdlandskKontoTransfer builds the same field with extra
            // spaces between the parts.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerbanknavn").InnerText +
                          objNode.SelectSingleNode("Modtagerbankadresse").InnerText +
                          TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText,
                          objNode.SelectSingleNode("Modtagerbankby").InnerText) +
                          objNode.SelectSingleNode("Modtagerbankland").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerbankkode").InnerText +
                          objNode.SelectSingleNode("Modtagerbanknummer").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kurstype").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kurs").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kursaftalenummer").InnerText + strQuot;
            // The record ends with this field, and no line break or trailing comma is added, so
            // any separator between records is left to the caller.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderreference").InnerText + strQuot;
        }

        // strBetaling er fælles. Og kommer ind som et string
        // ObjNode kommer ind som et node
        internal static void CreatePBSTransfer(ref string strBetaling, XmlNode objNode)
        {
            // Builds the CreatePBSTransfer record. Its first eight fields follow the same pattern
            // as the giro record. After the sender account come two slots whose content depends on
            // Kanal, then the advisory text. For Kanal ESP or ESG the record has 11 fields; any
            // other Kanal writes neither slot, so the record has 9.
            int i;
            XmlNodeList objNodeList;
            XmlNode objCurrNode;

            string strQuot = (Char.ConvertFromUtf32(34));
            string strComma = ("," + Char.ConvertFromUtf32(34));

            strBetaling = strQuot + strBetaling +
                          objNode.SelectSingleNode("Betalingsmetode").InnerText + strQuot;

            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Belob").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagernavn").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse2").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText,
                          objNode.SelectSingleNode("Modtagerby").InnerText) + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Betalingsdato").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderbankregnr").InnerText +
                          objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strQuot;

            // Kreditornummer lands in a different slot depending on Kanal: the first slot for ESP
            // and the second for ESG. The other slot is written empty, so both cases give the same
            // field count.
            switch (objNode.SelectSingleNode("Kanal").InnerText) // PBS
            {
                case "ESP":
                    strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kreditornummer").InnerText + strQuot;
                    strBetaling = strBetaling + strComma + strQuot; // tilgiro er ikke med. 
                    break;

                case "ESG":
                    strBetaling = strBetaling + strComma + strQuot; // til PBS er ikke med. 
                    strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kreditornummer").InnerText + strQuot;
                    break;



                // Any other value, including a different letter case such as esp, adds nothing
                // here, because string case labels match exactly.
                default:
                    break;
            }
            //tekster tilføjes
            objNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            // Advisering is read after the Kanal switch, so the advisory field follows the two
            // Kreditornummer slots whenever they are written.
            if (objNodeList.Count > 0)
            {
                i = 0;
                strBetaling = strBetaling + strComma;
                // The do-while body runs once before i is tested. The Count > 0 check above is
                // therefore what keeps Item(0) from being read on an empty list, where Item
                // returns null.
                do
                {
                    objCurrNode = objNodeList.Item(i);

                    strBetaling = strBetaling + objCurrNode.InnerText;
                    i++;
                } while (i < objNodeList.Count);

                strBetaling = strBetaling + strQuot;
            }
            else
            {
                strBetaling = strBetaling + strComma + strQuot;
            }

        }

        // strBetaling er fælles. Og kommer ind som et string
        // ObjNode kommer ind som et node
        internal static void CreateGiroTransfer(ref string strBetaling, XmlNode objNode)
        {
            // Builds the CreateGiroTransfer record with 10 fields. It reads no Advisering element,
            // so unlike the other transfer methods it writes no advisory-text field and needs no
            // Advisering child in the payment node.
            string strQuot = (Char.ConvertFromUtf32(34));
            string strComma = ("," + Char.ConvertFromUtf32(34));

            strBetaling = strQuot + strBetaling +
                          objNode.SelectSingleNode("Betalingsmetode").InnerText + strQuot;

            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Belob").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagernavn").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse2").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText,
                          objNode.SelectSingleNode("Modtagerby").InnerText) + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Betalingsdato").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderbankregnr").InnerText +
                          objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strQuot;
            // The receiving account follows the sending account here. Each is register number and
            // account number joined without a separator.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerbankregnr").InnerText +
                          objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strQuot;
            // Kanal is the last field of this record, in the slot CreateGiroDefinition names
            // Udbetalingsform.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kanal").InnerText + strQuot;
        }

        // strBetaling er fælles. Og kommer ind som et string
        // ObjNode kommer ind som et node
        internal static void CreateBankDanmarkTransfer(ref string strBetaling, XmlNode objNode)
        {
            // Builds the CreateBankDanmarkTransfer record with 23 fields. Up to the sender account
            // it matches CreateBankUdlandTransfer. After that come an empty slot and three
            // references, then Kanal, the purpose, supplementary and rate fields, and finally the
            // advisory text. It writes no Omkostningskode1 or receiving-bank block.
            int i;
            XmlNodeList objNodeList;
            XmlNode objCurrNode;

            string strQuot = (Char.ConvertFromUtf32(34));
            string strComma = ("," + Char.ConvertFromUtf32(34));

            strBetaling = strQuot + strBetaling +
                          objNode.SelectSingleNode("Betalingsmetode").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Belob").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagernavn").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse2").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText,
                          objNode.SelectSingleNode("Modtagerby").InnerText) + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerlandekode").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerbankregnr").InnerText +
                          objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Betalingsdato").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Valutakode").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderbankregnr").InnerText +
                          objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strQuot;
            // This empty quoted field holds the position that CreateBankdanmarkDefinition names
            // DebetTekst, so Afsenderreference lines up with BetalingsRef after it.
            strBetaling = strBetaling + strComma + strQuot; //debet tekst skal ikke med
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderreference").InnerText + strQuot;
            // Afsenderkundenummer sits in the slot CreateBankdanmarkDefinition names KreditorNr,
            // and Dokumentreference follows it.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderkundenummer").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Dokumentreference").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kanal").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kategorikode").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Indforsel").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Suppanmeldelse1").InnerText +
                          objNode.SelectSingleNode("Suppanmeldelse2").InnerText +
                          objNode.SelectSingleNode("Suppanmeldelse3").InnerText +
                          objNode.SelectSingleNode("Suppanmeldelse4").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kurstype").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kurs").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kursaftalenummer").InnerText + strQuot;

            // The advisory text is the final field here, after the three rate fields, matching the
            // AdvisTekst entry at the end of the definition.
            objNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            if (objNodeList.Count > 0)
            {
                i = 0;
                strBetaling = strBetaling + strComma;
                do
                {
                    objCurrNode = objNodeList.Item(i);

                    strBetaling = strBetaling + objCurrNode.InnerText;
                    i++;
                } while (i < objNodeList.Count);

                strBetaling = strBetaling + strQuot;
            }
            else
            {
                strBetaling = strBetaling + strComma + strQuot;
            }
        }

        // strBetaling er fælles. Og kommer ind som et string
        // ObjNode kommer ind som et node
        internal static void CreateIndbetalingskortTransfer(ref string strBetaling, XmlNode objNode)
        {
            // Builds the CreateIndbetalingskortTransfer record with 14 fields. Afsendertekst1,
            // Kanal and Debitoridentifikation come before the advisory text, and Kreditornummer
            // and Afsenderreference come after it.
            int i;
            XmlNodeList objNodeList;
            XmlNode objCurrNode;

            string strQuot = (Char.ConvertFromUtf32(34));
            string strComma = ("," + Char.ConvertFromUtf32(34));

            strBetaling = strQuot + strBetaling +
                          objNode.SelectSingleNode("Betalingsmetode").InnerText + strQuot;

            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Belob").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagernavn").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse2").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                         TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText,
                         objNode.SelectSingleNode("Modtagerby").InnerText) + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Betalingsdato").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderbankregnr").InnerText +
                          objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strQuot;
            // Afsendertekst1 is written as its own field, in the slot
            // CreateIndbetalinskortDefinition names DebetTekst.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsendertekst1").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kanal").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Debitoridentifikation").InnerText + strQuot;

            objNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            if (objNodeList.Count > 0)
            {
                strBetaling = strBetaling + strComma;
                i = 0;
                do
                {
                    objCurrNode = objNodeList.Item(i);

                    strBetaling = strBetaling + objCurrNode.InnerText;
                    i++;
                } while (i < objNodeList.Count);

                strBetaling = strBetaling + strQuot;
            }
            else
            {
                strBetaling = strBetaling + strComma + strQuot;
            }

            // Kreditornummer and Afsenderreference close the record after the advisory text,
            // pairing with TilKreditorNr and BetalingsRef.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kreditornummer").InnerText + strQuot;


            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderreference").InnerText + strQuot;
        }

        // strBetaling er fælles. Og kommer ind som et string
        // ObjNode kommer ind som et node
        internal static void CreateUdlandskKontoTransfer(ref string strBetaling, XmlNode objNode)
        {
            // Builds the CreateUdlandskKontoTransfer record with 15 fields. Unlike
            // CreateBankUdlandTransfer it writes no Modtagerlandekode, Kanal, Kategorikode,
            // Indforsel, Suppanmeldelse or rate fields, and Omkostningskode1 directly follows the
            // advisory text.
            int i;
            XmlNodeList objNodeList;
            XmlNode objCurrNode;

            string strQuot = (Char.ConvertFromUtf32(34));
            string strComma = ("," + Char.ConvertFromUtf32(34));

            strBetaling = strQuot + strBetaling +
                          objNode.SelectSingleNode("Betalingsmetode").InnerText + strQuot;

            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Belob").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagernavn").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse2").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText,
                          objNode.SelectSingleNode("Modtagerby").InnerText) + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerbankregnr").InnerText +
                          objNode.SelectSingleNode("Modtagerbankkontonr").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Betalingsdato").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Valutakode").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderbankregnr").InnerText +
                          objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strQuot;

            objNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            if (objNodeList.Count > 0)
            {
                strBetaling = strBetaling + strComma;
                i = 0;
                do
                {
                    objCurrNode = objNodeList.Item(i);

                    strBetaling = strBetaling + objCurrNode.InnerText;
                    i++;
                } while (i < objNodeList.Count);

                strBetaling = strBetaling + strQuot;
            }
            else
            {
                strBetaling = strBetaling + strComma + strQuot;
            }
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Omkostningskode1").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerbankswift").InnerText + strQuot;
            // A space goes after the bank name and before the country, but none between address
            // and postal code. For example, name N, address A, code 1000, town T and country L
            // give "N A1000 T L".
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerbanknavn").InnerText + " " +
                          objNode.SelectSingleNode("Modtagerbankadresse").InnerText +
                          TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText,
                          objNode.SelectSingleNode("Modtagerbankby").InnerText) + " " +
                          objNode.SelectSingleNode("Modtagerbankland").InnerText + strQuot;
            // Only Modtagerbanknummer is written in this slot, whereas CreateBankUdlandTransfer
            // puts Modtagerbankkode in front of it.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerbanknummer").InnerText + strQuot;
        }

        // strBetaling er fælles. Og kommer ind som et string
        // ObjNode kommer ind som et node
        internal static void CreateCheckTransfer(ref string strBetaling, XmlNode objNode)
        {
            // Builds the CreateCheckTransfer record with 23 fields. It starts the receiver block
            // with Modtagerattention before the name, and it writes town and postal code as two
            // separate fields without TrimPostnrBy.
            int i;
            XmlNodeList objNodeList;
            XmlNode objCurrNode;

            string strQuot = (Char.ConvertFromUtf32(34));
            string strComma = ("," + Char.ConvertFromUtf32(34));

            strBetaling = strQuot + strBetaling +
                          objNode.SelectSingleNode("Betalingsmetode").InnerText + strQuot;

            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Belob").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerattention").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagernavn").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtageradresse2").InnerText + strQuot;
            // Town comes before postal code here, and the code is written exactly as read, with no
            // trimming or zero padding.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerby").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerpostnr").InnerText + strQuot;
            // Kanal is written early, after the address and before Modtagerlandekode, in the slot
            // CreateCheckDefinition names ForsendKode.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kanal").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Modtagerlandekode").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Betalingsdato").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Valutakode").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderbankregnr").InnerText +
                          objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + strQuot;
            // Afsendertekst1 is written just before the advisory text, in the slot
            // CreateCheckDefinition names DebetTekst.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsendertekst1").InnerText + strQuot;

            objNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            if (objNodeList.Count > 0)
            {
                strBetaling = strBetaling + strComma;
                i = 0;
                do
                {
                    objCurrNode = objNodeList.Item(i);

                    strBetaling = strBetaling + objCurrNode.InnerText;
                    i++;
                } while (i < objNodeList.Count);

                strBetaling = strBetaling + strQuot;
            }
            else
            {
                strBetaling = strBetaling + strComma + strQuot;
            }
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kategorikode").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Indforsel").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Suppanmeldelse1").InnerText +
                          objNode.SelectSingleNode("Suppanmeldelse2").InnerText +
                          objNode.SelectSingleNode("Suppanmeldelse3").InnerText +
                          objNode.SelectSingleNode("Suppanmeldelse4").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kurstype").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kurs").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kursaftalenummer").InnerText + strQuot;
            // Kanal2 sits just before Afsenderreference, in the slot CreateCheckDefinition names
            // Checkaftaleid.
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Kanal2").InnerText + strQuot;
            strBetaling = strBetaling + strComma +
                          objNode.SelectSingleNode("Afsenderreference").InnerText + strQuot;
        }

        /// <summary>
        /// Returns the Ordretype and Beloeb lines, each a name and a width separated by one space.
        /// They pair with the first two fields every transfer method writes: Betalingsmetode with
        /// the caller's prefix, and Belob. AppendLine ends each line with Environment.NewLine, so
        /// the text can be joined directly to any definition below.
        /// </summary>
        internal static string CreateCommonDefinition()
        {
            StringBuilder strTarget = new StringBuilder();

            strTarget.AppendLine("Ordretype 3");
            strTarget.AppendLine("Beloeb 15");

            return strTarget.ToString();
        }

        /// <summary>
        /// Definition lines for CreateBankUdlandTransfer: 22 entries, 24 with the common two, one
        /// per field that method writes and in the same order. For example, Type stands where Kanal
        /// is written, and RestKode, RestKurs and RestTerminsNr stand where Kurstype, Kurs and
        /// Kursaftalenummer are. Keep the two in step when changing either.
        /// </summary>
        internal static string CreateBankudlandDefinition()
        {
            StringBuilder strTarget = new StringBuilder();

            strTarget.AppendLine("Modtagerlinie1 35");
            strTarget.AppendLine("Modtagerlinie2 35");
            strTarget.AppendLine("Modtagerlinie3 35");
            strTarget.AppendLine("Modtagerlinie4 35");
            strTarget.AppendLine("ModtagerLandId 2");
            strTarget.AppendLine("ModtagerKontoNr 34");
            strTarget.AppendLine("Betalingsdato 8");
            strTarget.AppendLine("ValutaID 3");
            strTarget.AppendLine("FraKontoNr 11");
            strTarget.AppendLine("AdvisTekst 140");
            strTarget.AppendLine("Type 1");
            strTarget.AppendLine("Omkostningskode 1");
            strTarget.AppendLine("BetalingsformaalId 4");
            strTarget.AppendLine("BetalingsformaalMMYYYY 6");
            strTarget.AppendLine("BetalingsformaalTekst 140");
            strTarget.AppendLine("ModtagerBankSwiftBICAdresse 15");
            strTarget.AppendLine("ModtagerBank 140");
            strTarget.AppendLine("ModtagerBankKontoNr 34");
            strTarget.AppendLine("RestKode 1");
            strTarget.AppendLine("RestKurs 12");
            strTarget.AppendLine("RestTerminsNr 7");
            strTarget.AppendLine("BetalingsRef 20");

            return strTarget.ToString();
        }

        /// <summary>
        /// Definition lines for CreatePBSTransfer: 9 entries, 11 with the common two, matching the
        /// ESP and ESG records. TilPBSNr and TilGiroNr are the two slots that the Kanal switch
        /// fills with Kreditornummer or leaves empty.
        /// </summary>
        internal static string CreatePBSDefinition() {
            StringBuilder strTarget = new StringBuilder();

            strTarget.AppendLine("Modtagerlinie1 35");
            strTarget.AppendLine("Modtagerlinie2 35");
            strTarget.AppendLine("Modtagerlinie3 35");
            strTarget.AppendLine("Modtagerlinie4 35");
            strTarget.AppendLine("Betalingsdato 8");
            strTarget.AppendLine("FraKontoNr 11");
            strTarget.AppendLine("TilPBSNr 8");
            strTarget.AppendLine("TilGiroNr 8");
            strTarget.AppendLine("AdvisTekst 175");

            return strTarget.ToString();
        }

    /// <summary>
    /// Definition lines for CreateGiroTransfer: 8 entries, 10 with the common two. FraGiroNr,
    /// TilKontoNr and Udbetalingsform stand where that method writes the sender account, the
    /// receiving account and Kanal.
    /// </summary>
    internal static string CreateGiroDefinition()
        {
            StringBuilder strTarget = new StringBuilder();

            strTarget.AppendLine("Modtagerlinie1 35");
            strTarget.AppendLine("Modtagerlinie2 35");
            strTarget.AppendLine("Modtagerlinie3 35");
            strTarget.AppendLine("Modtagerlinie4 35");
            strTarget.AppendLine("Betalingsdato 8");
            strTarget.AppendLine("FraGiroNr 10");
            strTarget.AppendLine("TilKontoNr 11");
            strTarget.AppendLine("Udbetalingsform 1");

            return strTarget.ToString();
        }

        /// <summary>
        /// Definition lines for CreateBankDanmarkTransfer: 21 entries, 23 with the common two.
        /// DebetTekst is the slot written empty there, and Advisering pairs with Kanal. AdvisTekst,
        /// at width 1435, comes last like the joined advisory texts.
        /// </summary>
        internal static string CreateBankdanmarkDefinition()
        {
            StringBuilder strTarget = new StringBuilder();

            strTarget.AppendLine("Modtagerlinie1 35");
            strTarget.AppendLine("Modtagerlinie2 35");
            strTarget.AppendLine("Modtagerlinie3 35");
            strTarget.AppendLine("Modtagerlinie4 35");
            strTarget.AppendLine("ModtagerLandId 2");
            strTarget.AppendLine("TilKontoNr 20");
            strTarget.AppendLine("Betalingsdato 8");
            strTarget.AppendLine("ValutaID 3");
            strTarget.AppendLine("FraKontoNr 11");
            strTarget.AppendLine("DebetTekst 35");
            strTarget.AppendLine("BetalingsRef 20");
            strTarget.AppendLine("KreditorNr 35");
            strTarget.AppendLine("DokumentReference 35");
            strTarget.AppendLine("Advisering 1");
            strTarget.AppendLine("BetalingsformaalId 4");
            strTarget.AppendLine("BetalingsformaalMMYYYY 6");
            strTarget.AppendLine("BetalingsformaalTekst 140");
            strTarget.AppendLine("RestKode 1");
            strTarget.AppendLine("RestKurs 12");
            strTarget.AppendLine("RestTerminsNr 7");
            strTarget.AppendLine("AdvisTekst 1435");

            return strTarget.ToString();
        }

        /// <summary>
        /// Definition lines for CreateIndbetalingskortTransfer: 12 entries, 14 with the common two.
        /// Kortart stands where Kanal is written, TilBetalingsId where Debitoridentifikation is,
        /// and TilKreditorNr where Kreditornummer is.
        /// </summary>
        internal static string CreateIndbetalinskortDefinition()
        {
            StringBuilder strTarget = new StringBuilder();

            strTarget.AppendLine("Modtagerlinie1 35");
            strTarget.AppendLine("Modtagerlinie2 35");
            strTarget.AppendLine("Modtagerlinie3 35");
            strTarget.AppendLine("Modtagerlinie4 35");
            strTarget.AppendLine("Betalingsdato 8");
            strTarget.AppendLine("FraKontoNr 11");
            strTarget.AppendLine("DebetTekst 35");
            strTarget.AppendLine("Kortart 2");
            strTarget.AppendLine("TilBetalingsId 19");
            strTarget.AppendLine("AdvisTekst 1435");
            strTarget.AppendLine("TilKreditorNr 8");
            strTarget.AppendLine("BetalingsRef 20");

            return strTarget.ToString();
        }

        /// <summary>
        /// Definition lines for CreateUdlandskKontoTransfer: 13 entries, 15 with the common two.
        /// The date slot is named EkspeditionsdatoUdland and the sender account slot FraBankKontoNr
        /// at width 34. AdvisTekst is 100 wide here, against 140 in CreateBankudlandDefinition.
        /// </summary>
        internal static string CreateUdlandskkontoDefinition()
        {
            StringBuilder strTarget = new StringBuilder();

            strTarget.AppendLine("Modtagerlinie1 35");
            strTarget.AppendLine("Modtagerlinie2 35");
            strTarget.AppendLine("Modtagerlinie3 35");
            strTarget.AppendLine("Modtagerlinie4 35");
            strTarget.AppendLine("ModtagerKontoNr 34");
            strTarget.AppendLine("EkspeditionsdatoUdland 8");
            strTarget.AppendLine("ValutaID 3");
            strTarget.AppendLine("FraBankKontoNr 34");
            strTarget.AppendLine("AdvisTekst 100");
            strTarget.AppendLine("Omkostningskode 1");
            strTarget.AppendLine("ModtagerBankSwiftBICAdresse 15");
            strTarget.AppendLine("ModtagerBank 140");
            strTarget.AppendLine("ModtagerBankKontoNr 34");

            return strTarget.ToString();
        }

        /// <summary>
        /// Definition lines for CreateCheckTransfer: 21 entries, 23 with the common two.
        /// ModtagerTitel pairs with Modtagerattention, ModtagerpostnrBy with the town, ForsendKode
        /// with Kanal and Checkaftaleid with Kanal2.
        /// </summary>
        internal static string CreateCheckDefinition()
        {
            StringBuilder strTarget = new StringBuilder();

            strTarget.AppendLine("ModtagerTitel 35");
            strTarget.AppendLine("ModtagerNavn 35");
            strTarget.AppendLine("ModtagerAdresse1 35");
            strTarget.AppendLine("ModtagerAdresse2 35");
            strTarget.AppendLine("ModtagerpostnrBy 35");
            strTarget.AppendLine("ModtagerPostnr 8");
            strTarget.AppendLine("ForsendKode 1");
            strTarget.AppendLine("ModtagerLandId 2");
            strTarget.AppendLine("Betalingsdato 8");
            strTarget.AppendLine("ValutaID 3");
            strTarget.AppendLine("FraKontoNr 11");
            strTarget.AppendLine("DebetTekst 35");
            strTarget.AppendLine("AdvisTekst 140");
            strTarget.AppendLine("BetalingsformaalId 4");
            strTarget.AppendLine("BetalingsformaalMMYYYY 6");
            strTarget.AppendLine("BetalingsformaalTekst 140");
            strTarget.AppendLine("Restkode 1");
            strTarget.AppendLine("Restkurs 12");
            strTarget.AppendLine("RestTerminsnr 7");
            strTarget.AppendLine("Checkaftaleid 3");
            strTarget.AppendLine("BetalingsRef 20");

            return strTarget.ToString();
        }

        /// <summary>
        /// Rebuilds resultXml from the first intLines entries of strDocument, a fixed-width
        /// statement whose zero-based columns 9 and 10 give the line type. A 00 line supplies the
        /// creation date, a 10 line opens a Kontoudtog, and each 20 line adds a Postering. A 21
        /// line adds advisory texts or a rate to the latest Postering, and a 90 line sets the
        /// closing balance. Order matters: a 20 before any 10, a 21.00040 before any 20, or a 90
        /// before any 10 dereferences a null node and throws.
        /// </summary>
        internal static void CreateXmlAccStatementTag(string[] strDocument, ref XmlDocument resultXml, int intLines)
        {
            // Passed as the namespace URI to every CreateNode call, so all elements are created
            // without a namespace.
            string strXmlSpace = "";
            XmlNode objChildNode;
            XmlNode objCurrNode = null;
            XmlNode objParentNode;
            // These references carry state across loop iterations: the latest Kontoudtog's
            // Slutsaldo and the latest Postering's Advisering, Valutakode and Valutakurs nodes.
            // Each keeps pointing at its last node until a later 10 or 20 line replaces it. A 21
            // line that follows a new 10 line, with no 20 in between, therefore still writes into
            // the previous account's last posting.
            XmlNode objSlutsaldoNode = null;
            XmlNode objAdvisNode = null;
            XmlNode objValutakodeNode = null;
            XmlNode objValutakursNode = null;
            string strFortegn = "";
            // Starts empty, so a 10 line before any 00 line gets an empty Dannelsestidspunkt.
            string strStartDato = "";

            // LoadXml discards whatever resultXml held, so each call starts from a result root
            // holding only Bank. resultXml must already refer to an XmlDocument, since it is used
            // here, not created.
            resultXml.LoadXml("<result><Bank>JB</Bank></result>");
            XmlElement objRootElement = resultXml.DocumentElement;

            // intLines, not strDocument.Length, bounds the loop, so it must not exceed the array
            // length. Every line read must be at least 11 characters long for the type code to be
            // cut out.
            for (int intLine = 0; intLine < intLines; intLine++)
            {
                string strCode = strDocument[intLine].Substring(9, 2);

                switch (strCode)
                {
                    case "99":
                        // 99 er linietypen 99, der indeholder kontrolelementer vedr. bevægelserne.
                        break;

                    case "00":
                        // Dataafsenderaftaleblok. Information om det system, som 'sender' en DDF-fil.
                        strStartDato = strDocument[intLine].Substring(30, 8);
                        break;

                    case "10":
                        // 10 er linietypen 10. Dette kaldes en statusdata linie, der indeholder hovedelementerne for en account statement.
                        // Kontoudtog tag, ingen data
                        objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Kontoudtog", strXmlSpace);
                        // The new Kontoudtog becomes objCurrNode, the parent for this line's
                        // fields and for every Postering added by later 20 lines until the next 10
                        // line.
                        objRootElement.AppendChild(objChildNode);
                        objCurrNode = objChildNode;

                        objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Dannelsestidspunkt", strXmlSpace);
                        objChildNode.InnerText = strStartDato;
                        objCurrNode.AppendChild(objChildNode);

                        objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Regnummer", strXmlSpace);
                        // Register number is columns 11 to 14 as read. The account number in
                        // columns 15 to 24 becomes an empty text if all ten characters are zeros.
                        objChildNode.InnerText = strDocument[intLine].Substring(11, 4);
                        objCurrNode.AppendChild(objChildNode);

                        objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Kontonummer", strXmlSpace);
                        // Leading zeros are stripped, so "0001020304" becomes "1020304".
                        objChildNode.InnerText = strDocument[intLine].Substring(15, 10).TrimStart('0');
                        objCurrNode.AppendChild(objChildNode);

                        // startsaldo
                        objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Startsaldo", strXmlSpace);
                        // Column 46 holds the sign. Only an uppercase D gives a minus; any other
                        // character, including a space, leaves the balance positive.
                        if (strDocument[intLine].Substring(46, 1) == "D")
                        {
                            strFortegn = "-";
                        }
                        else
                        {
                            strFortegn = "";
                        }
                        // The 18 digits in columns 28 to 45 are hundredths, so 000000000000012345
                        // parses to 12345 and becomes 123.45. ToString uses the current culture's
                        // decimal separator and drops trailing zeros, so 10000 hundredths prints
                        // as 100.
                        objChildNode.InnerText = strFortegn + (double.Parse(strDocument[intLine].Substring(28, 18)) / 100).ToString();

                        objCurrNode.AppendChild(objChildNode);

                        // slutsaldo er blank, udfyldes i linietype 90
                        objSlutsaldoNode = resultXml.CreateNode(XmlNodeType.Element, "Slutsaldo", strXmlSpace);
                        // Slutsaldo is appended empty now, so it sits after Startsaldo and before
                        // any Postering. objSlutsaldoNode keeps it so the 90 line can fill it in
                        // place.
                        objCurrNode.AppendChild(objSlutsaldoNode);
                        break;

                    case "20":
                        // 20 er linietypen 20. Dette kaldes en posteringsdata linie
                        objAdvisNode = resultXml.CreateNode(XmlNodeType.Element, "Advisering", strXmlSpace);
                        // objCurrNode is redirected inside the call and set back to the Kontoudtog
                        // before it returns. The Valutakode and Valutakurs references come back
                        // pointing at the new posting's empty nodes.
                        CreateXMLAccPostering(strDocument[intLine], ref resultXml, ref objCurrNode, ref objAdvisNode, ref objValutakodeNode, ref objValutakursNode);
                        break;

                    case "21":
                        // 21 er linietypen 21. Dette tager sig af linietyperne 21.00010, 21.00040 og 21.00050
                        switch (strDocument[intLine].Substring(11, 5))
                        {
                            case "00010":
                                // 21.00010 kan rumme op til tre tekster, som tilføjes Advisering
                                objParentNode = objCurrNode;
                                objCurrNode = objAdvisNode;

                                // Text is cut into slices starting at column 16: columns 16 to 50,
                                // then 51 to 85, then 86 to the end. A slice is added only when
                                // the line reaches into it. A 40-character line gives one Tekst of
                                // 24 characters, and a line of 16 or fewer characters gives none.
                                if (strDocument[intLine].Length > 16)
                                {
                                    objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", strXmlSpace);
                                    // fixing max length at textLakeLocation_B = 35

                                    if (strDocument[intLine].Length > 50)
                                    {
                                        objChildNode.InnerText = ConvertChar(strDocument[intLine].Substring(16, 35));
                                    }
                                    else
                                    {
                                        objChildNode.InnerText = ConvertChar(strDocument[intLine].Substring(16));
                                    }
                                    objCurrNode.AppendChild(objChildNode);
                                }

                                // At exactly 51 characters the first slice takes columns 16 to 50
                                // and this one takes what is left, an empty string, so an empty
                                // Tekst is still added. The third slice behaves the same at 86
                                // characters.
                                if (strDocument[intLine].Length > 50)
                                {
                                    objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", strXmlSpace);
                                    // fixing max length at textLakeLocation_B = 35
                                    if (strDocument[intLine].Length > 85)
                                    {
                                        objChildNode.InnerText = ConvertChar(strDocument[intLine].Substring(51, 35));
                                    }
                                    else
                                    {
                                        objChildNode.InnerText = ConvertChar(strDocument[intLine].Substring(51));
                                    }
                                    objCurrNode.AppendChild(objChildNode);
                                }

                                if (strDocument[intLine].Length > 85)
                                {
                                    objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Tekst", strXmlSpace);
                                    // The third slice has no length cap and takes everything from
                                    // column 86 on.
                                    objChildNode.InnerText = ConvertChar(strDocument[intLine].Substring(86));
                                    objCurrNode.AppendChild(objChildNode);
                                }
                                objCurrNode = objParentNode;
                                break;

                            // Fills the nodes of the most recent Postering, replacing their empty
                            // text, with the currency code from columns 34 to 36. A second
                            // 21.00040 line for the same posting overwrites the first. An all-zero
                            // integer part trims to nothing, so 000000000000 and 500000 give
                            // ",500000".
                            case "00040":
                                // 21.00040 kan rumme en valutakode og kurs, som udfylder Valutakode og Valutakurs på posteringen
                                objValutakodeNode.InnerText = strDocument[intLine].Substring(34, 3);
                                // The rate is built as text: the 12-character integer part without
                                // its leading zeros, a comma, then the 6 decimals as read. For
                                // example "000000000745" and "123400" give "745,123400".
                                objValutakursNode.InnerText = strDocument[intLine].Substring(16, 12).TrimStart('0') + "," + strDocument[intLine].Substring(28, 6);
                                break;

                            // 21.00050 lines, and any 21 subtype without a case here, are read but
                            // add nothing.
                            case "00050":
                                break;
                        }
                        break;
                    // Uses the same rule as Startsaldo but at other columns: sign in column 38 and
                    // the 18-digit amount in columns 20 to 37. So 000000000000250000 with D gives
                    // -2500. A second 90 line for the same account overwrites the value.
                    case "90":
                        // 90 er linietypen 90. Dette kaldes en Saldodata linie, der udfylder slutsaldo
                        if (strDocument[intLine].Substring(38, 1) == "D")
                        {
                            strFortegn = "-";
                        }
                        else
                        {
                            strFortegn = "";
                        }
                        objSlutsaldoNode.InnerText = strFortegn + (double.Parse(strDocument[intLine].Substring(20, 18)) / 100).ToString();
                        break;
                } // CASE lineType
            } // FOR i = 1 TO lineCount
        }

        /// <summary>
        /// Appends one Postering, built from a single 20 line, under the node objCurrNode refers
        /// to. Columns read: type 81 to 83, posting date 11 to 18, interest date 19 to 26, amount
        /// 28 to 44 with its sign in 45, text 46 to 80, and a reference in 84 to 103. The line must
        /// therefore be at least 104 characters long, or Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static void CreateXMLAccPostering(string strPostering, ref XmlDocument resultXml, ref XmlNode objCurrNode, ref XmlNode objAdvisNode, ref XmlNode objValutakodeNode, ref XmlNode objValutakursNode)
        {
            String strXmlSpace = "";
            XmlNode objChildNode;
            String[] strAccTag = new string[36];
            string strFortegn;
            // The parent is saved because objCurrNode is a ref parameter. It is moved to the new
            // Postering below and must be set back at the end, or the caller's next posting would
            // nest inside this one.
            XmlNode objParentNode = objCurrNode;

            // The element names are taken from this array by index, so it must hold the 36 names
            // InitAccXMLTags writes.
            InitAccXMLTags(ref strAccTag);

            XmlElement objRootElement = resultXml.DocumentElement;

            objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Postering", strXmlSpace);
            objCurrNode.AppendChild(objChildNode);
            objCurrNode = objChildNode;

            // data
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[0], strXmlSpace);
            //postering type
            objChildNode.InnerText = strPostering.Substring(81, 3);
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[1], strXmlSpace);
            //postering dato
            objChildNode.InnerText = strPostering.Substring(11, 8);
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[2], strXmlSpace);
            // renter dato
            objChildNode.InnerText = strPostering.Substring(19, 8);
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[3], strXmlSpace);
            // valuta kode
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            // The empty Valutakode and Valutakurs nodes are handed back through the ref
            // parameters, so a following 21.00040 line can fill them after this method has
            // returned.
            objValutakodeNode = objChildNode;
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[4], strXmlSpace);
            // valuta kurs
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objValutakursNode = objChildNode;
            // Besides setting the amount's sign, strFortegn is tested again below to choose which
            // reference element receives the text from columns 84 to 103.
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[5], strXmlSpace);
            // beløb
            if (strPostering.Substring(45, 1) == "D")
            {
                strFortegn = "-";
            }
            else
            {
                strFortegn = "";
            }

            // The 17 digits in columns 28 to 44 are hundredths, one digit shorter than the
            // 18-digit balances. So 00000000000012345 gives 123.45, printed with the current
            // culture's decimal separator.
            objChildNode.InnerText = strFortegn + (double.Parse(strPostering.Substring(28, 17)) / 100).ToString();
            objCurrNode.AppendChild(objChildNode);

            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[6], strXmlSpace);
            // posterings tekst
            objChildNode.InnerText = ConvertChar(strPostering.Substring(46, 35));
            // ConvertChar swaps the listed substitute characters in the 35-character text for
            // Danish letters. Trailing spaces from the column are kept as read.
            objCurrNode.AppendChild(objChildNode);

            // Placement AFSENDER og MODTAGER afhængig af de om det er debit eller kredit
            if (strFortegn == "-")
            {
                // A debit posting puts the 20-character reference in Egenreference and leaves
                // Afsenderreference empty; a credit posting does the reverse. Both elements exist
                // on every Postering either way.
                objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[7], strXmlSpace);
                // Afsender
                objChildNode.InnerText = ConvertChar(strPostering.Substring(84, 20));
                objCurrNode.AppendChild(objChildNode);
                objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[8], strXmlSpace);
                // Modtager
                objChildNode.InnerText = "";
                objCurrNode.AppendChild(objChildNode);

            }
            else
            {
                objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[7], strXmlSpace);
                // Afsender
                objChildNode.InnerText = "";
                objCurrNode.AppendChild(objChildNode);
                objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[8], strXmlSpace);
                // Modtager
                objChildNode.InnerText = ConvertChar(strPostering.Substring(84, 20));
                objCurrNode.AppendChild(objChildNode);
            }

            // From here on every element is written empty, so each Postering has the same children
            // in the same order whatever its line contained.
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[9], strXmlSpace);
            // Bankrefference
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[10], strXmlSpace);
            // Saldo
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[12], strXmlSpace);
            // Kontonavn
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[13], strXmlSpace);
            // IBAN nr
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[14], strXmlSpace);
            // Tilbageførsel tekst
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[15], strXmlSpace);
            // indbetaler 1
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[16], strXmlSpace);
            // indbetaler 2
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[17], strXmlSpace);
            // indbetaler 3
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[18], strXmlSpace);
            // indbetaler 4
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[19], strXmlSpace);
            // indbetaler 5
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[20], strXmlSpace);
            // Debitorident
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[21], strXmlSpace);
            // Refprimdok
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[22], strXmlSpace);
            // Meddelelsesnr
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[23], strXmlSpace);
            // Arkivopl
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[24], strXmlSpace);
            // Refkode1
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[25], strXmlSpace);
            // Reftekst1
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[26], strXmlSpace);
            // Refkode2
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[27], strXmlSpace);
            // Reftekst2
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[28], strXmlSpace);
            // Refkode3
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[29], strXmlSpace);
            // Reftekst3
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[30], strXmlSpace);
            // Refkode4
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[31], strXmlSpace);
            // Reftekst4
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[32], strXmlSpace);
            // Refkode5
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[33], strXmlSpace);
            // Reftekst5
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[34], strXmlSpace);
            // Refkode6
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, strAccTag[35], strXmlSpace);
            // Reftekst6
            objChildNode.InnerText = "";
            objCurrNode.AppendChild(objChildNode);

            // Advisering is attached last, after all fixed fields, and stays reachable through the
            // caller's objAdvisNode. Tekst elements added by later 21.00010 lines therefore appear
            // at the end of this Postering.
            objCurrNode.AppendChild(objAdvisNode);

            // Puts the caller's objCurrNode back on the parent saved at the start.
            objCurrNode = objParentNode;
        }

        /// <summary>
        /// Fills the 36 element names used for a Postering, at indexes 0 to 35. The array passed in
        /// must have at least 36 slots, or an assignment throws IndexOutOfRangeException.
        /// </summary>
        internal static void InitAccXMLTags(ref string[] xmlTags)
        {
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
        /// Cuts one fixed-width currency line into the array slots CreateXMLCurrList reads: date 12
        /// to 19 into slot 4, currency 26 to 28 into slot 6, the 18-character national bank rate 29
        /// to 46 into slot 7, and type 47 to 48 into slot 10. Other slots are left as they were.
        /// The line must be at least 49 characters long, and strTarget needs at least 11 slots.
        /// </summary>
        internal static int ParseFixed(string strSource, ref string[] strTarget)
        {
            strTarget[4] = strSource.Substring(12, 8);           //Date
            strTarget[6] = strSource.Substring(26, 3);           //Currency
            strTarget[7] = strSource.Substring(29, 18);          //NatBank
            strTarget[10] = strSource.Substring(47, 2);          //Type

            // Returns 10, the highest index this method fills, whatever the line contains.
            return 10;
        }

        /// <summary>
        /// Appends one Valuta element under the document's root, with Dato, Valutakode,
        /// Nationalbankkurs, Kobskurs, Salgskurs and Kurstype taken from slots 4, 6, 7, 8, 9 and
        /// 10. Every call adds a new Valuta, so the root collects one per line handled. resultXml
        /// must already have a root element, and slots 8 and 9 must be non-null.
        /// </summary>
        internal static void CreateXMLCurrList(int intFields, string[] strFields, ref XmlDocument resultXml)
        {
            string strXmlSpace = "";

            XmlElement objRootElement = resultXml.DocumentElement;

            XmlNode objChildNode;

            objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Valuta", strXmlSpace);
            objRootElement.AppendChild(objChildNode);
            XmlNode objCodeNode = objChildNode;

            objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Dato", strXmlSpace);
            objChildNode.InnerText = strFields[4];
            objCodeNode.AppendChild(objChildNode);


            objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Valutakode", strXmlSpace);
            // Double quotes are removed anywhere in the currency code.
            objChildNode.InnerText = strFields[6].Replace((Char.ConvertFromUtf32(34)), "");
            objCodeNode.AppendChild(objChildNode);

            objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Nationalbankkurs", strXmlSpace);
            // The last six characters become decimals behind an inserted comma, so
            // 000000000745123400 gives 000000000745,123400. Leading zeros are kept, unlike the
            // rate built from 21.00040 statement lines. A value shorter than six characters makes
            // Substring throw.
            objChildNode.InnerText = strFields[7].Substring(0, strFields[7].Length - 6) + "," + strFields[7].Substring(strFields[7].Length - 6, 6);
            objCodeNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Kobskurs", strXmlSpace);
            // Buying and selling rates only have each point replaced by a comma; no other
            // reformatting is done.
            objChildNode.InnerText = strFields[8].Replace(".", ",");
            objCodeNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Salgskurs", strXmlSpace);
            objChildNode.InnerText = strFields[9].Replace(".", ",");
            objCodeNode.AppendChild(objChildNode);
            objChildNode = resultXml.CreateNode(XmlNodeType.Element, "Kurstype", strXmlSpace);
            objChildNode.InnerText = strFields[10];
            objCodeNode.AppendChild(objChildNode);
        }

        /// <summary>
        /// Replaces six specific characters with æ, ø, å, Æ, Ø and Å, one Replace pass per pair. No
        /// replacement produces a character that a later pass looks for, so pass order does not
        /// change the result. All other characters pass through unchanged.
        /// </summary>
        private static string ConvertChar(string strText)
        {
            return (strText.Replace("‘", "æ").Replace("›", "ø").Replace("†", "å").Replace("’", "Æ").Replace("\u009D", "Ø").Replace("\u008F", "Å"));
        }

        /// <summary>
        /// Joins postal code and town into one string: the trimmed code, a space, then the town.
        /// When padding applies, trailing spaces make the result exactly as long as the untrimmed
        /// code plus the town.
        /// </summary>
        private static string TrimPostnrBy(string strPostnr, string strBy)
        {
            int intL10 = 0;
            string strRetur;
            string strSpace = "";
            int intAddSpace = 0;
            int intL3av;

            intL3av = strPostnr.Length;

            // Only a code that is exactly three characters after trimming gets the leading zero. A
            // two- or five-character code is kept as trimmed.
            if (strPostnr.Trim().Length == 3)
            {
                strRetur = ("0" + strPostnr.Trim());
            }
            else
            {
                strRetur = strPostnr.Trim();
            }

            intL10 = strRetur.Length;

            // For example, 800 followed by three spaces (width 6) becomes 0800, of length 4, so
            // intAddSpace is 6 - 4 - 1 = 1 and one space follows the town. A plain 2100 gives 4 -
            // 4 - 1 = -1 and no padding.
            intAddSpace = intL3av - intL10 - 1;

            if (intAddSpace > 0)
            {
                // PadRight on an empty string yields exactly intAddSpace spaces.
                return (strRetur + " " + strBy + strSpace.PadRight(intAddSpace));
            }
            else
            {
                return (strRetur + " " + strBy);
            }
        }
    }
}
