/*
 * Converts between fixed-width bank lines and XML. ConvertStatus reads a status file line by line
 * and routes each line by its two-character record code into a BNKG object, then serializes that
 * object into the caller's XmlDocument. Detail records attach to the most recent header held in
 * the static field bnkg, so a header line must come before them. DomesticPayments,
 * DomesticEUROPayments and ForeignPayments work the other way: they turn payment XML nodes into an
 * opening line, a set of lines per node chosen by Kanal or bank central, and a totals line, all
 * appended to a StringBuilder. The domestic writers depend on CreatePaymentAssignment running
 * before each amount is summed, because it sets the static isCreditMemo flag and strips the hyphen
 * from Belob in the input XML.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using QUAMEREN;
using QUAMEREN.Common;
using QUAMEREN.Models;
using QUAMEREN.Models.Enum;

namespace SE_BNKGUtility
{
    /// <summary>
    /// All members are static, and the two static fields below are shared by every call in the
    /// process.
    /// </summary>
    internal class Utility
    {
        /// <summary>
        /// Set by CreatePaymentAssignment for the payment line it has just written. It is true only
        /// when a non-PG Belob carried a hyphen. The domestic writers read it right after that call
        /// to set the sign of the amount they add to the total.
        /// </summary>
        private static bool isCreditMemo;
        /// <summary>
        /// Holds the result of the current ConvertStatus call and is replaced at its start. Lines
        /// receives only header records, and each detail record goes into the Entries of the last
        /// header. That is why the readers can treat the last element of Lines as the current
        /// header.
        /// </summary>
        private static BNKG bnkg;
        /// <summary>
        /// Always returns true. Failures surface as exceptions instead, for example a detail line
        /// that arrives before any 11 line.
        /// </summary>
        internal static bool ConvertStatus(string statusFile, ref XmlDocument resultXml)
        {
            bnkg = new BNKG();
            // Splitting on both CR and LF with RemoveEmptyEntries accepts CRLF, LF or CR line
            // endings and drops blank lines.
            foreach (string line in statusFile.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The first two characters pick the record type. Codes 14 and 15 are handled
                // identically, as are 16 and 17, and any other code is skipped.
                switch (line.SafeSubstring(0, 2))
                {
                    case "11":
                        ReadOpeningRecord(line);
                        break;
                    case "14":
                        ReadPaymentRecord(line);
                        break;
                    case "15":
                        ReadPaymentRecord(line);
                        break;
                    case "16":
                        ReadCreditNoteRecord(line);
                        break;
                    case "17":
                        ReadCreditNoteRecord(line);
                        break;
                    case "49":
                        ReadRejectedRecord(line);
                        break;
                    default:
                        break;
                }
            }

            // Serialization runs once, after every line has been read, so the XML holds all
            // headers with their entries. LoadXml replaces whatever resultXml held before.
            resultXml.LoadXml(Serializer.Serialize(bnkg));
            return true;
        }

        /// <summary>
        /// Reads a header line by fixed offsets: account at 2–11, creation date at 12–17, status
        /// flag at 46 and currency at 59–61. The account, date and currency offsets match the
        /// positions CreateOpeningRecord writes.
        /// </summary>
        private static void ReadOpeningRecord(string line)
        {
            BankExportData headerRecord = new BankExportData(true);
            headerRecord.RecordType = RecordType.Status;
            headerRecord.RecordSubType = RecordSubType.Header;
            headerRecord.IBANBBAN = line.SafeSubstring(2, 10);
            // Unlike the other reads, Substring throws ArgumentOutOfRangeException when the line
            // is shorter than 18 characters, so a truncated header stops the whole conversion.
            headerRecord.CreatedDate = CommonTools.ParseDateTime(line.Substring(12, 6));
            headerRecord.StatusCode = line.SafeSubstring(46, 1);

            // Only 1 and 6 are translated, to ACCP and RJCT. Any other value is kept as read.
            switch (headerRecord.StatusCode)
            {
                case "1":
                    headerRecord.StatusCode = "ACCP";
                    break;
                case "6":
                    headerRecord.StatusCode = "RJCT";
                    break;
            }

            headerRecord.CurrencyCode = line.SafeSubstring(59, 3);

            // The header is added to Lines, not to another header's Entries, so each 11 line
            // starts a new group that the following detail lines join.
            bnkg.Lines.Add(headerRecord);
        }

        /// <summary>
        /// Builds one entry for a 14 or 15 line and attaches it to the latest header. Its offsets
        /// mirror what CreatePaymentAssignment writes: reference at 12–36, amount at 37–48 and
        /// sender reference at 60–79.
        /// </summary>
        private static void ReadPaymentRecord(string line)
        {
            // Taking the last header means each detail line belongs to the nearest preceding 11
            // line. If no header has been read yet, the exception aborts ConvertStatus.
            BankExportData header = bnkg.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
            if (header == null)
            {
                throw new Exception("BNKG header is not created");
            }

            BankExportData pmtRecord = new BankExportData(false);

            // Account, date, currency and status are copied from the header before the line's own
            // fields are set.
            TransferFromHeader(ref pmtRecord, header);
            pmtRecord.RecordType = RecordType.Status;
            pmtRecord.RecordSubType = RecordSubType.Line;

            // OwnReference and SenderReference come from the same 20 characters. OwnReference is
            // that text after CommonTools.GetNumbers, and SenderReference is the trimmed text
            // unchanged.
            pmtRecord.OwnReference = CommonTools.GetNumbers(line.SafeSubstring(60, 20).Trim());

            string amount = line.SafeSubstring(37, 12);

            // A hyphen anywhere in the 12-character field marks a negative amount. It is removed
            // before conversion and the sign is applied afterwards.
            if (CommonTools.DoesStringContainHyphen(amount))
            {
                amount = CommonTools.RemoveHyphenFromString(amount);
                pmtRecord.Amount = CommonTools.ConvertToInvariantCulture(amount) * -1;
            }
            else
            {
                pmtRecord.Amount = CommonTools.ConvertToInvariantCulture(amount);
            }

            // The file stores minor units, so dividing by 100 restores the decimal point. A field
            // that converts to 12550 gives 125.50, and the same digits with a hyphen give -125.50.
            pmtRecord.Amount = pmtRecord.Amount / 100;
            pmtRecord.ReferenceCodeOne = "OCR/INV";
            pmtRecord.ReferenceTextOne = line.SafeSubstring(12, 25).Trim();
            pmtRecord.SenderReference = line.SafeSubstring(60, 20).Trim();

            header.Entries.Add(pmtRecord);
        }

        /// <summary>
        /// Parses 16 and 17 lines the same way as ReadPaymentRecord, plus two more fields: a date
        /// at 49–54 into LastMonitoringDay and a one-character status at 55. The reference code is
        /// OCR/CRN instead of OCR/INV.
        /// </summary>
        private static void ReadCreditNoteRecord(string line)
        {
            BankExportData header = bnkg.Lines.Where(x => x.RecordSubType == RecordSubType.Header).LastOrDefault();
            if (header == null)
            {
                throw new Exception("BNKG header is not created");
            }

            BankExportData pmtRecord = new BankExportData(false);

            TransferFromHeader(ref pmtRecord, header);
            pmtRecord.RecordType = RecordType.Status;
            pmtRecord.RecordSubType = RecordSubType.Line;

            pmtRecord.OwnReference = CommonTools.GetNumbers(line.SafeSubstring(60, 20).Trim());

            string amount = line.SafeSubstring(37, 12);

            if (CommonTools.DoesStringContainHyphen(amount))
            {
                amount = CommonTools.RemoveHyphenFromString(amount);
                pmtRecord.Amount = CommonTools.ConvertToInvariantCulture(amount) * -1;
            }
            else
            {
                pmtRecord.Amount = CommonTools.ConvertToInvariantCulture(amount);
            }

            pmtRecord.Amount = pmtRecord.Amount / 100;
            pmtRecord.ReferenceCodeOne = "OCR/CRN";
            pmtRecord.ReferenceTextOne = line.SafeSubstring(12, 25).Trim();
            pmtRecord.LastMonitoringDay = CommonTools.ParseDateTime(line.SafeSubstring(49, 6));
            // This overwrites the status copied from the header, so a credit-note entry carries
            // its own flag as read, not ACCP or RJCT.
            pmtRecord.StatusCode = line.SafeSubstring(55, 1);
            pmtRecord.SenderReference = line.SafeSubstring(60, 20).Trim();

            header.Entries.Add(pmtRecord);
        }

        /// <summary>
        /// A 49 line annotates the entry read just before it: the 8 characters from offset 2 become
        /// the ErrorCode of the last entry of the last header. Because Lines holds only headers,
        /// its last element is the current header even without filtering by subtype.
        /// </summary>
        private static void ReadRejectedRecord(string line)
        {
            BankExportData headerRecord = bnkg.Lines.LastOrDefault();
            if (headerRecord == null)
            {
                throw new Exception("BNKG header is not created");
            }

            BankExportData bedPayment = headerRecord.Entries.LastOrDefault();
            // A 49 line that directly follows a header, before any entry exists, is ignored rather
            // than raised.
            if (bedPayment != null)
            {
                bedPayment.ErrorCode = line.SafeSubstring(2, 8);
            }
            
        }

        /// <summary>
        /// Copies the four header-level fields into a detail entry. It is called before the
        /// detail's own values are set, so a field of the same name in the detail, such as
        /// StatusCode in credit notes, can override it.
        /// </summary>
        private static void TransferFromHeader(ref BankExportData bed, BankExportData headerBED)
        {
            bed.IBANBBAN = headerBED.IBANBBAN;
            bed.CreatedDate = headerBED.CreatedDate;
            bed.CurrencyCode = headerBED.CurrencyCode;
            bed.StatusCode = headerBED.StatusCode;
        }

        /// <summary>
        /// Writes one domestic batch: an opening 11 line from the first node, the lines for each
        /// node chosen by Kanal, then a 29 totals line. noOfRecords is the node count, not the
        /// number of lines written. With an empty list no opening line is written, bankAccountNo
        /// stays empty, and the totals line is 29 followed by ten, eight and twelve zeros.
        /// </summary>
        internal static void DomesticPayments(ref StringBuilder sb, XmlNodeList domesticList)
        {
            bool isOpeningCreated = false;
            string bankAccountNo = "";
            string noOfRecords = domesticList.Count.ToString();
            decimal sumAmount = 0;


            // Each SelectSingleNode below expects its child element to exist. A missing element
            // gives null, and the InnerText access then throws NullReferenceException.
            foreach (XmlNode objNode in domesticList)
            {
                if (!isOpeningCreated)
                {
                    string openingRecord = "";

                    // The agreement number is used when it is non-empty, otherwise the sender
                    // account. The chosen value is reused in the totals line, so both ends of the
                    // batch carry the same account.
                    if (objNode.SelectSingleNode("Bankaftalenummer").InnerText != "")
                    {
                        bankAccountNo = objNode.SelectSingleNode("Bankaftalenummer").InnerText;
                    }
                    else
                    {
                        bankAccountNo = objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
                    }


                    openingRecord = CreateOpeningRecord(bankAccountNo, objNode.SelectSingleNode("Valutakode").InnerText);
                    isOpeningCreated = true;
                    
                    sb.AppendLine(openingRecord);
                }
                // Kanal decides which records surround the payment line. Kanal 1 writes payment
                // and information; 2 adds account, name and address before them; 3 writes account
                // and payment only; 4 writes name, address, payment and information. Other values
                // write nothing but still count in noOfRecords.
                switch (objNode.SelectSingleNode("Kanal").InnerText)
                {
                    case "1":
                        CreatePaymentAssignment(objNode, ref sb);
                        CreateInformationRecord(objNode, ref sb);
                        // isCreditMemo and Belob are read only after CreatePaymentAssignment has
                        // set the flag and removed the hyphen from Belob in the node. Summing
                        // earlier would see the previous payment's flag and the unstripped text.
                        if (isCreditMemo)
                        {
                            sumAmount += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * -1;
                        }
                        else
                        {
                            sumAmount += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText));
                        }
                        break;
                    case "2":
                        CreateAccountNoRecord(objNode, ref sb);
                        CreateNameRecord(objNode, ref sb);
                        CreateAddressRecord(objNode, ref sb);
                        CreatePaymentAssignment(objNode, ref sb);
                        CreateInformationRecord(objNode, ref sb);
                        if (isCreditMemo)
                        {
                            sumAmount += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * -1;
                        }
                        else
                        {
                            sumAmount += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText));
                        }
                        break;
                    case "3":
                        CreateAccountNoRecord(objNode, ref sb);
                        CreatePaymentAssignment(objNode, ref sb);
                        if (isCreditMemo)
                        {
                            sumAmount += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * -1;
                        }
                        else
                        {
                            sumAmount += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText));
                        }
                        break;
                    case "4":
                        CreateNameRecord(objNode, ref sb);
                        CreateAddressRecord(objNode, ref sb);
                        CreatePaymentAssignment(objNode, ref sb);
                        CreateInformationRecord(objNode, ref sb);
                        if (isCreditMemo)
                        {
                            sumAmount += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * -1;
                        }
                        else
                        {
                            sumAmount += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText));
                        }
                        break;
                }
            }

            CreateFinalAmountRecord(bankAccountNo, noOfRecords, sumAmount, ref sb);
        }

        /// <summary>
        /// Euro variant: only Kanal 1 and 2 are handled. A hyphenated amount is stripped by
        /// CreatePaymentAssignment before the sum is taken, so the sign is taken from isCreditMemo
        /// and it is subtracted, as in the domestic variant.
        /// </summary>
        internal static void DomesticEUROPayments(ref StringBuilder sb, XmlNodeList domesticList)
        {
            bool isOpeningCreated = false;
            string bankAccountNo = "";
            string noOfRecords = domesticList.Count.ToString();
            decimal sumAmount = 0;

            foreach (XmlNode objNode in domesticList)
            {
                if (!isOpeningCreated)
                {
                    string openingRecord = "";
                    if (objNode.SelectSingleNode("Bankaftalenummer").InnerText != "")
                    {
                        bankAccountNo = objNode.SelectSingleNode("Bankaftalenummer").InnerText;
                    }
                    else
                    {
                        bankAccountNo = objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
                    }

                    openingRecord = CreateOpeningRecord(bankAccountNo, objNode.SelectSingleNode("Valutakode").InnerText);
                    isOpeningCreated = true;

                    sb.AppendLine(openingRecord);
                }
                // Here Kanal 2 writes only the account and payment lines, unlike the domestic
                // variant, which also writes name, address and information lines. Values other
                // than 1 and 2 write nothing.
                switch (objNode.SelectSingleNode("Kanal").InnerText)
                {
                    case "1":
                        CreatePaymentAssignment(objNode, ref sb);
                        CreateInformationRecord(objNode, ref sb);
                        sumAmount += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * (isCreditMemo ? -1 : 1);
                        break;
                    case "2":
                        CreateAccountNoRecord(objNode, ref sb);
                        CreatePaymentAssignment(objNode, ref sb);
                        sumAmount += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * (isCreditMemo ? -1 : 1);
                        break;
                }
            }
            CreateFinalAmountRecord(bankAccountNo, noOfRecords, sumAmount, ref sb);
        }

        /// <summary>
        /// Writes a foreign batch: an opening 0 line, then five lines for every node whatever its
        /// Kanal (name 2, address 3, bank 4, payment 6 and category 7), then a 9 totals line. Two
        /// totals are kept, Belob and BelobLCY, each summed as given with no hyphen handling or
        /// credit flag.
        /// </summary>
        internal static void ForeignPayments(ref StringBuilder sb, XmlNodeList domesticList)
        {
            bool isOpeningCreated = false;
            string bankAccountNo = "";
            string noOfRecords = domesticList.Count.ToString();
            decimal sumAmount = 0;
            decimal sumAmountLCY = 0;

            foreach (XmlNode objNode in domesticList)
            {
                if (!isOpeningCreated)
                {
                    string openingRecord = "";

                    if (objNode.SelectSingleNode("Bankaftalenummer").InnerText != "")
                    {
                        bankAccountNo = objNode.SelectSingleNode("Bankaftalenummer").InnerText;
                    }
                    else
                    {
                        bankAccountNo = objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
                    }

                    // Unlike the domestic opening line, the foreign one takes no currency.
                    openingRecord=CreateOpeningRecordForeign(bankAccountNo);
                    
                    isOpeningCreated = true;
                    sb.AppendLine(openingRecord);
                }
                CreateNameRecordForeign(objNode, ref sb);
                CreateAddressRecordForeign(objNode, ref sb);
                CreateBankRecordForeign(objNode, ref sb);
                CreatePaymentForeign(objNode, ref sb);
                CreateSWECentralBankRecord(objNode, ref sb);
                sumAmount += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText));
                sumAmountLCY += decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("BelobLCY").InnerText));
            }

            CreateFinalAmountForeign(bankAccountNo, noOfRecords, sumAmount, sumAmountLCY, ref sb);
        }

        /// <summary>
        /// Layout: 11, the account zero-padded to 10, today's local date as yyMMdd, a fixed
        /// 22-character text, blanks up to column 59, the currency, then blanks to 80. For account
        /// 1234567 the line starts 110001234567. PadLeft never truncates, so an account longer than
        /// 10 digits shifts every later column.
        /// </summary>
        private static string CreateOpeningRecord(string bankAccountNo, string CurrencyCode)
        {
            string retValue = "";
            retValue += "11";
            retValue += bankAccountNo.PadLeft(10, '0');
            retValue += DateTime.Today.ToString("yyMMdd");
            retValue += "LEVERANTÖRSBETALNINGAR";
            retValue = retValue.PadRight(59) + CurrencyCode;

            return retValue.PadRight(80);
        }

        /// <summary>
        /// Writes the payment line. As side effects it resets and possibly sets isCreditMemo, and
        /// it rewrites Belob in the caller's XML. Columns are code 0–1, payee 2–11, reference
        /// 12–36, amount 37–48, date 49–54, blanks to 59 and sender reference 60–79, matching the
        /// offsets ReadPaymentRecord parses.
        /// </summary>
        private static void CreatePaymentAssignment(XmlNode objNode, ref StringBuilder sb)
        {
            // The flag is reset first so that a PG or PGOCR payment, which skips the hyphen check,
            // never inherits the previous payment's credit flag.
            isCreditMemo = false;
            string retValue = "";
            // PG and PGOCR use code 54 and the Kreditornummer without hyphens. Their Belob is left
            // as given.
            if (objNode.SelectSingleNode("Kanal2").InnerText == "PG" | objNode.SelectSingleNode("Kanal2").InnerText == "PGOCR")
            {
                retValue += "54";
                retValue += CommonTools.RemoveHyphenFromString(objNode.SelectSingleNode("Kreditornummer").InnerText).PadLeft(10, '0');
            }
            else
            {

                // For other Kanal2 values, a hyphen in Belob selects code 16 instead of 14. The
                // hyphen is removed from the node itself, so both the amount written below and the
                // caller's sum see the unsigned value.
                if (CommonTools.DoesStringContainHyphen(objNode.SelectSingleNode("Belob").InnerText))
                {
                    retValue += "16";
                    objNode.SelectSingleNode("Belob").InnerText = CommonTools.RemoveHyphenFromString(objNode.SelectSingleNode("Belob").InnerText);
                    isCreditMemo = true;
                }
                else
                {
                    retValue += "14";
                }

                // Kanal 1 uses the Kreditornummer padded to 10. Other Kanal values use
                // Udbetalingsnummer padded to 9 plus a blank, so both fill columns 2–11.
                if (objNode.SelectSingleNode("Kanal").InnerText != "1")
                {
                    retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(9, '0') + " ";
                }
                else
                {
                    retValue += CommonTools.RemoveHyphenFromString(objNode.SelectSingleNode("Kreditornummer").InnerText).PadLeft(10, '0');
                }
            }            

            // OCR and PGOCR put Debitoridentifikation in the 25-character reference field. Other
            // values use Modtagerreference.
            if (objNode.SelectSingleNode("Kanal2").InnerText == "OCR" | objNode.SelectSingleNode("Kanal2").InnerText == "PGOCR")
            {
                retValue += objNode.SelectSingleNode("Debitoridentifikation").InnerText.PadRight(25);
            }
            else
            {
                retValue += objNode.SelectSingleNode("Modtagerreference").InnerText.PadRight(25);
            }

            // Belob is scaled to minor units and zero-padded to 12: if GetAmountFixedLength yields
            // 125.50, this writes 000000012550. Convert.ToInt32 rounds half to even and throws
            // OverflowException above 2147483647 minor units.
            retValue += (Convert.ToInt32(decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(12, '0');

            retValue += FormatDate(objNode.SelectSingleNode("Betalingsdato").InnerText);

            // Padding to 60 leaves blanks at 55–59 before the sender reference. If an earlier
            // field exceeds its width, PadRight adds nothing and the sender reference starts late.
            retValue = retValue.PadRight(60);
            retValue += objNode.SelectSingleNode("Afsenderreference").InnerText.PadRight(20);

            sb.AppendLine(retValue);
        }

        /// <summary>
        /// Writes one line per Tekst child of Advisering, and none if there are none. Each line
        /// carries 65 when Kanal2 is exactly PG (PGOCR gets 25), then the same payee number as the
        /// payment line, then the text. A missing Advisering element makes SelectSingleNode return
        /// null and the call throws.
        /// </summary>
        private static void CreateInformationRecord(XmlNode objNode, ref StringBuilder sb)
        {
            XmlNodeList infoList = objNode.SelectSingleNode("Advisering").SelectNodes("Tekst");

            if (infoList.Count > 0)
            {
                
                foreach (XmlNode meddelelse in infoList)
                {
                    string retValue = "";
                    if (objNode.SelectSingleNode("Kanal2").InnerText == "PG")
                    {
                        retValue += "65";
                    }
                    else
                    {
                        retValue += "25";
                    }
                    if (objNode.SelectSingleNode("Kanal").InnerText != "1")
                    {
                        retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(9, '0') + " ";
                    }
                    else
                    {
                        retValue += CommonTools.RemoveHyphenFromString(objNode.SelectSingleNode("Kreditornummer").InnerText).PadLeft(10, '0');
                    }
                    // Neither PadRight truncates, so text longer than 68 characters makes the line
                    // longer than 80.
                    retValue += meddelelse.InnerText.PadRight(50);
                    retValue = retValue.PadRight(80);

                    sb.AppendLine(retValue);
                }
            }
        }

        /// <summary>
        /// Writes code 27, four zeros, Udbetalingsnummer padded to 5 plus a blank, then the address
        /// in 35, the postcode in 6 and the upper-cased city in 20. That ends at column 73 before
        /// blank padding to 80. ToUpper follows the current culture.
        /// </summary>
        private static void CreateAddressRecord(XmlNode objNode, ref StringBuilder sb)
        {
            string retValue = "";

            retValue += "27";
            retValue += "0000";
            retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(5, '0') + " ";
            retValue += objNode.SelectSingleNode("Modtageradresse").InnerText.PadRight(35);
            retValue += objNode.SelectSingleNode("Modtagerpostnr").InnerText.PadRight(6);
            retValue += objNode.SelectSingleNode("Modtagerby").InnerText.ToUpper().PadRight(20);

            retValue = retValue.PadRight(80);
            sb.AppendLine(retValue);
        }

        /// <summary>
        /// Uses the same prefix as the address line with code 26, followed by the upper-cased
        /// Modtagernavn in 35 columns.
        /// </summary>
        private static void CreateNameRecord(XmlNode objNode, ref StringBuilder sb)
        {
            string retValue = "";

            retValue += "26";
            retValue += "0000";
            retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(5, '0') + " ";
            retValue += objNode.SelectSingleNode("Modtagernavn").InnerText.ToUpper().PadRight(35);

            retValue = retValue.PadRight(80);
            sb.AppendLine(retValue);
        }

        /// <summary>
        /// Writes code 40 and the shared prefix, then Modtagerbankregnr unpadded and
        /// Modtagerbankkontonr padded on the right with zeros to 12, so account 12345 becomes
        /// 123450000000. Because the reg number has no fixed width, its length decides where the
        /// account starts.
        /// </summary>
        private static void CreateAccountNoRecord(XmlNode objNode, ref StringBuilder sb)
        {
            string retValue = "";

            retValue += "40";
            retValue += "0000";
            retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(5, '0') + " ";
            retValue += objNode.SelectSingleNode("Modtagerbankregnr").InnerText;
            retValue += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(12, '0');

            retValue = retValue.PadRight(80);
            sb.AppendLine(retValue);
        }

        /// <summary>
        /// Totals line: 29, the account padded to 10, the record count padded to 8, then the
        /// absolute total in minor units padded to 12, with a trailing minus when negative. A total
        /// of -125.50 writes 000000012550-, and 300.25 writes 000000030025. Convert.ToInt64 rounds
        /// half to even.
        /// </summary>
        private static void CreateFinalAmountRecord(string bankAccountNo, string noOfRecords, decimal totalAmount, ref StringBuilder sb)
        {
            string retValue = "";
            retValue += "29";
            retValue += bankAccountNo.PadLeft(10, '0');
            retValue += noOfRecords.PadLeft(8, '0');

            if (totalAmount < 0)
            {
                retValue += (Convert.ToInt64(totalAmount * 100) * -1).ToString().PadLeft(12, '0') + "-";
            }
            else
            {
                retValue += (Convert.ToInt64(totalAmount * 100)).ToString().PadLeft(12, '0');
            }
            retValue = retValue.PadRight(80);
            sb.AppendLine(retValue);
        }

        /// <summary>
        /// Foreign opening line: 0, the account zero-padded to 8, today's date as yyMMdd, blanks to
        /// column 77, then 2 and a blank. The line is exactly 80 characters when the account fits
        /// in 8 digits.
        /// </summary>
        private static string CreateOpeningRecordForeign(string bankAccountNo)
        {
            string tmpValue = "";
            tmpValue += "0";
            tmpValue += bankAccountNo.PadLeft(8, '0');
            tmpValue += DateTime.Today.ToString("yyMMdd");
            tmpValue = tmpValue.PadRight(78) + "2" + " ";
            return tmpValue;
        }

        private static void CreateNameRecordForeign(XmlNode objNode, ref StringBuilder sb)
        {
            string retValue = "";
            retValue += "2";
            if (objNode.SelectSingleNode("Afsenderbankcentral").InnerText != "SE_BNKGSEB" && objNode.SelectSingleNode("Afsenderbankcentral").InnerText != "SE_BNKG")
            {
                retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(6, '0') + " ";
            }
            else
            {
                retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(7, '0');
            }
            retValue += objNode.SelectSingleNode("Modtagernavn").InnerText.ToUpper();
            retValue = retValue.PadRight(80);

            sb.AppendLine(retValue);
        }

        private static void CreateAddressRecordForeign(XmlNode objNode, ref StringBuilder sb)
        {
            string retValue = "";

            retValue += "3";

            if (objNode.SelectSingleNode("Afsenderbankcentral").InnerText != "SE_BNKGSEB" && objNode.SelectSingleNode("Afsenderbankcentral").InnerText != "SE_BNKG")
            {
                retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(6, '0') + " ";
            }
            else
            {
                retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(7, '0');
            }
            retValue += objNode.SelectSingleNode("Modtageradresse").InnerText.ToUpper().PadRight(30);
            // PadRight(1) only turns an empty postcode into one blank. Otherwise postcode 12345
            // and city text AB give 12345AB with no separator.
            retValue += objNode.SelectSingleNode("Modtagerpostnr").InnerText.PadRight(1) + objNode.SelectSingleNode("Modtagerby").InnerText.ToUpper();
            // Padding to 73 places the flag at column 73 only while the text so far is at most 73
            // characters; longer text pushes it right.
            retValue = retValue.PadRight(73);
            // SE_BNKGSEB writes 1 when Afsenderbankvaluta is non-empty and 0 when it is empty.
            // Every other central writes a blank.
            if (objNode.SelectSingleNode("Afsenderbankcentral").InnerText == "SE_BNKGSEB")
            {
                if (objNode.SelectSingleNode("Afsenderbankvaluta").InnerText != "")
                {
                    retValue += "1";
                }
                else
                {
                    retValue += "0";
                }
            }
            else
            {
                retValue += " ";
            }
            retValue += objNode.SelectSingleNode("Modtagerlandekode").InnerText.PadRight(3);
            retValue += objNode.SelectSingleNode("Omkostningskode1").InnerText;
            // DALRAVIK and BNKG take Kanal and Kanal2 verbatim. Other centrals map Kanal 0/1/2 to
            // B/T/C. Any other value writes nothing, which shifts the rest of the line.
            if (objNode.SelectSingleNode("Afsenderbankcentral").InnerText == "SE_BNKGSEB" | objNode.SelectSingleNode("Afsenderbankcentral").InnerText == "SE_BNKG")
            {
                retValue += objNode.SelectSingleNode("Kanal").InnerText;
                retValue += objNode.SelectSingleNode("Kanal2").InnerText;
            }
            else
            {
                switch (objNode.SelectSingleNode("Kanal").InnerText)
                {
                    case "0":
                        retValue += "B".PadRight(2);
                        break;
                    case "1":
                        retValue += "T".PadRight(2);
                        break;
                    case "2":
                        retValue += "C".PadRight(2);
                        break;
                    default:
                        break;
                }
            }
            retValue = retValue.PadRight(80);
            sb.AppendLine(retValue);
        }

        private static void CreateBankRecordForeign(XmlNode objNode, ref StringBuilder sb)
        {
            string tmpSB;
            string centralBankCode = objNode.SelectSingleNode("Afsenderbankcentral").InnerText;

            switch (centralBankCode)
            {
                case "SE_BNKGSEB":
                    tmpSB = "";
                    tmpSB += "4";
                    tmpSB += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(7, '0');
                    tmpSB += objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(12);
                    tmpSB += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(30);
                    tmpSB += objNode.SelectSingleNode("Modtagerbankkode").InnerText.PadRight(30);
                    tmpSB = tmpSB.PadRight(80);
                    sb.AppendLine(tmpSB);
                    break;
                case "SE_BNKG":
                    tmpSB = "";
                    tmpSB += "4";
                    tmpSB += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(7, '0');
                    tmpSB += objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(12);
                    tmpSB += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(30);
                    tmpSB += objNode.SelectSingleNode("Modtagerbankkode").InnerText.PadRight(30);
                    tmpSB = tmpSB.PadRight(80);
                    sb.AppendLine(tmpSB);
                    break;
                case "SE_BNKGHB":
                    tmpSB = "";
                    tmpSB += "4";
                    tmpSB += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(6, '0') + " ";
                    tmpSB += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(35);
                    tmpSB += (objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText).PadRight(24);
                    tmpSB += objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(11);
                    tmpSB += "BP";
                    sb.AppendLine(tmpSB);
                    break;
                default:
                    tmpSB = "";
                    tmpSB += "4";
                    tmpSB += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(6, '0') + " ";
                    tmpSB += objNode.SelectSingleNode("Modtagerbankswift").InnerText.PadRight(12);
                    tmpSB += objNode.SelectSingleNode("Modtagerbankkontonr").InnerText.PadRight(30);
                    tmpSB += ("//" + objNode.SelectSingleNode("Modtagerbankkode").InnerText + objNode.SelectSingleNode("Modtagerbanknummer").InnerText).PadRight(30);
                    tmpSB = tmpSB.PadRight(80);
                    sb.AppendLine(tmpSB);
                    break;
            }
        }

        private static void CreatePaymentForeign(XmlNode objNode, ref StringBuilder sb)
        {
            string retValue = "";
            retValue += "6";

            if (objNode.SelectSingleNode("Afsenderbankcentral").InnerText != "SE_BNKGSEB" && objNode.SelectSingleNode("Afsenderbankcentral").InnerText != "SE_BNKG")
            {
                retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(6, '0') + " ";
            }
            else
            {
                retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(7, '0');
            }
            retValue += objNode.SelectSingleNode("Modtagerreference").InnerText.PadRight(25);
            // Both amounts pass through Convert.ToInt32 after multiplying by 100, so a value above
            // 21474836.47 throws OverflowException.
            retValue += (Convert.ToInt32(decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("BelobLCY").InnerText)) * 100)).ToString().PadLeft(11, '0');
            retValue += "".PadRight(10);
            retValue += objNode.SelectSingleNode("Valutakode").InnerText;
            retValue += FormatDate(objNode.SelectSingleNode("Betalingsdato").InnerText);
            retValue += "".PadRight(2);
            retValue += (Convert.ToInt32(decimal.Parse(CommonTools.GetAmountFixedLength(objNode.SelectSingleNode("Belob").InnerText)) * 100)).ToString().PadLeft(13, '0');

            if (objNode.SelectSingleNode("Afsenderbankcentral").InnerText == "SE_BNKGSEB")
            {
                if (objNode.SelectSingleNode("Afsenderbankvaluta").InnerText != "")
                {
                    retValue += "0".PadLeft(2, ' ');
                }
                else
                {
                    retValue += "9".PadLeft(2, ' ');
                }
            }
            else
            {
                if (objNode.SelectSingleNode("Afsenderbankvaluta").InnerText == "")
                {
                    retValue += "I".PadLeft(2, ' ');
                }
                else
                {
                    retValue += "V".PadLeft(2, ' ');
                }
            }

            sb.AppendLine(retValue);
        }

        private static void CreateSWECentralBankRecord(XmlNode objNode, ref StringBuilder sb)
        {
            string retValue = "";
            retValue += "7";
            if (objNode.SelectSingleNode("Afsenderbankcentral").InnerText != "SE_BNKGSEB" && objNode.SelectSingleNode("Afsenderbankcentral").InnerText != "SE_BNKG")
            {
                retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(6, '0') + " ";
            }
            else
            {
                retValue += objNode.SelectSingleNode("Udbetalingsnummer").InnerText.PadLeft(7, '0');
            }
            retValue += objNode.SelectSingleNode("Kategorikode").InnerText.PadRight(3);
            retValue = retValue.PadRight(80);
            sb.AppendLine(retValue);
        }

        private static void CreateFinalAmountForeign(string bankAccountNo, string noOfRecords, decimal totalAmount, decimal totalAmountLCY, ref StringBuilder sb)
        {
            string tmpSB = "";
            tmpSB += "9";
            tmpSB += bankAccountNo.PadLeft(7, '0');
            tmpSB += Convert.ToInt64(totalAmountLCY * 100).ToString().PadLeft(12, '0');
            tmpSB = tmpSB.PadRight(63);
            tmpSB += Convert.ToInt64(totalAmount * 100).ToString().PadLeft(15, '0');
            tmpSB = tmpSB.PadRight(80);
            sb.AppendLine(tmpSB);
        }

        /// <summary>
        /// Keeps characters 2–7 of the input, so an eight-character yyyyMMdd value becomes yyMMdd.
        /// Nothing is validated, and input shorter than 8 characters throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string FormatDate(string strDate)
        {
            return strDate.Substring(2, 2) + strDate.Substring(4, 2) + strDate.Substring(6, 2);
        }

        /// <summary>
        /// Fills a temporary node to handle grouping
        /// </summary>
        /// <param name="pmt">Payment Xml</param>
        internal static XmlDocument FillTmpPmt(XmlDocument pmt)
        {
            XmlDocument tmp = new XmlDocument();
            tmp.LoadXml("<root></root>");
            string xpath;
            XmlNode newChild;

            XmlNode newNode;

            // GetElementsByTagName finds Betaling elements at any depth. Each distinct pair of
            // Betalingsmetode and Afsenderbankkontonr gets one Payment node, in first-seen order,
            // so pairs (A,1), (A,1) and (B,1) give two nodes.
            foreach (XmlNode objNode in pmt.GetElementsByTagName("Betaling"))
            {
                string method = objNode.SelectSingleNode("Betalingsmetode").InnerText;
                string acceptorNo = objNode.SelectSingleNode("Afsenderbankkontonr").InnerText;
                // Values go through XPathLiteral so that a quote inside a method or account does
                // not break the predicate. The lookup compares the text exactly.
                xpath = "Payment[Method=" + XPathLiteral(method) + " and Accountno=" + XPathLiteral(acceptorNo) + "]";
                if (tmp.DocumentElement.SelectSingleNode(xpath) == null)
                {
                    newChild = tmp.CreateNode(System.Xml.XmlNodeType.Element, "Payment", "");
                    newNode = tmp.CreateNode(System.Xml.XmlNodeType.Element, "Method", "");
                    newNode.InnerText = method;
                    newChild.AppendChild(newNode);

                    newNode = tmp.CreateNode(System.Xml.XmlNodeType.Element, "Accountno", "");
                    newNode.InnerText = acceptorNo;
                    newChild.AppendChild(newNode);

                    tmp.DocumentElement.AppendChild(newChild);
                }
            }
            return tmp;
        }

        /// <summary>
        /// Builds an XPath string literal; XPath strings have no escape syntax. Text without an
        /// apostrophe is wrapped in apostrophes, text with an apostrophe but no double quote is
        /// wrapped in double quotes, and text with both is split into a concat call. For a'b"c the
        /// result is concat('a',"'",'b"c'). Null becomes an empty literal.
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (value == null)
            {
                return "''";
            }
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
    }
}
