/*
 * Builds the text of one payment as double-quoted, comma-separated records from a payment XmlNode,
 * with one builder per payment layout and a shared helper that joins post number and city. Each
 * builder replaces the caller's string through its ref parameter. It starts record 0001 with the
 * Betalingsmetode value and pads every field to a fixed width before quoting it. Follow-on records
 * begin after a CR LF with their own number, and some appear only for certain Kanal values or when
 * there are more advice texts than earlier records hold. Every element a builder reads must exist,
 * since SelectSingleNode and the XmlNode indexer return null for a missing child and InnerText
 * then throws.
 */
using System;
using System.Linq;
using System.Xml;

using QUAMEREN;

namespace BD01
{
    //Contains supporting methods for the BD01 class
    class Utility
    {
        //creates the 1st line of the special format Domestik Transfer (05)
        internal static void CreateDomesticTransfer05(ref string strBetaling, XmlNode objNode)
        {
            // Writes record 0001 with a 9-slot advice block and, unless Kanal is "1", record 0002,
            // record 0003 when there are more than 9 advice texts, and record 0004 when there are
            // more than 31. Texts are taken in document order: indices 0 to 8 go to record 0001, 9
            // to 30 to record 0003 and 31 to 52 to record 0004. Texts past index 52 are not
            // written, and neither are any past index 8 when Kanal is "1".
            string strSep = "," + char.ConvertFromUtf32(34);
            // strSep opens the next field with a comma and an opening quote, and str34 closes it,
            // so each field is appended as strSep + value + str34 and a record reads "a","b","c".
            // The first field has no comma, so it is wrapped in str34 on both sides.
            string str34 = char.ConvertFromUtf32(34);
            String strEmpty = "";

            //valueDate
            strBetaling = str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
            // Literal record number. The follow-on records put "0002", "0003" or "0004" in this
            // same second position.
            strBetaling = strBetaling + strSep + "0001" + str34;
            // The payment date is copied as given, with no reformatting or padding.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Betalingsdato").InnerText + str34;
            // Belob goes through CommonTools.GetAmountFixedLength and decimal.Parse, which uses
            // the current culture. It is then multiplied by 100, rounded to a whole number by
            // Convert.ToInt64, left-padded with zeros to 13 digits and followed by a literal plus
            // sign. For example, a parsed value of 123.45 becomes 12345 and is written as
            // 0000000012345+. The plus sign is appended whatever the value's sign, and PadLeft
            // never shortens a longer number.
            strBetaling = strBetaling + strSep + Convert.ToInt64(decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100).ToString().PadLeft(13, '0') + "+" + str34;
            // Valutakode is written unpadded, so its width is whatever the XML holds.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Valutakode").InnerText + str34;
            strBetaling = strBetaling + strSep + "2" + str34;
            // The sender account is one 15-character field: the registration number zero-padded to
            // 5 followed by the account number zero-padded to 10. For example, regnr 1234 and
            // account 567 give 012340000000567.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderbankregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadLeft(10, '0') + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Kanal").InnerText + str34;
            // The recipient registration number is zero-padded to 4, not 5 as on the sender side,
            // and the recipient account gets its own 10-wide field.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankregnr").InnerText.PadLeft(4, '0') + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadLeft(10, '0') + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Kanal2").InnerText + str34;
            // From here on, text fields use PadRight, which fills with spaces up to the width but
            // never shortens. A value longer than its width therefore widens the field instead of
            // being cut.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerreference").InnerText.PadRight(35) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(32) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(32) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtageradresse2").InnerText.PadRight(32) + str34;
            // The recipient post number is padded to 4 and written alone, without TrimPostnrBy,
            // unlike the sender address in record 0002.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerpostnr").InnerText.PadRight(4) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerby").InnerText.PadRight(32) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + str34;

            //Beskeder til kontoadviseringen
            XmlNodeList xNodeList; XmlNode objXmlNode;
            Int32 intCount = 0;
            // Advisering must exist as a child element. Its Tekst children are read by position,
            // and the same list feeds records 0001, 0003 and 0004.
            xNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            // The Count > 0 test is needed because every do-while body runs once before its
            // condition is checked. With no texts, the else branch writes the 9 blank slots
            // instead.
            if (xNodeList.Count > 0)
            {
                intCount = 0;
                // Exactly 9 slots follow in every case. More than 9 texts writes the first 9; 1 to
                // 9 texts writes them all, and the padding loop adds 9 minus the count blanks. For
                // example, 4 texts give 4 filled and 5 blank slots.
                if (xNodeList.Count > 9)
                {
                    do
                    {
                        objXmlNode = xNodeList.Item(intCount);
                        strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                        intCount++;
                    } while (!(intCount >= 9));
                }
                else
                {
                    do
                    {
                        objXmlNode = xNodeList.Item(intCount);
                        strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                        intCount++;
                    } while (!(intCount >= xNodeList.Count));
                }
                // Padding is skipped at exactly 9 texts, because the do-while would otherwise run
                // once and add a tenth slot.
                if (xNodeList.Count < 9)
                {
                    intCount = 0;
                    do
                    {
                        strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                        intCount++;
                    } while (!(intCount >= (9 - xNodeList.Count)));

                }
            }
            else
            {
                intCount = 0;
                do
                {
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                    intCount++;
                } while (!(intCount >= 9));
            }

            //Betalers meddelelse til modtageren - Payer notification to the recipient
            strBetaling = strBetaling + strSep + strEmpty.PadRight(1) + str34;

            // Two fixed blank fields, of widths 1 and 215, sit between the advice block and the
            // creditor code.
            strBetaling = strBetaling + strSep + strEmpty.PadRight(215) + str34;

            //Kreditors betalingsreference
            string strKreditorBetalingsreference = string.Empty;
            // The creditor-reference code is chosen from the first source that applies, in the
            // order CPRnr, Pnr, SEnr, then Modtagernummer with an all-zero recipient account. Only
            // elements up to the branch that matches are read. When no branch matches, no code
            // field is appended to this record.
            if (objNode["CPRnr"].InnerText != "")
            {
                strBetaling = strBetaling + strSep + "NKC" + str34;
                strKreditorBetalingsreference = objNode["CPRnr"].InnerText;
            }
            else if (objNode["Pnr"].InnerText != "")
            {
                strBetaling = strBetaling + strSep + "NKP" + str34;
                strKreditorBetalingsreference = (objNode["Modtagernummer"].InnerText + "/" + objNode["Pnr"].InnerText);
            }
            else if (objNode["SEnr"].InnerText != "")
            {
                if (objNode["Modtagernummer"].InnerText != "")
                {
                    strBetaling = strBetaling + strSep + "NKR" + str34;
                    strKreditorBetalingsreference = (objNode["Modtagernummer"].InnerText + "/" + objNode["SEnr"].InnerText);
                }
                else
                {
                    strBetaling = strBetaling + strSep + "NKS" + str34;
                    strKreditorBetalingsreference = objNode["SEnr"].InnerText;
                }
            }
            else if ((objNode["Modtagernummer"].InnerText != "") && (QUAMEREN.CommonTools.IsStringAllZero(objNode.SelectSingleNode("Modtagerbankkontonr").InnerText)))
            {
                // NKV needs a non-empty Modtagernummer and a recipient account for which
                // CommonTools.IsStringAllZero returns true.
                strBetaling = strBetaling + strSep + "NKV" + str34;
                strKreditorBetalingsreference = objNode["Modtagernummer"].InnerText;
            }

            // Records 0002 and later are written only when Kanal is not exactly "1". The
            // comparison is an exact string match, so values such as "01" or " 1" still produce
            // them.
            if (objNode.SelectSingleNode("Kanal").InnerText != "1")
            {
                // CR LF (characters 13 and 10) ends the previous record. No terminator follows the
                // last record, so the caller's string always ends with a closing quote.
                strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
                // Each follow-on record repeats the Betalingsmetode value as its first field.
                strBetaling = strBetaling + str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
                strBetaling = strBetaling + strSep + "0002" + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender1").InnerText.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender2").InnerText.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender3").InnerText.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender4").InnerText.PadRight(35) + str34;
                // Post number and city share one 35-wide field, built by TrimPostnrBy.
                strBetaling = strBetaling + strSep + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText).PadRight(35) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderkundenummer").InnerText.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Dokumentreference").InnerText.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + str34;
                // Three blank fields, of widths 48, 255 and 255, close record 0002.
                strBetaling = strBetaling + strSep + strEmpty.PadRight(48) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(255) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(255) + str34;

                // Record 0003 holds 22 slots for the texts at indices 9 to 30. The first do-while
                // only moves intCount from 0 to 9, past the texts already written in record 0001.
                if (xNodeList.Count > 9)
                {
                    strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
                    strBetaling = strBetaling + str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
                    strBetaling = strBetaling + strSep + "0003" + str34;
                    intCount = 0;
                    do
                    {
                        objXmlNode = xNodeList.Item(intCount);
                        intCount++;
                    } while (!(intCount >= 9));
                    // With more than 31 texts, indices 9 to 30 fill all 22 slots and the rest go
                    // to record 0004. Otherwise the texts from index 9 to Count minus 1 are
                    // written, then 31 minus Count blanks. For example, 12 texts give 3 filled and
                    // 19 blank slots.
                    if (xNodeList.Count > 31)
                    {
                        do
                        {
                            objXmlNode = xNodeList.Item(intCount);
                            strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                            intCount++;
                        } while (!(intCount >= 31));
                    }
                    else
                    {
                        do
                        {
                            objXmlNode = xNodeList.Item(intCount);
                            strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                            intCount++;
                        } while (!(intCount >= xNodeList.Count));
                        // At exactly 31 texts the 22 slots are already full, and the do-while
                        // padding would add one slot too many, so it is skipped.
                        if (xNodeList.Count < 31)
                        {
                            intCount = 0;
                            do
                            {
                                strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                                intCount++;
                            } while (!(intCount >= (31 - xNodeList.Count)));
                        }
                    }
                    // A 32-wide blank field ends record 0003.
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(32) + str34;
                }

                // Record 0004 begins with a fixed literal instead of the Betalingsmetode value and
                // holds the 22 texts at indices 31 to 52.
                if (xNodeList.Count > 31)
                {
                    strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
                    strBetaling = strBetaling + str34 + "IB030202000005" + str34;
                    strBetaling = strBetaling + strSep + "0004" + str34;
                    // This loop only advances intCount to 31, so writing resumes where record 0003
                    // stopped.
                    intCount = 0;
                    do
                    {
                        objXmlNode = xNodeList.Item(intCount);
                        intCount++;
                    } while (!(intCount >= 31));
                    // Writing stops at the last text or at index 53, whichever comes first. Count
                    // above 31 means index 31 exists for the first pass. For example, 40 texts
                    // write indices 31 to 39, which is 9 slots, and the padding loop adds 13
                    // blanks, for 22 in total.
                    do
                    {
                        objXmlNode = xNodeList.Item(intCount);
                        strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                        intCount++;
                    } while (!(intCount >= xNodeList.Count || intCount >= 53));
                    // Blank slots are added until intCount reaches 53.
                    while (!(intCount >= 53))
                    {
                        strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                        intCount++;
                    }
                    // A 32-wide blank field ends record 0004, as it does record 0003.
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(32) + str34;
                }
            }
        }

        //creates the 1st line of the special format Domestik Transfer (05)
        internal static void CreateDomesticTransfer(ref string strBetaling, XmlNode objNode)
        {
            // Writes the same leading fields as CreateDomesticTransfer05, then a 5-slot advice
            // block, sender references, a creditor-reference code and its 35-wide reference text.
            // Unless Kanal is "1", record 0002 adds the sender lines and 17 more text slots.
            // Record 0003 adds 19 slots when there are more than 22 texts. At most 41 texts are
            // therefore written, and later ones are left out.
            string strSep = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            String strEmpty = "";

            //valueDate
            strBetaling = str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
            strBetaling = strBetaling + strSep + "0001" + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Betalingsdato").InnerText + str34;
            // Same amount encoding as in CreateDomesticTransfer05: the parsed value times 100,
            // rounded to a whole number, written as 13 zero-padded digits and a plus sign.
            strBetaling = strBetaling + strSep + Convert.ToInt64(decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100).ToString().PadLeft(13, '0') + "+" + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Valutakode").InnerText + str34;
            strBetaling = strBetaling + strSep + "2" + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderbankregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadLeft(10, '0') + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Kanal").InnerText + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankregnr").InnerText.PadLeft(4, '0') + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadLeft(10, '0') + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Kanal2").InnerText + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerreference").InnerText.PadRight(35) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(32) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(32) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtageradresse2").InnerText.PadRight(32) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerpostnr").InnerText.PadRight(4) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerby").InnerText.PadRight(32) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + str34;

            //Beskeder til kontoadviseringen
          

            XmlNodeList xNodeList;            
            // intCount is never reset here. It is the index of the next advice text to write and
            // carries over from the 5 slots of record 0001 into records 0002 and 0003.
            Int32 intCount = 0;
            // Advisering must exist as a child element, just as in CreateDomesticTransfer05.
            xNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");

            // A for loop tests before each pass, so no Count guard is needed even with no texts.
            // With 2 texts, the first loop writes indices 0 and 1, the second writes 3 blanks, and
            // intCount ends at 5.
            for (; intCount < 5 && xNodeList.Count > intCount; intCount++)
            {
                strBetaling = strBetaling + strSep + xNodeList.Item(intCount).InnerText.PadRight(35) + str34;
            }
            for (; intCount < 5; intCount++)
            {
                strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
            }
            
            //Afsenderen
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderkundenummer").InnerText.PadRight(35) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Dokumentreference").InnerText.PadRight(35) + str34;
            // The same Afsenderreference value is also written earlier in this record, so the two
            // fields always carry the same text.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + str34;

            //Modtagernavn
            strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;

            //Betalersbankoplysningerne
            strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;

            //Kreditors betalingsreference
            string strKreditorBetalingsreference = string.Empty;
            // NKC to NKV are chosen as in CreateDomesticTransfer05. Two further branches write
            // three blanks whenever IsStringAllZero is false for the recipient account, whether
            // Modtagernummer is set or not. With no CPRnr, Pnr or SEnr, an empty Modtagernummer
            // and an all-zero account, no code field is written.
            if (objNode["CPRnr"].InnerText != "")
            {
                strBetaling = strBetaling + strSep + "NKC" + str34;
                strKreditorBetalingsreference = objNode["CPRnr"].InnerText;
            }
            else if (objNode["Pnr"].InnerText != "")
            {
                strBetaling = strBetaling + strSep + "NKP" + str34;
                // The reference is Modtagernummer, a slash, then Pnr. For example, Modtagernummer
                // 12 and Pnr 345 give 12/345, and an empty Modtagernummer gives /345.
                strKreditorBetalingsreference = (objNode["Modtagernummer"].InnerText + "/" + objNode["Pnr"].InnerText);
            }
            else if (objNode["SEnr"].InnerText != "")
            {
                if (objNode["Modtagernummer"].InnerText != "")
                {
                    strBetaling = strBetaling + strSep + "NKR" + str34;
                    // With a Modtagernummer, an SEnr gives code NKR and reference
                    // Modtagernummer/SEnr. Without one, it gives NKS and the bare SEnr.
                    strKreditorBetalingsreference = (objNode["Modtagernummer"].InnerText + "/" + objNode["SEnr"].InnerText);
                }
                else
                {
                    strBetaling = strBetaling + strSep + "NKS" + str34;
                    strKreditorBetalingsreference = objNode["SEnr"].InnerText;
                }
            }
            else if ((objNode["Modtagernummer"].InnerText != "") && (QUAMEREN.CommonTools.IsStringAllZero(objNode.SelectSingleNode("Modtagerbankkontonr").InnerText)))
            {
                strBetaling = strBetaling + strSep + "NKV" + str34;
                strKreditorBetalingsreference = objNode["Modtagernummer"].InnerText;
            }
            else if ((objNode["Modtagernummer"].InnerText != "") && (!QUAMEREN.CommonTools.IsStringAllZero(objNode.SelectSingleNode("Modtagerbankkontonr").InnerText)))
            {
                strBetaling = strBetaling + strSep + string.Empty.PadRight(3) + str34;
            }
            else if ((objNode["Modtagernummer"].InnerText == "") && (!QUAMEREN.CommonTools.IsStringAllZero(objNode.SelectSingleNode("Modtagerbankkontonr").InnerText)))
            {
                strBetaling = strBetaling + strSep + string.Empty.PadRight(3) + str34;
            }
            // The reference field is always written. When no branch set it, it is 35 spaces.
            strBetaling = strBetaling + strSep + strKreditorBetalingsreference.PadRight(35) + str34;

            //Betalers betalingsreference
            for (int intRefCount = 31; intRefCount <= 33; intRefCount++)
            {
                // The loop runs for 31, 32 and 33, so it appends three blank 35-wide fields. The
                // counter only sets how many.
                strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
            }

            //Indledende reservefelter
            strBetaling = strBetaling + strSep + strEmpty.PadRight(6) + str34;

            //Unik opkald ID
            strBetaling = strBetaling + strSep + strEmpty.PadRight(14) + str34;

            // Record 0002 follows only when Kanal is not exactly "1". It writes the four sender
            // lines and the post number with city, then continues the advice texts from index 5.
            if (objNode.SelectSingleNode("Kanal").InnerText != "1")
            {
                strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
                strBetaling = strBetaling + str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
                strBetaling = strBetaling + strSep + "0002" + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender1").InnerText.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender2").InnerText.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender3").InnerText.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender4").InnerText.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText).PadRight(35) + str34;
                // intCount is 5 here, so these loops fill 17 slots up to index 21. For example, 8
                // texts write indices 5 to 7 and then 14 blanks.
                for (; intCount < 22 && xNodeList.Count > intCount; intCount++)
                {
                    strBetaling = strBetaling + strSep + xNodeList.Item(intCount).InnerText.PadRight(35) + str34;
                }
                for (; intCount < 22; intCount++)
                {
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                }
                strBetaling = strBetaling + strSep + strEmpty.PadRight(32) + str34;

                // Line 0003 is written only when there are more than 22 texts. With 0 to 22 texts,
                // intCount is already 22 at this point.
                if (xNodeList.Count > 22)
                {
                    strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
                    strBetaling = strBetaling + str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
                    strBetaling = strBetaling + strSep + "0003" + str34;

                    // Record 0003 continues from index 22 to 40, which is 19 slots. Texts at index
                    // 41 and beyond are not written.
                    for (; intCount < 41 && xNodeList.Count > intCount; intCount++)
                    {
                        strBetaling = strBetaling + strSep + xNodeList.Item(intCount).InnerText.PadRight(35) + str34;
                    }
                    for (; intCount < 41; intCount++)
                    {
                        strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                    }

                    // A 146-wide blank ends record 0003, wider than the 32-wide blank that ends
                    // record 0002.
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(146) + str34;
                }
            }
        }

        //creates the 1st line of the special format Domestik Paymentform Transfer (01)
        internal static void CreateDomesticPaymentformTransfer(ref string strBetaling, XmlNode objNode)
        {
            // Writes record 0001 in a layout that depends on Kanal. For 71, 73 and 75,
            // Kreditornummer goes in an 8-wide field and the four sender lines are written. For
            // any other value, Kreditornummer gets a "00" prefix in a 10-wide field and the sender
            // block is blank. Only 01, 41, 73 and 75 carry advice texts. 01 and 41 can add record
            // 0002, and 73 and 75 can add records 0002 and 0003, so 71 and any other Kanal give a
            // single record.
            string strSep = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            String strEmpty = "";

            //valueDate
            strBetaling = str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
            strBetaling = strBetaling + strSep + "0001" + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Betalingsdato").InnerText + str34;
            // Same amount encoding as the other builders: times 100, rounded, 13 zero-padded
            // digits and a plus sign.
            strBetaling = strBetaling + strSep + Convert.ToInt64(decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100).ToString().PadLeft(13, '0') + "+" + str34;

            // This layout has no currency field, so the fixed "2" follows the amount directly.
            strBetaling = strBetaling + strSep + "2" + str34;

            //Account
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderbankregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadLeft(10, '0') + str34;
            // Kanal is padded to 2 characters by appending 2 minus its length spaces, so a
            // one-character Kanal gets one space. A Kanal longer than 2 makes the count negative,
            // and PadRight then throws ArgumentOutOfRangeException.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Kanal").InnerText + strEmpty.PadRight(2- objNode.SelectSingleNode("Kanal").InnerText.Length) + str34;

            // Debitoridentifikation is padded to 19, followed by a 4-wide blank.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Debitoridentifikation").InnerText.PadRight(19) + str34;
            strBetaling = strBetaling + strSep + strEmpty.PadRight(4) + str34;

            // For 71, 73 and 75, 10 blanks come first, then Kreditornummer padded to 8. Otherwise
            // "00" plus Kreditornummer is padded to 10 and 8 blanks follow; for example, 12345678
            // becomes 0012345678. Either way the two fields hold 18 characters while
            // Kreditornummer has at most 8.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "71":
                case "73":
                case "75":
                    //Remitterrs machine-ID (Remitter machine-ID)
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(10) + str34;
                    strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Kreditornummer").InnerText.PadRight(8) + str34;

                    break;

                default:
                    //Remitterrs machine-ID (Remitter machine-ID)
                    strBetaling = strBetaling + strSep + ("00" + objNode.SelectSingleNode("Kreditornummer").InnerText).PadRight(10) + str34;
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(8) + str34;

                    break;
            }

            //Modtagernavn
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(32) + str34;
            //Senderposition
            strBetaling = strBetaling + strSep + strEmpty.PadRight(32) + str34;

            //Afsenderreference
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + str34;

            //Sendernavn
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                // Sender lines and the post number with city are written only for 71, 73 and 75.
                // Other Kanal values get five blank 35-wide fields in the same positions, so the
                // field count is unchanged.
                case "71":
                case "73":
                case "75":
                    strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender1").InnerText.PadRight(35) + str34;
                    strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender2").InnerText.PadRight(35) + str34;
                    strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender3").InnerText.PadRight(35) + str34;
                    strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsender4").InnerText.PadRight(35) + str34;
                    strBetaling = strBetaling + strSep + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText).PadRight(35) + str34;
                    break;

                default:
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                    break;
            }

            XmlNodeList xNodeList;
            XmlNode objXmlNode;
            Int32 intCount = 0;

            intCount = 0;
            // The advice block depends on Kanal again. 71 is not listed here, so it gets six blank
            // slots like any unlisted value.
            xNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "01":
                case "41":
                case "73":
                case "75":
                    //Meddelelser i kontoadviseringen (advice messages)
                    if (xNodeList.Count > 0)
                    {
                        intCount = 0;
                        // Six slots are filled: the first 6 texts when there are 6 or more, or
                        // else every text plus 6 minus Count blanks. For example, 2 texts give 2
                        // filled and 4 blank slots.
                        if (xNodeList.Count >= 6)
                        {
                            do
                            {
                                objXmlNode = xNodeList.Item(intCount);
                                strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                                intCount++;
                            } while (!(intCount >= 6));
                        }
                        else
                        {
                            do
                            {
                                objXmlNode = xNodeList.Item(intCount);
                                strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                                intCount++;
                            } while (!(intCount >= xNodeList.Count));
                        }
                    
                        
                        // Padding is skipped at exactly 6 texts, because the do-while would add
                        // one blank even when none is needed.
                        if (xNodeList.Count < 6)
                        {
                            intCount = 0;
                            do
                            {
                                strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                                intCount++;
                            } while (!(intCount >= (6 - xNodeList.Count)));
                        }
                    }
                    else
                    {
                        intCount = 0;
                        do
                        {
                            strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                            intCount++;
                        } while (!(intCount >= 6));
                    }
                    break;

                default:
                    intCount = 0;
                    do
                    {
                        strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                        intCount++;
                    } while (!(intCount >= 6));
                    break;
            }

            //Reservefelter
            strBetaling = strBetaling + strSep + strEmpty.PadRight(16) + str34;

            //Unik kaldnr // Unique call number
            strBetaling = strBetaling + strSep + strEmpty.PadRight(215) + str34;

            // These are the continuation records for texts beyond the sixth. 01 and 41 get one
            // record 0002 with indices 6 to 27. 73 and 75 get record 0002 and, above 28 texts,
            // record 0003 with indices 28 to 49. Unlisted Kanal values, 71 included, add nothing,
            // and 01 and 41 never write texts past index 27.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "01":
                case "41":
                    if (xNodeList.Count > 6)
                    {
                        strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
                        strBetaling = strBetaling + str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
                        strBetaling = strBetaling + strSep + "0002" + str34;
                        // This loop only moves intCount to 6, past the texts already written in
                        // record 0001.
                        intCount = 0;
                        do
                        {
                            objXmlNode = xNodeList.Item(intCount);
                            intCount++;
                        } while (!(intCount >= 6));
                        // Writing runs up to index 27. Count above 6 means index 6 exists for the
                        // do-while's first pass.
                        do
                        {
                            objXmlNode = xNodeList.Item(intCount);
                            strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                            intCount++;
                        } while (!(intCount >= xNodeList.Count || intCount >= 28));
                        // Pads until intCount reaches 28. For example, 10 texts give 4 written and
                        // 18 blank slots, 22 in total.
                        while (!(intCount >= 28))
                        {
                            strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                            intCount++;
                        }
                        strBetaling = strBetaling + strSep + strEmpty.PadRight(32) + str34;
                    }
                    break;

                case "73":
                case "75":
                    if (xNodeList.Count > 6)
                    {
                        strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
                        strBetaling = strBetaling + str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
                        strBetaling = strBetaling + strSep + "0002" + str34;
                        intCount = 0;
                        do
                        {
                            objXmlNode = xNodeList.Item(intCount);
                            intCount++;
                        } while (!(intCount >= 6));

                        // For 73 and 75 the same 22 slots are filled by two branches. With 28 or
                        // more texts, indices 6 to 27 are written. With fewer, the remaining texts
                        // are written and blanks pad up to 28. That padding do-while always runs
                        // at least once, which fits because Count is below 28 in that branch.
                        if (xNodeList.Count >= 28)
                        {
                            do
                            {
                                objXmlNode = xNodeList.Item(intCount);
                                strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                                intCount++;
                            } while (!(intCount >= 28));
                        }
                        else
                        {
                            do
                            {
                                objXmlNode = xNodeList.Item(intCount);
                                strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                                intCount++;
                            } while (!(intCount >= xNodeList.Count));
                            do
                            {
                                strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                                intCount++;
                            } while (!(intCount >= 28));
                        }
                        // A 32-wide blank ends record 0002 in the 73 and 75 path.
                        strBetaling = strBetaling + strSep + strEmpty.PadRight(32) + str34;

                    }

                    // Record 0003 restarts intCount at 0 and skips to 28, then writes indices 28
                    // to 49 and pads to 50, giving 22 slots. For example, 30 texts give 2 written
                    // and 20 blank slots.
                    if (xNodeList.Count > 28)
                    {
                        strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
                        strBetaling = strBetaling + str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
                        strBetaling = strBetaling + strSep + "0003" + str34;
                        intCount = 0;
                        do
                        {
                            objXmlNode = xNodeList.Item(intCount);
                            intCount++;
                        } while (!(intCount >= 28));
                        do
                        {
                            objXmlNode = xNodeList.Item(intCount);
                            strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                            intCount++;
                        } while (!(intCount >= xNodeList.Count || intCount >= 50));
                        while (!(intCount >= 50))
                        {
                            strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                            intCount++;
                        }
                        strBetaling = strBetaling + strSep + strEmpty.PadRight(32) + str34;
                    }
                    break;
            }
        }

        //creates the Foreign Transfer (83/84/85/86)
        internal static void CreateForeignTranfer(ref string strBetaling, XmlNode objNode)
        {
            // Writes two records for a foreign transfer. Record 0001 holds the amount, account,
            // currencies, up to 4 advice texts, recipient details and reporting lines. Record 0002
            // is always written and holds the cost codes, the recipient bank, the account or IBAN,
            // the fee account, bank messages and blank correspondent-bank groups. Kanal "21" puts
            // Kanal2 and blanks where the recipient-bank fields would go.
            string strSep = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            String strEmpty = "";

            strBetaling = str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
            strBetaling = strBetaling + strSep + "0001" + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Betalingsdato").InnerText + str34;
            strBetaling = strBetaling + strSep + Convert.ToInt64(decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100).ToString().PadLeft(13, '0') + "+" + str34;
            // The field after the amount is "1" for Kanal 83, 84 and 86, and "2" for every other
            // value, 85 included.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "83":
                case "84":
                case "86":
                    strBetaling = strBetaling + strSep + "1" + str34;
                    break;
                default:
                    strBetaling = strBetaling + strSep + "2" + str34;
                    break;
            }

            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderbankregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadLeft(10, '0') + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Valutakode").InnerText + str34;
            // Modvaerdivalutakode is padded to 3, while Valutakode just before it is written
            // unpadded.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modvaerdivalutakode").InnerText.PadRight(3) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Kanal").InnerText.PadRight(2) + str34;

            //Meddelelser i kontoadviseringen
            XmlNodeList xNodeList;
            XmlNode objXmlNode;
            Int32 intCount = 0;
            intCount = 0;
            xNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            // At most 4 advice texts are written, and a shortfall below 4 is padded.
            if (xNodeList.Count > 0)
            {
                intCount = 0;
                // The do-while stops at the last text or after 4, and Count above 0 is needed
                // because its body runs before the test. For example, 2 texts give 2 filled and 2
                // blank slots, and 7 texts give the first 4 with no padding.
                do
                {
                    objXmlNode = xNodeList.Item(intCount);
                    strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                    intCount++;
                } while (!(intCount >= xNodeList.Count || intCount >= 4));

                if (xNodeList.Count < 4)
                {
                    intCount = 0;
                    do
                    {
                        strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                        intCount++;
                    } while (!(intCount >= (4 - xNodeList.Count)));
                }
            }
            else
            {
                intCount = 0;
                do
                {
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                    intCount++;
                } while (!(intCount >= 4));
            }
            //modtagerens navn
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(35) + str34;
            //Modtagerens adresse
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(35) + str34;
            //Modtagerens eventuelle by
            strBetaling = strBetaling + strSep + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText).PadRight(35) + str34;
            //Modtagerens evt. land
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerland").InnerText.PadRight(35) + str34;
            //Kategorikode
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Kategorikode").InnerText.PadRight(4) + str34;
            //Indførselslandekode
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Indforsel").InnerText.PadRight(6) + str34;
            //Modtagerlandekode
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerlandekode").InnerText.PadRight(2) + str34;
            //Supplerende anmeldelse Linie 1-3
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Suppanmeldelse1").InnerText.PadRight(75) + str34;
            // The three supplementary lines are each padded to 75.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Suppanmeldelse2").InnerText.PadRight(75) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Suppanmeldelse3").InnerText.PadRight(75) + str34;
            //Filler
            strBetaling = strBetaling + strSep + strEmpty.PadRight(24) + str34;
            //Reservefelter
            strBetaling = strBetaling + strSep + strEmpty.PadRight(215) + str34;

            // Record 0002 is written for every foreign transfer, unlike the domestic builders,
            // where it depends on Kanal.
            strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
            strBetaling = strBetaling + str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
            strBetaling = strBetaling + strSep + "0002" + str34;

            //Omkostningskode
            switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
            {
                // First cost code: Omkostningskode1 of 0 or 2 writes "0", and 1 or 3 writes "1".
                // Any other value, empty included, matches no case and writes no field, so every
                // later field moves one position earlier.
                case "0":
                case "2":
                    strBetaling = strBetaling + strSep + "0" + str34;
                    break;
                case "1":
                case "3":
                    strBetaling = strBetaling + strSep + "1" + str34;
                    break;
            }

            // Kanal "21" writes Kanal2, then blanks of width 11, four of 35 and one of 33. Other
            // values write a 1-wide blank, then the SWIFT code, name, address, post number with
            // city, country and bank code.
            if (objNode.SelectSingleNode("Kanal").InnerText == "21")
            {
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Kanal2").InnerText + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(11) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34; ;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(33) + str34;
            }
            else
            {
                strBetaling = strBetaling + strSep + strEmpty.PadRight(1) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(11) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbanknavn").InnerText.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankadresse").InnerText.PadRight(35) + str34;
                strBetaling = strBetaling + strSep + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText).PadRight(35) + str34;
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankland").InnerText.PadRight(35) + str34;

                // Modtagerbankkode and Modtagerbanknummer are joined and then padded to 33 by
                // appending 33 minus their combined length spaces. For example, 2 and 9 characters
                // get 22 spaces. A combined length over 33 makes the count negative, and PadRight
                // throws.
                strBetaling = strBetaling + strSep + (objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText) + strEmpty.PadRight(33 - (objNode.SelectSingleNode("Modtagerbankkode").InnerText.Length + objNode.SelectSingleNode("Modtagerbanknummer").InnerText.Length)) + str34;

            }

            // The plain account number is written only when ModtagerbankIBAN is empty or exactly
            // 34 spaces. Otherwise this field is 34 blanks.
            if ((objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == "") || (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == strEmpty.PadRight(34)))
            {
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(34) + str34;
            }
            else
            {
                strBetaling = strBetaling + strSep + strEmpty.PadRight(34) + str34;
            }

            // ModtagerbankIBAN padded to 35 is always written, even when it is blank.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("ModtagerbankIBAN").InnerText.PadRight(35) + str34;

            //Omkostningskode
            if (objNode.SelectSingleNode("Kanal").InnerText == "97")
            {
                // Second cost code: Kanal "97" forces "1". Otherwise 0 or 3 writes "0" and 1 or 2
                // writes "1", which differs from the first cost code. Code 2 therefore writes "0"
                // then "1", code 3 writes "1" then "0", and other values write no field.
                strBetaling = strBetaling + strSep + "1" + str34;
            }
            else
            {
                switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
                {
                    case "0":
                    case "3":
                        strBetaling = strBetaling + strSep + "0" + str34;
                        break;
                    case "1":
                    case "2":
                        strBetaling = strBetaling + strSep + "1" + str34;
                        break;
                }
            }
            //RegnrKontonr hos FIN
            if (objNode.SelectSingleNode("Gebyrkontonr").InnerText != "0000000000")
            {
                // Written as regnr padded to 5 plus account padded to 10 unless Gebyrkontonr is
                // exactly ten zeros. The test compares the raw text, so "0" or an empty value
                // still takes this branch, and the account part is written as ten zeros.
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Gebyrregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Gebyrkontonr").InnerText.PadLeft(10, '0') + str34;
            }
            else
            {
                // Fifteen blanks keep the width of the 5+10 regnr and account pair.
                strBetaling = strBetaling + strSep + strEmpty.PadRight(15) + str34;
            }


            //Bankmeddelelser
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Bankmeddelelse1").InnerText.PadRight(35) + str34;
            // The bank messages are copied from the XML and each padded to 35.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Bankmeddelelse2").InnerText.PadRight(35) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Bankmeddelelse3").InnerText.PadRight(35) + str34;

            //Afsenderreference
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + str34;

            //Reservefelter
            strBetaling = strBetaling + strSep + strEmpty.PadRight(15) + str34;
            // Reserve fields of widths 15, 13, 1 and 7, the same group that the correspondent-bank
            // loop repeats.
            strBetaling = strBetaling + strSep + strEmpty.PadRight(13) + str34;
            strBetaling = strBetaling + strSep + strEmpty.PadRight(1) + str34;
            strBetaling = strBetaling + strSep + strEmpty.PadRight(7) + str34;

            //Korresponderende Bank
            for (int intCount4 = 1; intCount4 < 5; intCount4++)
            {
                // intCount4 runs from 1 to 4, so four blank correspondent-bank groups are written,
                // each of widths 15, 13, 1 and 7.
                strBetaling = strBetaling + strSep + strEmpty.PadRight(15) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(13) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(1) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(7) + str34;
            }
            // A 169-wide blank ends record 0002.
            strBetaling = strBetaling + strSep + strEmpty.PadRight(169) + str34;
        }

        //create Foreign/ domestic SWIFT transfers (89)
        internal static void CreateForeignDomesticTranfer(ref string strBetaling, XmlNode objNode)
        {
            // Writes the same two-record shape as CreateForeignTranfer for a SWIFT transfer, with
            // these differences. The field after the amount is always "3", and the sender-account
            // and counter-currency slots are blank. The sender's IBAN or account and its SWIFT
            // code go into record 0001, and the reporting lines are blank. Record 0002 always
            // writes the recipient bank, whatever the Kanal, while the fee account and bank
            // messages are blank.
            string strSep = "," + char.ConvertFromUtf32(34);
            string str34 = char.ConvertFromUtf32(34);
            String strEmpty = "";

            strBetaling = str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
            strBetaling = strBetaling + strSep + "0001" + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Betalingsdato").InnerText + str34;
            strBetaling = strBetaling + strSep + Convert.ToInt64(decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100).ToString().PadLeft(13, '0') + "+" + str34;

            strBetaling = strBetaling + strSep + "3" + str34;
            // Fifteen blanks stand where the other builders put the sender regnr and account. The
            // 3 blanks that follow Valutakode stand where CreateForeignTranfer writes
            // Modvaerdivalutakode.
            strBetaling = strBetaling + strSep + strEmpty.PadRight(15) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Valutakode").InnerText + str34;
            strBetaling = strBetaling + strSep + strEmpty.PadRight(3) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Kanal").InnerText.PadRight(2) + str34;

            //Meddelelser i kontoadviseringen
            XmlNodeList xNodeList;
            XmlNode objXmlNode;
            Int32 intCount = 0;
            intCount = 0;
            xNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
            // As in CreateForeignTranfer, at most 4 texts are written, in 4 slots.
            if (xNodeList.Count > 0)
            {
                intCount = 0;
                do
                {
                    // Up to 4 texts go into 4 slots, and Count above 0 is needed before this
                    // do-while, as in CreateForeignTranfer.
                    objXmlNode = xNodeList.Item(intCount);
                    strBetaling = strBetaling + strSep + objXmlNode.InnerText.PadRight(35) + str34;
                    intCount++;
                } while (!(intCount >= xNodeList.Count || intCount >= 4));

                if (xNodeList.Count < 4)
                {
                    intCount = 0;
                    do
                    {
                        strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                        intCount++;
                    } while (!(intCount >= (4 - xNodeList.Count)));
                }
            }
            else
            {
                intCount = 0;
                do
                {
                    strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
                    intCount++;
                } while (!(intCount >= 4));
            }

            //modtagerens navn
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(35) + str34;
            //Modtagerens adresse
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(35) + str34;
            //Modtagerens eventuelle by
            strBetaling = strBetaling + strSep + TrimPostnrBy(objNode.SelectSingleNode("Modtagerpostnr").InnerText, objNode.SelectSingleNode("Modtagerby").InnerText).PadRight(35) + str34;
            //Modtagerens evt. land
            strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;

            //Absenderbank iban
            if (objNode.SelectSingleNode("Afsenderbankiban").InnerText == "")
            {
                // Without an IBAN, regnr and account are joined as given, with no zero padding,
                // then padded with spaces to 34. For example, 1234 and 567 give 1234567 followed
                // by 27 spaces.
                strBetaling = strBetaling + strSep + (objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText).PadRight(34, ' ') + str34;
            }
            else
            {
                // A non-empty Afsenderbankiban is padded to 34, one less than the 35 used for the
                // recipient IBAN.
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderbankiban").InnerText.PadRight(34, ' ') + str34;
            }

            //Afsenderbank swift
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderbankswift").InnerText.PadRight(11) + str34;

            //Reservefelter
            strBetaling = strBetaling + strSep + strEmpty.PadRight(45) + str34;

            //Supplerende anmeldelse Linie 1-2
            strBetaling = strBetaling + strSep + strEmpty.PadRight(75) + str34;
            strBetaling = strBetaling + strSep + strEmpty.PadRight(75) + str34;

            //Filler
            strBetaling = strBetaling + strSep + strEmpty.PadRight(24) + str34;

            //Reservefelter
            strBetaling = strBetaling + strSep + strEmpty.PadRight(215) + str34;

            strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
            strBetaling = strBetaling + str34 + objNode.SelectSingleNode("Betalingsmetode").InnerText + str34;
            strBetaling = strBetaling + strSep + "0002" + str34;

            //Omkostningskode + reservefelt
            switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
            {
                // The first cost code uses the same mapping as in CreateForeignTranfer. A 1-wide
                // blank always follows, where that method writes Kanal2 for Kanal "21".
                case "0":
                case "2":
                    strBetaling = strBetaling + strSep + "0" + str34;
                    break;
                case "1":
                case "3":
                    strBetaling = strBetaling + strSep + "1" + str34;
                    break;
            }
            strBetaling = strBetaling + strSep + strEmpty.PadRight(1) + str34;

            //bank
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(11) + str34;
            // The recipient bank fields are written for every Kanal, because this layout has no
            // Kanal "21" branch.
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbanknavn").InnerText.PadRight(35) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankadresse").InnerText.PadRight(35) + str34;
            strBetaling = strBetaling + strSep + TrimPostnrBy(objNode.SelectSingleNode("Modtagerbankpostnr").InnerText, objNode.SelectSingleNode("Modtagerbankby").InnerText).PadRight(35) + str34;
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankland").InnerText.PadRight(35) + str34;

            // The same joined bank code padded to 33 as in CreateForeignTranfer, which throws when
            // the combined length is over 33.
            strBetaling = strBetaling + strSep + (objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText) + strEmpty.PadRight(33 - (objNode.SelectSingleNode("Modtagerbankkode").InnerText.Length + objNode.SelectSingleNode("Modtagerbanknummer").InnerText.Length)) + str34;

            //konto
            if ((objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == "") || (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText == strEmpty.PadRight(34)))
            {
                // Same rule as CreateForeignTranfer: the account goes here only when the IBAN is
                // empty or 34 spaces, and the IBAN field follows regardless.
                strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(34) + str34;
            }
            else
            {
                strBetaling = strBetaling + strSep + strEmpty.PadRight(34) + str34;
            }

            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("ModtagerbankIBAN").InnerText.PadRight(35) + str34;

            //Omkostningskode
            if (objNode.SelectSingleNode("Kanal").InnerText == "97")
            {
                // The second cost code again makes "97" force "1". Otherwise 0 or 3 writes "0", 1
                // or 2 writes "1", and any other value writes no field.
                strBetaling = strBetaling + strSep + "1" + str34;
            }
            else
            {
                switch (objNode.SelectSingleNode("Omkostningskode1").InnerText)
                {
                    case "0":
                    case "3":
                        strBetaling = strBetaling + strSep + "0" + str34;
                        break;
                    case "1":
                    case "2":
                        strBetaling = strBetaling + strSep + "1" + str34;
                        break;
                }
            }
            //RegnrKontonr hos FIN
            strBetaling = strBetaling + strSep + strEmpty.PadRight(15) + str34;
            //Bankmeddelelser
            strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
            // The bank messages are written blank in this layout, and the fee account before them
            // is 15 blanks whatever Gebyrkontonr holds.
            strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;
            strBetaling = strBetaling + strSep + strEmpty.PadRight(35) + str34;

            //Afsenderreference
            strBetaling = strBetaling + strSep + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + str34;

            //Reservefelter
            strBetaling = strBetaling + strSep + strEmpty.PadRight(15) + str34;
            strBetaling = strBetaling + strSep + strEmpty.PadRight(13) + str34;
            strBetaling = strBetaling + strSep + strEmpty.PadRight(1) + str34;
            strBetaling = strBetaling + strSep + strEmpty.PadRight(7) + str34;

            //Korresponderende Bank
            for (int intCount4 = 1; intCount4 < 5; intCount4++)
            {
                // Four blank correspondent-bank groups and a final 169-wide blank end record 0002,
                // as in CreateForeignTranfer.
                strBetaling = strBetaling + strSep + strEmpty.PadRight(15) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(13) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(1) + str34;
                strBetaling = strBetaling + strSep + strEmpty.PadRight(7) + str34;
            }
            strBetaling = strBetaling + strSep + strEmpty.PadRight(169) + str34;
        }



        //Joins post number and city, keeping the post number field's width
        private static string TrimPostnrBy(string strPostnr, string strBy)
        {

            /*
             * In case the post number is only 3 digits, then default a leading zero
             */
            int intCount = 0;
            // Returns the post number, one space and the city. When there is room, trailing spaces
            // make the total length equal to the untrimmed post number's length plus the city's
            // length. For example, "8000" followed by six spaces (length 10) with city "X" gives
            // "8000 X" plus 5 spaces, 11 characters in all.
            string strReturnVal = "";
            string strRest = "";
            int intSpaces = 0;
            // The length is taken before trimming, so the padding in the input decides how many
            // trailing spaces come back.
            int intFieldLength = strPostnr.Length;

            // A trimmed post number of exactly 3 characters gets a leading zero, so "800" becomes
            // "0800". Any other length is used trimmed as it is. The test checks length only, not
            // whether the characters are digits.
            if (strPostnr.Trim().Length == 3) //if it is just 3 digits-provide a leading zero
                strReturnVal = ("0" + strPostnr.Trim());
            else
                strReturnVal = strPostnr.Trim();

            intCount = strReturnVal.Length;

            // intSpaces is zero or less when the raw post number has at most one character to
            // spare beyond the trimmed value. "8000" of length 4 gives 4 minus 4 minus 1, which is
            // -1, and an unpadded "800" becomes 4 long and gives -2.
            intSpaces = intFieldLength - intCount - 1; //-1 like the " " before By

            // When there is no room left over, no trailing spaces are added.
            if (intSpaces > 0)
            {
                // strRest is empty, so PadRight(intSpaces) yields exactly intSpaces spaces. strBy
                // is appended untrimmed.
                return strReturnVal + " " + strBy + strRest.PadRight(intSpaces);
            }
            else
            {
                // Without room, the result is still the post number, a space and the city, such as
                // "0800 X". An empty post number gives a leading space before the city, and the
                // callers then pad the result to 35.
                return strReturnVal + " " + strBy;
            }
        }

    }
}
