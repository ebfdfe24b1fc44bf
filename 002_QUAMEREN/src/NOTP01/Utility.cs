/*
 * Builds the fixed-width BETFOR text records of a payment file, each starting with an application
 * header that is 40 characters long when the procedure id has four. Record builders read named
 * child elements of a payment XmlNode and step two shared ControlSeqCounter objects by reference
 * before each record. Every field is padded through FixedStr (text, left-aligned with spaces) or
 * FixedNumericStr (zero-filled on the left). Start and end records frame a batch, and Payments
 * collects international invoice lines together with record, payment and amount counters. The two
 * position lines form a 320-column ruler, the width of the start, end and mass payment records
 * with a four-character procedure id.
 */
using System;

namespace NOTP01
{
    /// <summary>
    /// Accumulates record lines in one StringBuilder. It counts every record, but counts payments
    /// and sums amounts only for records flagged as payments.
    /// </summary>
    class Payments
    {
        private System.Text.StringBuilder PaymentsSB = new System.Text.StringBuilder();
        private int NoOfPayments;
        private int NoOfRecords;
        /// <summary>
        /// Starts at 0 like the two counters and changes only through AppendLine.
        /// </summary>
        private double TotalAmount;

        public int GetNoOfPayments()
        {
            return NoOfPayments;
        }

        public int GetNoOfRecords()
        {
            return NoOfRecords;
        }

        public double GetTotalAmount()
        {
            return TotalAmount;
        }

        /// <summary>
        /// Every call adds one line and raises NoOfRecords; Amount and the payment count change
        /// only when Payment is true. For example, calls with (x, 100, true), (y, 0, false) and (z,
        /// 50, true) give 2 payments, 3 records and a total of 150.
        /// </summary>
        public void AppendLine(string NewRecord, double Amount, bool Payment)
        {
            PaymentsSB.AppendLine(NewRecord);
            if (Payment)
            {
                NoOfPayments = NoOfPayments + 1;
                TotalAmount = TotalAmount + Amount;
            }
            NoOfRecords = NoOfRecords + 1;
        }

        /// <summary>
        /// Returns the builder itself, so lines appended later show up in it, and text added
        /// through it bypasses the counters.
        /// </summary>
        public System.Text.StringBuilder GetStringBuilder()
        {
            return PaymentsSB;
        }
    }
    class Utility
    {
        /// <summary>
        /// The header is "AH200", the procedure id, month and day as MMdd, the sequence as 6
        /// zero-filled digits, 19 blanks and "04". For example, id "TBII", 5 March and sequence 12
        /// give "AH200TBII0305000012", then 19 spaces and "04", 40 characters in all.
        /// </summary>
        internal static string ApplicationHeader(string ProcedureID, DateTime TransactionDate, int SeqNo)
        {
            return "AH200" + ProcedureID + TransactionDate.ToString("MMdd") + FixedNumericStr(SeqNo, 6) + FixedStr("", 8) + FixedStr("", 11) + "04";
        }

        /// <summary>
        /// Tens row of the ruler: 32 blocks of nine spaces and a digit, 320 characters. Column 10
        /// shows 1, column 20 shows 2, column 100 shows 0, and the cycle restarts with 1 at column
        /// 110.
        /// </summary>
        internal static string CreatePositionsLine1()
        {
            string PositionsLine1 = "";
            int b = 1;
            for (int i = 0; i < 32; i++)
            {
                PositionsLine1 = PositionsLine1 + "".PadRight(9) + b.ToString();
                b += 1;
                if (b == 10)
                {
                    b = 0;
                }
            }
            return PositionsLine1;
        }

        /// <summary>
        /// Units row of the ruler: 320 digits cycling 1 to 9 then 0, so each column shows its own
        /// last digit. Read under the tens row, column 137 shows 7 here while the tens row has 3 at
        /// column 130.
        /// </summary>
        internal static string CreatePositionsLine2()
        {
            string PositionsLine2 = "";
            int b = 1;
            for (int i = 0; i < 320; i++)
            {
                PositionsLine2 = PositionsLine2 + b.ToString();
                b += 1;
                if (b == 10)
                {
                    b = 0;
                }
            }
            return PositionsLine2;
        }

        /// <summary>
        /// BETFOR00 opens a batch with the enterprise number zero-filled to 11 and the bank id
        /// left-aligned to 11. Then come the control sequence as 4 digits, the date again as MMdd
        /// and the text VERSJON002, with blanks filling the record to 280 characters after the
        /// header.
        /// </summary>
        internal static string CreateStartBatchRecord(string ProcedureID, DateTime TransactionDate, int AHSeqNo, string EnterpriseNo, int ControlSeq, string BankIdentification)
        {
            return ApplicationHeader(ProcedureID, TransactionDate, AHSeqNo) + "BETFOR00" + FixedNumericStr(EnterpriseNo, 11) + FixedLeftAllignedStr(BankIdentification, 11) + FixedNumericStr(ControlSeq, 4) + FixedStr("", 6) + TransactionDate.ToString("MMdd") + FixedStr("", 10) + "VERSJON002" + FixedStr("", 10) + FixedStr("", 11) + FixedStr("", 1) + FixedStr("", 6) + FixedStr("", 20) + FixedStr("", 1) + FixedStr("", 143) + FixedStr("", 15) + FixedStr("", 9);
        }

        /// <summary>
        /// Domestic batches end with the payment count and batch total filled in.
        /// </summary>
        internal static string CreateDomesticEndBatchRecord(string ProcedureID, DateTime TransactionDate, int AHSeq, string EnterpriseNo, int ControlSeq, int NoOfPayments, int NoOfRecords, double TotalAmountBatch)
        {
            return CreateEndBatchRecord(ProcedureID, TransactionDate, AHSeq, EnterpriseNo, ControlSeq, NoOfPayments, NoOfRecords, TotalAmountBatch, true);
        }

        /// <summary>
        /// International batches end with those two fields blank, so only the record count is
        /// written.
        /// </summary>
        internal static string CreateInternationalEndBatchRecord(string ProcedureID, DateTime TransactionDate, int AHSeq, string EnterpriseNo, int ControlSeq, int NoOfRecords)
        {
            return CreateEndBatchRecord(ProcedureID, TransactionDate, AHSeq, EnterpriseNo, ControlSeq, 0, NoOfRecords, 0, false);
        }

        /// <summary>
        /// BETFOR99 closes a batch. The bank id slot is 11 zeros, the count takes 4 digits, the
        /// total 15 and the record count 5. A number too long for its width turns to zeros through
        /// FixedNumericStr, so 12345 payments are written as 0000.
        /// </summary>
        internal static string CreateEndBatchRecord(string ProcedureID, DateTime TransactionDate, int AHSeqNo, string EnterpriseNo, int ControlSeq, int NoOfPayments, int NoOfRecords, double TotalAmountBatch, bool Domestic)
        {
            string dNoOfPayments;
            string cTotalAmountBatch;
            if (Domestic)
            {
                dNoOfPayments = FixedNumericStr(NoOfPayments, 4);
                cTotalAmountBatch = FixedNumericStr(TotalAmountBatch, 15);
            }
            else
            {
                dNoOfPayments = FixedStr("", 4);
                cTotalAmountBatch = FixedStr("", 15);
            }
            return ApplicationHeader(ProcedureID, TransactionDate, AHSeqNo) + "BETFOR99" + FixedNumericStr(EnterpriseNo, 11) + FixedNumericStr("", 11) + FixedNumericStr(ControlSeq, 4) + FixedStr("", 6) + TransactionDate.ToString("MMdd") + dNoOfPayments + cTotalAmountBatch +
                FixedNumericStr(NoOfRecords, 5) + FixedStr("", 163) + FixedStr("", 4) + FixedStr("", 1) + FixedStr("", 1) + FixedStr("", 1) + FixedStr("", 18) + FixedStr("Dalrodex 1.00.80", 16) + FixedStr("", 8);
        }

        /// <summary>
        /// BETFOR21 under procedure id TBII. Both counters step before the header, so the record
        /// carries the stepped values. The payment date drops its first two characters (eight
        /// become six), spaces leave the postcode before it is zero-filled to 4, and the amount
        /// comes from the caller rather than the node. The indexer and SelectSingleNode return null
        /// for a missing child, so any absent element throws NullReferenceException.
        /// </summary>
        internal static string CreateDomesticTransferRecord(System.Xml.XmlNode PaymentNode, DateTime TransactionDate, ref ControlSeqCounter TodaySeq, ref ControlSeqCounter ControlSeq, double TotalAmount)
        {
            TodaySeq.Add();
            ControlSeq.Add();
            return ApplicationHeader("TBII", TransactionDate, TodaySeq.Sequence) + "BETFOR21" + 
                FixedNumericStr(PaymentNode.SelectSingleNode("Bankaftalenummer").InnerText, 11) +
                FixedNumericStr(PaymentNode.SelectSingleNode("Afsenderbankkontonr").InnerText, 11) +
                FixedNumericStr(ControlSeq.Sequence, 4) +
                FixedStr("", 6) + //Status
                PaymentNode.SelectSingleNode("Betalingsdato").InnerText.Substring(2) +
                FixedStr(PaymentNode.SelectSingleNode("Afsenderreference").InnerText, 30) +
                FixedStr("", 1) +
                FixedNumericStr(PaymentNode.SelectSingleNode("Modtagerbankkontonr").InnerText, 11) +
                FixedStr(PaymentNode["Modtagernavn"].InnerText, 30) +
                FixedStr(PaymentNode["Modtageradresse"].InnerText, 30) +
                FixedStr(PaymentNode["Modtageradresse2"].InnerText, 30) +
                FixedNumericStr(PaymentNode["Modtagerpostnr"].InnerText.Replace(" ", ""), 4) +
                FixedStr(PaymentNode["Modtagerby"].InnerText, 26) +
                FixedNumericStr("", 15) + //Modtagerbankkode
                FixedNumericStr(PaymentNode["Kanal"].InnerText, 3) +
                FixedStr(PaymentNode["Kanal2"].InnerText, 1) +
                FixedStr("", 1) + //OBS i Betalingsdato
                FixedNumericStr(TotalAmount, 15) +
                FixedStr("", 5) + //Supplerende udböring indbetaling
                FixedNumericStr("", 6) + //Valørdato
                FixedNumericStr("", 6) + //Forfaldsdato
                FixedStr("", 1) + //Audit
                FixedStr("", 9) + FixedNumericStr("", 10);
        }

        /// <summary>
        /// BETFOR22 writes Belob with every "." (code point 46) removed, and FixedNumericStr then
        /// drops commas. For example, "1.250,00" becomes "1250,00", then "125000", then
        /// "000000000125000".
        /// </summary>
        internal static string CreateDomesticMassPaymentRecord(System.Xml.XmlNode PaymentNode, DateTime TransactionDate, ref ControlSeqCounter TodaySeq, ref ControlSeqCounter ControlSeq)
        {
            TodaySeq.Add();
            ControlSeq.Add();
            return ApplicationHeader("TBII", TransactionDate, TodaySeq.Sequence) + "BETFOR22" + 
                FixedNumericStr(PaymentNode.SelectSingleNode("Bankaftalenummer").InnerText, 11) +
                FixedNumericStr(PaymentNode.SelectSingleNode("Afsenderbankkontonr").InnerText, 11) +
                FixedNumericStr(ControlSeq.Sequence, 4) +
                FixedStr("", 6) + //Status
                FixedNumericStr(PaymentNode.SelectSingleNode("Modtagerbankkontonr").InnerText, 11) +
                FixedStr(PaymentNode.SelectSingleNode("Modtagernavn").InnerText, 30) +
                FixedNumericStr(PaymentNode.SelectSingleNode("Belob").InnerText.Replace(char.ConvertFromUtf32(46), ""), 15) +
                FixedStr("", 1) + //Faktura/Kredit-Markering
                FixedStr(PaymentNode.SelectSingleNode("Afsenderreference").InnerText, 35) +
                FixedStr("", 110) + //Abservering
                FixedStr("", 10) + //Debitoridentifikation
                FixedNumericStr("", 4) + //Linienummer
                FixedStr("", 1) + //Audit
                FixedStr("", 23);
        }

        /// <summary>
        /// BETFOR23 has two layouts, chosen by whether SANode is null.
        /// </summary>
        internal static string CreateDomesticInvoiceRecord(System.Xml.XmlNode PaymentNode, System.Xml.XmlNode SANode, DateTime TransactionDate, ref ControlSeqCounter TodaySeq, ref ControlSeqCounter ControlSeq, int SerialNo)
        {
            TodaySeq.Add();
            ControlSeq.Add();
            string LineTotal = "";
            int I = 0;
            double dLineTotal;
            string SignLineTotal;

            // Without an SANode, the first three Tekst lines of Advisering fill three 40-character
            // advice fields. Further lines are dropped and missing ones are blank, so one Tekst
            // line gives 40 characters of text and 80 spaces.
            if (SANode == null)
            {
                foreach (System.Xml.XmlNode TempNode in PaymentNode["Advisering"].SelectNodes("Tekst"))
                {
                    if (I < 3)
                    {
                        LineTotal = LineTotal + FixedStr(TempNode.InnerText, 40);
                        I = I + 1;
                    }
                }
                while (I < 3)
                {
                    LineTotal = LineTotal + FixedStr("", 40);
                    I = I + 1;
                }

                // Commas and dots are stripped before parsing, so "1.250,00" parses as 125000. The
                // sign in this layout is always D.
                dLineTotal = double.Parse(PaymentNode.SelectSingleNode("Belob").InnerText.Replace(char.ConvertFromUtf32(44), "").Replace(char.ConvertFromUtf32(46), ""));
                SignLineTotal = "D";

                return ApplicationHeader("TBII", TransactionDate, TodaySeq.Sequence) + "BETFOR23" + 
                    FixedStr(PaymentNode.SelectSingleNode("Bankaftalenummer").InnerText, 11) +
                    FixedStr(PaymentNode.SelectSingleNode("Afsenderbankkontonr").InnerText, 11) +
                    FixedNumericStr(ControlSeq.Sequence, 4) +
                    FixedStr("", 6) + //Status
                    LineTotal +
                    FixedStr(PaymentNode.SelectSingleNode("Debitoridentifikation").InnerText, 27) +
                    FixedStr(PaymentNode.SelectSingleNode("Afsenderreference").InnerText, 30) +
                    FixedNumericStr(dLineTotal, 15) +
                    FixedStr(SignLineTotal, 1) +
                    FixedStr("", 20) + //Fakturanummer
                    FixedNumericStr(SerialNo, 3) + //Linjenummer
                    FixedStr("", 1) + //Audit
                    FixedStr("", 15) + FixedStr("", 8);
            }
            else
            {
                // With an SANode, the advice and debtor fields stay blank, and the invoice number,
                // date and amount come from SANode. A negative SAFakturaBelob sets sign K,
                // otherwise D.
                SignLineTotal = "D";
                if (double.Parse(SANode.SelectSingleNode("SAFakturaBelob").InnerText) < 0)
                {
                    SignLineTotal = "K";
                }
                // The written amount loses commas, dots and the minus sign before parsing, so
                // "-150.00" is written as 000000000015000 with sign K.
                return ApplicationHeader("TBII", TransactionDate, TodaySeq.Sequence) + "BETFOR23" +
                FixedStr(PaymentNode.SelectSingleNode("Bankaftalenummer").InnerText, 11) +
                FixedStr(PaymentNode.SelectSingleNode("Afsenderbankkontonr").InnerText, 11) +
                FixedNumericStr(ControlSeq.Sequence, 4) +
                FixedStr("", 6) + //Status
                FixedStr("", 40) + FixedStr("", 40) + FixedStr("", 40) + //Abservering
                FixedStr("", 27) + //Debitoridentifikation
                FixedStr(PaymentNode.SelectSingleNode("Afsenderreference").InnerText, 30) +
                FixedNumericStr(double.Parse(SANode.SelectSingleNode("SAFakturaBelob").InnerText.Replace(char.ConvertFromUtf32(44), "").Replace(char.ConvertFromUtf32(46), "").Replace("-", "")), 15) +
                FixedStr(SignLineTotal, 1) +
                FixedStr(SANode.SelectSingleNode("SAFakturaNr").InnerText, 20) +
                FixedNumericStr(SerialNo, 3) + //Linjenummer
                FixedStr("", 1) + //Audit
                FixedStr("", 15) +
                FixedStr(SANode.SelectSingleNode("SAFakturaDato").InnerText, 8);
            }
        }

        /// <summary>
        /// BETFOR01 under procedure id TBIU. The currency code and two cost codes take 3 characters
        /// each, with cost code 2 written before cost code 1. Most other fields are blank or
        /// zero-filled, and Belob loses its dots and is zero-filled to 16.
        /// </summary>
        internal static string CreateInternationalTransferRecord(System.Xml.XmlNode PaymentNode, DateTime TransactionDate, ref ControlSeqCounter TodaySeq, ref ControlSeqCounter ControlSeq)
        {
            TodaySeq.Add();
            ControlSeq.Add();
            return ApplicationHeader("TBIU", TransactionDate, TodaySeq.Sequence) + "BETFOR01" + 
                FixedStr(PaymentNode.SelectSingleNode("Bankaftalenummer").InnerText, 11) +
                FixedStr(PaymentNode.SelectSingleNode("Afsenderbankkontonr").InnerText, 11) +
                FixedNumericStr(ControlSeq.Sequence, 4) +
                FixedStr("", 6) + //Status
                PaymentNode.SelectSingleNode("Betalingsdato").InnerText.Substring(2) +
                FixedStr(PaymentNode.SelectSingleNode("Afsenderreference").InnerText, 30) + 
                FixedStr("", 3) + //BetFor
                FixedStr(PaymentNode.SelectSingleNode("Valutakode").InnerText, 3) +
                FixedStr(PaymentNode.SelectSingleNode("Omkostningskode2").InnerText, 3) +
                FixedStr(PaymentNode.SelectSingleNode("Omkostningskode1").InnerText, 3) +
                FixedStr("", 30) + //Supplerende udböring ind - Skrives ikke
                FixedStr("", 1) +
                FixedNumericStr("", 8) +
                FixedStr("", 6) +
                FixedNumericStr("", 8) +
                FixedStr("", 1) + //Sumposteringsmærke
                FixedNumericStr("", 6) +
                FixedStr("", 2) +
                FixedNumericStr("", 12) + FixedStr("", 12) +
                FixedNumericStr("", 16) +
                FixedNumericStr("", 16) +
                FixedStr("", 5) +
                FixedNumericStr("", 6) + FixedStr("", 6) + FixedStr("", 1) + FixedStr("", 1) + FixedNumericStr("", 6) + FixedNumericStr("", 9) + FixedNumericStr("", 12) +
                FixedStr("", 1) +
                FixedNumericStr(PaymentNode.SelectSingleNode("Belob").InnerText.Replace(char.ConvertFromUtf32(46), ""), 16) +
                FixedStr("", 1) + //Eksportforsikring
                FixedStr("", 10);
        }

        /// <summary>
        /// BETFOR02 joins postcode and town with a space into one 35-character field. The SWIFT
        /// code, name, addresses, country and bank code come from the Modtagerbank elements.
        /// </summary>
        internal static string CreateInternationalBankDetails(System.Xml.XmlNode PaymentNode, DateTime TransactionDate, ref ControlSeqCounter TodaySeq, ref ControlSeqCounter ControlSeq)
        {
            TodaySeq.Add();
            ControlSeq.Add();
            return ApplicationHeader("TBIU", TransactionDate, TodaySeq.Sequence) + "BETFOR02" + 
                FixedNumericStr(PaymentNode.SelectSingleNode("Bankaftalenummer").InnerText, 11) +
                FixedNumericStr(PaymentNode.SelectSingleNode("Afsenderbankkontonr").InnerText, 11) +
                FixedNumericStr(ControlSeq.Sequence, 4) +
                FixedStr("", 6) + //Status
                FixedStr(PaymentNode["Modtagerbankswift"].InnerText, 11) +
                FixedStr(PaymentNode["Modtagerbanknavn"].InnerText, 35) +
                FixedStr(PaymentNode["Modtagerbankadresse"].InnerText, 35) +
                FixedStr(PaymentNode["Modtagerbankadresse2"].InnerText, 35) +
                FixedStr(PaymentNode["Modtagerbankpostnr"].InnerText + " " + PaymentNode["Modtagerbankby"].InnerText, 35) +
                FixedStr("", 11) + //Modtagermedelsbanks internationale CHIPS ID
                FixedStr(PaymentNode["Modtagerbankland"].InnerText, 2) +
                FixedStr(PaymentNode["Modtagerbankkode"].InnerText, 15) +
                FixedStr("", 35) + //Reel modtagermedelsbanks SWIFT
                FixedStr("", 26); //Audit
        }

        internal static string CreateInternationalPayeeRecord(System.Xml.XmlNode PaymentNode, DateTime TransactionDate, ref ControlSeqCounter TodaySeq, ref ControlSeqCounter ControlSeq)
        {
            TodaySeq.Add();
            ControlSeq.Add();
            // Spaces are removed from the postcode, and when it is then empty the town stands
            // alone with no leading space. For example, "" with "Oslo" gives "Oslo", while "01 50"
            // with "Oslo" gives "0150 Oslo".
            string ptown = PaymentNode["Modtagerpostnr"].InnerText.Replace(" ", "");
            if (ptown.Length == 0)
            {
                ptown = ptown + PaymentNode["Modtagerby"].InnerText;
            }
            else
            {
                ptown = ptown + " " + PaymentNode["Modtagerby"].InnerText;
            }
            return ApplicationHeader("TBIU", TransactionDate, TodaySeq.Sequence) + "BETFOR03" +
                FixedNumericStr(PaymentNode.SelectSingleNode("Bankaftalenummer").InnerText, 11) + //CustomerAgreeNo
                FixedNumericStr(PaymentNode.SelectSingleNode("Afsenderbankkontonr").InnerText, 11) + //CompanyAccount
                FixedNumericStr(ControlSeq.Sequence, 4) + //ControlSeq
                FixedStr("", 6) + //Status
                FixedStr(PaymentNode["Modtagerbankkontonr"].InnerText, 35) + //PayeeAccount
                FixedStr(PaymentNode["Modtagernavn"].InnerText, 35) + //PayeeName
                FixedStr(PaymentNode["Modtageradresse"].InnerText, 35) + //PayeeAddress1
                FixedStr(PaymentNode["Modtageradresse2"].InnerText, 35) + //PayeeAddress2
                FixedStr(ptown, 35) + //PayeeTown
                FixedStr(PaymentNode["Modtagerlandekode"].InnerText, 2) + //PayeeCountry
                FixedStr("", 1) + //TransType
                FixedStr("", 2) + //PayeeStatus
                FixedStr("", 18) + //PayeeTaxNo
                FixedStr(PaymentNode["Modtagerattention"].InnerText, 20) + //EDYsigning
                FixedStr("", 22);
        }

        /// <summary>
        /// Appends BETFOR04 records straight into ForeignPayments instead of returning a string:
        /// one per Tekst line, or a single record when there is none. SerialNo is a value
        /// parameter, so its increments stay inside this call.
        /// </summary>
        internal static void CreateInternationalInvoiceRecord(ref Payments ForeignPayments, System.Xml.XmlNode PaymentNode, DateTime TransactionDate, ref ControlSeqCounter TodaySeq, ref ControlSeqCounter ControlSeq, int SerialNo)
        {
            System.Xml.XmlNodeList AdvsText;
            string LineAdvis = "";
            string CorrAmount = "";
            int I = 1;
            AdvsText = PaymentNode["Advisering"].SelectNodes("Tekst");
            if (AdvsText.Count > 0)
            {
                foreach (System.Xml.XmlNode TempNode in AdvsText)
                {
                    // Only the first advice line carries the full Belob, and later lines carry 15
                    // zeros. For example, three lines with "500.00" give 000000000050000, then
                    // zeros twice.
                    if (I == 1)
                    {
                        //It's the first line, so we put the Total here
                        CorrAmount = FixedNumericStr(PaymentNode.SelectSingleNode("Belob").InnerText.Replace(char.ConvertFromUtf32(46), ""), 15);
                    }
                    else
                    {
                        CorrAmount = FixedNumericStr("0", 15);
                    }

                    // Each advice line is its own record, so both counters step once per line.
                    TodaySeq.Add();
                    ControlSeq.Add();

                    LineAdvis = TempNode.InnerText;
                    // Passing false here raises NoOfRecords but not NoOfPayments or TotalAmount.
                    ForeignPayments.AppendLine(ApplicationHeader("TBIU", TransactionDate, TodaySeq.Sequence) + "BETFOR04" + FixedNumericStr(PaymentNode.SelectSingleNode("Bankaftalenummer").InnerText, 11) +
                    FixedNumericStr(PaymentNode.SelectSingleNode("Afsenderbankkontonr").InnerText, 11) +
                    FixedNumericStr(ControlSeq.Sequence, 4) + //Controlseq
                    FixedStr("", 6) + //Status
                    FixedStr(LineAdvis, 35) + //Advisoryline1
                    FixedStr(PaymentNode.SelectSingleNode("Afsenderreference").InnerText, 35) + //Advisoryline2
                    FixedNumericStr(CorrAmount, 15) + //Corramount
                    FixedStr("D", 1) + //Sumpostmedlemsmærke
                    FixedStr(PaymentNode.SelectSingleNode("Kategorikode").InnerText, 6) + //Visualisering
                    FixedStr(PaymentNode.SelectSingleNode("Suppanmeldelse1").InnerText, 60) + //Felt1
                    FixedStr("", 1) + //Skema10
                    FixedStr("", 1) + //REtframelding
                    FixedNumericStr("", 6) + //Fakturadato
                    FixedStr("", 1) + //VAT
                    FixedNumericStr("", 6) + //Valørdato
                    FixedStr("", 45) + //Audit
                    FixedStr("", 1) + //Linietype
                    FixedNumericStr(SerialNo, 3) + //LineNo
                    FixedStr("", 24), 0, false);
                    SerialNo++;
                    I++;
                }
            }
            else
            {
                // With no advice text, one record is written with a blank first advisory line and
                // the full amount.
                TodaySeq.Add();
                ControlSeq.Add();

                // This record is appended with Payment true and amount 0, so it counts as a
                // payment without adding to TotalAmount.
                ForeignPayments.AppendLine(ApplicationHeader("TBIU", TransactionDate, TodaySeq.Sequence) + "BETFOR04" + FixedNumericStr(PaymentNode.SelectSingleNode("Bankaftalenummer").InnerText, 11) +
                FixedNumericStr(PaymentNode.SelectSingleNode("Afsenderbankkontonr").InnerText, 11) +
                    FixedNumericStr(ControlSeq.Sequence, 4) + //Controlseq
                    FixedStr("", 6) + //Status
                    FixedStr(LineAdvis, 35) + //Advisoryline1
                    FixedStr(PaymentNode.SelectSingleNode("Afsenderreference").InnerText, 35) + //Advisoryline2
                    FixedNumericStr(PaymentNode.SelectSingleNode("Belob").InnerText.Replace(char.ConvertFromUtf32(46), ""), 15) + //Corramount
                    FixedStr("D", 1) + //Sumpostmedlemsmærke
                    FixedStr(PaymentNode.SelectSingleNode("Kategorikode").InnerText, 6) + //Visualisering
                    FixedStr(PaymentNode.SelectSingleNode("Suppanmeldelse1").InnerText, 60) + //Felt1
                    FixedStr("", 1) + //Skema10
                    FixedStr("", 1) + //REtframelding
                    FixedNumericStr("", 6) + //Fakturadato
                    FixedStr("", 1) + //VAT
                    FixedNumericStr("", 6) + //Valørdato
                    FixedStr("", 45) + //Audit
                    FixedStr("", 1) + //Linietype
                    FixedNumericStr(SerialNo, 3) + //LineNo
                    FixedStr("", 24), 0, true);
            }
        }

        /// <summary>
        /// Cuts text longer than Length and pads shorter text with spaces on the right, so the
        /// result always has exactly Length characters; "ABC" at 5 gives "ABC  ". A null string
        /// throws NullReferenceException.
        /// </summary>
        internal static string FixedStr(string NewString, int Length)
        {
            if (NewString.Length > Length)
            {
                NewString = NewString.Substring(0, Length);
            }
            return NewString.PadRight(Length);
        }
        /// <summary>
        /// Same truncation, but pads on the left, so "42" at 5 gives "   42".
        /// </summary>
        internal static string FixedRightAllignedStr(string newString, int length)
        {
            if (newString.Length > length)
            {
                newString = newString.Substring(0, length);
            }
            return newString.PadLeft(length);
        }

        /// <summary>
        /// Gives the same result as FixedStr.
        /// </summary>
        internal static string FixedLeftAllignedStr(string newString, int length)
        {
            if (newString.Length > length)
            {
                newString = newString.Substring(0, length);
            }
            return newString.PadRight(length);
        }

        /// <summary>
        /// Zero-fills to Length digits through the "D" format. A value with more digits than fit is
        /// written as zeros, so 12345 at length 4 gives 0000 and 7 gives 0007.
        /// </summary>
        internal static string FixedNumericStr(int NewInt, int Length)
        {
            if (NewInt.ToString().Length > Length)
            {
                NewInt = 0;
            }
            return NewInt.ToString("D" + Length.ToString());
        }

        /// <summary>
        /// Uses the current culture's default text for the double and removes commas. A result
        /// longer than Length becomes all zeros instead of being cut; 125000 at 15 gives
        /// 000000000125000.
        /// </summary>
        internal static string FixedNumericStr(double NewDouble, int Length)
        {
            string NewString = NewDouble.ToString().Replace(",", "");
            if (NewString.Length > Length)
            {
                NewString = "";
            }
            return NewString.PadLeft(Length, '0');
        }

        /// <summary>
        /// Strips commas and left-fills with "0" without checking for digits, so "" gives all zeros
        /// and "12A" at 5 gives "0012A". Text longer than Length becomes all zeros.
        /// </summary>
        internal static string FixedNumericStr(string NewString, int Length)
        {
            NewString = NewString.ToString().Replace(",", "");
            if (NewString.Length > Length)
            {
                NewString = "";
            }
            return NewString.PadLeft(Length, '0');
        }
    }
}
