/*
 * Builds the text of one payment request from a flattened payment node: colon-tagged lines joined
 * by CR LF, with no separator after the last one. The channel in Kanal decides which bank,
 * beneficiary and remittance lines appear and how they are formed, while Betalingsmetode and
 * Kursaftalenummer switch single lines on or off. Every child element read must exist, since each
 * SelectSingleNode result is dereferenced directly. The result goes back through strBetaling and
 * replaces whatever the caller passed.
 */
using System;
using System.Xml;

namespace HB01
{
    class Utility
    {

        /// <summary>
        /// count becomes the suffix of the ':20' reference. objNode is only read, never reassigned,
        /// even though it is passed by reference.
        /// </summary>
        internal static void CreateRequestForTranfer(ref String strBetaling, ref XmlNode objNode, Int32 count)
        {
            bool DSB1Ref;
            String Enter = Char.ConvertFromUtf32(13) + Char.ConvertFromUtf32(10);

            // The reference is the current local time as ddMMyyHHmmss, then '_' and count, so
            // count 2 yields a reference ending in '_2'.
            strBetaling = ":20:" + System.DateTime.Now.ToString("ddMMyyHHmmss") + "_" + count.ToString();
            // DSE01, DSE03-06 and DSE16 get ':21R:SWEDO', any other channel starting with 'D' gets
            // ':21R:NOLI', and all other channels get no ':21R:' line. An empty Kanal reaches the
            // default case, where Substring(0, 1) throws.
            switch (objNode.SelectSingleNode("Kanal").InnerText)   // parent channel
            {
                case "DSE01":
                case "DSE03":
                case "DSE04":
                case "DSE05":
                case "DSE06":
                case "DSE16":
                    strBetaling = strBetaling + Enter + ":21R:SWEDO";
                    break;
                default:
                    if (objNode.SelectSingleNode("Kanal").InnerText.Substring(0, 1) == "D")
                    {
                        strBetaling = strBetaling + Enter + ":21R:NOLI";
                    }
                    break;
            }



            // 50H: Ordering customer
            strBetaling = strBetaling + Enter + ":50H:/" + objNode.SelectSingleNode("Afsenderbankregnr").InnerText + objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
            // The agreement number goes on its own line, as the second line of the ':50H:' block.
            strBetaling = strBetaling + Enter + objNode.SelectSingleNode("Bankaftalenummer").InnerText;

            // 52: Ordering institution
            if (objNode.SelectSingleNode("Kanal").InnerText == "DSE16")
            {
                // Only DSE16 takes this ':52C:' form, built from the receiving bank's code and
                // number. Every other channel gets ':52A:' with the sender's SWIFT code.
                strBetaling = strBetaling + Enter + ":52C://" + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText;
            }
            else
            {
                strBetaling = strBetaling + Enter + ":52A:" + objNode.SelectSingleNode("Afsenderbankswift").InnerText;
            }

            // 30: Value date
            strBetaling = strBetaling + Enter + ":30:" + objNode.SelectSingleNode("Betalingsdato").InnerText.Substring(objNode.SelectSingleNode("Betalingsdato").InnerText.Length - 6, 6);
            // 21: Reference
            strBetaling = strBetaling + Enter + ":21:" + objNode.SelectSingleNode("Afsenderreference").InnerText;
            // A non-empty Kursaftalenummer adds ':21F:' here and, for channels starting with 'F',
            // a ':36:' rate line further down.
            if (objNode.SelectSingleNode("Kursaftalenummer").InnerText != "")
            {
                // Amount for Ordering institution
                // Use dealer's reference
                strBetaling = strBetaling + Enter + ":21F:" + objNode.SelectSingleNode("Kursaftalenummer").InnerText;
            }
            // ':23E:' repeats the payment method and is left out for an empty method, one of the
            // codes ConvertPayment accepts.
            if (objNode.SelectSingleNode("Betalingsmetode").InnerText != "")
            {
                strBetaling = strBetaling + Enter + ":23E:" + objNode.SelectSingleNode("Betalingsmetode").InnerText;
            }

            // Amount
            strBetaling = strBetaling + Enter + ":32B:" + objNode.SelectSingleNode("Valutakode").InnerText + objNode.SelectSingleNode("Belob").InnerText;

            // Cheques (CHQB) get no account-with-institution line at all.
            Boolean betNotCheque = objNode.SelectSingleNode("Betalingsmetode").InnerText != "CHQB";
            if (betNotCheque) // not cheque
            {
                // 57A: Account with institution
                switch (objNode.SelectSingleNode("Kanal").InnerText)      // parent channel
                {
                    case "DDK01":
                    case "DDK02":
                    case "DDK03":
                    case "DDK04":
                    case "DDK05":
                    case "DDK06":
                    case "DDK07":
                        // Danmark
                        break;
                    case "DSE03":
                    case "DSE04":
                        // Sonderjyllands Sparkasse
                        strBetaling = strBetaling + Enter + ":57C://SE9900";
                        break;
                    case "DSE05":
                    case "DSE06":
                        // Aalborg Handelsbank
                        strBetaling = strBetaling + Enter + ":57C://SE9500";
                        break;
                    default:
                        if ((objNode.SelectSingleNode("Modtagerbankkode").InnerText != "") && (objNode.SelectSingleNode("Modtagerbankswift").InnerText != ""))
                        {
                            strBetaling = strBetaling + Enter + ":57A://" + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText;
                            strBetaling = strBetaling + Enter + objNode.SelectSingleNode("Modtagerbankswift").InnerText;
                        }
                        else if (objNode.SelectSingleNode("Modtagerbankswift").InnerText != "")
                        {
                            strBetaling = strBetaling + Enter + ":57A:" + objNode.SelectSingleNode("Modtagerbankswift").InnerText;
                        }
                        else if (objNode.SelectSingleNode("Modtagerbankkode").InnerText != "")
                        {
                            strBetaling = strBetaling + Enter + ":57C://" + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText;
                        }
                        break;
                }
            }
            // end not cheque

            // 59: Beneficiary
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "FSE03":
                case "DNO02":
                case "DGB03":
                case "FGB03":
                case "FLU03":
                case "DHK02":
                case "DSG02":
                    // This group puts the name after ':59:', then up to two address lines and a
                    // postcode/town/country line, each written only when non-empty.
                    if (objNode.SelectSingleNode("Modtagernavn").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + ":59:" + objNode.SelectSingleNode("Modtagernavn").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtageradresse").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + objNode.SelectSingleNode("Modtageradresse").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtageradresse2").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + objNode.SelectSingleNode("Modtageradresse2").InnerText;
                    }
                    // The two separating spaces make the value exactly two spaces when all three
                    // parts are empty, and the check skips that case. Otherwise the value is cut
                    // to 35 characters before trimming. '1000 Town DK' stays whole, while a
                    // 40-character value keeps its first 35 with trailing spaces removed.
                    String CountryNBA = objNode.SelectSingleNode("Modtagerpostnr").InnerText + " " + objNode.SelectSingleNode("Modtagerby").InnerText + " " + objNode.SelectSingleNode("Modtagerland").InnerText;

                    if ((CountryNBA != "  "))
                    {
                        CountryNBA = CountryNBA.Substring(0, CountryNBA.Length <= 35 ? CountryNBA.Length : 35).Trim();
                        strBetaling = strBetaling + Enter + CountryNBA;
                    }
                    break;
                case "DDK02":
                case "DDK03":
                case "DDK04":
                    // Valutaregnskabsseddel
                    if (objNode.SelectSingleNode("Kreditornummer").InnerText != "")
                    {
                        // DDK02-04 prefix the creditor number with '/GIRO' and DDK05-07 with
                        // '/FI'. In both, the name follows on its own line.
                        strBetaling = strBetaling + Enter + ":59:/GIRO" + objNode.SelectSingleNode("Kreditornummer").InnerText;
                    };
                    if (objNode.SelectSingleNode("Modtagernavn").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + objNode.SelectSingleNode("Modtagernavn").InnerText;
                    }
                    break;
                case "DDK05":
                case "DDK06":
                case "DDK07":
                    // Valutaregnskabsseddel
                    if (objNode.SelectSingleNode("Kreditornummer").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + ":59:/FI" + objNode.SelectSingleNode("Kreditornummer").InnerText;
                    };
                    if (objNode.SelectSingleNode("Modtagernavn").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + objNode.SelectSingleNode("Modtagernavn").InnerText;
                    }
                    break;
                case "DSE03":
                case "DSE04":
                case "DSE05":
                case "DSE06":
                case "DSE14":
                case "DSE15":
                case "DSE16":
                    // Lbr. Ads.giro, Valutaseddel/remsesedel
                    strBetaling = strBetaling + Enter + ":59:/" + objNode.SelectSingleNode("Kreditornummer").InnerText;
                    // The ':59:/' line above is written even when Kreditornummer is empty. Name
                    // and address follow only when set. Postcode plus town is skipped only when
                    // both are empty, that is when the joined value is a single space.
                    if (objNode.SelectSingleNode("Modtagernavn").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + objNode.SelectSingleNode("Modtagernavn").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtageradresse").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + objNode.SelectSingleNode("Modtageradresse").InnerText;
                    }
                    String NR_By = objNode.SelectSingleNode("Modtagerpostnr").InnerText + " " + objNode.SelectSingleNode("Modtagerby").InnerText;
                    if (NR_By != " ")
                    {
                        NR_By = NR_By.Substring(0, NR_By.Length <= 35 ? NR_By.Length : 35).Trim();
                        strBetaling = strBetaling + Enter + NR_By;
                    }
                    break;
                default:
                    // IBAN comes first. Registration and account numbers are joined only when
                    // there is no IBAN and at least one of them is set. Name, address and
                    // postcode/town follow under the same rules as the group above, without
                    // country.
                    if (objNode.SelectSingleNode("ModtagerbankIBAN").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + ":59:/" + objNode.SelectSingleNode("ModtagerbankIBAN").InnerText;
                    }
                    else if (objNode.SelectSingleNode("Modtagerbankregnr").InnerText != "" || objNode.SelectSingleNode("Modtagerbankkontonr").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + ":59:/" + objNode.SelectSingleNode("Modtagerbankregnr").InnerText + objNode.SelectSingleNode("Modtagerbankkontonr").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtagernavn").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + objNode.SelectSingleNode("Modtagernavn").InnerText;
                    }
                    if (objNode.SelectSingleNode("Modtageradresse").InnerText != "")
                    {
                        strBetaling = strBetaling + Enter + objNode.SelectSingleNode("Modtageradresse").InnerText;
                    }
                    String CountryNBA1 = objNode.SelectSingleNode("Modtagerpostnr").InnerText + " " + objNode.SelectSingleNode("Modtagerby").InnerText;
                    if (CountryNBA1 != " ")
                    {
                        CountryNBA1 = CountryNBA1.Substring(0, CountryNBA1.Length <= 35 ? CountryNBA1.Length : 35).Trim();
                        strBetaling = strBetaling + Enter + CountryNBA1;
                    }
                    break;
            }

            // DSB1Ref records that a ':70:' line is already open, so the advice block below
            // continues it instead of starting another.
            DSB1Ref = false; // for DNL03 and DNL05 only

            // DNL03 and DNL05 open ':70:' with Kanal2 and the debtor identification joined.
            // Neither channel is listed in the switch below, so their advice lines are added
            // through its default case.
            if (objNode.SelectSingleNode("Kanal").InnerText == "DNL03" || objNode.SelectSingleNode("Kanal").InnerText == "DNL05")
            {
                // 70: Remittance information
                strBetaling = strBetaling + Enter + ":70:" + objNode.SelectSingleNode("Kanal2").InnerText + objNode.SelectSingleNode("Debitoridentifikation").InnerText;
                DSB1Ref = true;
            }
            // advice
            Int32 txtNo = 0;  // advice index
            // The listed channels write one ':70:' line from a single field and skip the advice
            // text. All other channels use the Tekst lines under Advisering, which must exist.
            switch (objNode.SelectSingleNode("Kanal").InnerText)
            {
                case "DSE03":
                case "DSE05":
                case "DNO03":
                case "DFI02":
                case "DSE15":
                case "DSE16":
                    strBetaling = strBetaling + Enter + ":70:" + objNode.SelectSingleNode("Debitoridentifikation").InnerText; //Account receivable number
                    break;
                case "DGB01":
                    strBetaling = strBetaling + Enter + ":70:" + objNode.SelectSingleNode("Modtagerreference").InnerText; // Account receivable number
                    break;
                case "DDK03":
                case "DDK04":
                case "DDK05":
                case "DDK07":
                case "DNL02":
                case "DNL04":
                    strBetaling = strBetaling + Enter + ":70:" + objNode.SelectSingleNode("Kanal2").InnerText + objNode.SelectSingleNode("Debitoridentifikation").InnerText; //Account receivable number, FI/Giro reference no
                    break;
                default:
                    // Take Tekst lines 'A', '' and 'B'. Without DSB1Ref the result is ':70:A', CR
                    // LF, 'B'. With DSB1Ref, 'A' and 'B' each go on their own line after the
                    // earlier ':70:' line. Empty lines are skipped but still advance txtNo, so if
                    // the first line is empty, the next one starts a new line after a bare ':70:'.
                    XmlNodeList advis = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");
                    if (advis.Count > 0)
                    {
                        if (!DSB1Ref) // if didn't already input account receivable number
                        {
                            strBetaling = strBetaling + Enter + ":70:";   // input advice & payment details
                        }
                        do
                        {
                            XmlNode line = advis.Item(txtNo);
                            if (line.InnerText != "")
                            {
                                if (!DSB1Ref && (txtNo == 0))
                                {
                                    strBetaling = strBetaling + line.InnerText;
                                }
                                else
                                {
                                    strBetaling = strBetaling + Enter + line.InnerText;
                                }
                            }
                            txtNo = txtNo + 1;
                        }
                        while (txtNo < advis.Count);
                    }
                    break;
            }


            // codes
            if (objNode.SelectSingleNode("Kanal").InnerText.Substring(0, 1) == "F")   // if F channel
            {
                // Only channels whose Kanal starts with 'F' get these code lines. With a category
                // code, ':77B:' carries '/'+category+'/'+country code, and '//'+Suppanmeldelse1 is
                // added on the same line when set. Without a category code it carries '//'+country
                // code.
                if (objNode.SelectSingleNode("Kategorikode").InnerText != "")
                {
                    strBetaling = strBetaling + Enter + ":77B:/" + objNode.SelectSingleNode("Kategorikode").InnerText + "/" + objNode.SelectSingleNode("Modtagerlandekode").InnerText; // Betalinger til/fra udlandet (retningskode)
                    if (objNode.SelectSingleNode("Suppanmeldelse1").InnerText != "")
                    {
                        strBetaling = strBetaling + "//" + objNode.SelectSingleNode("Suppanmeldelse1").InnerText; // Supplerende anmeldelse
                    }
                }
                else
                {
                    strBetaling = strBetaling + Enter + ":77B://" + objNode.SelectSingleNode("Modtagerlandekode").InnerText;
                }

                // Expences
                if (objNode.SelectSingleNode("Omkostningskode1").InnerText != "")
                {
                    // ':71A:' carries the first cost code and appears only when that code is set.
                    strBetaling = strBetaling + Enter + ":71A:" + objNode.SelectSingleNode("Omkostningskode1").InnerText;
                }

                // currency 4T
                if (objNode.SelectSingleNode("Kursaftalenummer").InnerText != "")
                {
                    // ':36:' writes Kurs whenever Kursaftalenummer is set, alongside the ':21F:'
                    // line written earlier.
                    strBetaling = strBetaling + Enter + ":36:" + objNode.SelectSingleNode("Kurs").InnerText;
                }

            } // if F channel
        }


    }
}
