/*
 * Builds payment records as text from one XML payment element, with four builders that each write
 * a different record layout. Each builder overwrites the caller's string through its ref
 * parameter. Every field is double-quoted and fields are joined by commas, so output reads
 * "a","0001","b" and so on. A payment can span records numbered 0001, 0002 and 0003 in their
 * second field, separated by CR LF. Fields are padded with spaces or zeros to set widths, and a
 * shared helper joins a postal code and a town. Each element that is read must exist, or
 * SelectSingleNode returns null and InnerText throws.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace BD01DALRAVIK
{
    /// <summary>
    /// Holds only static members and no fields. Each builder works on local variables alone, so
    /// calls are independent and can run in any order.
    /// </summary>
    class Utility
    {

       

        /// <summary>
        /// Writes record 0001 into strBetaling, replacing its previous value. Unless Kanal is "1",
        /// it also writes record 0002 and possibly 0003. The Advisering/Tekst texts flow across the
        /// records in order: indices 0-4 go to record 0001, 5-21 to record 0002 and 22-40 to record
        /// 0003. Blank 35-character fields fill any slot past the last text, and texts from index
        /// 41 on are not written.
        /// </summary>
        internal static void CreateDomesticTransfer(ref string strBetaling, XmlNode objNode)
        {
            // Each field after the first is appended as strKomma + value + strCita, which gives
            // ,"value". The first field starts with a bare strCita, so a record never begins with
            // a comma.
            string strKomma = "," + Char.ConvertFromUtf32(34);
            string strCita = Char.ConvertFromUtf32(34);
            // Seed for blank fields: strBlanco.PadRight(n) yields exactly n spaces.
            string strBlanco = "";
            
            //Del 0003
            strBetaling = strCita + objNode.SelectSingleNode("Betalingsmetode").InnerText + strCita;
            // Fixed record number of the first record. The later 0002 and 0003 records repeat the
            // same Betalingsmetode as their first field.
            strBetaling = strBetaling + strKomma + "0001" + strCita;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Betalingsdato").InnerText + strCita;
            // The amount passes through QUAMEREN.CommonTools.GetAmountFixedLength and is parsed by
            // decimal.Parse under the current culture. It is then scaled to hundredths and
            // converted by Convert.ToInt64, which rounds to a whole number. A parsed 125.50
            // becomes 12550, then 0000000012550 followed by a plus sign. PadLeft never shortens,
            // so a value with more than 13 digits keeps its full length.
            strBetaling = strBetaling  + strKomma + Convert.ToInt64((decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(13, '0') + "+" + strCita;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Valutakode").InnerText + strCita;
            // Constant field, written the same for every payment of this layout.
            strBetaling = strBetaling + strKomma + "2" + strCita;
            // Sender account as one 15-character field: the reg number is zero-padded to 5 and the
            // account number to 10. For example, 123 and 4567 give 001230000004567.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderbankregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadLeft(10, '0') + strCita;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kanal").InnerText + strCita;
            // Here the receiver reg and account numbers are separate fields, zero-padded to 4 and
            // 10 digits.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankregnr").InnerText.PadLeft(4, '0') + strCita;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadLeft(10, '0') + strCita;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kanal2").InnerText + strCita;
            // Text fields are space-padded on the right to their width. Longer values are not
            // shortened, so the width holds only for input that fits.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerreference").InnerText.PadRight(35) + strCita; 
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(32) + strCita;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(32) + strCita; 
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtageradresse2").InnerText.PadRight(32) + strCita; 
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerpostnr").InnerText.PadRight(4) + strCita; 
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerby").InnerText.PadRight(32) + strCita;
            // Afsenderreference is written here and a second time after the advice texts and the
            // two reference fields that follow them.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + strCita;
            int i;
            i = 0;
            // Advisering must exist, but it may have no Tekst children. The counter i is shared by
            // every text loop below, so each later record continues from where the earlier one
            // stopped.
            XmlNodeList objThisNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");

            // Writes at most five texts, starting at index 0. The Count check stops at the last
            // text, and the limit of 5 stops at the record's five slots.
            while (objThisNodeList.Count > i && i < 5)            
            {
                // Item(i) always refers to an existing text, because the loop condition keeps i
                // below Count.
                strBetaling = strBetaling + strKomma + objThisNodeList.Item(i).InnerText.PadRight(35) + strCita;
                i++;
            }
            
            // Fills the rest of the five slots with blanks. With three texts, i runs from 3 to 5
            // and two blank fields are added. i always leaves this loop at exactly 5.
            while (i < 5)            
            {
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita;
                i++;
            }            
         
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderkundenummer").InnerText.PadRight(35) + strCita; 
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Dokumentreference").InnerText.PadRight(35) + strCita; 
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + strCita; 
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; 
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; 

            // Stays empty when none of the identifiers below is set, which produces a 35-space
            // reference field.
            string strReference = string.Empty;
            // The first non-empty element in the order CPRnr, Pnr, SEnr, Modtagernummer decides
            // the code and the reference, so when several are filled only the earliest counts. The
            // indexer returns null for a missing child, so every element this chain reaches must
            // exist, even if empty.
            if (objNode["CPRnr"].InnerText != "")
            {
                strBetaling = strBetaling + strKomma + "NKC" + strCita; 
                strReference = objNode["CPRnr"].InnerText; 

            }
            else if (objNode["Pnr"].InnerText != "")
            {
                strBetaling = strBetaling + strKomma + "NKP" + strCita; 
                // The reference joins Modtagernummer and Pnr with a slash: 12 and 3456 give
                // 12/3456. An empty Modtagernummer leaves a leading slash.
                strReference = objNode["Modtagernummer"].InnerText + "/" + objNode["Pnr"].InnerText; 

            }
            else if (objNode["SEnr"].InnerText != "")
            {
                // SEnr splits on Modtagernummer. If it is set, the code is NKR with a joined
                // reference; if not, the code is NKS with SEnr alone.
                if (objNode["Modtagernummer"].InnerText != "")
                {
                    strBetaling = strBetaling + strKomma + "NKR" + strCita; 
                    strReference = objNode["Modtagernummer"].InnerText + "/" + objNode["SEnr"].InnerText; 
                }
                else
                {
                    strBetaling = strBetaling + strKomma + "NKS" + strCita; 
                    strReference = objNode["SEnr"].InnerText; 
                }

            }
            else if (objNode["Modtagernummer"].InnerText != "")
            {
                strBetaling = strBetaling + strKomma + "NKV" + strCita; 
                strReference = objNode["Modtagernummer"].InnerText; 
            }
            else
            {
                // With no identifier, the code field is three spaces and strReference stays empty.
                strBetaling = strBetaling + strKomma + string.Empty.PadRight(3) + strCita; 
            }
            strBetaling = strBetaling + strKomma + strReference.PadRight(35) + strCita;

            // k only counts: the loop runs for 31, 32 and 33, adding three blank 35-character
            // fields.
            for (int k = 31; k <= 33; k++)
            {
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; 
            }

            // Blank fields of 6 and 14 spaces end record 0001.
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(6) + strCita; 
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(14) + strCita; 
            //Slutningen på del0003

            //Del 0004 og 004'Ere (Hvis betaling tager mere end et view med transaktioner)                
            if (objNode.SelectSingleNode("Kanal").InnerText != "1")
            {
                // With Kanal "1", output ends after record 0001 with no line break. Any other
                // Kanal starts record 0002 on a new line here.
                strBetaling = strBetaling + Char.ConvertFromUtf32(13) + Char.ConvertFromUtf32(10);
                strBetaling = strBetaling + strCita + objNode.SelectSingleNode("Betalingsmetode").InnerText + strCita;
                strBetaling = strBetaling + strKomma + "0002" + strCita;
                // Four sender lines, each 35 wide, come before the combined postal code and town.
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender1").InnerText.PadRight(35) + strCita; 
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender2").InnerText.PadRight(35) + strCita; 
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender3").InnerText.PadRight(35) + strCita; 
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender4").InnerText.PadRight(35) + strCita; 
                // TrimPostnrBy joins the postal code and town, then PadRight widens the result to
                // 35.
                strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText).PadRight(35) + strCita; 
                
                // i is 5 here, left over from the record 0001 loops, so this loop starts at the
                // sixth text and fills slots up to index 21, giving 17 fields. With eight texts,
                // indices 5 to 7 are written and 14 blanks follow.
                while (objThisNodeList.Count > i && i < 22)                
                {
                    strBetaling = strBetaling + strKomma + objThisNodeList.Item(i).InnerText.PadRight(35) + strCita;
                    i++;
                }               
                // Pads until i reaches 22, so record 0002 always has 17 text fields, whatever the
                // count.
                while (i < 22)                
                {
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita;
                    i++;
                }
                
                // A blank 32-character field closes record 0002.
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(32) + strCita;
                // Record 0003 is written only when there are more than 22 advice texts. With
                // 22 or fewer, the record ends after 0002.
                if (objThisNodeList.Count > 22)
                {
                    strBetaling = strBetaling + Char.ConvertFromUtf32(13) + Char.ConvertFromUtf32(10);
                    strBetaling = strBetaling + strCita + objNode.SelectSingleNode("Betalingsmetode").InnerText + strCita;
                    // Record 0003 holds indices 22 through 40, which is 19 text fields. i enters
                    // at 22, and the guard above means at least one text is left.
                    strBetaling = strBetaling + strKomma + "0003" + strCita;
                    
                    while (objThisNodeList.Count > i && i < 41)                    
                    {
                        strBetaling = strBetaling + strKomma + objThisNodeList.Item(i).InnerText.PadRight(35) + strCita;
                        i++;
                    }
                    
                    // Blanks pad record 0003 up to index 40, so it always has 19 text fields.
                    while (i < 41)                    
                    {
                        strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita;
                        i++;
                    }
                    // A 146-space field ends record 0003. No line break follows; line breaks are
                    // only placed before a following record.
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(146) + strCita;
                }
            }                      
        }


        /// <summary>
        /// Writes record 0001 into strBetaling, replacing its previous value, and Kanal steers most
        /// of the choices. Kanal 71, 73 and 75 use the Kreditornummer field and the sender address
        /// block. Kanal 01, 41, 73 and 75 put up to six advice texts in record 0001. Only 01 and 41
        /// add record 0002 with texts 6-27, and only 73 and 75 add records 0002 and 0003 with texts
        /// 6-27 and 28-49. Every other Kanal, including 71, gives record 0001 only, with six blank
        /// text fields.
        /// </summary>
        internal static void CreateDomesticPaymentformTransfer(ref string strBetaling, XmlNode objNode)
        {
            string strKomma = "," + Char.ConvertFromUtf32(34);
            string strCita = Char.ConvertFromUtf32(34);
            string strBlanco = "";

            //Del 0003
            strBetaling = strCita + objNode.SelectSingleNode("Betalingsmetode").InnerText + strCita; 
            strBetaling = strBetaling + strKomma + "0001" + strCita; 
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Betalingsdato").InnerText + strCita;
            // Same amount encoding as in the other builders: hundredths, zero-padded to 13 digits,
            // with a trailing plus sign.
            strBetaling = strBetaling + strKomma + Convert.ToInt64((decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(13, '0') + "+" + strCita; 
            // This layout has no currency field, so the fixed 2 directly follows the amount.
            strBetaling = strBetaling + strKomma + "2" + strCita; 
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderbankregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadLeft(10, '0') + strCita; 
            // Kanal is widened to two characters by appending 2 minus its length in spaces: "1"
            // becomes "1 ", and a two-character value gets none. A Kanal longer than two
            // characters gives PadRight a negative width, which throws
            // ArgumentOutOfRangeException.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kanal").InnerText + strBlanco.PadRight(2 - objNode.SelectSingleNode("Kanal").InnerText.Length) + strCita;
            // Debitoridentifikation is padded to 19, then comes a blank 4-character field.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Debitoridentifikation").InnerText.PadRight(19) + strCita; 
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(4) + strCita;
            //Bemærk: Blankombytning vedr.blanketnr. er implementeret.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {                
                // For these channels the 10-character field is blank and Kreditornummer goes into
                // the 8-character field. Any other Kanal prefixes Kreditornummer with 00 in the
                // 10-character field and blanks the 8-character one, so 12345678 becomes
                // 0012345678.
                case "71":
                case "73":
                case "75":
                    // Blanket nr.
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(10) + strCita; 
                    // Kreditornr.
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kreditornummer").InnerText.PadRight(8) + strCita; 
                    break;                
                default:
                    // Blanket nr.
                    strBetaling = strBetaling + strKomma + ("00" + objNode.SelectSingleNode("Kreditornummer").InnerText).PadRight(10) + strCita; 
                    // Kreditornr.
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(8) + strCita; 
                    break;
            }
            // Modtagernavn, a blank 32-character field and Afsenderreference are written for every
            // Kanal.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(32) + strCita;
            // Modtagerbank
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(32) + strCita;
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + strCita;
            
            // Only 71, 73 and 75 write the four sender lines and the postal code with town. Every
            // other Kanal writes the same five fields as blanks, so the field count does not
            // depend on Kanal here.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                //Avislayout blanket 71,73,75
                case "71":
                case "73":
                case "75":
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender1").InnerText.PadRight(35) + strCita; // Afsender
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender2").InnerText.PadRight(35) + strCita; // Afsender
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender3").InnerText.PadRight(35) + strCita; // Afsender
                    strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsender4").InnerText.PadRight(35) + strCita; // Afsender
                    strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText,objNode.SelectSingleNode("Afsenderby").InnerText).PadRight(35) + strCita; // Afsender
                    break;                
                default:
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // Afsender                    
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // Afsender                    
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // Afsender                    
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // Afsender
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // Afsender                                        
                    break;
            }
                        
            // i and the text list are reused by every advice loop below, including those for
            // records 0002 and 0003.
            int i=0;
            // Advisering must exist. An empty Tekst list is allowed and leads to blank fields.
            XmlNodeList objThisNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            
            //6-liniers teksten
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {                
                // 71 is missing from this list, so it gets six blank text fields like any unlisted
                // Kanal.
                case "01":
                case "41":
                case "73":
                case "75":
                    if (objThisNodeList.Count > 0)
                    {
                        i = 0;

                        // These do-while loops run at least once, which is why Count is checked
                        // above. With six or more texts, exactly indices 0 to 5 are written; with
                        // fewer, each text is written once.
                        if (objThisNodeList.Count >= 6)
                        {
                            do
                            {
                                var objTekstNode = objThisNodeList.Item(i);
                                strBetaling = strBetaling + strKomma + objTekstNode.InnerText.PadRight(35) + strCita; // 6 linier advis
                                i++;
                            }while(i<6);
                        }
                        else
                        {
                            do
                            {
                                var objTekstNode = objThisNodeList.Item(i);
                                strBetaling = strBetaling + strKomma + objTekstNode.InnerText.PadRight(35) + strCita; // 6 linier advis
                                i++;
                            }
                            while(i<objThisNodeList.Count);
                        }

                        // Fills the gap to six: four texts give two blank fields, since the loop
                        // runs 6 - 4 times.
                        if(objThisNodeList.Count < 6)
                        {
                            i = 0;
                            do
                            {
                                strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // 6 linier advis
                                i++;
                            }while(i<(6-objThisNodeList.Count));                
                        }
                    }
                    else // Ellers påsaettes der blanke
                    {
                        // No texts at all gives six blank fields.
                        i = 0;
                        do
                            {
                                strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // 6 linier advis
                                i++;
                            }while(i<6);
                    }

                    break;
                default:
                        // Every Kanal not listed above writes six blank text fields.
                        i = 0;
                        do
                            {
                                strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // 6 linier advis
                                i++;
                            }while(i<6);
                    break;
            }

            // Blank fields of 16 and 215 spaces end record 0001.
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(16) + strCita; // Hviledag, afsendelse
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(215) + strCita; // Hviledag, afsendelse
            //Slutningen på del0003

            //Del 0004 og 004'Ere (Hvis betaling tager mere end et view med transaktioner)            
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                
                // For 01 and 41, record 0002 is written only when there are more than six texts.
                // Otherwise output ends after record 0001 with no line break.
                case "01":
                case "41":
                    if (objThisNodeList.Count > 6)
                    {
                        strBetaling = strBetaling + Char.ConvertFromUtf32(13) + Char.ConvertFromUtf32(10);
                        strBetaling = strBetaling + strCita + objNode.SelectSingleNode("Betalingsmetode").InnerText + strCita; // Advisen 
                        strBetaling = strBetaling + strKomma + "0002" + strCita; // Advisen 

                        // This loop reads items 0 to 5 without writing them. Its effect is to
                        // leave i at 6, right after the texts already placed in record 0001.
                        i = 0;
                        do
                        {
                            var objTekstNode = objThisNodeList.Item(i);
                            i++;
                        }while(i<6);

                        // Texts from index 6 up to index 27 are written, so record 0002 holds at
                        // most 22 text fields.
                        do
                        {
                            var objTekstNode = objThisNodeList.Item(i);
                            strBetaling = strBetaling + strKomma + objTekstNode.InnerText.PadRight(35) + strCita;
                            i++;
                        }while(i<objThisNodeList.Count && i<28);
               
                        // With fewer texts, the blanks pad the fields up to index 28.
                        while(i<28)
                        {
                            strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita;
                            i++;
                        }

                    // A 32-space field closes record 0002. No record 0003 follows for 01 and 41,
                    // so texts from index 28 on are not written.
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(32) + strCita; 
                    }
                    break;
                // 73 and 75 write the same record 0002 as 01 and 41, and can add record 0003 for
                // texts from index 28.
                case "73":
                case "75":
                    //23 linie advistekst
                    if (objThisNodeList.Count > 6)
                    {
                        strBetaling = strBetaling + Char.ConvertFromUtf32(13) + Char.ConvertFromUtf32(10);
                        strBetaling = strBetaling + strCita + objNode.SelectSingleNode("Betalingsmetode").InnerText + strCita; // Advisen
                        strBetaling = strBetaling + strKomma + "0002" + strCita; // Advisen

                        // Moves i to 6 without writing, as in the 01 and 41 case.
                        i = 0;
                        do
                        {
                            var objTekstNode = objThisNodeList.Item(i);
                            i++;
                        }while(i<6);

                        // With 28 or more texts, slots 6 to 27 are all filled from the list. With
                        // fewer, the texts run out first and blanks fill the rest.
                        if (objThisNodeList.Count >= 28)
                        {                            
                            do
                            {
                                var objTekstNode = objThisNodeList.Item(i);
                                strBetaling = strBetaling + strKomma + objTekstNode.InnerText.PadRight(35) + strCita; 
                                i++;
                            }while(i<28);
                        }
                        else
                        {
                            
                            do
                            {
                                var objTekstNode = objThisNodeList.Item(i);
                                strBetaling = strBetaling + strKomma + objTekstNode.InnerText.PadRight(35) + strCita; 
                                i++;
                            }while(i<objThisNodeList.Count);
                            
                            // Runs at least once. With exactly 27 texts, i is 27 on entry, so one
                            // blank is written and i reaches 28. In general it writes 28 minus
                            // Count blanks; with 7 texts that is 21.
                            do
                            {
                                strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita;
                                i++;
                            }while(i<28);
                        }
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(32) + strCita; 
                    }


                    // Record 0003 appears only with 29 or more texts, so exactly 28 texts fill
                    // record 0002 and stop there. Any count above 28 has also passed the earlier
                    // check, so record 0002 always comes before it.
                    if (objThisNodeList.Count > 28)
                    {
                        strBetaling = strBetaling + Char.ConvertFromUtf32(13) + Char.ConvertFromUtf32(10);
                        strBetaling = strBetaling + strCita + objNode.SelectSingleNode("Betalingsmetode").InnerText + strCita; // Advisen
                        strBetaling = strBetaling + strKomma + "0003" + strCita; // Advisen

                        
                        // Moves i to 28 by reading items 0 to 27 without writing them.
                        i = 0;
                        do
                        {
                            var objTekstNode = objThisNodeList.Item(i);
                            i++;
                        }while(i<28);

                        // Writes texts 28 up to 49, at most 22 fields. With 35 texts, indices 28
                        // to 34 are written and 15 blanks follow.
                        do
                        {
                            var objTekstNode = objThisNodeList.Item(i);
                            strBetaling = strBetaling + strKomma + objTekstNode.InnerText.PadRight(35) + strCita; 
                            i++;
                        }while(i<objThisNodeList.Count && i<50);
                  
                        while(i<50)
                        {
                            strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita;
                            i++;
                        }

                        // A 32-space field closes record 0003. Texts from index 50 on are not
                        // written.
                        strBetaling = strBetaling + strKomma + strBlanco.PadRight(32) + strCita;
                    }
                    break;
            }
            //Slutningen på del0004 og del0004'Ere
        }
        
        /// <summary>
        /// Writes records 0001 and 0002 into strBetaling, replacing its previous value; both
        /// records are always written. Record 0001 carries the amount, accounts, currencies, up to
        /// four advice texts and the receiver details. Record 0002 carries either the receiving
        /// bank's details or, for Kanal 21, the Kanal2 value with blanks. It then adds the account
        /// or IBAN, the cost code, the fee account, the bank messages and fixed blank fields.
        /// </summary>
        internal static void CreateForeignTranfer(ref string strBetaling, XmlNode objNode)
        {
            //UDENLANDSTRANSAKTION METODE: Overførsel via Nordea HOVED BETAALINGSOPLYSNINGER
            string strKomma = "," + Char.ConvertFromUtf32(34);
            string strCita = Char.ConvertFromUtf32(34);
            string strBlanco = "";

            //Del 0003
            strBetaling = strCita + objNode.SelectSingleNode("Betalingsmetode").InnerText + strCita; // Første del-betaling 
            strBetaling = strBetaling + strKomma + "0001" + strCita; // Første del-betaling
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Betalingsdato").InnerText + strCita; // Afsendelsesdato
            strBetaling = strBetaling + strKomma + Convert.ToInt64((decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(13, '0') + "+" + strCita; // Betalingsbeløb 
            // Kanal 83, 84 and 86 write 1 and every other value writes 2.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "83":
                case "84":
                case "86":
                    strBetaling = strBetaling + strKomma + "1" + strCita; // Overførselstype
                    break;
                default:
                     strBetaling = strBetaling + strKomma + "2" + strCita; // Overførselstype
                    break;
            }            
            // The sender account uses the same 5 + 10 zero-padded form as the other builders.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderbankregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadLeft(10, '0') + strCita; // Debitorkonto
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Valutakode").InnerText + strCita; // Afsenderlandets valutakode
            // Modvaerdivalutakode is padded to 3, while Valutakode above is written as given, so a
            // short Valutakode is not widened.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modvaerdivalutakode").InnerText.PadRight(3) + strCita; // Modværdi valutakode
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kanal").InnerText.PadRight(2) + strCita; // Betalingskanal
            
            //Tabel-tilretning advis
            int i = 0;
            // Advisering must exist. Its Tekst children fill a table of exactly four 35-character
            // fields.
            XmlNodeList objThisNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst"); 

            // At most four advice texts are written. Fewer than four are blank-filled to exactly
            // four fields.
            if (objThisNodeList.Count > 0)
            {
                i = 0;
                do
                {
                    var objTekstNode = objThisNodeList.Item(i);
                    strBetaling = strBetaling + strKomma + objTekstNode.InnerText.PadRight(35) + strCita;  
                    i++;
                }while(i<objThisNodeList.Count && i<4);

                // Adds 4 minus Count blanks after one to three texts, so two texts give two
                // blanks.
                if (objThisNodeList.Count < 4)
                {
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // 4 teksttabellerne
                        i++;
                    }while(i<(4-objThisNodeList.Count));
                }
                
            }
            else
            {
                // With no texts, all four fields are blank.
                i = 0;

                do
                {
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // 4 teksttabellerne
                    i++;
                }while(i<4);
            }

            // Receiver name and address are padded to 35 here, wider than the 32 used by
            // CreateDomesticTransfer.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(35) + strCita; // Modtager
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(35) + strCita;  // Adresse
            // TrimPostnrBy joins the postal code and town into one 35-character field.
            strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText).PadRight(35) + strCita; // Postnr og by
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerland").InnerText.PadRight(35) + strCita; // Modtagerens land
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kategorikode").InnerText.PadRight(4) + strCita; // Kategorikode
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Indforsel").InnerText.PadRight(6) + strCita; // Indførsel
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerlandekode").InnerText.PadRight(2) + strCita; // Landskode 
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Suppanmeldelse1").InnerText.PadRight(75) + strCita; // Suppl.anmeldelser
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Suppanmeldelse2").InnerText.PadRight(75) + strCita; // Suppl.anmeldelser
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Suppanmeldelse3").InnerText.PadRight(75) + strCita; // Suppl.anmeldelser        
            // Blank fields of 24 and 215 spaces end record 0001.
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(24) + strCita; // Blank og udvidelsesfelt
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(215) + strCita; // Blank og udvidelsesfelt

            // Del 0004  
            strBetaling = strBetaling + Char.ConvertFromUtf32(13) + Char.ConvertFromUtf32(10);
            // In this builder, record 0002 always follows on a new line, whatever the Kanal or the
            // number of texts.
            strBetaling = strBetaling + strCita + objNode.SelectSingleNode("Betalingsmetode").InnerText + strCita; // Næste del-betaling
            strBetaling = strBetaling + strKomma + "0002" + strCita; // Næste del-betaling            
            // Omkostningskode1 0 or 2 writes 0, and 1 or 3 writes 1. Any other value, including
            // empty, matches no case and appends no field, so record 0002 then has one field
            // fewer.
            switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
            {
                case "0":
                case "2":
                    strBetaling = strBetaling + strKomma + "0" + strCita; // Advis type - Blanket
                    break;

                case "1":
                case "3":
                    strBetaling = strBetaling + strKomma + "1" + strCita; // Advis type - Telegram
                    break;
            }
            
            // Kanal 21 writes its Kanal2 value and blanks in place of the bank's Swift, name,
            // address, town, country and 33-character code fields. Every other Kanal writes a
            // blank Kanal2 field and the bank details.
            if (objNode.SelectSingleNode("Kanal").InnerText == "21")
            {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kanal2").InnerText + strCita;
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(11) + strCita;                 
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita;
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita;
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita;
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita;
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(33) + strCita;
            }
            else
            {
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(1) + strCita; // Kanal2 
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(11) + strCita; // Modtagerbankens Swift/BIC
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbanknavn").InnerText.PadRight(35) + strCita; // Modtagerbankens navn 
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankadresse").InnerText.PadRight(35) + strCita; // Modtagerbankens adresse 
                strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText).PadRight(35) + strCita;  // Modtagerbankens postnr og bynavn
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankland").InnerText.PadRight(35) + strCita; // Modtagerbankens land

                // Bank code and bank number are written back to back in one 33-character field,
                // padded with 33 minus their combined length. For example, 2 and 9 characters give
                // 22 spaces. A combined length over 33 makes PadRight throw
                // ArgumentOutOfRangeException.
                int CountBankKode = objNode.SelectSingleNode("Modtagerbankkode").InnerText.Length;
                int CountBankNumber = objNode.SelectSingleNode("Modtagerbanknummer").InnerText.Length;
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText + strBlanco.PadRight(33 - (CountBankKode + CountBankNumber)) + strCita; // Modtagerbankens NCC/BC
            }

            // Account number and IBAN exclude each other. The account is written only when
            // ModtagerbankIBAN is empty or exactly 34 spaces; otherwise its field is 34 blanks.
            // The IBAN field after it is always written, padded to 35.
            if (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == "" || objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == strBlanco.PadRight(34))
            {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(34)+ strCita; // Modtagerbankens kontonr                
            } 
            else
            {                
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(34)+ strCita; // Modtagerbankens kontonr
            }

            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("ModtagerbankIBAN").InnerText.PadRight(35)+ strCita; // Modtagerbankens IBAN

            // Kanal 97 forces cost code 1. Otherwise 0 or 3 gives 0, and 1 or 2 gives 1, so code 2
            // yields advice type 0 but cost code 1. Other codes append no field here either.
            if (objNode.SelectSingleNode("Kanal").InnerText == "97")
            {
                strBetaling = strBetaling + strKomma + "1" + strCita; // Omkostningskode1
            }
            else
            {
                switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
                {
                    case "0":
                    case "3":
                        strBetaling = strBetaling + strKomma + "0" + strCita; // Omkostningskode1
                        break;
                    case "1":
                    case "2":
                        strBetaling = strBetaling + strKomma + "1" + strCita; // Omkostningskode1
                        break;
                }
            }

            // Only exactly ten zeros blanks the fee account. An empty Gebyrkontonr takes the first
            // branch and is written as ten zeros after its zero-padded reg number.
            if (objNode.SelectSingleNode("Gebyrkontonr").InnerText != "0000000000") // Gebyrkonto
            {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Gebyrregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Gebyrkontonr").InnerText.PadLeft(10, '0') + strCita; // Gebyrkonto
            }
            else
            {
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(15) + strCita; // Gebyrkonto
            }
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Bankmeddelelse1").InnerText.PadRight(35) + strCita; // Bankmeddelelse
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Bankmeddelelse2").InnerText.PadRight(35) + strCita; // Bankmeddelelse 
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Bankmeddelelse3").InnerText.PadRight(35) + strCita; // Bankmeddelelse            
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + strCita; // TransaktionsID/afsernderreference 
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(15) + strCita; // Reserveret nr. underhåndsfelt
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(13) + strCita; // A0 - Uindsamlede fordringer
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(1) + strCita; // A1 - Uindsamlede fordringer
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(7) + strCita; // A2 - Uindsamlede fordringer

            // k only counts: four passes, each adding blank fields of 15, 13, 1 and 7 spaces,
            // which is 16 fields in all.
            for (int k = 1; k < 5; k++)
            {
                //Gentages 4 gange fra d3 - d6, hvis der ikke er brugt
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(15) + strCita; // Kontonr
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(13) + strCita; // Betalingsbal.
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(1) + strCita; // Fortegn
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(7) + strCita; // Hensættelsedato
            }
            // The 169-space field ends record 0002 and the whole output.
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(169) + strCita; // Udvidelsesfelt
            //slutningen på Del 0004                           
        }

        /// <summary>
        /// Writes records 0001 and 0002 into strBetaling, replacing its previous value, with the
        /// transfer type fixed at 3. It follows the same plan as CreateForeignTranfer, but record
        /// 0001 blanks the sender account and the counter-currency. In place of the country,
        /// category and supplement fields, it carries the sender's IBAN or account and Swift.
        /// Record 0002 always has the receiving bank's details, with a blank fee account and blank
        /// bank messages.
        /// </summary>
        internal static void CreateForeignDomesticTranfer(ref string strBetaling, XmlNode objNode)
        {
            //UDENLANDSTRANSAKTION: Overførsel via Domicil HOVED BETAALINGSOPLYSNINGER
            string strKomma = "," + Char.ConvertFromUtf32(34);
            string strCita = Char.ConvertFromUtf32(34);
            string strBlanco = "";

            //Del 0003         
            strBetaling = strCita + objNode.SelectSingleNode("Betalingsmetode").InnerText + strCita;  // Første del-betaling 
            strBetaling = strBetaling + strKomma + "0001" + strCita; // Første del-betaling
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Betalingsdato").InnerText + strCita; // Afsendelsesdato
            strBetaling = strBetaling + strKomma + Convert.ToInt64((decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(13, '0') + "+" + strCita; // Betalingsbeløb
            // Fixed transfer type, followed by a sender-account field of 15 spaces regardless of
            // Kanal.
            strBetaling = strBetaling + strKomma + "3" + strCita; // Overførselstype
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(15) + strCita; // Debitorkonto( ARP ved overførelsestype 3)
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Valutakode").InnerText + strCita; // Debitorlande valutakode
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(3) + strCita; // Modværdi valutakode (Kun i udenlandstransaktion ved overførselstype 3)
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Kanal").InnerText.PadRight(2) + strCita; // Betalingskanal 
            //Tabel-tilretning advis
            int i = 0;
            // Advisering must exist. Its texts fill four 35-character fields exactly as in
            // CreateForeignTranfer.
            XmlNodeList objThisNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");

            if (objThisNodeList.Count > 0)
            {
                i = 0;
                do
                {
                    var objTekstNode = objThisNodeList.Item(i);
                    strBetaling = strBetaling + strKomma + objTekstNode.InnerText.PadRight(35) + strCita;
                    i++;
                }while(i<objThisNodeList.Count && i<4);
                

                if (objThisNodeList.Count < 4)
                {
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // 4 teksttabellerne
                        i++;
                    }while(i<(4-objThisNodeList.Count));                    
                }                
            }
            else
            {
                i = 0;
                do
                {
                    strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // 4 teksttabellerne
                    i++;
                }while(i<4);                
            }

            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(35) + strCita; // Modtager
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(35) + strCita; // Adresse
            strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText).PadRight(35) + strCita; // Postnummer og bynavn
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // Moderbankprefix
            // Without Afsenderbankiban, the reg and account numbers are joined as given, without
            // zero padding, then space-padded to 34. Otherwise the IBAN fills the field.
            if (objNode.SelectSingleNode("Afsenderbankiban").InnerText == "")
            {
                strBetaling = strBetaling + strKomma + (objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText).PadRight(34, ' ')+ strCita;   // Modtagerbankens kontonul 
            }
            else
            {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderbankiban").InnerText.PadRight(34, ' ') + strCita; // Modtagerbankens IBAN
            }
            
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderbankswift").InnerText.PadRight(11) + strCita; // Modtagerbankens Swift/BIC
            // Fixed blank fields of 45, 75, 75, 24 and 215 spaces close record 0001.
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(45) + strCita; // Kategorikode  - Indenlandsoverførsel
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(75) + strCita; // Betalingshenvisning  - Indenlandsoverførsel
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(75) + strCita; // Betalingshenvisning  - Indenlandsoverførsel
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(24) + strCita; // Blank og udvidelsesfelt
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(215) + strCita; // Blank og udvidelsesfelt

            //del 0004

            strBetaling = strBetaling + Char.ConvertFromUtf32(13) + Char.ConvertFromUtf32(10);
            strBetaling = strBetaling + strCita + objNode.SelectSingleNode("Betalingsmetode").InnerText + strCita; // Næste del-betaling
            strBetaling = strBetaling + strKomma + "0002" + strCita; // Næste del-betaling
            // Advice type as in CreateForeignTranfer: 0 or 2 gives 0, 1 or 3 gives 1, and any
            // other value appends no field.
            switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
            {
                case "0":
                case "2":
                    strBetaling = strBetaling + strKomma + "0" + strCita; // Advis type - Blanket
                    break;

                case "1":
                case "3":
                    strBetaling = strBetaling + strKomma + "1" + strCita; // Advis type - Telegram
                    break;
            }
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(1) + strCita; // Kanal2 - Telex i stedet
            // The receiving bank's details are written for every Kanal; this builder has no Kanal
            // 21 branch.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(11) + strCita; // Modtagerbankens Swift/BIC
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbanknavn").InnerText.PadRight(35) + strCita; // Modtagerbankens navn
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankadresse").InnerText.PadRight(35) + strCita; // Modtagerbankens adresse
            strBetaling = strBetaling + strKomma + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText).PadRight(35) + strCita; // Modtagerbankens postnr og bynavn
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankland").InnerText.PadRight(35) + strCita; // Modtagerbankens land
            // Code and number share one 33-character field, padded with 33 minus their combined
            // length. More than 33 characters makes PadRight throw ArgumentOutOfRangeException.
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText + strBlanco.PadRight(33 - ((objNode.SelectSingleNode("Modtagerbankkode").InnerText.Length) + (objNode.SelectSingleNode("Modtagerbanknummer").InnerText.Length))) + strCita; // Modtagerbankens NCC/BC

            // Same rule as in CreateForeignTranfer: the account is written only when the IBAN is
            // empty or 34 spaces, otherwise 34 blanks. The IBAN field follows in every case.
            if (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == "" || objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == strBlanco.PadRight(34))
            {
                strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(34) + strCita; // Modtagerbankens kontonr
            }
            else
            {
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(34) + strCita; // Modtagerbankens kontonr
            }
            
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("ModtagerbankIBAN").InnerText.PadRight(35) + strCita; // Modtagerbankens IBAN
            // Kanal 97 forces cost code 1. Otherwise 0 or 3 gives 0, 1 or 2 gives 1, and other
            // codes write no field.
            if (objNode.SelectSingleNode("Kanal").InnerText == "97")
            {
                strBetaling = strBetaling + strKomma + "1" + strCita; // Omkostningskode1
            }
            else
            {
                switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
                {
                    case "0":
                    case "3":
                        strBetaling = strBetaling + strKomma + "0" + strCita; // Omkostningskode1
                        break;
                    case "1":
                    case "2":
                        strBetaling = strBetaling + strKomma + "1" + strCita; // Omkostningskode1
                        break;
                }
            }
            
            // The fee account and the three bank-message fields are always blank here.
            // Afsenderreference is the only field in this group that carries data.
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(15) + strCita; // Gebyrkonto - Ikke i udenlandsbetalinger
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // Bankmeddelelse 
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // Bankmeddelelse 
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(35) + strCita; // Bankmeddelelse
            strBetaling = strBetaling + strKomma + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + strCita; // TransaktionsID/afsernderreference 
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(15) + strCita; // Reserveret nr. underhåndsfelt
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(13) + strCita; // A0 - Uindsamlede fordringer
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(1) + strCita; // A1 - Uindsamlede fordringer
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(7) + strCita; // A2 - Uindsamlede fordringer
            // j only counts: four passes of blank 15, 13, 1 and 7-space fields, which is 16
            // fields, before the 169-space field ends record 0002.
            for (int j = 1; j < 5; j++)
            {
                //Gentages 4 gange fra d3 - d6, hvis der ikke er brugt
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(15) + strCita; // Kontonr
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(13) + strCita; // Betalingsbal.
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(1) + strCita; // Fortegn
                strBetaling = strBetaling + strKomma + strBlanco.PadRight(7) + strCita; // Hensættelsedato                
            }
            strBetaling = strBetaling + strKomma + strBlanco.PadRight(169) + strCita; // Udvidelsesfelt
        }

        /// <summary>
        /// Returns the postal code, a space and the town. A 3-character postal code gets a leading
        /// zero. Trailing blanks are added so the result
        /// keeps roughly the width of the untrimmed postal code.
        /// </summary>
        private static string TrimPostnrBy(string strPostnr, string strBy)
        {
            int intLengthRest = 0;
            string strRetPostnrBy = "";
            string strRestLength = "";
            int intPossitionDiff = 0;            
            // The untrimmed length is kept, so spaces around the input postal code decide how much
            // padding follows the town.
            int lengthPostnr = strPostnr.Length;            
            
            // Only a trimmed length of exactly 3 gets the leading zero. Other lengths pass through
            // trimmed, and an empty code yields a result that starts with a space.
            if (strPostnr.Trim().Length == 3)
            {
                strRetPostnrBy = "0" + strPostnr.Trim();
            }
            else
            {
                strRetPostnrBy = strPostnr.Trim();
            }
           
            intLengthRest = strRetPostnrBy.Length;            
            // The minus one accounts for the separating space. When the result is positive, the
            // output length equals the untrimmed postal code length plus the town length. For
            // example, "8000  " (6 characters) trims to "8000", giving 6 - 4 - 1 = 1, so the
            // output is "8000 " + town + one space.
            intPossitionDiff = lengthPostnr - intLengthRest-1;

            // When the difference is 0 or less, no blanks are added. For instance, "800" gives
            // 3 - 4 - 1 = -2, and the result is "0800 " + town.
            if (intPossitionDiff > 0)
            {
                    // strRestLength is empty, so PadRight(intPossitionDiff) produces exactly
                    // intPossitionDiff spaces.
                    return strRetPostnrBy + " " + strBy + strRestLength.PadRight(intPossitionDiff);
            }
            else
            {
                return strRetPostnrBy + " " + strBy;
            }
        }        
    }
}
