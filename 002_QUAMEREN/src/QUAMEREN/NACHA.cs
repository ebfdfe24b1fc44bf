/*
 * Implements the NACHA channel: one listed payment method, a fixed version, NotSupportedException
 * for statement, currency and payment-form conversion, and conversion of payment XML into an ACH
 * file. ConvertPayment groups Betaling elements by their Betalingsdato text. It writes a file
 * header, then per due date a batch header, one entry per payment and a batch control record, and
 * finally a file control record with filler lines up to a multiple of ten records. Every record is
 * a fixed 94-character string. Fields carry counters and hashes from the entries into the control
 * records, so this call order must hold.
 */
using System;
using System.Linq;
using System.Xml;
using System.ComponentModel.Composition;
using QUAMEREN.Models;
using System.Text;

namespace QUAMEREN
{
    [Export(typeof(IConverter))]
    [ExportMetadata("Channel", "NACHA")]
    [ExportMetadata("Description", "")]
    [ExportMetadata("Bank", "")]
    public partial class NACHA : IConverter
    {
        /// <summary>
        /// ConvertPayment writes every payment as an ACH credit entry (transaction code 22), whatever
        /// its method, so one method is listed.
        /// </summary>
        public bool GetPaymentMethods(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");
            XmlNode methods = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            methods.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>NACHA</branchcode><maxadvis></maxadvis><method></method>" +
                               "<channel></channel><channel2></channel2><description>ACH credit transfer</description>";
            resultXml.DocumentElement.AppendChild(methods);
            return true;
        }

        public bool ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
            // Converter catches this and reports it as an error document for the NACHA channel.
            throw new NotSupportedException();
        }

        public bool ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }

        public bool ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }

        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex NACHA Converter 1.00.00 (NACHA)</version></result>");
            return true;
        }

        /// <summary>
        /// Set by ConvertPayment from the first GrpHdr element anywhere in the payment XML. The
        /// file header reads TodaySeq from it and each batch header reads TodaySeqDate, so the XML
        /// must contain a GrpHdr element.
        /// </summary>
        private XmlNode grpHdr;
        /// <summary>
        /// These counters and totals belong to the file being written; ConvertPayment starts them
        /// afresh, as the router hands the same instance to every call.
        /// </summary>
        private int batchNo = 1;
        private bool headerCreated;
        private int paymentLineNo = 1001;
        /// <summary>
        /// paymentLineBatchNo is reset per batch in ConvertPayment, while batchHash and batchTotal
        /// are reset per batch in CreateBatchHeader.
        /// </summary>
        private int paymentLineBatchNo = 1;
        private int totalPaymentLinesInFile = 0;
        private long batchHash = 0;
        private long fileHash = 0;
        private long batchTotal = 0;
        private long fileTotal = 0;
        /// <summary>
        /// Counts every record written except the filler lines; CreateFileEnding uses it to compute
        /// the block count.
        /// </summary>
        int totalLines;

        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            try
            {
                StringBuilder sbDoc = new StringBuilder();
                batchNo = 1; headerCreated = false; paymentLineNo = 1001; totalPaymentLinesInFile = 0; fileHash = 0; fileTotal = 0; totalLines = 0;
                grpHdr = paymentXml.SelectSingleNode("//GrpHdr");
                var nodes = paymentXml.GetElementsByTagName("Betaling");

                // Each Betaling must have a Betalingsdato child, or InnerText is read on null and
                // the conversion throws.
                var distincts = nodes.Cast<XmlNode>().Select(x => new DistinctModel { DueDate = x.SelectSingleNode("Betalingsdato").InnerText }).Distinct(new DistinctModelEqualityComparer());

                foreach (var distinct in distincts.ToList())
                {
                    // The payments of a batch are selected by exact string equality with that
                    // batch's date text.
                    var payments = nodes.Cast<XmlNode>().Where(x => x.SelectSingleNode("Betalingsdato").InnerText == distinct.DueDate).ToList();
                    // The first payment of each group supplies the sender fields for the file
                    // header and the batch records.
                    var firstNode = payments.First();

                    if (!headerCreated)
                    {//Make only one Header per file
                        CreateFileHeader(ref sbDoc, firstNode);
                    }

                    CreateBatchHeader(ref sbDoc, firstNode);//every due date creates a new batch
                    paymentLineBatchNo = 1;//payment nummering has to be reset for each batch

                    foreach (var node in payments)//the individual payments
                    {
                        CreatePaymentLine(ref sbDoc, node);
                    }

                    CreateBatchEnding(ref sbDoc, firstNode);//end the current batch
                }

                // With no Betaling elements, no header or batch is written, and the output holds
                // only a file control record with zero counts followed by nine filler lines.
                CreateFileEnding(ref sbDoc);

                resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
                // LoadXml replaces whatever resultXml held. The file text goes into a CDATA
                // section under result and payments, so its line breaks and spacing pass through
                // unchanged.
                resultXml.LoadXml("<result></result>");
                XmlElement root = resultXml.DocumentElement;
                XmlNode resultNode = resultXml.CreateNode(XmlNodeType.Element, "payments", null);
                XmlNode nodeData = resultXml.CreateNode(XmlNodeType.CDATA, "", null);
                resultNode.AppendChild(nodeData);
                nodeData.InnerText = sbDoc.ToString();

                root.AppendChild(resultNode);

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Record type 1: 101 is the record type plus priority 01. Then come a blank plus up to
        /// nine characters of Plusbankgirotnummer right-aligned in 10, Afsenderbankkontonr in 10,
        /// the UTC date yyMMdd and time HHmm, one character of TodaySeq, the record size, blocking
        /// factor and format code, two 23-character names and 8 blank reference characters:
        /// 3+10+10+6+4+1+6+23+23+8 = 94.
        /// </summary>
        private void CreateFileHeader(ref StringBuilder sb, XmlNode currNode)
        {
            string lineContent = string.Empty;

            lineContent = "101";
            lineContent += (" " + GetValueFromNode(currNode, "Plusbankgirotnummer", 9)).PadLeft(10);
            lineContent += GetValueFromNode(currNode, "Afsenderbankkontonr", 10).PadLeft(10);
            lineContent += DateTime.UtcNow.ToString("yyMMdd");
            lineContent += DateTime.UtcNow.ToString("HHmm");
            // TodaySeq is cut to one character but not padded, so an empty or missing value makes
            // the record 93 characters long and the check below throws.
            lineContent += GetValueFromNode(grpHdr, "TodaySeq", 1);
            lineContent += "094101";//Omkodning + Faktor
            lineContent += GetValueFromNode(currNode, "Bankaftalenummer", 23).PadLeft(23);
            lineContent += GetValueFromNode(currNode, "Firmanavn", 23).PadLeft(23);
            lineContent += "".PadLeft(8);//reference

            if (lineContent.Length == 94)
            {
                sb.AppendLine(lineContent);
                // headerCreated is set only after the header is written, and ConvertPayment checks
                // it so that no second header is written.
                headerCreated = true;
                totalLines++;
            }
            else
            {
                throw new Exception("Header is not 94 characters long.");
            }

        }

        /// <summary>
        /// Record type 5 with service class 220, credits only. Widths: 4, then name 16, fixed text
        /// 20, company id 10, Kanal 3, PAYROLL right-aligned in 10, descriptive date 6, effective
        /// date 6 from Betalingsdato, 4, originating bank 8 and batch number 7, for 94 in all.
        /// Resetting batchHash and batchTotal here starts each batch's sums at zero.
        /// </summary>
        private void CreateBatchHeader(ref StringBuilder sb, XmlNode currNode)
        {
            batchHash = 0;
            batchTotal = 0;

            string lineContent = string.Empty;

            lineContent = "5220";
            lineContent += GetValueFromNode(currNode, "Firmanavn", 16).PadRight(16);
            lineContent += "Dalrodex Payment".PadLeft(20);
            lineContent += GetValueFromNode(currNode, "Afsenderbankkontonr", 10).PadLeft(10);
            // Kanal is cut to three characters but not padded, so a shorter value fails the length
            // check.
            lineContent += GetValueFromNode(currNode, "Kanal", 3);
            lineContent += "PAYROLL".PadLeft(10);
            lineContent += GetTodaySeqDateString();
            lineContent += ConvertToNACHADate(currNode, "Betalingsdato");
            // Three blank settlement-date characters followed by originator status code 1.
            lineContent += "   1";
            lineContent += GetValueFromNode(currNode, "Plusbankgirotnummer", 8).PadLeft(8);
            lineContent += batchNo.ToString().PadLeft(7, '0');

            if (lineContent.Length == 94)
            {
                sb.AppendLine(lineContent);
                totalLines++;
            }
            else
            {
                throw new Exception("BatchHeader is not 94 characters long.");
            }
        }

        /// <summary>
        /// Record type 6 with transaction code 22, a checking credit. Widths: 3, then receiving
        /// bank 9, account 17, amount 10, identification 15, name 22, 3 for discretionary data and
        /// the addenda flag 0, and a trace number of originating bank 8 plus sequence 7, for 94 in
        /// all. The identification uses paymentLineNo, which counts from 1001 across the whole
        /// file, while the trace sequence restarts at 1 in each batch.
        /// </summary>
        private void CreatePaymentLine(ref StringBuilder sb, XmlNode currNode)
        {
            string lineContent = string.Empty;

            lineContent = "622";//Account Transaction Code
            lineContent += GetValueFromNode(currNode, "Modtagerbanknummer", 9).PadLeft(9);//Receiving DFI Identification
            lineContent += GetValueFromNode(currNode, "Modtagerbankkontonr", 17).PadRight(17);//DFI Account Number
            // The amount text is only zero-padded, never cut, so anything longer than ten
            // characters fails the length check.
            lineContent += GetWholeNumberFromString(currNode, "Belob").PadLeft(10, '0');//Amount
            lineContent += paymentLineNo.ToString().PadRight(15);//Individual Identification Number / Payment Reference
            lineContent += GetValueFromNode(currNode, "Modtagernavn", 22).PadRight(22);//Individual Name/Receiving Company Name
            lineContent += "  0";//Discretionary Data / Payment Type Code
            lineContent += GetValueFromNode(currNode, "Plusbankgirotnummer", 8).PadLeft(8);//Trace Number
            lineContent += paymentLineBatchNo.ToString().PadLeft(7, '0');//batch paymentline number

            if (lineContent.Length == 94)
            {
                sb.AppendLine(lineContent);
                paymentLineNo++;
                paymentLineBatchNo++;
                totalPaymentLinesInFile++;
                // The entry hash adds the first eight characters of Modtagerbanknummer (the
                // receiving bank) per entry. That value and Belob must parse as Int32, or the
                // conversion throws with the line already appended.
                batchHash += Convert.ToInt32(GetValueFromNode(currNode, "Modtagerbanknummer", 8));
                // Amounts are summed in a long, but Convert.ToInt32 throws for an amount above
                // Int32.MaxValue (2147483647).
                batchTotal += Convert.ToInt32(GetWholeNumberFromString(currNode, "Belob"));
                // The counters above have already advanced when this line runs, so totalLines is
                // the last counter to move once the record is in the builder.
                totalLines++;
            }
            else
            {
                throw new Exception("PaymentLine is not 94 characters long.");
            }
        }

        /// <summary>
        /// Record type 8 closes the batch opened by CreateBatchHeader, repeating its service class,
        /// company id, originating bank and batch number. Widths: 4, then count 6, hash 10, debit
        /// total 12, credit total 12, company id 10, 25 blanks, bank 8 and batch 7, for 94 in all.
        /// </summary>
        private void CreateBatchEnding(ref StringBuilder sb, XmlNode currNode)
        {
            string lineContent = string.Empty;

            lineContent = "8220";//Service Class Code
            // paymentLineBatchNo starts at 1 and grows by one per entry, so one less than it is
            // the entry count; three entries give 000003.
            lineContent += (paymentLineBatchNo - 1).ToString().PadLeft(6, '0');//Entry Addenda Count
            // Taking the value modulo 10^10 keeps the lowest ten digits. Example: receiving banks
            // 123456789 and 987654321 add 12345678 + 98765432 = 111111110, written as 0111111110.
            lineContent += (batchHash % 10000000000).ToString().PadLeft(10, '0');
            lineContent += "".PadLeft(12, '0');//Total Debit Entry Dollar Amount in Batch
            // A credit total longer than twelve digits fails the length check.
            lineContent += batchTotal.ToString().PadLeft(12, '0');
            lineContent += GetValueFromNode(currNode, "Afsenderbankkontonr", 10).PadLeft(10);
            lineContent += "".PadLeft(25);
            lineContent += GetValueFromNode(currNode, "Plusbankgirotnummer", 8).PadLeft(8);
            lineContent += batchNo.ToString().PadLeft(7, '0');//Batch Number

            // Advanced here so that the next batch header gets the next number and batchNo - 1
            // gives the batch count in the file control record.
            batchNo++;

            if (lineContent.Length == 94)
            {
                sb.AppendLine(lineContent);
                // Only a batch that is written adds to the file hash and total that
                // CreateFileEnding reports.
                fileHash += batchHash;
                fileTotal += batchTotal;
                totalLines++;
            }
            else
            {
                throw new Exception("BatchEnding is not 94 characters long.");
            }
        }

        /// <summary>
        /// Record type 9. Widths: 1, then batch count 6, block count 6, entry count 8, hash 10,
        /// debit total 12, credit total 12 and 39 reserved, for 94 in all.
        /// </summary>
        private void CreateFileEnding(ref StringBuilder sb)
        {
            string lineContent = string.Empty;
            lineContent = "9";//Record Type Code
            lineContent += (batchNo - 1).ToString().PadLeft(6, '0');//Batch Count
            // Records are counted as totalLines plus this control record, rounded up to a multiple
            // of ten. Example: a header, a batch header, three entries and a batch control make
            // totalLines 6; 7 records give modulo 3, a block count of 1, and three filler lines.
            // With exactly 10 records, modulo is 0 and no filler is added.
            var modulo = (10 - (totalLines + 1) % 10) % 10;
            lineContent += (((totalLines + 1) + modulo) / 10).ToString().PadLeft(6, '0');//Block Count
            lineContent += totalPaymentLinesInFile.ToString().PadLeft(8, '0');//Entry Addenda Count
            lineContent += (fileHash % 10000000000).ToString().PadLeft(10, '0');//Entry Hash
            lineContent += "".PadLeft(12, '0'); //Total Debit Entry Dollar Amount in File
            lineContent += fileTotal.ToString().PadLeft(12, '0');//Total Credit Entry Dollar Amount in File
            lineContent += "".PadLeft(39);//Reserved

            if (lineContent.Length == 94)
            {
                sb.AppendLine(lineContent);

                if (modulo > 0)
                {
                    for (int i = 0; i < modulo; i++)
                    {
                        // Each filler record is 94 nines, and filler records are not counted in
                        // totalLines.
                        sb.AppendLine("".ToString().PadLeft(94, '9'));
                    }
                }
            }
            else
            {
                throw new Exception("FileEnding is not 94 characters long.");
            }
        }

        private string GetWholeNumberFromString(XmlNode currNode, string value)
        {
            // The whole element text, with no length cut, goes through CommonTools.GetNumbers.
            return CommonTools.GetNumbers(GetValueFromNode(currNode, value, 0));
        }

        private string GetTodaySeqDateString()
        {
            try
            {
                // The text is parsed with CommonTools.ParseDateTime and formatted as yyMMdd; any
                // exception from the parse propagates unchanged and fails the conversion.
                DateTime dt = CommonTools.ParseDateTime(GetValueFromNode(grpHdr, "TodaySeqDate", 0));
                return dt.ToString("yyMMdd");
            }
            catch (Exception)
            {
                throw;
            }
        }

        private string ConvertToNACHADate(XmlNode currNode, string value)
        {
            try
            {
                DateTime dt = CommonTools.ParseDateTime(GetValueFromNode(currNode, value, 0));
                return dt.ToString("yyMMdd");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the text of the first child element named value, or an empty string when that
        /// child is missing or empty. A positive length cuts longer text to that many characters,
        /// and zero means no limit. The text is neither trimmed nor padded, so callers pad it
        /// themselves. currNode must not be null, which for grpHdr means the XML needs a GrpHdr
        /// element.
        /// </summary>
        private string GetValueFromNode(XmlNode currNode, string value, int length)
        {
            try
            {
                string returnValue = string.Empty;

                if (currNode[value] != null)
                {
                    if (!string.IsNullOrEmpty(currNode[value].InnerText))//Only check length if the result is not empty
                    {
                        returnValue = currNode[value].InnerText;
                    }
                }

                if (length > 0)
                {
                    if (returnValue.Length > length)
                    {
                        returnValue = returnValue.Substring(0, length);
                    }
                }

                return returnValue;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
