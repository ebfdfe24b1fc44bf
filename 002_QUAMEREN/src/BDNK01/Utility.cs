/*
 * Builds the text of one domestic transfer for the payment file from a Betaling XML node. Every
 * field is wrapped in double quotes and joined by commas, and fixed-width fields are padded with
 * spaces or zeros. The 0001 line carries the amount, the accounts, receiver details, up to five
 * notification lines and an identity-code pair. Unless Kanal is "1", a CRLF-separated 0002 line
 * with sender details and further notification lines follows, plus a 0003 line when there are more
 * than 22 notification lines. TrimPostnrBy joins sender postcode and city for the 0002 line.
 */
using System;
using System.Linq;
using QUAMEREN;
using System.Xml;
using System.ComponentModel.Composition;
using System.Data.SqlClient;

namespace BDNK01
{
    class Utility
    {
        /// <summary>
        /// Each element read here must exist, because a missing node makes InnerText or the indexer
        /// throw NullReferenceException. That exception reaches the caller's catch.
        /// </summary>
        internal static void CreateDomesticTransfer(ref string strBetaling, XmlNode objNode)
        {
            // The first field opens with a bare quote. Each later field starts with the
            // comma-quote separator and ends with a quote, giving "a","b",…
            string strComma = "," + char.ConvertFromUtf32(34);
            string strString = char.ConvertFromUtf32(34);
            string strWork = "";
            XmlNodeList objNodeList;
            XmlNode objTempNode;

            strBetaling = strString + objNode.SelectSingleNode("Betalingsmetode").InnerText + strString;
            strBetaling = strBetaling + strComma + "0001" + strString;
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Betalingsdato").InnerText + strString;
            // The normalised amount is multiplied by 100 and padded to 13 digits with a trailing
            // '+', so 12.50 becomes 0000000001250+. A value beyond Int32 range makes
            // Convert.ToInt32 throw OverflowException.
            strBetaling = strBetaling + strComma + Convert.ToInt32((Decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(13, '0') + "+" + strString;
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Valutakode").InnerText + strString;
            strBetaling = strBetaling + strComma + "2" + strString;
            // Registration number and account number are zero-padded to 5 and 10 and joined into
            // one 15-character field. PadLeft never truncates, so longer inputs widen the field.
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Afsenderbankregnr").InnerText.PadLeft(5, '0') + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadLeft(10, '0') + strString;
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Kanal").InnerText + strString;
            // The receiver registration number is padded to 4, unlike the sender's 5.
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Modtagerbankregnr").InnerText.PadLeft(4, '0') + strString;
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadLeft(10, '0') + strString;
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Kanal2").InnerText + strString;
            // PadRight only fills short values. Text longer than the width is written in full and
            // shifts the layout.
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Modtagerreference").InnerText.PadRight(35) + strString;
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(32) + strString;
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(32) + strString;
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Modtageradresse2").InnerText.PadRight(32) + strString;
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Modtagerpostnr").InnerText.PadRight(4) + strString;
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Modtagerby").InnerText.PadRight(32) + strString;
            // * Modtagernøgler 30-91
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + strString;// Modtagernøgle 1 (35 pos.) Mandatory  - Field: Payment Reference
            // The notification lines are read once here and reused by the 0002 and 0003 sections.
            objNodeList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");

            int intLines = 0;
            if (objNodeList.Count > 0)
            {
                intLines = 0;
                // The 0001 line always gets exactly five notification slots. With more than five
                // lines, the first five are used and the rest go to the 0002 line.
                if (objNodeList.Count > 5)
                {
                    do
                    {
                        objTempNode = objNodeList.Item(intLines);
                        strBetaling = strBetaling + strComma + objTempNode.InnerText.PadRight(35) + strString;
                        intLines++;
                    } while (intLines < 5);
                }
                else

                {
                    do
                    {
                        objTempNode = objNodeList.Item(intLines);
                        strBetaling = strBetaling + strComma + objTempNode.InnerText.PadRight(35) + strString;// Modtagernøgle 2-6 (35 pos.) Optional - Field: Notification text
                        intLines++;
                    } while (intLines < objNodeList.Count);
                }
                // Pads up to five slots. For 2 lines this writes 3 blank 35-space fields.
                if (objNodeList.Count < 5)
                {
                    intLines = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + strWork.PadRight(35) + strString;
                        intLines++;// Modtagernøgle 2-6 (35 pos.) Optional - Field: Notification text
                    } while (intLines < 5 - objNodeList.Count);
                }
            }
            else
            {
                // With no notification lines, all five slots are blank.
                intLines = 0;
                do
                {
                    strBetaling = strBetaling + strComma + strWork.PadRight(35) + strString;
                    intLines++;// Modtagernøgle 2-6 (35 pos.) Optional - Field: Notification text
                } while (intLines < 5);
            }
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Afsenderkundenummer").InnerText.PadRight(35) + strString;// Modtagernøgle 7 (35 pos.) Optional   - Field: Customer ID, sender
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Dokumentreference").InnerText.PadRight(35) + strString;// Modtagernøgle 8 (35 pos.) Optional   - Field: Document reference no.
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35) + strString;// Modtagernøgle 9 (35 pos.) Optional   - Field: Sender's Reference
            strBetaling = strBetaling + strComma + objNode.SelectSingleNode("TekniskReference").InnerText.PadRight(35) + strString;// Modtagernøgle10 (35 pos.) Optional   - Field: Sender's Bank Ref.
            strBetaling = strBetaling + strComma + strWork.PadRight(35) + strString;// Modtagernøgle11 (35 pos.) Optional   - Field: Med: Baggrund for payment
            string strCode = string.Empty;
            // The code pair is chosen by the first non-empty field, checked in this order: CPRnr,
            // Pnr, SEnr. These elements must exist even when empty.
            if (objNode["CPRnr"].InnerText != "")
            {
                strBetaling = strBetaling + strComma + "NKC" + strString;
                strCode = objNode["CPRnr"].InnerText;
            }
            else if (objNode["Pnr"].InnerText != "")
            {
                // The Pnr value is prefixed with Modtagernummer and a slash, for example "123/456"
                // from Modtagernummer "123" and Pnr "456".
                strBetaling = strBetaling + strComma + "NKP" + strString;
                strCode = objNode["Modtagernummer"].InnerText + "/" + objNode["Pnr"].InnerText;
            }
            else if (objNode["SEnr"].InnerText != "")
            {
                // An SEnr combined with a Modtagernummer gives NKR and a slash-joined code. An
                // SEnr alone gives NKS with just the SEnr.
                if (objNode["Modtagernummer"].InnerText != "")
                {
                    strBetaling = strBetaling + strComma + "NKR" + strString;
                    strCode = objNode["Modtagernummer"].InnerText + "/" + objNode["SEnr"].InnerText;
                }
                else
                {
                    strBetaling = strBetaling + strComma + "NKS" + strString;
                    strCode = objNode["SEnr"].InnerText;
                }
            }
            else
            {
                // When none of the three numbers is set, NKV with the Modtagernummer is the
                // fallback.
                strBetaling = strBetaling + strComma + "NKV" + strString;
                strCode = objNode["Modtagernummer"].InnerText;
            }
            strBetaling = strBetaling + strComma + strCode.PadRight(35) + strString;// Modtagernøgle 21 (35 pos.) Optional   - Field: Creditor Number
            // The code pair is followed by three blank 35-space fields, then blank fields of 6 and
            // 14 spaces, which close the 0001 layout.
            for (int intKeys = 0; intKeys < 3; intKeys++)
                strBetaling = strBetaling + strComma + strWork.PadRight(35) + strString;
            strBetaling = strBetaling + strComma + strWork.PadRight(6) + strString;
            strBetaling = strBetaling + strComma + strWork.PadRight(14) + strString;
            // End Modtagernøgler
            if (objNode.SelectSingleNode("Kanal").InnerText != "1")
            {
                // A Kanal of "1" ends the transfer after the 0001 line. Any other value, including
                // empty, adds the 0002 line after a CRLF.
                strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
                strBetaling = strBetaling + strString + objNode.SelectSingleNode("Betalingsmetode").InnerText + strString;
                strBetaling = strBetaling + strComma + "0002" + strString;
                strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Afsender1").InnerText.PadRight(35) + strString;
                strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Afsender2").InnerText.PadRight(35) + strString;
                strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Afsender3").InnerText.PadRight(35) + strString;
                strBetaling = strBetaling + strComma + objNode.SelectSingleNode("Afsender4").InnerText.PadRight(35) + strString;
                strBetaling = strBetaling + strComma + TrimPostnrBy(objNode.SelectSingleNode("Afsenderpostnr").InnerText, objNode.SelectSingleNode("Afsenderby").InnerText).PadRight(35) + strString; // This field is used for both post code and city to make use of the space which is more often missing in the city.
                                                                                                                                                                                                      // * Modtageradvis 336-8100
                if (objNodeList.Count > 5)
                {
                    intLines = 5;
                    if (objNodeList.Count > 22)
                    {
                        for (intLines = 5; intLines < 22; intLines++)
                        {
                            objTempNode = objNodeList.Item(intLines);
                            strBetaling = strBetaling + strComma + objTempNode.InnerText.PadRight(35) + strString;
                        }
                    }
                    else
                    {
                        while (intLines < objNodeList.Count)
                        {
                            objTempNode = objNodeList.Item(intLines);
                            strBetaling = strBetaling + strComma + objTempNode.InnerText.PadRight(35) + strString;
                            intLines++;
                        }
                    }
                    // With exactly 22 lines, indices 5 to 21 fill all 17 slots and no padding is
                    // added.
                    if (objNodeList.Count < 22)
                    {
                        intLines = 0;
                        for (intLines = 0; intLines < 22 - objNodeList.Count; intLines++)
                            strBetaling = strBetaling + strComma + strWork.PadRight(35) + strString;
                    }
                }
                else
                {
                    // With five or fewer notification lines, all of them are already on the 0001
                    // line, so the 17 slots here stay blank.
                    for (int intField = 0; intField < 17; intField++)
                        strBetaling = strBetaling + strComma + strWork.PadRight(35) + strString;
                }
                // * End of Modtageradvis
                strBetaling = strBetaling + strComma + strWork.PadRight(32) + strString;// Afsendernøgle 1 (35 pos.) Optional   - Field: Message field 2 - Advice printer no. supplement
                // Only more than 22 notification lines produce the 0003 line, which continues from
                // index 22.
                if (objNodeList.Count > 22)
                {
                    strBetaling = strBetaling + char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
                    strBetaling = strBetaling + strString + objNode.SelectSingleNode("Betalingsmetode").InnerText + strString;
                    strBetaling = strBetaling + strComma + "0003" + strString;
                    intLines = 22;
                    // * Modtageradvis 336-8100
                    if (objNodeList.Count > 42)
                    {
                        // Above 42 lines, indices 22 to 41 fill 20 slots and any further lines are
                        // not written.
                        for (intLines = 22; intLines < 42; intLines++)
                        {
                            objTempNode = objNodeList.Item(intLines);
                            strBetaling = strBetaling + strComma + objTempNode.InnerText.PadRight(35) + strString;
                        }
                    }
                    else
                    {
                        while (intLines < objNodeList.Count)
                        {
                            objTempNode = objNodeList.Item(intLines);
                            strBetaling = strBetaling + strComma + objTempNode.InnerText.PadRight(35) + strString;
                            intLines++;
                        }
                        // The count of blank slots here depends on the total line count. For 30
                        // lines, 8 text fields are followed by 11 blank ones.
                        if (objNodeList.Count < 41)
                        {
                            intLines = 0;
                            for (intLines = 0; intLines < 41 - objNodeList.Count; intLines++)
                                strBetaling = strBetaling + strComma + strWork.PadRight(35) + strString;
                        }
                    }
                    // * End of Modtageradvis
                    strBetaling = strBetaling + strComma + strWork.PadRight(146) + strString; // 126 A-nøgler + 20 Reserved
                }
            }
        }

        /// <summary>
        /// Joins postcode and city with one space. A three-character postcode gets a leading zero,
        /// so " 800" becomes "0800".
        /// </summary>
        private static string TrimPostnrBy(string strPostnr, string strBy)
        {
            int intPos = 0;
            string strHoldPostNr = "";
            string strHoldBy = "";
            int intLenSpace = 0;
            int intLenPostnr = strPostnr.Length;
            if (strPostnr.Trim().Length == 3)
                strHoldPostNr = "0" + strPostnr.Trim();
            else
                strHoldPostNr = strPostnr.Trim();
            intPos = strHoldPostNr.Length;
            // The extra space is the untrimmed postcode length minus the normalised length minus
            // one. "800   " (6 characters) becomes "0800", which gives 6 − 4 − 1 = 1.
            intLenSpace = intLenPostnr - intPos - 1;
            if (intLenSpace > 0)
            {
                // The padding comes from an empty string, so the result is the joined text
                // followed by intLenSpace spaces. The caller then pads it to 35.
                return (strHoldPostNr + " " + strBy + strHoldBy.PadRight(intLenSpace));
            }
            else
            {
                return strHoldPostNr + " " + strBy;
            }
        }
    }
}
