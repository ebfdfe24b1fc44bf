/*
 * Turns payment XML nodes into fixed-width text lines appended to a caller-supplied StringBuilder,
 * and separately lists the distinct method and account pairs in a payment document. Each of the
 * three internal batch methods works in three steps. It writes a header line chosen from its first
 * node, then a group of record lines for every node selected by that node's Kanal value, then one
 * MT00 trailer with the node count and the summed amount. Each private Create method builds one
 * line by appending fields and padding to fixed column positions, and the order of calls is the
 * order the lines appear. FillTmpPmt reads a whole document and returns a new one without touching
 * the StringBuilder.
 */
using System;
using System.Xml;
using System.Text;

namespace SE_NCFP
{
    /// <summary>
    /// Every member is static and works only through its arguments, so separate batches share
    /// nothing but the StringBuilder passed in.
    /// </summary>
    class Utility
    {
        /// <summary>
        /// The header comes from the first node alone: MH00 when its Afsenderbankiban is empty,
        /// MH10 otherwise. All nodes in the list then sit under that single header. An empty list
        /// writes no header and no records but still writes an MT00 trailer with count 0 and total
        /// 0.
        /// </summary>
        internal static void DomesticPayments(ref StringBuilder sb, XmlNodeList domesticList)
        {
            Boolean isMH = false;
            // The count covers every node in the list, including any whose Kanal matches no case
            // below. Such a node writes no lines and adds nothing to the total but is still
            // counted in the trailer.
            String noOfRecords = domesticList.Count.ToString();
            Decimal totalAmount = 0;
            foreach (XmlNode xNode in domesticList)
            {
                // The flag makes the header appear exactly once, before the first node's records.
                if (isMH == false)
                {
                    if (xNode.SelectSingleNode("Afsenderbankiban").InnerText == "")
                    {
                        CreateMH00(xNode, ref sb);
                    }
                    else
                    {
                        CreateMH10(xNode, ref sb);
                    }
                    isMH = true;
                }

                // Each case writes a PI line first, then its detail lines. Cases 2 and 4 differ
                // from 1 and 3 only by adding BM99 text lines, and case 6 writes a single PI0009
                // line with no BA00 line. Every child looked up must exist, even if empty, because
                // SelectSingleNode returns null for a missing child and InnerText then throws.
                switch (xNode.SelectSingleNode("Kanal").InnerText)
                {
                    case "1":
                        CreatePI0000(xNode, ref sb);
                        CreateBA00(xNode, ref sb);
                        // The amount stays in decimal here and is scaled by 100 and rounded only
                        // once in CreateMT00, while each PI line rounds its own amount. The
                        // trailer can therefore differ from the sum of the written amounts if the
                        // parsed amounts carry more than two decimal places.
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                    case "2":
                        CreatePI0000(xNode, ref sb);
                        CreateBA00(xNode, ref sb);
                        CreateBM99(xNode, ref sb);
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                    case "3":
                        CreatePI0005(xNode, ref sb);
                        CreateBA00(xNode, ref sb);
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                    case "4":
                        CreatePI0005(xNode, ref sb);
                        CreateBA00(xNode, ref sb);
                        CreateBM99(xNode, ref sb);
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                    // Case 5 writes PI0002 and BA00 followed by three recipient lines, BE01, BE02
                    // and BE03, in that order.
                    case "5":
                        CreatePI0002(xNode, ref sb);
                        CreateBA00(xNode, ref sb);
                        CreateBE01(xNode, ref sb);
                        CreateBE02(xNode, ref sb);
                        CreateBE03(xNode, ref sb);
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                    case "6":
                        CreatePI0009(xNode, ref sb);
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                }
            }
            CreateMT00(noOfRecords, totalAmount, ref sb);
        }

        /// <summary>
        /// Header, trailer and the Kanal 1 to 4 cases match DomesticPayments. Kanal 5 and 6 have no
        /// case here, so such nodes are counted in the trailer but write no lines.
        /// </summary>
        internal static void DomesticEURPayments(ref StringBuilder sb, XmlNodeList domesticEURList)
        {
            Boolean isMH = false;
            String noOfRecords = domesticEURList.Count.ToString();
            Decimal totalAmount = 0;
            foreach (XmlNode xNode in domesticEURList)
            {
                if (isMH == false)
                {
                    if (xNode.SelectSingleNode("Afsenderbankiban").InnerText == "")
                    {
                        CreateMH00(xNode, ref sb);
                    }
                    else
                    {
                        CreateMH10(xNode, ref sb);
                    }
                    isMH = true;
                }

                switch (xNode.SelectSingleNode("Kanal").InnerText)
                {
                    case "1":
                        CreatePI0000(xNode, ref sb);
                        CreateBA00(xNode, ref sb);
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                    case "2":
                        CreatePI0000(xNode, ref sb);
                        CreateBA00(xNode, ref sb);
                        CreateBM99(xNode, ref sb);
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                    case "3":
                        CreatePI0005(xNode, ref sb);
                        CreateBA00(xNode, ref sb);
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                    case "4":
                        CreatePI0005(xNode, ref sb);
                        CreateBA00(xNode, ref sb);
                        CreateBM99(xNode, ref sb);
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                }
            }
            CreateMT00(noOfRecords, totalAmount, ref sb);
        }

        /// <summary>
        /// Foreign batches handle Kanal 1 and 2 only. Both start with PI0003, BA00, BE00 and the
        /// foreign BE01 line. Kanal 1 then adds BM99 text and the IB01 and IB03 bank lines, while
        /// Kanal 2 adds a BE03 address line before the BM99 text.
        /// </summary>
        internal static void ForeignPayments(ref StringBuilder sb, XmlNodeList foreignList)
        {
            Boolean isMH = false;
            String noOfRecords = foreignList.Count.ToString();
            Decimal totalAmount = 0;
            foreach (XmlNode xNode in foreignList)
            {
                if (isMH == false)
                {
                    if (xNode.SelectSingleNode("Afsenderbankiban").InnerText == "")
                    {
                        CreateMH00(xNode, ref sb);
                    }
                    else
                    {
                        CreateMH10(xNode, ref sb);
                    }
                    isMH = true;
                }

                // The call order fixes the line order: a Kanal 1 node with two Advisering texts
                // yields PI0003, BA00, BE00, BE01, BM99, BM99, IB01, IB03.
                switch (xNode.SelectSingleNode("Kanal").InnerText)
                {
                    case "1":
                        CreatePI0003(xNode, ref sb);
                        CreateBA00(xNode, ref sb);
                        CreateBE00(xNode, ref sb);
                        CreateForeignBE01(xNode, ref sb);
                        CreateBM99(xNode, ref sb);
                        CreateIB01(xNode, ref sb);
                        CreateIB03(xNode, ref sb);
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                    case "2":
                        CreatePI0003(xNode, ref sb);
                        CreateBA00(xNode, ref sb);
                        CreateBE00(xNode, ref sb);
                        CreateForeignBE01(xNode, ref sb);
                        CreateBE03(xNode, ref sb);
                        CreateBM99(xNode, ref sb);
                        totalAmount += Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(xNode.SelectSingleNode("Belob").InnerText));
                        break;
                }
            }
            CreateMT00(noOfRecords, totalAmount, ref sb);
        }

        /// <summary>
        /// Zero-based layout: MH00 at 0-3, blanks to 12, Afsendercvrnr at 12-22, blanks to 34,
        /// Afsenderbankkontonr at 34-43, Valutakode at 44-46, blanks to 53, bank currency at 53-55,
        /// blanks to 80. PadRight never shortens a string, so in every Create method a value longer
        /// than its width pushes later fields right and the line past 80 characters.
        /// </summary>
        private static void CreateMH00(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "MH00".PadRight(4);
            strFlatFile = strFlatFile.PadRight(12);
            strFlatFile += objNode.SelectSingleNode("Afsendercvrnr").InnerText.PadRight(11);
            strFlatFile = strFlatFile.PadRight(34);
            strFlatFile += objNode.SelectSingleNode("Afsenderbankkontonr").InnerText.PadRight(10);
            strFlatFile += objNode.SelectSingleNode("Valutakode").InnerText.PadRight(3);
            strFlatFile = strFlatFile.PadRight(53);

            // An empty Afsenderbankvaluta falls back to the literal "SEK".
            if (objNode.SelectSingleNode("Afsenderbankvaluta").InnerText == "")
            { strFlatFile += "SEK".PadRight(3); }
            else
            { strFlatFile += objNode.SelectSingleNode("Afsenderbankvaluta").InnerText.PadRight(3); }

            strFlatFile = strFlatFile.PadRight(80);

            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Layout: MH10 at 0-3, Afsendercvrnr at 12-21 (one column narrower than in MH00),
        /// Valutakode at 25-27, Afsenderbankiban at 34-68, bank currency at 69-71 defaulting to
        /// "SEK" when empty, then blanks to 80.
        /// </summary>
        private static void CreateMH10(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "MH10".PadRight(4);
            strFlatFile = strFlatFile.PadRight(12);
            strFlatFile += objNode.SelectSingleNode("Afsendercvrnr").InnerText.PadRight(10);
            strFlatFile = strFlatFile.PadRight(25);
            strFlatFile += objNode.SelectSingleNode("Valutakode").InnerText.PadRight(3);
            strFlatFile = strFlatFile.PadRight(34);
            strFlatFile += objNode.SelectSingleNode("Afsenderbankiban").InnerText.PadRight(35);

            if (objNode.SelectSingleNode("Afsenderbankvaluta").InnerText == "")
            { strFlatFile += "SEK".PadRight(3); }
            else
            { strFlatFile += objNode.SelectSingleNode("Afsenderbankvaluta").InnerText.PadRight(3); }

            strFlatFile = strFlatFile.PadRight(80);

            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Layout: PI0000 at 0-5, Kreditornummer at 11-21, Betalingsdato at 24-31 and the amount at
        /// 32-44 as 13 zero-filled digits.
        /// </summary>
        private static void CreatePI0000(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "PI0000";
            strFlatFile = strFlatFile.PadRight(11);
            strFlatFile += objNode.SelectSingleNode("Kreditornummer").InnerText.PadRight(11);
            strFlatFile = strFlatFile.PadRight(24);
            strFlatFile += objNode.SelectSingleNode("Betalingsdato").InnerText.PadRight(8);
            // The amount is multiplied by 100 and converted to Int32, which rounds to nearest with
            // ties to even and throws OverflowException beyond the Int32 range. Belob 250.75
            // becomes 25075 and is written as 0000000025075.
            strFlatFile += (Convert.ToInt32(Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(13, '0');
            // For Kanal 1 the Debitoridentifikation text follows the amount unpadded, so the line
            // length depends on that value and is not forced to 80. Other Kanal values get blanks
            // to 80.
            if (objNode.SelectSingleNode("Kanal").InnerText == "1")
            {
                strFlatFile += objNode.SelectSingleNode("Debitoridentifikation").InnerText;
            }
            else
            {
                strFlatFile = strFlatFile.PadRight(80);
            }
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// PI0002 has no creditor field: blanks fill columns 6-23 before the same date and amount
        /// fields as PI0000, then blanks run to 80.
        /// </summary>
        private static void CreatePI0002(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "PI0002";
            strFlatFile = strFlatFile.PadRight(24);
            strFlatFile += objNode.SelectSingleNode("Betalingsdato").InnerText.PadRight(8);
            strFlatFile += (Convert.ToInt32(Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(13, '0');
            strFlatFile = strFlatFile.PadRight(80);
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// After the shared date and amount at 24-44 come blanks to 66, Kategorikode at 66-68,
        /// Kanal2 at 70, Valutakode at 71-73, Omkostningskode1 at 76 and Modvaerdivalutakode at
        /// 77-79. No final padding follows, so the line is 80 characters only when each field fits
        /// its width.
        /// </summary>
        private static void CreatePI0003(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "PI0003";
            strFlatFile = strFlatFile.PadRight(24);
            strFlatFile += objNode.SelectSingleNode("Betalingsdato").InnerText.PadRight(8);
            strFlatFile += (Convert.ToInt32(Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(13, '0');
            strFlatFile = strFlatFile.PadRight(66);
            strFlatFile += objNode.SelectSingleNode("Kategorikode").InnerText.PadRight(3);
            strFlatFile = strFlatFile.PadRight(70);
            strFlatFile += objNode.SelectSingleNode("Kanal2").InnerText.PadRight(1);
            strFlatFile += objNode.SelectSingleNode("Valutakode").InnerText.PadRight(3);
            strFlatFile = strFlatFile.PadRight(76);
            strFlatFile += objNode.SelectSingleNode("Omkostningskode1").InnerText.PadRight(1);
            strFlatFile += objNode.SelectSingleNode("Modvaerdivalutakode").InnerText.PadRight(3);
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Same layout as PI0000, except that Debitoridentifikation is appended when Kanal is 3
        /// rather than 1. For Kanal 4 the line is padded to 80.
        /// </summary>
        private static void CreatePI0005(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "PI0005";
            strFlatFile = strFlatFile.PadRight(11);
            strFlatFile += objNode.SelectSingleNode("Kreditornummer").InnerText.PadRight(11);
            strFlatFile = strFlatFile.PadRight(24);
            strFlatFile += objNode.SelectSingleNode("Betalingsdato").InnerText.PadRight(8);
            strFlatFile += (Convert.ToInt32(Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(13, '0');
            if (objNode.SelectSingleNode("Kanal").InnerText == "3")
            {
                strFlatFile += objNode.SelectSingleNode("Debitoridentifikation").InnerText;
            }
            else
            {
                strFlatFile = strFlatFile.PadRight(80);
            }
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Layout: PI0009 at 0-5, Modtagerbankregnr at 6-10, Modtagerbankkontonr at 11-21, blanks
        /// to 24, shared date and amount at 24-44, Modtagerreference at 45-52, then blanks to 80.
        /// </summary>
        private static void CreatePI0009(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "PI0009";
            strFlatFile += objNode.SelectSingleNode("Modtagerbankregnr").InnerText.PadRight(5);
            strFlatFile += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(11);
            strFlatFile = strFlatFile.PadRight(24);
            strFlatFile += objNode.SelectSingleNode("Betalingsdato").InnerText.PadRight(8);
            strFlatFile += (Convert.ToInt32(Decimal.Parse(QUAMEREN.CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(13, '0');
            strFlatFile += objNode.SelectSingleNode("Modtagerreference").InnerText.PadRight(8);
            strFlatFile = strFlatFile.PadRight(80);
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Layout: BA00 at 0-3, TekniskReference at 4-21, blanks to 31, Afsenderreference at 31-65,
        /// blanks to 80.
        /// </summary>
        private static void CreateBA00(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "BA00";
            strFlatFile += objNode.SelectSingleNode("TekniskReference").InnerText.PadRight(18);
            strFlatFile = strFlatFile.PadRight(31);
            strFlatFile += objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(35);
            strFlatFile = strFlatFile.PadRight(80);
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// BE00 is followed by blanks to 22. Kanal 1 writes "SWT" at 22-24, blanks to 45 and a
        /// 35-wide account at 45-79, preferring ModtagerbankIBAN and falling back to
        /// Modtagerbankkontonr when the IBAN is empty. That branch is not padded afterwards; it
        /// reaches 80 only because 45 plus 35 is 80. Any other Kanal writes "CHK" and blanks to 80.
        /// </summary>
        private static void CreateBE00(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "BE00";
            strFlatFile = strFlatFile.PadRight(22);
            if (objNode.SelectSingleNode("Kanal").InnerText == "1")
            {
                strFlatFile += "SWT";
                strFlatFile = strFlatFile.PadRight(45);
                if (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText != "")
                {
                    strFlatFile += objNode.SelectSingleNode("ModtagerbankIBAN").InnerText.PadRight(35);
                }
                else
                {
                    strFlatFile += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(35);
                }
            }
            else
            {
                strFlatFile += "CHK";
                strFlatFile = strFlatFile.PadRight(80);
            }
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Layout: BE01, blanks to 22, Modtagernavn at 22-56, blanks to 80. Only the domestic Kanal
        /// 5 case calls this; foreign payments call CreateForeignBE01 instead.
        /// </summary>
        private static void CreateBE01(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "BE01";
            strFlatFile = strFlatFile.PadRight(22);
            strFlatFile += objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(35);
            strFlatFile = strFlatFile.PadRight(80);
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Adds a three-character country code at 57-59 after the name. Kanal 2 takes
        /// Modtagerlandekode, and any other value (in ForeignPayments, Kanal 1) takes
        /// Modtagerbanklandekode.
        /// </summary>
        private static void CreateForeignBE01(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "BE01";
            strFlatFile = strFlatFile.PadRight(22);
            strFlatFile += objNode.SelectSingleNode("Modtagernavn").InnerText.PadRight(35);
            if (objNode.SelectSingleNode("Kanal").InnerText == "2")
            {
                strFlatFile += objNode.SelectSingleNode("Modtagerlandekode").InnerText.PadRight(3);
            }
            else
            {
                strFlatFile += objNode.SelectSingleNode("Modtagerbanklandekode").InnerText.PadRight(3);
            }

            strFlatFile = strFlatFile.PadRight(80);
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Layout: BE02, Modtagerpostnr at 4-12, Modtagerby at 13-37, blanks to 80.
        /// </summary>
        private static void CreateBE02(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "BE02";
            strFlatFile += objNode.SelectSingleNode("Modtagerpostnr").InnerText.PadRight(9);
            strFlatFile += objNode.SelectSingleNode("Modtagerby").InnerText.PadRight(25);
            strFlatFile = strFlatFile.PadRight(80);
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// The second field joins Modtagerpostnr and Modtagerby with one space and pads the result
        /// to 35 at 39-73. Postal code "1234" and town "Town" give "1234 Town" plus 26 blanks. In
        /// the domestic Kanal 5 case BE03 follows BE02, so both lines carry the same postal code
        /// and town.
        /// </summary>
        private static void CreateBE03(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "BE03";
            strFlatFile += objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(35);
            strFlatFile += (objNode.SelectSingleNode("Modtagerpostnr").InnerText + " " + objNode.SelectSingleNode("Modtagerby").InnerText).PadRight(35);
            strFlatFile = strFlatFile.PadRight(80);
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Writes one BM99 line per Advisering/Tekst child, in document order, each text padded to
        /// 70 after the code and then to 80. A node without such children writes no BM99 line at
        /// all.
        /// </summary>
        private static void CreateBM99(XmlNode objNode, ref StringBuilder sb)
        {
            XmlNodeList objNodeList;
            objNodeList = objNode.SelectNodes("Advisering/Tekst");

            if (objNodeList.Count > 0)
            {
                foreach (XmlNode xNode in objNodeList)
                {
                    String strFlatFile = "";
                    strFlatFile += "BM99";
                    strFlatFile += xNode.InnerText.PadRight(70);
                    strFlatFile = strFlatFile.PadRight(80);
                    sb.AppendLine(strFlatFile);
                }
            }
        }

        /// <summary>
        /// Layout: IB01, blanks to 7, Modtagerbankswift at 7-17, blanks to 27, Modtagerbanknavn at
        /// 27-61, blanks to 80.
        /// </summary>
        private static void CreateIB01(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "IB01";
            strFlatFile = strFlatFile.PadRight(7);
            strFlatFile += objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(11);
            strFlatFile = strFlatFile.PadRight(27);
            strFlatFile += objNode.SelectSingleNode("Modtagerbanknavn").InnerText.PadRight(35);

            // The bank code part is written only when Modtagerbankkode is non-empty: "//" plus the
            // code plus Modtagerbanknummer, padded to 15 at 62-76. Code "AB" and number "123" give
            // "//AB123". Modtagerbanknummer is read only in this case.
            if (objNode.SelectSingleNode("Modtagerbankkode").InnerText != "")
            {
                strFlatFile += ("//" + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText).PadRight(15);
            }

            strFlatFile = strFlatFile.PadRight(80);
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Address fields are written only when Modtagerbanknavn is non-empty: Modtagerbankadresse
        /// at 4-38, then postal code and town joined by a space at 39-73. Otherwise a bare IB03
        /// line of blanks is still written, so each foreign Kanal 1 payment gets an IB03 line.
        /// </summary>
        private static void CreateIB03(XmlNode objNode, ref StringBuilder sb)
        {
            String strFlatFile = "";
            if (objNode.SelectSingleNode("Modtagerbanknavn").InnerText == "")
            {
                strFlatFile += "IB03";
                strFlatFile = strFlatFile.PadRight(80);
            }
            else
            {
                strFlatFile += "IB03";
                strFlatFile += objNode.SelectSingleNode("Modtagerbankadresse").InnerText.PadRight(35);
                strFlatFile += (objNode.SelectSingleNode("Modtagerbankpostnr").InnerText + " " + objNode.SelectSingleNode("Modtagerbankby").InnerText).PadRight(35);
                strFlatFile = strFlatFile.PadRight(80);
            }
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Layout: MT00, blanks to 29, record count at 29-35 zero-filled to 7 digits, total at
        /// 36-50 in hundredths zero-filled to 15 digits, blanks to 80. Three records totalling
        /// 1234.50 give 0000003 and 000000000123450. The Int64 conversion accepts totals that would
        /// overflow the Int32 used for single amounts.
        /// </summary>
        private static void CreateMT00(String noOfRecords, Decimal totalAmount, ref StringBuilder sb)
        {
            String strFlatFile = "";
            strFlatFile += "MT00".PadRight(4);
            strFlatFile = strFlatFile.PadRight(29);
            // PadLeft only fills and never truncates, so a count above seven digits lengthens the
            // line.
            strFlatFile += noOfRecords.PadLeft(7, '0');
            strFlatFile += (Convert.ToInt64(totalAmount * 100)).ToString().PadLeft(15, '0');
            strFlatFile = strFlatFile.PadRight(80);
            sb.AppendLine(strFlatFile);
        }

        /// <summary>
        /// Returns a new document whose root holds one Payment element, with Method and Accountno
        /// children, for each distinct pair of Betalingsmetode and Afsenderbankkontonr among the
        /// input's Betaling elements, in first-seen order. Pairs (A,1), (A,1), (B,1) yield two
        /// Payment elements. The input document is only read.
        /// </summary>
        internal static XmlDocument FillTmpPmt(XmlDocument pmt)
        {
            XmlDocument tmpPmt = new XmlDocument();
            tmpPmt.LoadXml("<root></root>"); ;
            foreach (XmlNode ForXml in pmt.GetElementsByTagName("Betaling"))
            {
                string method = ForXml.SelectSingleNode("Betalingsmetode").InnerText;
                string account = ForXml.SelectSingleNode("Afsenderbankkontonr").InnerText;

                bool exists = false;
                // Each Betaling is compared with every Payment added so far by exact,
                // case-sensitive string equality. The work grows with the number of payments times
                // the number of distinct pairs.
                foreach (XmlNode existing in tmpPmt.DocumentElement.SelectNodes("Payment"))
                {
                    if (existing.SelectSingleNode("Method").InnerText == method && existing.SelectSingleNode("Accountno").InnerText == account)
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    // Elements are created with an empty namespace, so the SelectNodes("Payment")
                    // lookup above, which uses no namespace manager, finds them on later
                    // iterations.
                    XmlNode nPayment = tmpPmt.CreateNode(XmlNodeType.Element, "Payment", "");
                    XmlNode n = tmpPmt.CreateNode(XmlNodeType.Element, "Method", "");
                    n.InnerText = method;
                    nPayment.AppendChild(n);
                    n = tmpPmt.CreateNode(XmlNodeType.Element, "Accountno", "");
                    n.InnerText = account;
                    nPayment.AppendChild(n);
                    tmpPmt.DocumentElement.AppendChild(nPayment);
                }
            }
            return tmpPmt;
        }
    }
}
