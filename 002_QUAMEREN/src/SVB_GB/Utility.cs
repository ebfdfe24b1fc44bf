/*
 * Builds the text payment lines that SVB_GBConverter.ConvertPayment returns, one comma-separated
 * line per Betaling element. CreateDomesticPaymentformTransfer reads fixed child elements through
 * GetInnerText and GetInnerTextDate, which turn a missing or empty element into an empty string.
 * It passes each text value through ToLineField, so a value cannot add a column or a line break,
 * while the amount is formatted by CommonTools.GetAmount.
 */
using System;
using QUAMEREN;

using System.Xml;

namespace SVB_GB
{
    class Utility
    {
        internal static void CreateDomesticAccountTransfer(ref string strBetaling, ref System.Xml.XmlNode objNode)
        {
        }

        /// <summary>
        /// Appends eight fields to strBetaling in a fixed order: Kanal, sender account, payee name,
        /// payee bank number, payee account, amount, payment date and payee reference. Reordering
        /// these lines changes the column order of every output line.
        /// </summary>
        internal static void CreateDomesticPaymentformTransfer(ref string strBetaling, ref System.Xml.XmlNode objNode)
        {
            // comma
            string strSSA = ",";

            strBetaling = strBetaling + ToLineField(GetInnerText("Kanal", objNode));//Header nr 1
            strBetaling = strBetaling + strSSA + ToLineField(GetInnerText("Afsenderbankkontonr", objNode));
            strBetaling = strBetaling + strSSA + ToLineField(GetInnerText("Modtagernavn", objNode));
            strBetaling = strBetaling + strSSA + ToLineField(GetInnerText("Modtagerbanknummer", objNode));
            strBetaling = strBetaling + strSSA + ToLineField(GetInnerText("Modtagerbankkontonr", objNode));

            // The amount does not go through ToLineField and is written exactly as GetAmount
            // returns it.
            strBetaling = strBetaling + strSSA +CommonTools.GetAmount(GetInnerText("Belob", objNode));

            strBetaling = strBetaling + strSSA + ToLineField(GetInnerTextDate("Betalingsdato", objNode));
            strBetaling = strBetaling + strSSA + ToLineField(GetInnerText("Modtagerreference", objNode));
        }

        private static string ToLineField(string strValue)
        {
            if (strValue == null)
            {
                return "";
            }
            // For example, "Main St, 4" becomes "Main St  4", and a CR LF pair becomes two spaces.
            return strValue.Replace("\r", " ").Replace("\n", " ").Replace(",", " ");
        }


        internal static void CreateDomesticCheckTransfer(ref string strBetaling, ref System.Xml.XmlNode objNode)
        {
        }

        internal static void CreateForeignAccountTranfer(ref string strBetaling, ref System.Xml.XmlNode objNode)
        {
        }

        internal static void CreateForeignCheckTranfer(ref string strBetaling, ref System.Xml.XmlNode objNode)
        {
        }

        internal static void CreateRequestForTranfer(ref string strBetaling, ref System.Xml.XmlNode objNode)
        {
        }

        private static string TrimPostnrBy(string strPostnr, string strBy)
        {
            int intLengthPostnr;
            string strPostnr2;
            int intLengthPostrnrEfterEvtMoledeleHoldTegn;
            string holdTxt = "";
            int lengthTekst = strPostnr.Length;

            if (strPostnr.Trim().Length == 3)
            {
                strPostnr2 = "0" + (strPostnr.Trim());
                intLengthPostnr = (strPostnr2.Length);
            }
            else
            {
                strPostnr2 = (strPostnr.Trim());
                intLengthPostnr = (strPostnr2.Length);
            }
            intLengthPostnr = (strPostnr2.Length);

            intLengthPostrnrEfterEvtMoledeleHoldTegn = lengthTekst - intLengthPostnr - 1;
            if (intLengthPostrnrEfterEvtMoledeleHoldTegn > 0)
            {
                return (strPostnr2 + " " + strBy + holdTxt.PadRight(intLengthPostrnrEfterEvtMoledeleHoldTegn));
            }
            else
            {
                return (strPostnr + " " + strBy);
            }
        }

        /// <summary>
        /// A missing element and an element with empty text both give "", so callers cannot tell
        /// the two apart.
        /// </summary>
        private static string GetInnerText(string InHouseTag, System.Xml.XmlNode objCurrNode)
        {
            // Finder nuværende version af InHouseTagget
            if (objCurrNode.SelectSingleNode(InHouseTag) != null)
            {
                if (objCurrNode.SelectSingleNode(InHouseTag).InnerText != "")
                {
                    return objCurrNode.SelectSingleNode(InHouseTag).InnerText;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        private static string GetInnerTextDate(string InHouseTag, System.Xml.XmlNode objCurrNode)
        {
            string strValue;
            //Finder nuværende version af InHouseTagget
            if (objCurrNode.SelectSingleNode(InHouseTag) != null)
            {
                if (objCurrNode.SelectSingleNode(InHouseTag).InnerText != "")
                {
                    strValue = objCurrNode.SelectSingleNode(InHouseTag).InnerText;
                }
                else
                {
                    strValue = "";
                }
            }
            else
            {
                strValue = "";
            }

            // Only an eight-character value is reordered, from year-month-day to day-month-year:
            // 12345678 becomes 78561234. Any other length, including empty, is returned unchanged.
            if (strValue.Length == 8)
            {
                string strYear, strMonth;
                strYear = strValue.Substring(0, 4);
                strMonth = strValue.Substring(4, 2);

                strValue = strValue.Substring(6, 2) + strMonth + strYear;
            }

            return strValue;
        }
    }

}
