/*
 * Copies statement-level values from a camt.053-style XML statement into one BankExportData that
 * the caller passes by ref to each method. The single-field methods copy the text of the caller's
 * already-selected currNode into one field, and they dereference it without a null check.
 * GetBalances walks the balance nodes itself and reuses the caller's ref currNode as scratch, so
 * afterwards currNode points at the last node it looked up. None of these methods read the channel
 * argument.
 */
using System;
using System.Xml;
using QUAMEREN.Models;

namespace QUAMEREN.Common
{
    public static class CAMT053HeaderHelper
    {
        public static void GetAccountStatementNoBank(string channel, ref XmlNode currNode, ref BankExportData bed)
        {
            bed.AccountStatementNoBank = currNode.InnerText;
        }

        public static void GetIBAN(string channel, ref XmlNode currNode, ref BankExportData bed)
        {
            bed.IBANBBAN = currNode.InnerText;
        }

        public static void GetSWIFT(string channel, ref XmlNode currNode, ref BankExportData bed)
        {
            bed.BICSWIFT = currNode.InnerText;
        }

        public static void GetCreatedDateTime(string channel, ref XmlNode currNode, ref BankExportData bed)
        {
            bed.CreatedDate = CommonTools.ParseDateTime(currNode.InnerText);
        }

        /// <summary>
        /// This appends rather than replaces: a MessageId of "ABC" and node text "42" give
        /// "ABC-42", and an empty or null MessageId gives "-42".
        /// </summary>
        public static void GetMessageId(string channel, ref XmlNode currNode, ref BankExportData bed)
        {
            bed.MessageId += "-" + currNode.InnerText;
        }

        /// <summary>
        /// A balance is used only if it has a non-empty Amt and a Cd code, where ".//ns:Cd" takes
        /// the first Cd anywhere under it. OPBD sets StartingBalance and CLBD sets EndingBalance;
        /// other codes are skipped. A later balance with the same code overwrites an earlier one.
        /// </summary>
        public static void GetBalances(string channel, XmlNodeList balNodes, XmlNamespaceManager nsm, ref XmlNode currNode, ref BankExportData bed)
        {           
            foreach (XmlNode node in balNodes)
            {
                currNode = node.SelectSingleNode("ns:Amt", nsm);
                if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                {
                    XmlNode balType = node.SelectSingleNode(".//ns:Cd", nsm);
                    if (balType != null)
                    {
                        switch (balType.InnerText)
                        {
                            case "OPBD":
                                bed.StartingBalance = CommonTools.ConvertToInvariantCulture(currNode.InnerText);
                                // A DBIT indicator, matched case-insensitively, makes the balance
                                // negative, so Amt 100.50 with DBIT becomes -100.50. A missing or
                                // different indicator keeps the balance positive.
                                currNode = node.SelectSingleNode(".//ns:CdtDbtInd", nsm);
                                if (currNode != null && currNode.InnerText.Equals("DBIT", StringComparison.OrdinalIgnoreCase))
                                    bed.StartingBalance = -bed.StartingBalance;
                                break;
                            case "CLBD":
                                bed.EndingBalance = CommonTools.ConvertToInvariantCulture(currNode.InnerText);
                                currNode = node.SelectSingleNode(".//ns:CdtDbtInd", nsm);
                                if (currNode != null && currNode.InnerText.Equals("DBIT", StringComparison.OrdinalIgnoreCase))
                                    bed.EndingBalance = -bed.EndingBalance;
                                // ClosingDate comes only from the closing balance's nested Dt/Dt.
                                // Convert.ToDateTime parses with the current culture and throws on
                                // text it can't read.
                                currNode = node.SelectSingleNode(".//ns:Dt/ns:Dt", nsm);
                                if (currNode != null && !string.IsNullOrEmpty(currNode.InnerText))
                                {
                                    bed.ClosingDate = Convert.ToDateTime(currNode.InnerText);
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
}
