/*
 * Turns one payment element of an XML document into quoted, comma-separated records, with four
 * builders that differ in field layout and in how they branch on Kanal, Kanal2 and related
 * elements. Each builder overwrites the ref string with record 0001 and appends any later records
 * after a CR LF pair. Every record opens with the Betalingsmetode value and a four-digit record
 * number. Fields get their widths from padding child-element text or empty strings. Where advice
 * lines under Advisering/Tekst span records, each record continues at the line where the one
 * before it stopped. TrimPostnrBy joins a postal code and town for the address fields, and no
 * state is kept between calls.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace BD01JB
{
    /// <summary>
    /// Has only static members and no fields, so the builders need no setup and any call leaves no
    /// state behind for the next.
    /// </summary>
    class Utility
    {
        /// <summary>
        /// Replaces strBetaling with a record 0001, plus a 0002 record when Kanal is not "1" and a
        /// 0003 record when there are more than 22 advice lines. Every element read here must
        /// exist, or SelectSingleNode or the indexer yields null and InnerText throws.
        /// </summary>
        internal static void CreateDomesticTransfer(ref string strBetaling, XmlNode objNode)
        {
            // cs opens each later field with a comma and a double quote (char 34), and ds closes
            // every field with a double quote, so a value x is appended as ,"x". es is the empty
            // string that gets padded into blank fields.
            string cs = "," + (char)34;
            string ds = ((char)34).ToString();
            string es = "";

            // Assigning here rather than appending discards whatever strBetaling held before, so
            // the caller gets only this payment's records.
            strBetaling = ds + objNode.SelectSingleNode("Betalingsmetode").InnerText + ds;
            strBetaling += cs + "0001" + ds;
            strBetaling += cs + objNode.SelectSingleNode("Betalingsdato").InnerText + ds;
            // The amount text goes through CommonTools.GetAmountFixedLength, is parsed by
            // decimal.Parse under the current culture, and is multiplied by 100. Convert.ToInt64
            // rounds the result to a whole number, sending halfway values to the even neighbour.
            // It is then zero-padded to 13 digits and followed by "+": a parsed 123.45 gives
            // 0000000012345+. A value needing more than 13 digits is not cut, so the field grows.
            strBetaling += cs + Convert.ToInt64(decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100).ToString().PadLeft(13, '0') + "+" + ds;
            strBetaling += cs + objNode.SelectSingleNode("Valutakode").InnerText + ds;
            strBetaling += cs + "2" + ds;

            // Sender bank code and account are joined into one 15-character field, zero-padded on
            // the left to 5 and 10 digits: "1234" and "567890" give 012340000567890.
            strBetaling += cs + objNode.SelectSingleNode("Afsenderbankregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadLeft(10, '0') + ds;
            strBetaling += cs + objNode.SelectSingleNode("Kanal").InnerText + ds;
            // Unlike the sender code, the receiver bank code is padded to four digits, and it sits
            // in a field of its own.
            strBetaling += cs + objNode.SelectSingleNode("Modtagerbankregnr").InnerText.PadLeft(4, '0') + ds;
            strBetaling += cs + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadLeft(10, '0') + ds;
            strBetaling += cs + objNode.SelectSingleNode("Kanal2").InnerText + ds;
            // PadRight only widens, and text longer than the width passes through whole, so each
            // padded field here has a minimum length rather than a fixed one.
            strBetaling += cs + objNode.SelectSingleNode("Modtagerreference").InnerText.PadRight(35) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(32) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(32) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Modtageradresse2").InnerText.PadRight(32) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Modtagerpostnr").InnerText.PadRight(4) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Modtagerby").InnerText.PadRight(32) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + ds;

            int iTmp = 0;
            // p is read once and reused, so the same advice list feeds records 0001, 0002 and 0003
            // in order, with iTmp carrying the position between them.
            XmlNodeList p = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            // Advice lines at indices 0 to 4 go into record 0001. After the padding below, iTmp
            // stands at 5, which is where record 0002 resumes.
            while (p.Count > iTmp && iTmp < 5)
            {
                strBetaling += cs + p.Item(iTmp).InnerText.PadRight(35) + ds;
                iTmp += 1;
            }
            // Pads with 35-space fields so record 0001 always holds five advice fields; with three
            // lines, two blank fields follow.
            while (iTmp < 5)
            {
                strBetaling += cs + es.PadRight(35) + ds;
                iTmp += 1;
            }

            strBetaling += cs + objNode.SelectSingleNode("Afsenderkundenummer").InnerText.PadRight(35) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Dokumentreference").InnerText.PadRight(35) + ds;
            // Afsenderreference is written again here, so its text appears in two positions of
            // record 0001.
            strBetaling += cs + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + ds;

            strBetaling += cs + es.PadRight(35) + ds;
            strBetaling += cs + es.PadRight(35) + ds;
            // sTmp1 starts empty so that when no identifier element has text, the field after the
            // three-character code is 35 blanks.
            string sTmp1 = string.Empty;
            // The first non-empty element of CPRnr, Pnr, SEnr and Modtagernummer decides a
            // three-letter code and the value of the next field. The indexer returns the first
            // child element of that name, and each later element is read only when the ones before
            // it are empty. With CPRnr and Pnr empty, SEnr "12345678" and Modtagernummer "77", the
            // code is NKR and the value is 77/12345678.
            if (objNode["CPRnr"].InnerText != "")
            {
                strBetaling += cs + "NKC" + ds;
                sTmp1 = objNode["CPRnr"].InnerText;
            }
            else if (objNode["Pnr"].InnerText != "")
            {
                strBetaling += cs + "NKP" + ds;
                // Pnr takes precedence over SEnr when both have text. Modtagernummer is joined in
                // front with a slash even when it is empty, which gives a value such as /123.
                sTmp1 = objNode["Modtagernummer"].InnerText + "/" + objNode["Pnr"].InnerText;
            }
            else if (objNode["SEnr"].InnerText != "")
            {
                if (objNode["Modtagernummer"].InnerText != "")
                {
                    strBetaling += cs + "NKR" + ds;
                    sTmp1 = objNode["Modtagernummer"].InnerText + "/" + objNode["SEnr"].InnerText;
                }
                else
                {
                    strBetaling += cs + "NKS" + ds;
                    sTmp1 = objNode["SEnr"].InnerText;
                }
            }
            else if (objNode["Modtagernummer"].InnerText != "")
            {
                strBetaling += cs + "NKV" + ds;
                sTmp1 = objNode["Modtagernummer"].InnerText;
            }
            else
            {
                // When no identifier has text, the code field is three blanks.
                strBetaling += cs + string.Empty.PadRight(3) + ds;
            }

            strBetaling += cs + sTmp1.PadRight(35) + ds;

            // The loop variable only counts: this writes three blank 35-character fields.
            for (int i = 31; i <= 33; i++)
            {
                strBetaling += cs + es.PadRight(35) + ds;
            }

            strBetaling += cs + es.PadRight(6) + ds;
            strBetaling += cs + es.PadRight(14) + ds;

            // Record 0002 is written for every Kanal except "1". With Kanal "1", only the first
            // five advice lines are ever written, and any further lines are dropped.
            if (objNode.SelectSingleNode("Kanal").InnerText != "1")
            {
                // CR then LF ends record 0001, and the next line starts record 0002 with the
                // Betalingsmetode value again.
                strBetaling += ((char)13).ToString() + (char)10;
                strBetaling += ds + objNode.SelectSingleNode("Betalingsmetode").InnerText + ds;
                strBetaling += cs + "0002" + ds;

                // The four sender lines are not trimmed or cut, only padded to 35.
                strBetaling += cs + objNode.SelectSingleNode("Afsender1").InnerText.PadRight(35) + ds;
                strBetaling += cs + objNode.SelectSingleNode("Afsender2").InnerText.PadRight(35) + ds;
                strBetaling += cs + objNode.SelectSingleNode("Afsender3").InnerText.PadRight(35) + ds;
                strBetaling += cs + objNode.SelectSingleNode("Afsender4").InnerText.PadRight(35) + ds;
                strBetaling += cs + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText).PadRight(35) + ds;

                while (p.Count > iTmp && iTmp < 22)
                {
                    strBetaling += cs + p.Item(iTmp).InnerText.PadRight(35) + ds;
                    iTmp += 1;
                }
                while (iTmp < 22)
                {
                    strBetaling += cs + es.PadRight(35) + ds;
                    iTmp += 1;
                }

                // A 32-character blank field closes record 0002.
                strBetaling += cs + es.PadRight(32) + ds;

                // The third record is opened only when there are more than 22 advice lines.
                if (p.Count > 22)
                {
                    strBetaling += ((char)13).ToString() + (char)10;
                    strBetaling += ds + objNode.SelectSingleNode("Betalingsmetode").InnerText + ds;
                    strBetaling += cs + "0003" + ds;

                    while (p.Count > iTmp && iTmp < 41)
                    {
                        strBetaling += cs + p.Item(iTmp).InnerText.PadRight(35) + ds;
                        iTmp += 1;
                    }
                    while (iTmp < 41)
                    {
                        strBetaling += cs + es.PadRight(35) + ds;
                        iTmp += 1;
                    }

                    // Record 0003 closes with one 146-character blank field.
                    strBetaling += cs + es.PadRight(146) + ds;

                }
            }

        }

        /// <summary>
        /// Kanal picks the layout in several switches: 71, 73 and 75 put Kreditornummer in the
        /// 8-wide field and write sender lines, while 01, 41, 73 and 75 carry advice lines. Only
        /// 01, 41, 73 and 75 can add records 0002 and 0003. Every element read must exist, or
        /// InnerText is called on null.
        /// </summary>
        internal static void CreateDomesticPaymentformTransfer(ref string strBetaling, XmlNode objNode)
        {
            string cs = "," + (char)34;
            string ds = ((char)34).ToString();
            String sS = "";
            int iTmp = 0;
            XmlNodeList p;
            XmlNode x;

            // The lead fields match CreateDomesticTransfer except that no currency field follows
            // the amount.
            strBetaling = ds + objNode.SelectSingleNode("Betalingsmetode").InnerText + ds;
            strBetaling += cs + "0001" + ds;
            strBetaling += cs + objNode.SelectSingleNode("Betalingsdato").InnerText + ds;
            strBetaling += cs + Convert.ToInt64(decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100).ToString().PadLeft(13, '0') + "+" + ds;
            strBetaling += cs + "2" + ds;

            strBetaling += cs + objNode.SelectSingleNode("Afsenderbankregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadLeft(10, '0') + ds;
            // Kanal is padded to two characters by appending 2 minus its length in spaces, so "1"
            // gives "1 ". A Kanal longer than two characters makes that count negative, and
            // PadRight throws ArgumentOutOfRangeException.
            strBetaling += cs + objNode.SelectSingleNode("Kanal").InnerText + sS.PadRight(2 - objNode.SelectSingleNode("Kanal").InnerText.Length) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Debitoridentifikation").InnerText.PadRight(19) + ds;
            strBetaling += cs + sS.PadRight(4) + ds;
            // For Kanal 71, 73 and 75, the 10-wide field is blank and Kreditornummer goes
            // unprefixed into the 8-wide field. Any other Kanal prefixes it with "00" into the
            // 10-wide field and leaves the 8-wide one blank, so "12345678" gives 0012345678.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "71":
                case "73":
                case "75":
                    strBetaling += cs + sS.PadRight(10) + ds;
                    strBetaling += cs + objNode.SelectSingleNode("Kreditornummer").InnerText.PadRight(8) + ds;
                    break;
                default:
                    strBetaling += cs + ("00" + objNode.SelectSingleNode("Kreditornummer").InnerText).PadRight(10) + ds;
                    strBetaling += cs + sS.PadRight(8) + ds;
                    break;
            }

            strBetaling += cs + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(32) + ds;
            strBetaling += cs + sS.PadRight(32) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + ds;
            // Sender lines are written only for 71, 73 and 75. Other Kanal values get five blank
            // 35-wide fields in the same places, so the fields after them keep their positions.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "71":
                case "73":
                case "75":
                    strBetaling += cs + objNode.SelectSingleNode("Afsender1").InnerText.PadRight(35) + ds;
                    strBetaling += cs + objNode.SelectSingleNode("Afsender2").InnerText.PadRight(35) + ds;
                    strBetaling += cs + objNode.SelectSingleNode("Afsender3").InnerText.PadRight(35) + ds;
                    strBetaling += cs + objNode.SelectSingleNode("Afsender4").InnerText.PadRight(35) + ds;
                    strBetaling += cs + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText).PadRight(35) + ds;
                    break;
                default:
                    strBetaling += cs + sS.PadRight(35) + ds;
                    strBetaling += cs + sS.PadRight(35) + ds;
                    strBetaling += cs + sS.PadRight(35) + ds;
                    strBetaling += cs + sS.PadRight(35) + ds;
                    strBetaling += cs + sS.PadRight(35) + ds;
                    break;
            }
            iTmp = 0;
            p = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            // Advice text enters record 0001 only for Kanal 01, 41, 73 and 75, always as six
            // fields. Kanal 71 and any other value get six blank fields even when lines exist.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "01":
                case "41":
                case "73":
                case "75":
                    if (p.Count > 0)
                    {
                        iTmp = 0;
                        // With six or more lines, exactly the first six are copied. With fewer,
                        // every line is copied and the rest is padded: two lines give two text
                        // fields and 6 - 2 = 4 blank ones.
                        if (p.Count >= 6)
                        {
                            do
                            {
                                x = p.Item(iTmp);
                                strBetaling += cs + x.InnerText.PadRight(35) + ds;
                                iTmp++;
                            } while (!(iTmp >= 6));
                        }
                        else
                        {
                            do
                            {
                                x = p.Item(iTmp);
                                strBetaling += cs + x.InnerText.PadRight(35) + ds;
                                iTmp++;
                            } while (!(iTmp >= p.Count));
                        }
                        // The do-while pads at least once, which fits because this branch is
                        // reached only with one to five lines, so 6 - p.Count is at least one.
                        if (p.Count < 6)
                        {
                            iTmp = 0;
                            do
                            {
                                strBetaling += cs + sS.PadRight(35) + ds;
                                iTmp++;
                            } while (!(iTmp >= 6 - p.Count));
                        }
                    }
                    else
                    {

                        // With no advice lines, the copy loops are not entered and six blank
                        // fields are written directly.
                        iTmp = 0;
                        do
                        {
                            strBetaling += cs + sS.PadRight(35) + ds;
                            iTmp++;
                        } while (!(iTmp >= 6));
                    }
                    break;
                default:
                    iTmp = 0;
                    do
                    {
                        strBetaling += cs + sS.PadRight(35) + ds;
                        iTmp++;
                    } while (!(iTmp >= 6));
                    break;
            }
            // Meddelelseskode OK
            strBetaling += cs + sS.PadRight(16) + ds;
            // Blank fields of 16 and 215 characters close record 0001 for every Kanal.
            strBetaling += cs + sS.PadRight(215) + ds;
            // Naestkommende records behoeves kun med Kanal 01,41,73 og 75
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "01":
                case "41":
                    // Kanal 01 and 41 get record 0002 only when there are more than six advice
                    // lines. It holds lines 6 to 27, padded until the index reaches 28.
                    if (p.Count > 6)
                    {
                        strBetaling += ((char)13).ToString() + (char)10;
                        strBetaling += ds + objNode.SelectSingleNode("Betalingsmetode").InnerText + ds;
                        strBetaling += cs + "0002" + ds;
                        iTmp = 0;
                        //advisering
                        do
                        {
                            x = p.Item(iTmp);
                            iTmp++;
                        } while (!(iTmp >= 6));
                        do
                        {
                            x = p.Item(iTmp);
                            strBetaling += cs + x.InnerText.PadRight(35) + ds;
                            iTmp++;
                        } while (!(iTmp >= p.Count || iTmp >= 28));
                        while (iTmp < 28)
                        {
                            strBetaling += cs + sS.PadRight(35) + ds;
                            iTmp++;
                        }
                        strBetaling += cs + sS.PadRight(32) + ds;
                    }
                    break;
                case "73":
                case "75":
                    // For Kanal 73 and 75, record 0002 takes advice lines 6 to 27. Record 0003
                    // below takes lines 28 to 49, padded until the index reaches 50.
                    if (p.Count > 6)
                    {
                        strBetaling += ((char)13).ToString() + (char)10;
                        strBetaling += ds + objNode.SelectSingleNode("Betalingsmetode").InnerText + ds;
                        strBetaling += cs + "0002" + ds;
                        iTmp = 0;
                        //advisering
                        do
                        {
                            x = p.Item(iTmp);
                            iTmp++;
                        } while (!(iTmp >= 6));
                        // With 28 or more lines, indices 6 to 27 are copied exactly. With fewer,
                        // every remaining line is copied and the record is padded to index 28.
                        // That pad loop runs at least once, which fits because p.Count is at most
                        // 27 here.
                        if (p.Count >= 28)
                        {
                            do
                            {
                                x = p.Item(iTmp);
                                strBetaling += cs + x.InnerText.PadRight(35) + ds;
                                iTmp++;
                            } while (!(iTmp >= 28));
                        }
                        else
                        {
                            do
                            {
                                x = p.Item(iTmp);
                                strBetaling += cs + x.InnerText.PadRight(35) + ds;
                                iTmp++;
                            } while (!(iTmp >= p.Count));
                            do
                            {
                                strBetaling += cs + sS.PadRight(35) + ds;
                                iTmp++;
                            } while (!(iTmp >= 28));
                        }
                        strBetaling += cs + sS.PadRight(32) + ds;
                    }
                    // Naeste record
                    if (p.Count > 28)
                    {
                        strBetaling += ((char)13).ToString() + (char)10;
                        strBetaling += ds + objNode.SelectSingleNode("Betalingsmetode").InnerText + ds;
                        strBetaling += cs + "0003" + ds;
                        // viderebehandling af advisering
                        iTmp = 0;
                        // iTmp is reset and counted up to 28 so that copying resumes at the first
                        // line not placed in record 0002.
                        do
                        {
                            x = p.Item(iTmp);
                            iTmp++;
                        } while (!(iTmp >= 28));
                        do
                        {
                            x = p.Item(iTmp);
                            strBetaling += cs + x.InnerText.PadRight(35) + ds;
                            iTmp++;
                        } while (!(iTmp >= p.Count || iTmp >= 50));
                        while (iTmp < 50)
                        {
                            strBetaling += cs + sS.PadRight(35) + ds;
                            iTmp++;
                        }
                        strBetaling += cs + sS.PadRight(32) + ds;
                    }
                    break;
            }
        }
        /// <summary>
        /// Writes record 0001, with amount, accounts, currencies, up to four advice lines, receiver
        /// and reporting fields, and then always writes record 0002, with receiver bank, charge
        /// codes, fee account and bank messages. Every element read must exist in the node.
        /// </summary>
        internal static void CreateForeignTranfer(ref string strBetaling, XmlNode objNode)
        { 	
		
        string cs = "," + (char)34;
        string ds = ((char)34).ToString();
        string es = "";
        int iTmp = 0;
        XmlNodeList p;
        XmlNode x;

        //*************BF42-1**************
        strBetaling = ds + objNode.SelectSingleNode("Betalingsmetode").InnerText + ds;
        strBetaling += cs + "0001" + ds;
        strBetaling += cs + objNode.SelectSingleNode("Betalingsdato").InnerText + ds;
        strBetaling += cs + Convert.ToInt64(decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100).ToString().PadLeft(13, '0') + "+" + ds;

        // Kanal 83, 84 and 86 write "1" in this field, and every other Kanal writes "2".
        switch (objNode.SelectSingleNode("Kanal").InnerText)
        {
            case "83":
            case "84":
            case "86":
                strBetaling += cs + "1" + ds;
                break;
            default:
                strBetaling += cs + "2" + ds;
                break;
        }
		
        // Sender account as in the other builders, with the bank code zero-padded to 5 and the
        // account to 10.
        strBetaling += cs + objNode.SelectSingleNode("Afsenderbankregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadLeft(10, '0') + ds;
        strBetaling += cs + objNode.SelectSingleNode("Valutakode").InnerText + ds;
        // An empty Modvaerdivalutakode gives three blanks, and Kanal below is padded to two.
        strBetaling += cs + objNode.SelectSingleNode("Modvaerdivalutakode").InnerText.PadRight(3) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Kanal").InnerText.PadRight(2) + ds;
        iTmp = 0;
        p = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
        // At most four advice lines are written, and a shortfall below four is padded.
        if (p.Count > 0)
        {
            iTmp = 0;
            // The enclosing test ensures index 0 exists before this do-while runs. With six lines,
            // only indices 0 to 3 are written.
            do
            {
                x = p.Item(iTmp);
                strBetaling += cs + x.InnerText.PadRight(35) + ds;
                iTmp++;
            } while (!(iTmp >= p.Count || iTmp >= 4));
            // With one line, the pad loop runs 4 - 1 = 3 times.
            if (p.Count < 4)
            {
                iTmp = 0;
                do
                {
                    strBetaling += cs + es.PadRight(35) + ds;
                    iTmp++;
                } while (!(iTmp >= 4 - p.Count));
            }
        }
        else
        {
            iTmp = 0;
            do
            {
                strBetaling += cs + es.PadRight(35) + ds;
                iTmp++;
            } while (!(iTmp >= 4));
        }
        strBetaling += cs + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(35) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(35) + ds;
        // Receiver postal code and town share one 35-wide field built by TrimPostnrBy.
        strBetaling += cs + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText).PadRight(35) + ds;

        strBetaling += cs + objNode.SelectSingleNode("Modtagerland").InnerText.PadRight(35) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Kategorikode").InnerText.PadRight(4) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Indforsel").InnerText.PadRight(6) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Modtagerlandekode").InnerText.PadRight(2) + ds;
        // Three 75-character fields follow.
        strBetaling += cs + objNode.SelectSingleNode("Suppanmeldelse1").InnerText.PadRight(75) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Suppanmeldelse2").InnerText.PadRight(75) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Suppanmeldelse3").InnerText.PadRight(75) + ds;
        strBetaling += cs + es.PadRight(24) + ds;
        strBetaling += cs + es.PadRight(215) + ds;

        //*************BF42-2**************
        strBetaling += ((char)13).ToString() + (char)10;
        strBetaling += ds + objNode.SelectSingleNode("Betalingsmetode").InnerText + ds;
        strBetaling += cs + "0002" + ds;
        // Omkostningskode1 maps 0 and 2 to "0" and maps 1 and 3 to "1". Any other value, an empty
        // one included, writes no field at all, so every later field in this record moves one
        // position to the left.
        switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
        {
            case "0":
            case "2":
                strBetaling += cs + "0" + ds;
                break;
            case "1":
            case "3":
                strBetaling += cs + "1" + ds;
                break;
        }
        // Kanal "21" writes Kanal2, unpadded, in the one-character field and leaves the receiver
        // bank fields blank. Other Kanal values leave that field blank and write SWIFT, name,
        // address, postal code and town, and country of the receiver bank.
        if (objNode.SelectSingleNode("Kanal").InnerText == "21")
        {
            strBetaling += cs + objNode.SelectSingleNode("Kanal2").InnerText + ds;
            strBetaling += cs + es.PadRight(11) + ds;
            strBetaling += cs + es.PadRight(35) + ds;
            strBetaling += cs + es.PadRight(35) + ds;
            strBetaling += cs + es.PadRight(35) + ds;
            strBetaling += cs + es.PadRight(35) + ds;
            strBetaling += cs + es.PadRight(33) + ds;
        }
        else
        {
            strBetaling += cs + es.PadRight(1) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(11) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Modtagerbanknavn").InnerText.PadRight(35) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Modtagerbankadresse").InnerText.PadRight(35) + ds;
            strBetaling += cs + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText).PadRight(35) + ds;
            strBetaling += cs + objNode.SelectSingleNode("Modtagerbankland").InnerText.PadRight(35) + ds;
            // Bank code and number are joined and padded together to 33 characters, so "AB" and
            // "123456" give eight characters and 25 spaces. If their combined length exceeds 33,
            // the pad count is negative and PadRight throws ArgumentOutOfRangeException.
            strBetaling += cs + objNode.SelectSingleNode("Modtagerbankkode").InnerText +
                objNode.SelectSingleNode("Modtagerbanknummer").InnerText +
                es.PadRight(33 - (objNode.SelectSingleNode("Modtagerbankkode").InnerText.Length + objNode.SelectSingleNode("Modtagerbanknummer").InnerText.Length)) + ds;
        }
        // Modtagerbankkontonr fills the 34-wide field only when ModtagerbankIBAN is empty or
        // exactly 34 spaces. When an IBAN is given, this field is blank and the IBAN fills the
        // next, 35-wide field.
        if (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == "" ||
           objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == es.PadRight(34))
        {
            strBetaling += cs + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(34) + ds;
        }
        else
        {
            strBetaling += cs + es.PadRight(34) + ds;
        }

        strBetaling += cs + objNode.SelectSingleNode("ModtagerbankIBAN").InnerText.PadRight(35) + ds;

        // Kanal "97" writes "1". Otherwise Omkostningskode1 is mapped a second way: 2 now gives
        // "1" and 3 gives "0", so code 2 writes "0" in the first charge field and "1" here. Other
        // codes again write no field.
        if (objNode.SelectSingleNode("Kanal").InnerText == "97")
        {
            strBetaling += cs + "1" + ds;
        }
        else
        {
            switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
            {
                case "0":
                case "3":
                    strBetaling += cs + "0" + ds;
                    break;
                case "1":
                case "2":
                    strBetaling += cs + "1" + ds;
                    break;
            }
        }

        // Only the exact text 0000000000 counts as having no fee account. Any other value, an
        // empty one included, is written zero-padded, so empty Gebyrregnr and Gebyrkontonr give 15
        // zeros.
        if (objNode.SelectSingleNode("Gebyrkontonr").InnerText != "0000000000")
        {
            strBetaling += cs + objNode.SelectSingleNode("Gebyrregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Gebyrkontonr").InnerText.PadLeft(10, '0') + ds;
        }
        else
        {
            strBetaling += cs + es.PadRight(15) + ds;
        }

        strBetaling += cs + objNode.SelectSingleNode("Bankmeddelelse1").InnerText.PadRight(35) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Bankmeddelelse2").InnerText.PadRight(35) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Bankmeddelelse3").InnerText.PadRight(35) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + ds;
        // One group of blank fields of 15, 13, 1 and 7 characters is written here, and the loop
        // adds four more (j from 1 to 4), five groups in all.
        strBetaling += cs + es.PadRight(15) + ds;
        strBetaling += cs + es.PadRight(13) + ds;
        strBetaling += cs + es.PadRight(1) + ds;
        strBetaling += cs + es.PadRight(7) + ds;
        for (int j = 1; j < 5; j++)
        {
            strBetaling += cs + es.PadRight(15) + ds;
            strBetaling += cs + es.PadRight(13) + ds;
            strBetaling += cs + es.PadRight(1) + ds;
            strBetaling += cs + es.PadRight(7) + ds;
        }
        strBetaling += cs + es.PadRight(169) + ds;
     }
         /// <summary>
         /// Follows the record layout of CreateForeignTranfer, but Kanal2 "ICM" switches the sender
         /// side from a bank account to Afsenderbankiban. Record 0002 leaves the fee account and
         /// bank messages blank and has no Kanal "21" branch.
         /// </summary>
         internal static void CreateForeignDomesticTranfer(ref string strBetaling, XmlNode objNode)
        { 	
		
        string cs = "," + (char)34;
        string ds = ((char)34).ToString();
        string es = "";
        int iTmp = 0;
        XmlNodeList p;
        XmlNode x;

        //*************BF42-1**************
        strBetaling = ds + objNode.SelectSingleNode("Betalingsmetode").InnerText + ds;
        strBetaling += cs + "0001" + ds;
        strBetaling += cs + objNode.SelectSingleNode("Betalingsdato").InnerText + ds;
        strBetaling += cs + Convert.ToInt64(decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100).ToString().PadLeft(13, '0') + "+" + ds;

        // Kanal2 "ICM" writes "3" here, blanks the sender account below and later fills the
        // 34-wide field with Afsenderbankiban. Any other Kanal2 writes "2" and the account.
        if (objNode.SelectSingleNode("Kanal2").InnerText == "ICM")
        {
            strBetaling += cs + "3" + ds;
        }
        else
        {
            strBetaling += cs + "2" + ds;
        }

        if (objNode.SelectSingleNode("Kanal2").InnerText == "ICM")
        {
            strBetaling += cs + es.PadRight(15) + ds;
        }
        else
        {
            // Unlike the other builders, bank code and account are joined without zero-padding, so
            // the field's width follows the element lengths: "1234" and "567890" give 1234567890.
            strBetaling += cs + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText + ds;
        }
		
        strBetaling += cs + objNode.SelectSingleNode("Valutakode").InnerText + ds;
        // The three-character field that CreateForeignTranfer fills from Modvaerdivalutakode is
        // blank here.
        strBetaling += cs + es.PadRight(3) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Kanal").InnerText.PadRight(2) + ds;
        iTmp = 0;
        p = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
        // The same rule as in CreateForeignTranfer applies: at most four advice lines, padded to
        // four.
        if (p.Count > 0)
        {
            iTmp = 0;
            do
            {
                x = p.Item(iTmp);
                strBetaling += cs + x.InnerText.PadRight(35) + ds;
                iTmp++;
            } while (!(iTmp >= p.Count || iTmp >= 4));
            if (p.Count < 4)
            {
                iTmp = 0;
                do
                {
                    strBetaling += cs + es.PadRight(35) + ds;
                    iTmp++;
                } while (!(iTmp >= 4 - p.Count));
            }
        }
        else
        {
            iTmp = 0;
            do
            {
                strBetaling += cs + es.PadRight(35) + ds;
                iTmp++;
            } while (!(iTmp >= 4));
        }
        strBetaling += cs + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(35) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(35) + ds;
        strBetaling += cs + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText).PadRight(35) + ds;

        // Where CreateForeignTranfer writes the receiver country, this layout writes 35 blanks.
        strBetaling += cs + es.PadRight(35) + ds;
        if (objNode.SelectSingleNode("Kanal2").InnerText == "ICM")
        {
            strBetaling += cs + objNode.SelectSingleNode("Afsenderbankiban").InnerText.PadRight(34) + ds;
        }
        else
        {
            strBetaling += cs + es.PadRight(34) + ds;
        }
        // Afsenderbankswift is read whatever Kanal2 holds, so the element must exist in both
        // cases.
        strBetaling += cs + objNode.SelectSingleNode("Afsenderbankswift").InnerText.PadRight(11) + ds;
        // The remaining fields of record 0001 are blank, with widths 45, 75, 75, 24 and 215.
        strBetaling += cs + es.PadRight(45) + ds;
        strBetaling += cs + es.PadRight(75) + ds;
        strBetaling += cs + es.PadRight(75) + ds;
        strBetaling += cs + es.PadRight(24) + ds;
        strBetaling += cs + es.PadRight(215) + ds;

        //*************BF42-2**************
        strBetaling += ((char)13).ToString() + (char)10;
        strBetaling += ds + objNode.SelectSingleNode("Betalingsmetode").InnerText + ds;
        strBetaling += cs + "0002" + ds;
        // Uses the same charge-code mapping as the first charge field of CreateForeignTranfer, and
        // other values likewise write no field.
        switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
        {
            case "0":
            case "2":
                strBetaling += cs + "0" + ds;
                break;
            case "1":
            case "3":
                strBetaling += cs + "1" + ds;
                break;
        }
        // The receiver bank fields are always written here, whatever Kanal holds.
        strBetaling += cs + es.PadRight(1) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(11) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Modtagerbanknavn").InnerText.PadRight(35) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Modtagerbankadresse").InnerText.PadRight(35) + ds;
        strBetaling += cs + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText).PadRight(35) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Modtagerbankland").InnerText.PadRight(35) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Modtagerbankkode").InnerText +
            objNode.SelectSingleNode("Modtagerbanknummer").InnerText +
            es.PadRight(33 - (objNode.SelectSingleNode("Modtagerbankkode").InnerText.Length + objNode.SelectSingleNode("Modtagerbanknummer").InnerText.Length)) + ds;

        // Same choice between account and blanks as in CreateForeignTranfer: the account appears
        // only when ModtagerbankIBAN is empty or 34 spaces.
        if (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == "" ||
           objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == es.PadRight(34))
        {
            strBetaling += cs + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(34) + ds;
        }
        else
        {
            strBetaling += cs + es.PadRight(34) + ds;
        }
        strBetaling += cs + objNode.SelectSingleNode("ModtagerbankIBAN").InnerText.PadRight(35) + ds;

        if (objNode.SelectSingleNode("Kanal").InnerText == "97")
        {
            strBetaling += cs + "1" + ds;
        }
        else
        {
            switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
            {
                case "0":
                case "3":
                    strBetaling += cs + "0" + ds;
                    break;
                case "1":
                case "2":
                    strBetaling += cs + "1" + ds;
                    break;
            }
        }
        // The 15-character fee-account field and the three 35-character message fields are blank,
        // and only Afsenderreference carries text before the trailing blank groups.
        strBetaling += cs + es.PadRight(15) + ds;
        strBetaling += cs + es.PadRight(35) + ds;
        strBetaling += cs + es.PadRight(35) + ds;
        strBetaling += cs + es.PadRight(35) + ds;
        strBetaling += cs + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + ds;
        strBetaling += cs + es.PadRight(15) + ds;
        strBetaling += cs + es.PadRight(13) + ds;
        strBetaling += cs + es.PadRight(1) + ds;
        strBetaling += cs + es.PadRight(7) + ds;
        for (int j = 1; j < 5; j++)
        {
            strBetaling += cs + es.PadRight(15) + ds;
            strBetaling += cs + es.PadRight(13) + ds;
            strBetaling += cs + es.PadRight(1) + ds;
            strBetaling += cs + es.PadRight(7) + ds;
        }
        strBetaling += cs + es.PadRight(169) + ds;
    }  
		

        /// <summary>
        /// Returns the trimmed postal code, a space and the town, giving a three-character code a
        /// leading zero. When the untrimmed code had room to spare, spaces are appended after the
        /// town. iTotal is taken before trimming, so surrounding spaces in the input decide that
        /// padding, and callers pad the whole result to 35.
        /// </summary>
        private static string TrimPostnrBy(string strPostnr, string strBy)
        {
            int iLen = 0;
            string strLen = "";
            string sS = "";
            int iL = 0;
            int iTotal = strPostnr.Length;
            if (strPostnr.Trim().Length == 3)
            {
                // Only a trimmed length of exactly three gets the zero, so "80" stays "80".
                strLen = "0" + strPostnr.Trim();
            }
            else
            {
                strLen = strPostnr.Trim();
            }
            iLen = strLen.Length;
            // iL is the untrimmed length minus the final code length minus the joining space. "800
            // " (six characters) becomes "0800", so iL = 6 - 4 - 1 = 1 and one space follows the
            // town. "8000" gives iL = -1, and nothing follows.
            iL = iTotal - iLen - 1;
            // Without at least two surplus characters, iL is not positive and no spaces follow
            // the city.
            if (iL > 0)
            {
                return strLen + " " + strBy + sS.PadRight(iL);
            }
            return strLen + " " + strBy;
        }
    }
}
